/*
 * Read-only heading and subtext strings for the wizard's finish page.
 */
namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface IFinishPage
    {
        string FinishPageDescription { get; }

        string FinishPageSubtext { get; }
    }
}
