/*
 * Yields the placement point of each given element and, depth-first, of its family sub-components,
 * inside a transaction that is rolled back at the end. Family instances whose type is among the
 * document's Symbol types or the two deviation symbols are dropped before the walk.
 */
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared.Points;
using static Dratezo.McNext.RevitPlugin.RevitExtensions;
using static Dratezo.McNext.RevitPlugin.RevitHelper;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public class OriginPointFinder(Document document, RevitApplication revitApplication) : IPointFinder
{
    public IEnumerable<PointData> GetPointData(IEnumerable<Element> elements)
    {
        using var opts = document.Application.Create.NewGeometryOptions();
        opts.ComputeReferences = true;
        opts.DetailLevel = ViewDetailLevel.Fine;

        using var transaction = new Transaction(document, Resources.AutoInsertGeometryButtonText);
        transaction.Start();
        var aboveToleranceFamilySymbol = revitApplication.DeviationSymbolAboveTolerance.GetFromDocument(document);
        var belowToleranceFamilySymbol = revitApplication.DeviationSymbolBelowTolerance.GetFromDocument(document);
        // Ids of types to exclude; the filter applies only to the initial elements, not to
        // sub-components found later.
        var skipSymbols = Symbol.GetAllFromDocument(document).Select(x => x.Id).ToList();
        skipSymbols.Add(aboveToleranceFamilySymbol.Id);
        skipSymbols.Add(belowToleranceFamilySymbol.Id);
        var filtered = elements.Where(x => x is not FamilyInstance fi || !skipSymbols.Contains(fi.GetTypeId())).ToArray();
        
        // A Stack, so traversal is last-in first-out; elements lacking a LocationPoint yield
        // nothing, but their sub-components are still visited.
        var queue = new Stack<Element>(filtered);

        while (queue.Count > 0)
        {
            var element = queue.Pop();

            if (element.Location is LocationPoint locationPoint)
            {
                yield return new PointData(locationPoint.Point, element);
            }

            if (element is FamilyInstance instance && instance.GetSubComponentIds() != null)
            {
                foreach (var subId in instance.GetSubComponentIds())
                {
                    var sub = document.GetElement(subId);
                    if (sub == null) continue;
                    queue.Push(sub);
                }
            }
        }
        // Because this is an iterator, the rollback runs only after the caller enumerates to the
        // end.
        transaction.RollBack();
    }
}
