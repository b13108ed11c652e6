/*
 * Code-behind for the autoplace wizard window that wires page events to the view model held in
 * DataContext. Each commit handler applies the current page's action, then refreshes the next
 * page's undo-step source with the model's current points. This gives the page order Properties,
 * Destination, PointSettings, ZSelection, then SortOrder or straight to Summary. Cancel and finish
 * run the view model's close and save commands.
 */
using System.Windows;
using System.Windows.Controls;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Wizard;

namespace Dratezo.McNext.RevitPlugin.Autoplace
{
    /// <summary>
    /// Interaction logic for AutoplaceWizardWindow.xaml
    /// </summary>
    public partial class AutoplaceWizardWindow : Window
    {
        public AutoplaceWizardWindow(AutoplaceViewModel model)
        {
            // DataContext is set before InitializeComponent so bindings find the view model as
            // soon as the XAML loads.
            DataContext = model;

            InitializeComponent();
        }

        private void DestinationWizardPageCommit(object sender, RoutedEventArgs e)
        {
            var destinationModel = (AutoplaceViewModel)DataContext;

            // Leaving the destination page prepares the point-settings page with the current
            // points.
            destinationModel.PointSettings.UpdateUndoStepSource(destinationModel.Model.Points);
        }

        private void WizardCancelled(object sender, RoutedEventArgs e)
        {
            var model = (AutoplaceViewModel)DataContext;

            model.CloseCommand.Execute(this);
        }

        private void WizardFinished(object sender, RoutedEventArgs e)
        {
            var model = (AutoplaceViewModel)DataContext;

            model.SaveCommand.Execute(this);
        }

        private void PointSettingsWizardPageCommit(object sender, RoutedEventArgs e)
        {
            var zSelectionModel = (AutoplaceViewModel)DataContext;

            zSelectionModel.ZSelection.UpdateUndoStepSource(zSelectionModel.Model.Points);
        }

        private void ZSelectionWizardPageCommit(object sender, CommitRoutedEventArgs e)
        {
            var zSelectionModel = (AutoplaceViewModel)DataContext;

            // The Z selection runs first, so the page chosen next receives the points as they
            // stand after it.
            zSelectionModel.ZSelection.DoSelection.Execute(this);

            // When numbers come from a property, sorting is skipped and the wizard jumps to the
            // summary; otherwise the sort page comes next. Each key string names a wizard page and
            // must match that page exactly.
            if (zSelectionModel.Properties.NumberUseProperty)
            {
                e.NextPageKey = "summaryWizardPage";

                zSelectionModel.Summary.UpdateUndoStepSource(zSelectionModel.Model.Points);
            }
            else
            {
                e.NextPageKey = "sortOrderWizardPage";

                zSelectionModel.SortOrder.UpdateUndoStepSource(zSelectionModel.Model.Points);
            }
        }

        private void SortOrderWizardPageCommit(object sender, RoutedEventArgs e)
        {
            var model = (AutoplaceViewModel)DataContext;

            // Sorting runs before the refresh so the summary receives the points in their new
            // order.
            model.SortOrder.SortCommand.Execute(this);

            model.Summary.UpdateUndoStepSource(model.Model.Points);
        }

        private void PropertiesPageCommit(object sender, RoutedEventArgs e)
        {
            var propertiesModel = (AutoplaceViewModel)DataContext;

            // Properties are assigned to the points before the destination page is given them.
            propertiesModel.Properties.AssignPropertiesCommand.Execute(this);

            propertiesModel.Destination.UpdateUndoStepSource(propertiesModel.Model.Points);
        }
    }
}
