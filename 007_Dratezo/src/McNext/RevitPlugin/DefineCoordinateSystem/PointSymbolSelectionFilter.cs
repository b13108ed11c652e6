using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.DefineCoordinateSystem
{
    /// <summary>A selection filter for the Revit user interface so the user can pick on Location Points to define the CoordinateSystem</summary>
    public class PointSymbolSelectionFilter : ISelectionFilter
    {
        private readonly System.Collections.Generic.List<FamilySymbol> allowedSymbols;

        /// <summary>Initializes a new instance of the <see cref="PointSymbolSelectionFilter" /> class.</summary>
        /// <param name="document">The document</param>
        public PointSymbolSelectionFilter(Document document)
        {
            // The symbols are captured once, so symbols added to the document later are not
            // accepted.
            this.allowedSymbols = Symbol.GetAllFromDocument(document).ToList();
        }

        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            // Only family instances whose type is one of the captured symbols can be picked.
            if (!(elem is FamilyInstance))
            {
                return false;
            }

            ElementId typeId = elem.GetTypeId();
            return this.allowedSymbols.Any(x => x.Id == typeId);
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Rejects every reference, so faces, edges and points on elements cannot be picked.
            return false;
        }
    }
}
