// Plain stand-in for the Revit API, namespace Autodesk.Revit.DB.Structure. Revit is the host and is not
// rebuilt: only what the built code calls.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural = 0,
        Beam = 1,
        Brace = 2,
        Column = 3,
        Footing = 4,
        UnknownFraming = 5,
    }
}
