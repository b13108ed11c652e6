// Plain stand-in for the Revit API, namespace Autodesk.Revit.ExternalService. Revit is the host and is not
// rebuilt. The built code names this namespace in a using but calls nothing from it, so it holds only the
// registry type, with no members.
namespace Autodesk.Revit.ExternalService
{
    public static partial class ExternalServiceRegistry
    {
    }
}
