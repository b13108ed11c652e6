/*
 * Pairs an input part with the point name and description assigned to it; X, Y and Z read the
 * part's connector origin on each access.
 */
namespace Dratezo.McNext.RevitPlugin.Mep.Wizard;

public class MepPartViewOutputElement
{
    public MepPartViewInputElement Element
    {
        get; set;
    }

    public double X { get { return Element.Part.Connector.Origin.X; } }
    public double Y { get { return Element.Part.Connector.Origin.Y; } }
    public double Z { get { return Element.Part.Connector.Origin.Z; } }

    public string Name { get; set; }
    public string Description { get; set; }
}
