/*
 * Reads a point instance's number from its parameter named by PointNumberPropertyName, and uses
 * the symbol's type name as its group.
 */
using System.Linq;
using Autodesk.Revit.DB;

namespace Dratezo.Shared
{
    public static class FamilyInstanceExtension
    {
        public static string GetPointNumber(this FamilyInstance instance)
        {
            // Single throws unless exactly one such parameter exists.
            return instance
                .Parameters
                .OfType<Parameter>()
                .Single(x => x.Definition.Name == RevitApplicationBase.PointNumberPropertyName)
                .AsString();
        }

        public static string GetGroupName(this FamilyInstance instance)
        {
            return instance.Symbol.Name;
        }
    }
}
