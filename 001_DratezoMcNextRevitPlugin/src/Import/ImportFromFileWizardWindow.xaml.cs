/*
 * Code-behind for the import wizard window. Page-commit handlers pass the model's current points
 * to the view model of the next page, and the cancel and finish events run the view model's close
 * and save commands.
 */
using System.Windows;
using Dratezo.McNext.RevitPlugin.ViewModels;

namespace Dratezo.McNext.RevitPlugin.Import
{
    /// <summary>
    /// Interaction logic for ImportFromFileWizardWindow.xaml
    /// </summary>
    public partial class ImportFromFileWizardWindow : Window
    {
        public ImportFromFileWizardWindow(ImportFromFileViewModel model)
        {
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads already find the view model.
            DataContext = model;
            InitializeComponent();
        }

        private void DestinationWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var vm = (ImportFromFileViewModel)DataContext;
            // Committing the destination page gives the point settings page the model's points as
            // its undo source, so it starts from the groups just chosen.
            vm.PointSettings.UpdateUndoStepSource(vm.Model.Points);
        }

        private void PointSettingsWizardPageCommit(object sender, AvalonWizard.WizardPageConfirmEventArgs e)
        {
            var vm = (ImportFromFileViewModel)DataContext;
            // Likewise, committing point settings refreshes the summary's undo source with the
            // points as they stand after that page.
            vm.Summary.UpdateUndoStepSource(vm.Model.Points);
        }

        private void WizardCancelled(object sender, RoutedEventArgs e)
        {
            ((ImportFromFileViewModel)DataContext).CloseCommand.Execute(this);
        }

        private void WizardFinished(object sender, RoutedEventArgs e)
        {
            ((ImportFromFileViewModel)DataContext).SaveCommand.Execute(this);
        }
    }
}
