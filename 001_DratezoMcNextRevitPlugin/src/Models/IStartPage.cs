/*
 * Read-only heading and subtext strings for the wizard's start page.
 */
namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface IStartPage
    {
        string StartPageDescription { get; }

        string StartPageSubtext { get; }
    }
}
