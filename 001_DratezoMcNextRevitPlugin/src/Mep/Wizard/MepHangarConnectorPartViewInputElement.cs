namespace Dratezo.McNext.RevitPlugin.Mep.Wizard
{
    /// <summary>
    /// One hanger connector of a fabrication part, as the hangar wizard filters it: the same data as
    /// a parts wizard element.
    /// </summary>
    public class MepHangarConnectorPartViewInputElement : MepPartViewInputElement
    {
    }
}
