using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Dratezo.McNext.RevitPlugin.Mep.Wizard
{
    /// <summary>
    /// One hanger connector of a fabrication part, as the hangar wizard filters it.
    /// </summary>
    public class MepHangarConnectorPartViewInputElement
    {
        public HangarConnectorPart Part { get; set; }

        /// <summary>Connector elevation in feet, rounded as the elevation list is.</summary>
        public double Elevation { get; set; }

        public string HangarType { get; set; }

        /// <summary>The parameters of the fabrication part the connector belongs to.</summary>
        public static IEnumerable<Parameter> GetParameters(MepHangarConnectorPartViewInputElement element)
        {
            return element.Part.FabricationPart.Parameters.OfType<Parameter>();
        }
    }
}
