/*
 * Finds the point family instances of a document. Families are matched by the exact name in
 * RevitApplicationBase.FamilyName and their symbols are collected. One FamilyInstanceFilter per
 * symbol is then OR-combined into a collector over the whole document or a single view.
 * GetRevitDisplayUnitOfLength reads the length format of the document's units and wraps it as a
 * UnitKind.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Dratezo.Shared
{
    public static class DocumentExtensions
    {
        public static IEnumerable<FamilyInstance> GetPoints(this Document document)
        {
            return document.GetPoints(null);
        }

        public static IEnumerable<FamilyInstance> GetPoints(this Document document, View activeView)
        {
            var allFilters =
                (from symbol in document.GetPointFamilySymbols()
                 select new FamilyInstanceFilter(document, symbol.Id)).OfType<ElementFilter>().ToArray();
            // With no point symbols loaded there is nothing to match, so an empty sequence is
            // returned before any LogicalOrFilter is built.
            if (allFilters.Length == 0)
            {
                return Enumerable.Empty<FamilyInstance>();
            }

            // Passing a view limits the collector to elements visible in that view; null searches
            // the whole document.
            var elementsCollector = activeView == null
                ? new FilteredElementCollector(document)
                : new FilteredElementCollector(document, activeView.Id);
            var elementsFilter = new LogicalOrFilter(allFilters);
            elementsCollector.WherePasses(elementsFilter);

            return elementsCollector.OfType<FamilyInstance>();
        }

        public static IEnumerable<FamilySymbol> GetPointFamilySymbols(this Document document)
        {
            return document.GetPointFamilies()
                .SelectMany(e => e.GetFamilySymbolIds().Select(document.GetElement))
                .OfType<FamilySymbol>();
        }

        public static IEnumerable<Family> GetPointFamilies(this Document document)
        {
            return new FilteredElementCollector(document)
                .WherePasses(new ElementClassFilter(typeof(Family)))
                .Where(e =>
                           {
                               return e.Name == RevitApplicationBase.FamilyName;
                           })
                .OfType<Family>();
        }

        public static UnitKind GetRevitDisplayUnitOfLength(this Document document)
        {
            return document.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
        }
    }
}
