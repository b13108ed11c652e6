using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Dratezo.McNext.RevitPlugin.Mep.Wizard
{
    /// <summary>
    /// One connector of a fabrication part (run or part), as the parts wizard filters it; the hangar
    /// wizard uses it for hanger connectors.
    /// </summary>
    public class MepPartViewInputElement
    {
        public HangarConnectorPart Part { get; set; }

        /// <summary>Connector elevation in feet, rounded as the elevation list is.</summary>
        public double Elevation { get; set; }

        public string HangarType { get; set; }

        /// <summary>The parameters of the fabrication part the connector belongs to.</summary>
        public static IEnumerable<Parameter> GetParameters(MepPartViewInputElement element)
        {
            return element.Part.FabricationPart.Parameters.OfType<Parameter>();
        }
    }
}
