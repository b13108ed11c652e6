/*
 * Gathers placed point instances from a Revit document into named groups, one per family type
 * name, each keyed by point number and built through the instance-based Point constructor. One
 * overload scans every type that Symbol.GetAllFromDocument returns and merges the result with
 * caller-supplied default groups. The other reads a single named type. Both use the transformation
 * from revitApplication, can be limited to a view, and wrap any failure in
 * InvalidOperationException.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.Shared.Properties;
using Symbol = Dratezo.Shared.Points.Symbol;
using Transform = Autodesk.Revit.DB.Transform;

namespace Dratezo.Shared.Points
{
    public class PointGroup
    {
        /// <summary>
        /// Keys are point numbers. Of two instances with the same number in one type, such as a
        /// copied point, the first found is kept; an instance without a number is left out.
        /// </summary>
        private Dictionary<string, Point> points = new Dictionary<string, Point>();

        /// <summary>
        /// A null or blank name throws ArgumentNullException. The group starts with an empty point
        /// dictionary.
        /// </summary>
        public PointGroup(string name, int startId)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new System.ArgumentNullException(nameof(name));
            }

            StartId = startId;
            Name = name;
        }

        public int StartId { get; set; }
        public string Name { get; }

        public Dictionary<string, Point> Points
        {
            get => points;
            // Replaces the whole dictionary with the caller's instance rather than copying its
            // entries.
            set => points = value;
        }

        /// <summary>
        ///     Loads all the default groups from the provided Revit document.
        /// </summary>
        /// <param name="document">
        ///     The Revit document.
        /// </param>
        /// <param name="units">
        ///     The units.
        /// </param>
        /// <param name="revitApplication">
        ///     The revit container.
        /// </param>
        /// <param name="defaultGroups">
        ///     The default groups.
        /// </param>
        /// <param name="activeView">
        ///     The document view to use, leave empty to get the entire document.
        /// </param>
        /// <returns>
        ///     A list of <see cref="PointGroup" />s.
        /// </returns>
        public static IEnumerable<PointGroup> FromDocument(Document document, UnitKind units,
            RevitApplicationBase revitApplication, IEnumerable<PointGroup> defaultGroups, View activeView = null)
        {
            try
            {
                // A collector built with a view id returns only elements visible in that view.
                var allFilterCollector = activeView == null
                    ? new FilteredElementCollector(document)
                    : new FilteredElementCollector(document, activeView.Id);

                IEnumerable<FamilySymbol> symbols = Symbol.GetAllFromDocument(document);
                Transform transformation = revitApplication.GetTransformationMatrix(document);

                List<ElementFilter> filters = symbols.Select(symbol => new FamilyInstanceFilter(document, symbol.Id))
                    .Cast<ElementFilter>().ToList();

                // With no point types in the document there is nothing to filter on, so the
                // defaults are returned as a new list.
                if (filters.Count == 0)
                {
                    return defaultGroups.ToList();
                }

                allFilterCollector.WherePasses(new LogicalOrFilter(filters));

                // Instances are grouped by type name, and each group takes its StartId from the
                // default group of the same name, or 1. Single throws when an instance has no
                // Number parameter or more than one. SingleOrDefault throws when two defaults
                // share a name.
                var list = allFilterCollector.Cast<FamilyInstance>().GroupBy(element => element.Symbol.Name)
                    .Select(pg => new
                    {
                        pg, defaultGroup = defaultGroups.SingleOrDefault(x => x.Name == pg.Key)
                    })
                    .Select(a => new PointGroup(a.pg.Key, a.defaultGroup?.StartId ?? 1)
                    {
                        points = a.pg.GroupBy(y => y.Parameters.OfType<Parameter>()
                            .Single(x => x.Definition.Name == "Number").AsString())
                            .Where(y => y.Key != null)
                            .ToDictionary(y => y.Key, y => new Point(y.First(), units, transformation))
                    }).ToList();

                // Default groups whose names matched no placed type are appended as they are,
                // points included.
                list.AddRange(defaultGroups.Where(x => list.All(y => y.Name != x.Name)));

                return list;
            }
            catch (System.Exception ex)
            {
                throw new System.InvalidOperationException(Resources.LocateExistingPointsErrorTitle, ex);
            }
        }

        public static PointGroup FromDocument(Document document, UnitKind units, RevitApplicationBase revitApplication,
            string name, int startId, View activeView = null)
        {
            try
            {
                var allFilterCollector = activeView is null
                    ? new FilteredElementCollector(document)
                    : new FilteredElementCollector(document, activeView.Id);

                Transform transformation = revitApplication.GetTransformationMatrix(document);
                // The Symbol is built from the name alone, and a type missing from the document
                // yields an empty group rather than an error.
                var symbol = new Symbol(name, null);

                if (!symbol.ExistsInDocument(document))
                {
                    return new PointGroup(name, startId);
                }

                FamilySymbol familySymbol = symbol.GetFromDocument(document);
                // Filtering on one type means the grouping below yields at most one group, which
                // Single relies on. With no instances the empty group is returned instead.
                allFilterCollector.WherePasses(new FamilyInstanceFilter(document, familySymbol.Id));

                return allFilterCollector.Any()
                    ? allFilterCollector.Cast<FamilyInstance>().GroupBy(element => element.Symbol.Name)
                        .Select(pg => new PointGroup(pg.Key, startId)
                        {
                            points = pg.GroupBy(y => y.Parameters.Cast<Parameter>()
                                    .Single(x => x.Definition.Name == "Number").AsString())
                                .Where(y => y.Key != null)
                                .ToDictionary(y => y.Key, y => new Point(y.First(), units, transformation))
                        }).Single()
                    : new PointGroup(name, startId);
            }
            catch (System.Exception ex)
            {
                throw new System.InvalidOperationException(Resources.LocateExistingPointsErrorTitle, ex);
            }
        }
    }
}
