/*
 * Wizard model part that sets where numbers and descriptions come from: named properties,
 * prefixing, or custom text. It also sets whether invalid points are skipped.
 */
namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface IProperties : IWizardModel
    {
        string DescriptionProperty { get; set; }

        bool PrefixDescriptionProperty { get; set; }

        PointDescription DescriptionUse { get; set; }

        string CustomDescription { get; set; }

        string NumberProperty { get; set; }

        bool NumberUseProperty { get; set; }

        bool SkipInvalid { get; set; }
    }
}
