// Stand-in for the AvalonWizard library: one page of a Wizard. Commit is raised when the user leaves
// the page forward (Next or Finish); NextPage, when set, is the page shown after it.
using System.Windows.Controls;

namespace AvalonWizard
{
    public class WizardPage : ContentControl
    {
        public event WizardPageConfirmEventHandler Commit;

        public WizardPage NextPage { get; set; }

        internal bool RaiseCommit()
        {
            var e = new WizardPageConfirmEventArgs();
            Commit?.Invoke(this, e);
            return !e.Cancel;
        }
    }
}
