/*
 * Code-behind for the paste wizard window. It binds to a PasteFromClipboardViewModel and forwards
 * wizard events to it. Each page commit passes the model's current points to the next step's undo
 * source, and cancel and finish run CloseCommand and SaveCommand.
 */
using System.Windows;

namespace Dratezo.McNext.RevitPlugin.PasteFromClipboard
{
    public partial class PasteFromClipboardWizardWindow : Window
    {
        public PasteFromClipboardWizardWindow(PasteFromClipboardViewModel model)
        {
            // Set before InitializeComponent so the XAML bindings find the view model as they
            // load.
            DataContext = model;
            
            InitializeComponent();
        }

        private void DestinationWizardPageCommit(object sender, RoutedEventArgs e)
        {
            var model = (PasteFromClipboardViewModel)DataContext;
            // Every handler casts DataContext, relying on the constructor having set it to a
            // PasteFromClipboardViewModel.
            model.PointSettings.UpdateUndoStepSource(model.Model.Points);
        }

        private void PointSettingsWizardPageCommit(object sender, RoutedEventArgs e)
        {
            var model = (PasteFromClipboardViewModel) DataContext;
            model.Summary.UpdateUndoStepSource(model.Model.Points);
        }

        private void WizardCancelled(object sender, RoutedEventArgs e)
        {
            var model = (PasteFromClipboardViewModel)DataContext;
            model.CloseCommand.Execute(this);
        }

        private void WizardFinished(object sender, RoutedEventArgs e)
        {
            var model = (PasteFromClipboardViewModel)DataContext;
            model.SaveCommand.Execute(this);
        }
    }
}
