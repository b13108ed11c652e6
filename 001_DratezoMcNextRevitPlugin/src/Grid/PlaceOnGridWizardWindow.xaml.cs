/*
 * Code-behind for the place-on-grid wizard, following the same pattern as the edit wizard. Each
 * page commit performs that page's step and then snapshots the model's points as the next page's
 * undo source. The chain runs from point selection through destination, point settings and sort
 * order to summary. Finish and cancel are passed on to the view model's save and close commands.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Dratezo.McNext.RevitPlugin.Grid
{
    /// <summary>
    /// Interaction logic for PlaceOnGridWizardWindow.xaml
    /// </summary>
    public partial class PlaceOnGridWizardWindow
    {
        public PlaceOnGridWizardWindow(PlaceOnGridViewModel viewModel)
        {
            // Set before InitializeComponent so the bindings in the XAML find the view model.
            DataContext = viewModel;

            InitializeComponent();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void DestinationWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            PlaceOnGridViewModel viewModel = (PlaceOnGridViewModel)DataContext;

            viewModel.PointSettings.UpdateUndoStepSource(viewModel.Model.Points);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void PointSelectionWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            PlaceOnGridViewModel viewModel = (PlaceOnGridViewModel)DataContext;

            // The selection runs first, so the destination page's snapshot holds the points that
            // were just picked.
            viewModel.PointSelection.DoSelection.Execute(this);

            viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void PointSettingsWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            PlaceOnGridViewModel viewModel = (PlaceOnGridViewModel)DataContext;

            // Unlike the edit wizard, this commit does not run an assign-settings command; it only
            // takes the snapshot for the sort page.
            viewModel.SortOrder.UpdateUndoStepSource(viewModel.Model.Points);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void SortOrderWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            PlaceOnGridViewModel viewModel = (PlaceOnGridViewModel)DataContext;

            // The points are sorted before the summary takes its snapshot, so the summary shows
            // them in their final order.
            viewModel.SortOrder.SortCommand.Execute(this);

            viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void WizardCancelled(object sender, RoutedEventArgs e)
        {
            PlaceOnGridViewModel viewModel = (PlaceOnGridViewModel)DataContext;

            // Cancelling runs the close command without saving.
            viewModel.CloseCommand.Execute(this);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void WizardFinished(object sender, RoutedEventArgs e)
        {
            PlaceOnGridViewModel viewModel = (PlaceOnGridViewModel)DataContext;

            // Finishing runs the save command.
            viewModel.SaveCommand.Execute(this);
        }
    }
}
