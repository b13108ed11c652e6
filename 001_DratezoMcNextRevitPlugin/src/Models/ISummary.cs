/*
 * Shift offsets for X, Y and Z, plus a flag that marks the Z shift as fixed.
 */
namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface ISummary : IWizardModel
    {
        double ShiftX { get; set; }

        double ShiftY { get; set; }

        double ShiftZ { get; set; }

        bool ShiftZFixed { get; set; }
    }
}
