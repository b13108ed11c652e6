/*
 * Routes the wizard's page-commit, cancel and finish events to the view model's commands. Each
 * commit applies its own page's action and then hands the model's current points to the next
 * page's undo-step source, so each page starts from the points as the previous page left them. The
 * select-group commit also picks the next page.
 */
using System.Windows;
using Dratezo.Wizard;

namespace Dratezo.McNext.RevitPlugin.Edit;

/// <summary>
/// A window that displays the EditPointsWizard.
/// </summary>
public partial class EditPointsWizardWindow : Window
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EditPointsWizardWindow"/> class.
    /// </summary>
    /// <param name="viewModel"></param>
    public EditPointsWizardWindow(EditPointsViewModel viewModel)
    {
        // The view model is assigned before InitializeComponent, so bindings resolve against it
        // when the XAML loads.
        this.DataContext = viewModel;
        InitializeComponent();
    }

    private void DestinationWizardPageCommit(object sender, RoutedEventArgs e)
    {
        var vm = (EditPointsViewModel)this.DataContext;
        vm.PointSettings.UpdateUndoStepSource(vm.Model.Points);
    }

    private void PointSettingsWizardPageCommit(object sender, RoutedEventArgs e)
    {
        var vm = (EditPointsViewModel)this.DataContext;
        // Point settings are applied before the sort page snapshots the points, so sorting sees
        // the new settings.
        vm.PointSettings.AssignPointSettingsCommand.Execute(this);
        vm.SortOrder.UpdateUndoStepSource(vm.Model.Points);
    }

    private void SelectGroupWizardPageCommit(object sender, CommitRoutedEventArgs e)
    {
        {
            var vm = (EditPointsViewModel)this.DataContext;
            vm.SelectGroup.AfterSelectCommand.Execute(null);
            // Editing goes on to the destination page. Otherwise the wizard jumps straight to the
            // finish page, skipping the pages in between.
            if (vm.SelectGroup.EditGroup)
            {
                e.NextPageKey = "destinationWizardPage";
                vm.Destination.UpdateUndoStepSource(vm.Model.Points);
            }
            else
            {
                e.NextPageKey = "finishWizardPage";
            }
        }
    }

    private void SortOrderWizardPageCommit(object sender, RoutedEventArgs e)
    {
        {
            var vm = (EditPointsViewModel)this.DataContext;
            vm.SortOrder.SortCommand.Execute(this);
            vm.Summary.UpdateUndoStepSource(vm.Model.Points);
        }
    }

    private void WizardCancelled(object sender, RoutedEventArgs e)
    {
        var vm = (EditPointsViewModel)this.DataContext;
        // Leads to RequestClose with Cancel true.
        vm.CloseCommand.Execute(this);
    }

    private void WizardFinished(object sender, RoutedEventArgs e)
    {
        var vm = (EditPointsViewModel)this.DataContext;
        // Runs Model.Save and then RequestClose with Cancel false, which starts the document edit.
        vm.SaveCommand.Execute(this);
    }
}
