/*
 * Connects the autoplace wizard pages to AutoplaceMarkerViewModel, which is set as DataContext
 * before InitializeComponent runs. Each page-commit handler first runs the committed page's own
 * action, if it has one. It then passes the current points to UpdateUndoStepSource on the view
 * model of the following page. Taken together, the handlers give this order: marker group
 * selection, start number, properties, destination, point settings, Z selection, then sort order
 * or summary directly, and then summary. Finishing runs SaveCommand; cancelling runs CloseCommand.
 */
using AvalonWizard;

using Dratezo.McNext.RevitPlugin.ViewModels;

using System;
using System.Windows;

namespace Dratezo.McNext.RevitPlugin.Autoplace
{
    public partial class AutoplaceMarkerWizardWindow : Window
    {
        public AutoplaceMarkerWizardWindow(AutoplaceMarkerViewModel model)
        {
            this.DataContext = model;
            InitializeComponent();
        }

        private void StartNumberPageCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var viewModel = ((AutoplaceMarkerViewModel)this.DataContext);
            // The start number page has no action of its own and only passes the points on to
            // Properties.
            viewModel.Properties.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void MarkerGroupSelectionWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var viewModel = ((AutoplaceMarkerViewModel)this.DataContext);
            try
            {
                // If the selection throws, its message is shown and e.Cancel refuses the commit,
                // so StartNumber is not refreshed.
                viewModel.MarkerGroupSelection.DoSelection.Execute(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                e.Cancel = true;
                return;
            }

            viewModel.StartNumber.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void PropertiesPageCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var viewModel = ((AutoplaceMarkerViewModel)this.DataContext);
            // Properties are assigned to the points before Destination receives them.
            viewModel.Properties.AssignPropertiesCommand.Execute(this);
            viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void DestinationWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var viewModel = ((AutoplaceMarkerViewModel)this.DataContext);
            // The destination page only passes the points on to PointSettings.
            viewModel.PointSettings.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void PointSettingsWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var viewModel = ((AutoplaceMarkerViewModel)this.DataContext);
            viewModel.PointSettings.AssignPointSettingsCommand.Execute(this);
            viewModel.ZSelection.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void SortOrderWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var viewModel = ((AutoplaceMarkerViewModel)this.DataContext);
            // Sorting runs before Summary receives the points.
            viewModel.SortOrder.SortCommand.Execute(this);
            viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void WizardCancelled(object sender, RoutedEventArgs e)
        {
            ((AutoplaceMarkerViewModel)this.DataContext).CloseCommand.Execute(this);
        }

        private void WizardFinished(object sender, RoutedEventArgs e)
        {
            ((AutoplaceMarkerViewModel)this.DataContext).SaveCommand.Execute(this);
        }

        private void ZSelectionWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var viewModel = ((AutoplaceMarkerViewModel)this.DataContext);
            viewModel.ZSelection.DoSelection.Execute(this);
            // NumberUseProperty picks the route: when it is true, NextPage skips the sort order
            // page and goes to the summary. NextPage is set on each commit, so the route follows
            // the current value.
            if (viewModel.Properties.NumberUseProperty)
            {
                this.zSelectionWizardPage.NextPage = this.summaryWizardPage;
                viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
            }
            else
            {
                this.zSelectionWizardPage.NextPage = this.sortOrderWizardPage;
                viewModel.SortOrder.UpdateUndoStepSource(viewModel.Model.Points);
            }
        }
    }
}
