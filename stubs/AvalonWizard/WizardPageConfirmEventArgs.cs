// Stand-in for the AvalonWizard library: the arguments of WizardPage.Commit; Cancel keeps the page.
using System.Windows;

namespace AvalonWizard
{
    public class WizardPageConfirmEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public delegate void WizardPageConfirmEventHandler(object sender, WizardPageConfirmEventArgs e);
}
