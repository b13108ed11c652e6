/*
 * Code-behind for the edit-points wizard window. Each page-commit handler runs its page's action
 * and then gives the next page the current points as its undo source. The order is: select group,
 * destination, point settings, sort order, summary. Finish and cancel are passed on to the view
 * model's save and close commands.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Dratezo.McNext.RevitPlugin.Edit
{
    /// <summary>
    /// Interaction logic for EditPointsWizardWindow.xaml
    /// </summary>
    public partial class EditPointsWizardWindow
    {
        public EditPointsWizardWindow(EditPointsViewModel viewModel)
        {
            // Set before InitializeComponent so the XAML bindings find the view model as they are
            // created.
            DataContext = viewModel;

            InitializeComponent();
        }

        /// <summary>
        /// The handlers are wired from the XAML, so code analysis finds no reference to them in
        /// code.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void DestinationWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            EditPointsViewModel viewModel = (EditPointsViewModel)DataContext;

            viewModel.PointSettings.UpdateUndoStepSource(viewModel.Model.Points);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void PointSettingsWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            EditPointsViewModel viewModel = (EditPointsViewModel)DataContext;

            // Settings are applied before the sort page takes its snapshot, so that snapshot
            // already holds the new settings.
            viewModel.PointSettings.AssignPointSettingsCommand.Execute(this);

            viewModel.SortOrder.UpdateUndoStepSource(viewModel.Model.Points);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void SelectGroupWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            EditPointsViewModel viewModel = (EditPointsViewModel)DataContext;

            // Must run before EditGroup is read, because the selection is what sets it.
            viewModel.SelectGroup.AfterSelectCommand.Execute(null);

            // Editing continues to the destination page. A delete-only run jumps straight to the
            // finish page and skips every settings page.
            if (viewModel.SelectGroup.EditGroup)
            {
                selectGroupWizardPage.NextPage = destinationWizardPage;

                viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
            }
            else
            {
                selectGroupWizardPage.NextPage = finishWizardPage;
            }
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void SortOrderWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            EditPointsViewModel viewModel = (EditPointsViewModel)DataContext;

            // Sorting first means the summary's snapshot shows the final order.
            viewModel.SortOrder.SortCommand.Execute(this);

            viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void WizardCancelled(object sender, RoutedEventArgs e)
        {
            EditPointsViewModel viewModel = (EditPointsViewModel)DataContext;

            // Cancel goes through the close command, which requests close with cancel set to true.
            viewModel.CloseCommand.Execute(this);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void WizardFinished(object sender, RoutedEventArgs e)
        {
            EditPointsViewModel viewModel = (EditPointsViewModel)DataContext;

            // Finish goes through the save command, which resolves the prefix and then requests
            // close.
            viewModel.SaveCommand.Execute(this);
        }
    }
}
