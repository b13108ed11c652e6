// Stand-in for the AvalonWizard library: the Wizard97 look of the wizard; here it is the plain Wizard.
namespace AvalonWizard
{
    public class Wizard97 : Wizard
    {
    }
}
