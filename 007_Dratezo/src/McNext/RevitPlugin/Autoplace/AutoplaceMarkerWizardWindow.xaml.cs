/*
 * Code-behind that links the wizard's page-commit events to the view model. Most handlers first
 * run the current page's command, then pass the model's Points to another page's undo source, so
 * that page can step back to the state just produced. A failed marker-group selection shows its
 * message and cancels the commit, keeping the user on that page. After Z selection, the next page
 * depends on numbering: with property numbering the sort-order page is skipped.
 */
using System;
using System.Windows;
using Dratezo.Wizard;
namespace Dratezo.McNext.RevitPlugin.Autoplace;
public partial class AutoplaceMarkerWizardWindow : Window {
    public AutoplaceMarkerWizardWindow(AutoplaceMarkerViewModel model) {
        // Set before InitializeComponent so the XAML bindings resolve against the view model as
        // they load.
        DataContext = model;
        InitializeComponent();
    }
    private void StartNumberPageCommit(object sender, RoutedEventArgs e) {
        var viewModel = (AutoplaceMarkerViewModel)DataContext;
        viewModel.Properties.UpdateUndoStepSource(viewModel.Model.Points);
    }
    /// <summary>
    /// The selection builds the point list; only when it succeeds does the start-number page
    /// receive the points as its undo base.
    /// </summary>
    private void MarkerGroupSelectionWizardPageCommit(object sender, CommitRoutedEventArgs e) {
        var viewModel = (AutoplaceMarkerViewModel)DataContext;
        try {
            viewModel.MarkerGroupSelection.DoSelection.Execute(this);
        } catch (Exception ex) {
            MessageBox.Show(ex.Message);
            e.Cancel = true;
            return;
        }
        viewModel.StartNumber.UpdateUndoStepSource(viewModel.Model.Points);
    }
    /// <summary>
    /// Properties are written to the points before the destination page captures them.
    /// </summary>
    private void PropertiesPageCommit(object sender, RoutedEventArgs e) {
        var viewModel = (AutoplaceMarkerViewModel)DataContext;
        viewModel.Properties.AssignPropertiesCommand.Execute(this);
        viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
    }
    private void DestinationWizardPageCommit(object sender, RoutedEventArgs e) {
        var viewModel = (AutoplaceMarkerViewModel)DataContext;
        viewModel.PointSettings.UpdateUndoStepSource(viewModel.Model.Points);
    }
    /// <summary>
    /// Point settings are applied first, so the Z-selection page starts from points that already
    /// carry them.
    /// </summary>
    private void PointSettingsWizardPageCommit(object sender, RoutedEventArgs e) {
        var viewModel = (AutoplaceMarkerViewModel)DataContext;
        viewModel.PointSettings.AssignPointSettingsCommand.Execute(this);
        viewModel.ZSelection.UpdateUndoStepSource(viewModel.Model.Points);
    }
    private void SortOrderWizardPageCommit(object sender, RoutedEventArgs e) {
        var viewModel = (AutoplaceMarkerViewModel)DataContext;
        viewModel.SortOrder.SortCommand.Execute(this);
        viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
    }
    private void WizardCancelled(object sender, RoutedEventArgs e) { ((AutoplaceMarkerViewModel)DataContext).CloseCommand.Execute(this); }
    private void WizardFinished(object sender, RoutedEventArgs e)  { ((AutoplaceMarkerViewModel)DataContext).SaveCommand.Execute(this); }
    /// <summary>
    /// Z selection runs first, then the branch picks the next page key. Only the target page gets
    /// the points as its undo source.
    /// </summary>
    private void ZSelectionWizardPageCommit(object sender, CommitRoutedEventArgs e) {
        var viewModel = (AutoplaceMarkerViewModel)DataContext;
        viewModel.ZSelection.DoSelection.Execute(this);
        if (viewModel.Properties.NumberUseProperty) {
            e.NextPageKey = "summaryWizardPage";
            viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
        } else {
            e.NextPageKey = "sortOrderWizardPage";
            viewModel.SortOrder.UpdateUndoStepSource(viewModel.Model.Points);
        }
    }
}
