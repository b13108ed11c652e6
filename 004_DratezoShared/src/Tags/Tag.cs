/*
 * Finds the independent tags owned by a view and pairs each with a family instance it tags, giving
 * one Tag per tag–instance pair. The three overloads share the same collection and flattening step
 * and differ only in which instances they keep: those whose type is one of the document's point
 * symbols, those whose type has a given name, or those whose id is in a supplied list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.Shared.Points;

namespace Dratezo.Shared.Tags;

public class Tag
{
    public FamilyInstance Host { get; private set; }

    public IndependentTag Instance { get; private set; }

    public static IEnumerable<Tag> FromDocument(View view, Document document)
    {
        var pointSymbols = Symbol.GetAllFromDocument(document);
        var collector = new FilteredElementCollector(document);
        collector.OwnedByView(view.Id);
        collector.WherePasses(new ElementClassFilter(typeof(IndependentTag)));

        // A tag that references several local family instances yields several pairs, so one tag
        // can appear in more than one Tag.
        var taggedInstances = from element in collector.Cast<IndependentTag>()
            from fi in element.GetTaggedLocalElements().OfType<FamilyInstance>()
            select new { element, fi };

        // Instances with no type are dropped before the join, and joining on the type id keeps
        // only instances placed from a point symbol.
        var items = from a in taggedInstances
            where a.fi is { Symbol: not null }
            join s in pointSymbols.Cast<FamilySymbol>() on a.fi.Symbol.Id equals s.Id
            select new Tag { Instance = a.element, Host = a.fi };

        return items;
    }

    public static IEnumerable<Tag> FromDocument(View view, Document document, string symbolName)
    {
        var collector = new FilteredElementCollector(document);
        collector.OwnedByView(view.Id);
        collector.WherePasses(new ElementClassFilter(typeof(IndependentTag)));

        var taggedInstances = from element in collector.Cast<IndependentTag>()
            from fi in element.GetTaggedLocalElements().OfType<FamilyInstance>()
            select new { element, fi };

        var items = from a in taggedInstances
            where a.fi is { Symbol: not null } && a.fi.Symbol.Name == symbolName
            select new Tag { Instance = a.element, Host = a.fi };

        return items;
    }

    public static IEnumerable<Tag> FromDocument(View view, Document document, IEnumerable<ElementId> ids)
    {
        Symbol.GetAllFromDocument(document);
        var collector = new FilteredElementCollector(document);
        collector.OwnedByView(view.Id);
        collector.WherePasses(new ElementClassFilter(typeof(IndependentTag)));

        var taggedInstances = from element in collector.Cast<IndependentTag>()
            from fi in element.GetTaggedLocalElements().OfType<FamilyInstance>()
            select new { element, fi };

        // Joining on the instance id gives one Tag per matching id, so an id listed twice yields
        // the same pair twice.
        var items = from a in taggedInstances
            where a.fi != null
            join inst in ids on a.fi.Id equals inst
            select new Tag { Instance = a.element, Host = a.fi };

        return items;
    }
}
