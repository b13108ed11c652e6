/*
 * Code-behind that drives page order in the wizard and moves points from page to page. Each
 * page-commit handler first runs the committed page's action on the shared model: extracting,
 * assigning settings, selecting by Z or sorting. It then passes Model.Points to the next page's
 * view model through UpdateUndoStepSource. After the geometry choice there are five branches, and
 * every extraction branch ends at the destination page. From there the handlers run destination,
 * point settings, Z selection, sort order and then summary. Finishing runs SaveCommand and
 * cancelling runs CloseCommand.
 */
using System.Windows;
using System.Windows.Controls;

using Dratezo.McNext.RevitPlugin.ViewModels;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry
{
    public partial class AutoGeometryWizardWindow : Window
    {
        public AutoGeometryWizardWindow(AutoGeometryViewModel viewModel)
        {
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads already resolve against the view model.
            this.DataContext = viewModel;
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs no command. It only gives the point settings page the current points.
        /// </summary>
        private void DestinationWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            viewModel.PointSettings.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void GeometryCenterLinesWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            // Extraction must run before UpdateUndoStepSource, so that the destination page gets
            // the extracted points and not the earlier list.
            viewModel.GeometryCenterLines.ExtractPointsCommand.Execute(this);
            viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
            // The page's next page is set here, on commit, and always points to the destination
            // page.
            this.geometryCenterLinesWizardPage.NextPage = this.destinationWizardPage;
        }

        private void GeometryCenterPointsWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            viewModel.GeometryCenterPoints.ExtractPointsCommand.Execute(this);
            viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
            this.geometryCenterPointsWizardPage.NextPage = this.destinationWizardPage;
        }

        private void GeometryChoiceWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;

            // The chosen page gets the points as they are before its own extraction runs. If
            // Choice matches none of the five cases, NextPage is left as it was.
            switch (viewModel.GeometryChoice.Choice)
            {
                case GeometryChoice.VertexPoints:
                    viewModel.GeometryVertexSegmentPoints.UpdateUndoStepSource(viewModel.Model.Points);
                    this.geometryChoiceWizardPage.NextPage = this.geometryVertexSegmentPointsWizardPage;
                    break;
                case GeometryChoice.CenterPoints:
                    viewModel.GeometryCenterPoints.UpdateUndoStepSource(viewModel.Model.Points);
                    this.geometryChoiceWizardPage.NextPage = this.geometryCenterPointsWizardPage;
                    break;
                case GeometryChoice.CenterLines:
                    viewModel.GeometryCenterLines.UpdateUndoStepSource(viewModel.Model.Points);
                    this.geometryChoiceWizardPage.NextPage = this.geometryCenterLinesWizardPage;
                    break;
                // Origin has no page of its own. Its points are extracted here and the wizard goes
                // straight to the destination page.
                case GeometryChoice.Origin:
                    viewModel.GeometryChoice.UpdateUndoStepSource(viewModel.Model.Points);
                    viewModel.GeometryChoice.ExtractPointsCommand.Execute(this);
                    viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
                    this.geometryChoiceWizardPage.NextPage = this.destinationWizardPage;
                    break;
                case GeometryChoice.Advanced:
                    viewModel.GeometryOptions.UpdateUndoStepSource(viewModel.Model.Points);
                    this.geometryChoiceWizardPage.NextPage = this.geometryOptionsWizardPage;
                    break;
            }
        }

        private void GeometryOptionsWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            viewModel.GeometryOptions.ExtractPointsCommand.Execute(this);
            viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
            this.geometryOptionsWizardPage.NextPage = this.destinationWizardPage;
        }

        private void GeometryVertexSegmentPointsWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            viewModel.GeometryVertexSegmentPoints.ExtractPointsCommand.Execute(this);
            viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
            this.geometryVertexSegmentPointsWizardPage.NextPage = this.destinationWizardPage;
        }

        private void PointSettingsWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            // Settings are assigned before the Z selection page gets the points, so that page
            // works on the updated list.
            viewModel.PointSettings.AssignPointSettingsCommand.Execute(this);
            viewModel.ZSelection.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void SortOrderWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            // The sort runs before the summary gets the points, so the summary shows them in the
            // final order.
            viewModel.SortOrder.SortCommand.Execute(this);
            viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void WizardCancelled(object sender, RoutedEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            viewModel.CloseCommand.Execute(this);
        }

        /// <summary>
        /// Finishing the wizard calls the same SaveCommand, so it saves and closes.
        /// </summary>
        private void WizardFinished(object sender, RoutedEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            viewModel.SaveCommand.Execute(this);
        }

        private void ZSelectionWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var viewModel = (AutoGeometryViewModel)this.DataContext;
            // Z selection runs before the sort order page gets the points.
            viewModel.ZSelection.DoSelection.Execute(this);
            viewModel.SortOrder.UpdateUndoStepSource(viewModel.Model.Points);
        }
    }
}
