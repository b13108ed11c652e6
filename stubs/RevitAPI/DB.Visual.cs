// Plain stand-in for the Revit API, namespace Autodesk.Revit.DB.Visual. Revit is the host and is not
// rebuilt. The built code names this namespace in a using but calls nothing from it, so it holds only the
// asset type, with no members.
namespace Autodesk.Revit.DB.Visual
{
    public partial class Asset
    {
    }
}
