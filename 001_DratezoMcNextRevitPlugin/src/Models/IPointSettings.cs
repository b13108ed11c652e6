/*
 * Wizard model part holding point display settings: annotation, symbol, size, rotation, corner
 * position, prefix, number shift and description. A flag controls whether the description can be
 * edited.
 */
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface IPointSettings : IWizardModel
    {
        Annotation Annotation { get; set; }

        bool NewPosition { get; set; }

        double PointSize { get; set; }

        Corner Position { get; set; }

        string Prefix { get; set; }

        double Rotation { get; set; }

        int ShiftNumber { get; set; }

        Symbol Symbol { get; set; }

        string Description { get; set; }

        bool IsEditDescriptionEnabled { get; set; }
    }
}
