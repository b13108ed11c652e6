using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace Dratezo.Shared.Points
{
    /// <summary>
    /// Point markers of one family type, keyed by their "Number" parameter value.
    /// </summary>
    public class PointGroup
    {
        private Dictionary<string, Point> points = new Dictionary<string, Point>();

        public PointGroup(string name, int startId)
        {
            // Whitespace-only names are rejected too, since group names are matched against type
            // names.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            this.StartId = startId;
            this.Name = name;
        }

        public int StartId { get; set; }

        public string Name { get; private set; }

        public Dictionary<string, Point> Points
        {
            get { return points; }
            set { points = value; }
        }

        public static IEnumerable<PointGroup> FromDocument(Document document, DisplayUnitType units, RevitApplicationBase revitApplication, IEnumerable<PointGroup> defaultGroups, View activeView = null)
        {
            try
            {
                // When a view is given, only elements visible in that view are collected.
                var collector = activeView == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, activeView.Id);
                var allSymbols = Symbol.GetAllFromDocument(document);
                if (!allSymbols.Any())
                {
                    return defaultGroups.ToList();
                }

                // get the matrix transformation to get the points
                var transformation = revitApplication.GetTransformationMatrix(document);

                // get from all family symbols in the document
                collector.WherePasses(new LogicalOrFilter(allSymbols.Select(symbol => new FamilyInstanceFilter(document, symbol.Id)).Cast<ElementFilter>().ToList()));
                // Instances are grouped by type name; a type named in the predefined groups takes
                // that group's start number, otherwise numbering starts at 1. Within a group the
                // "Number" parameter is the key: of two instances with the same number the first
                // is kept, one without a number is left out, and an instance lacking exactly one
                // "Number" parameter makes the query throw.
                var result = collector.Cast<FamilyInstance>().GroupBy(element => element.Symbol.Name).Select(pg => new { pg, dg = defaultGroups.SingleOrDefault(x => x.Name == pg.Key) }).Select(
                    e => new PointGroup(e.pg.Key, e.dg != null ? e.dg.StartId : 1)
                    {
                        points = e.pg.GroupBy(
                            y => y.Parameters.Cast<Parameter>().Single(x => x.Definition.Name == "Number").AsString()).Where(y => y.Key != null).ToDictionary(
                            y => y.Key,
                            y => new Point(y.First(), units, transformation)),
                    }).ToList();

                // add all predefined groups that haven't been located in the model
                result.AddRange(defaultGroups.Where(x => result.All(y => y.Name != x.Name)));

                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including a repeated predefined name in SingleOrDefault, surfaces
                // as one InvalidOperationException with the original as inner exception.
                throw new InvalidOperationException(Properties.Resources.LocateExistingPointsErrorTitle, ex);
            }
        }

        public static PointGroup FromDocument(Document document, DisplayUnitType units, RevitApplicationBase revitApplication, string name, int startId, View activeView = null)
        {
            try
            {
                var collector = activeView == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, activeView.Id);

                // get the matrix transformation to get the points
                var transformation = revitApplication.GetTransformationMatrix(document);

                // get the symbol. If not exists, return an empty group
                var symbol = new Symbol(name, null);
                if (!symbol.ExistsInDocument(document))
                {
                    return new PointGroup(name, startId);
                }

                var symb = symbol.GetFromDocument(document);

                // get all elements of this symbol from the document
                collector.WherePasses(new FamilyInstanceFilter(document, symb.Id));
                // With no placed instances there is nothing to group, and Single below would throw
                // on an empty sequence.
                if (!collector.Any())
                {
                    return new PointGroup(name, startId);
                }

                // get the points themselves
                var result = collector.Cast<FamilyInstance>().GroupBy(element => element.Symbol.Name).Select(delegate (IGrouping<string, FamilyInstance> pg)
                {
                    // The filter matches a single type, so grouping yields one group; the given
                    // start number is used regardless of any predefined group.
                    return new PointGroup(pg.Key, startId)
                    {
                        points = pg.GroupBy(
                            y => y.Parameters.Cast<Parameter>().Single(x => x.Definition.Name == "Number").AsString()).Where(y => y.Key != null).ToDictionary(
                            y => y.Key,
                            y => new Point(y.First(), units, transformation)),
                    };
                }).Single();

                // return the result
                return result;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Properties.Resources.LocateExistingPointsErrorTitle, ex);
            }
        }
    }
}
