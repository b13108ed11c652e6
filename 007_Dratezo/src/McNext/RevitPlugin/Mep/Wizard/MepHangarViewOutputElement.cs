using Dratezo.Shared;


namespace Dratezo.McNext.RevitPlugin.Mep.Wizard;

/// <summary>
///     Data structure that will be coming as a result of all transformations
/// </summary>
public class MepHangarViewOutputElement
{
    public MepHangarConnectorPartViewInputElement Element { get; set; }

    /// <summary>
    /// Coordinates are read live from the connector origin, in feet, and are never changed by the
    /// wizard's shifts.
    /// </summary>
    public double X => Element.Part.Connector.Origin.X;

    public double Y => Element.Part.Connector.Origin.Y;

    public double Z => Element.Part.Connector.Origin.Z;

    public string Name { get; set; }

    public string Description { get; set; }
}
