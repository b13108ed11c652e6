// Plain stand-in for the Revit API, namespace Autodesk.Revit.UI.Selection. Revit is the host and is not
// rebuilt: only what the built code implements or calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public partial interface ISelectionFilter
    {
        bool AllowElement(Element elem);

        bool AllowReference(Reference reference, XYZ position);
    }
}
