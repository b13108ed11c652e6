using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Dratezo.McNext.RevitPlugin.Markers
{
    /// <summary>
    /// One family type of the marker family; the markers placed with that type form the group.
    /// </summary>
    public class MarkerGroup
    {
        public MarkerGroup(FamilySymbol symbol)
        {
            Symbol = symbol;
        }

        public FamilySymbol Symbol { get; }

        /// <summary>
        /// The markers of the group: the placed instances of its type.
        /// </summary>
        public IEnumerable<FamilyInstance> Markers =>
            new FilteredElementCollector(Symbol.Document)
                .WherePasses(new FamilyInstanceFilter(Symbol.Document, Symbol.Id))
                .Cast<FamilyInstance>()
                .ToList();

        /// <summary>
        /// One group for each type of every family named "Marker" in the document.
        /// </summary>
        public static IEnumerable<MarkerGroup> GetFromDocument(Document document)
        {
            return new FilteredElementCollector(document)
                .WherePasses(new ElementClassFilter(typeof(Family)))
                .Where(element => element.Name == RevitApplication.MarkerFamilyName)
                .Cast<Family>()
                .SelectMany(family => family.GetFamilySymbolIds().Select(document.GetElement).Cast<FamilySymbol>())
                .Select(symbol => new MarkerGroup(symbol))
                .ToList();
        }

        public static bool Any(Document document)
        {
            return GetFromDocument(document).Any();
        }
    }
}
