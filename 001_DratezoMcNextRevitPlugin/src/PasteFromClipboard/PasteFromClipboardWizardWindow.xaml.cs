/*
 * Hosts the paste wizard with the view model as its data context and turns wizard page and finish
 * events into view-model calls. Committing the destination or point-settings page refreshes the
 * next page's undo source from the model's current points. Cancel and finish run the close and
 * save commands, which raise the close request that the command handles.
 */
using AvalonWizard;
using Dratezo.McNext.RevitPlugin.Pages;
using System.Windows;

namespace Dratezo.McNext.RevitPlugin.PasteFromClipboard
{
    /// <summary>
    ///   Defines the Paste From Clipboard window.
    /// </summary>
    public partial class PasteFromClipboardWizardWindow : Window
    {
        #region Constructors

        /// <summary>
        ///   Initialises an instance of the <see cref="PasteFromClipboardWizardWindow"/> class.
        /// </summary>
        /// <param name="model">
        ///   The <see cref="PasteFromClipboardViewModel"/>.
        /// </param>
        public PasteFromClipboardWizardWindow(PasteFromClipboardViewModel model)
        {
            // Set before InitializeComponent so XAML bindings resolve against the view model as
            // the controls are built.
            DataContext = model;

            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void DestinationWizardPageCommit(
          object sender,
          WizardPageConfirmEventArgs e)
        {
            var viewModel = (PasteFromClipboardViewModel)DataContext;
            viewModel.PointSettings.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void PointSettingsWizardPageCommit(
          object sender,
          WizardPageConfirmEventArgs e)
        {
            var viewModel = (PasteFromClipboardViewModel)DataContext;
            viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
        }

        private void WizardCancelled(
          object sender,
          RoutedEventArgs e)
        {
            ((PasteFromClipboardViewModel)DataContext).CloseCommand.Execute(this);
        }

        private void WizardFinished(
          object sender,
          RoutedEventArgs e)
        {
            ((PasteFromClipboardViewModel)DataContext).SaveCommand.Execute(this);
        }

        #endregion
    }
}
