/*
 * Collects the independent tags owned by a view, each paired with the family instance it tags, and
 * wraps them as Tag objects. The three overloads share the same collector and differ only in how
 * they narrow the tagged instances: by the symbols from Symbol.GetAllFromDocument, by symbol name,
 * or by instance id. Results are deferred LINQ queries, so the collector runs each time the
 * sequence is enumerated.
 */
namespace Dratezo.Shared.Tags
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Dratezo.Shared.Points;

    /// <summary>
    /// Host is the tagged family instance and Instance is the tag itself; both are set only by the
    /// factory methods below.
    /// </summary>
    public class Tag
    {
        public FamilyInstance Host { get; private set; }

        public IndependentTag Instance { get; private set; }

        public static IEnumerable<Tag> FromDocument(View view, Document document)
        {
            var symbols = Symbol.GetAllFromDocument(document);
            var filteredElementCollector = new FilteredElementCollector(document);
            filteredElementCollector.OwnedByView(view.Id);
            filteredElementCollector.WherePasses(new ElementClassFilter(typeof(IndependentTag)));
            // Tags whose tagged local element is not a family instance, or has no symbol, are
            // dropped before the join. A symbol listed twice would yield each matching tag twice.
            var dratezoTags = filteredElementCollector.Cast<IndependentTag>()
                .Select(element => new { element, fi = element.GetTaggedLocalElement() as FamilyInstance })
                .Where(e => e.fi != null && e.fi.Symbol != null)
                .Join(
                    symbols.Cast<FamilySymbol>(),
                    e => e.fi.Symbol.Id,
                    s => s.Id,
                    (e, s) => new Tag { Instance = e.element, Host = e.fi });

            return dratezoTags;
        }

        public static IEnumerable<Tag> FromDocument(View view, Document document, string symbolName)
        {
            var filteredElementCollector = new FilteredElementCollector(document);
            filteredElementCollector.OwnedByView(view.Id);
            filteredElementCollector.WherePasses(new ElementClassFilter(typeof(IndependentTag)));
            var dratezoTags = filteredElementCollector.Cast<IndependentTag>()
                .Select(element => new { element, fi = element.GetTaggedLocalElement() as FamilyInstance })
                .Where(e => e.fi != null && e.fi.Symbol != null && e.fi.Symbol.Name == symbolName)
                .Select(e => new Tag { Instance = e.element, Host = e.fi });

            return dratezoTags;
        }

        public static IEnumerable<Tag> FromDocument(View view, Document document, IEnumerable<ElementId> ids)
        {
            Symbol.GetAllFromDocument(document);
            var filteredElementCollector = new FilteredElementCollector(document);
            filteredElementCollector.OwnedByView(view.Id);
            filteredElementCollector.WherePasses(new ElementClassFilter(typeof(IndependentTag)));
            // Each id matching a host yields one Tag per occurrence, so duplicate ids produce
            // duplicate tags. Ids that host no tag in the view yield nothing.
            var dratezoTags = filteredElementCollector.Cast<IndependentTag>()
                .Select(element => new { element, fi = element.GetTaggedLocalElement() as FamilyInstance })
                .Where(e => e.fi != null)
                .Join(
                    ids,
                    e => e.fi.Id,
                    inst => inst,
                    (e, inst) => new Tag { Instance = e.element, Host = e.fi });

            return dratezoTags;
        }
    }
}
