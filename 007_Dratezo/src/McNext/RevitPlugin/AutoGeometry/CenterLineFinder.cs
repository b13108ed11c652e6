/*
 * Collects candidate points along the location curves of Revit elements, leaving out family
 * instances whose type is one of the plugin's own symbols. Each allowed element is filtered by
 * curve kind and direction against Config and then split into points by LineSegmentCreator. For
 * family instances, each subcomponent goes through the same steps. Points are deduplicated per
 * element and tagged with that element. Symbol lookup runs inside a transaction that is always
 * rolled back, so any document changes made during lookup are discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public class CenterLineFinder : IPointFinder
{
    private readonly Config _config;
    private readonly Document _document;
    private readonly RevitApplication _revitApplication;

    public CenterLineFinder(Document document, RevitApplication revitApplication, Config config)  {
        _document = document;
        _revitApplication = revitApplication;
        _config = config;
    }

    public IEnumerable<PointData> GetPointData(IEnumerable<Element> elements)  {
        using var options = _document.Application.Create.NewGeometryOptions();
        options.ComputeReferences = true;
        options.DetailLevel = ViewDetailLevel.Fine;

        using var tx = new Transaction(_document, Resources.AutoInsertGeometryButtonText);
        tx.Start();
        
        var insertedSymbol  = _revitApplication.DeviationSymbolAboveTolerance.GetFromDocument(_document);
        var insertedSymbol1 = _revitApplication.DeviationSymbolBelowTolerance.GetFromDocument(_document);
        // Every Symbol type in the document is excluded, plus both deviation symbols; elements
        // that are not family instances always pass.
        var skipSymbols = Symbol.GetAllFromDocument(_document)
                                .Select(x => x.Id)
                                .ToList();
        skipSymbols.Add(insertedSymbol.Id);
        skipSymbols.Add(insertedSymbol1.Id);
        
        var allowedElements = elements.Where(x => {
            if (x is not FamilyInstance familyInstance)  {
                return true;
            }

            return !skipSymbols.Contains(familyInstance.GetTypeId());
        })
                                      .ToArray();

        var sb = new StringBuilder();
        var points = new List<PointData>();
        foreach (var allowedElement in allowedElements)  {
            // A fresh set per element, so a point shared by two elements is reported for each; the
            // comparer merges points within its 1e-07 tolerance.
            var pointSet = new HashSet<Vec3d>(new Vec3dEqualityComparer(1e-07));

            ProcessElement(allowedElement, pointSet, sb);

            if (allowedElement is FamilyInstance fam)  {
                var ids = fam.GetSubComponentIds();

                foreach (var id in ids)  {
                    var element = _document.GetElement(id);

                    if (element is null)  {
                        continue;
                    }

                    ProcessElement(element, pointSet, sb);
                }
            }

            points.AddRange(pointSet.Select(x => new PointData(new XYZ(x.X, x.Y, x.Z), allowedElement)));
        }

        _document.Application.WriteJournalComment(sb.ToString(), false);
        
        tx.RollBack();

        return points;
    }

    private void ProcessElement(Element element, HashSet<Vec3d> pointSet, StringBuilder sb)  {
        // Elements without a curve location give no points.
        if (element.Location is not LocationCurve locationCurve) return;

        var curve = locationCurve.Curve;
        // Straight lines are gated by direction and then IncludeLines; any other curve needs
        // IncludeOtherLines and then its own curve-kind flag.
        if (curve is Line lineCurve)  {
            if (!AllowDirection(lineCurve.Direction)) return;
        }
        else if (!_config.IncludeOtherLines)  {
            return;
        }

        if (!IsCurveTypeAllowed(curve)) return;

        new LineSegmentCreator(_config).SegmentCurve(curve, pointSet);
    }

    private bool IsCurveTypeAllowed(Curve curve)  {
        // Curve kinds not listed here, for example ellipses, are never segmented.
        return curve switch {
            Line  => _config.IncludeLines,
            Arc   => _config.IncludeArcs,
            HermiteSpline or NurbSpline => _config.IncludeSplines,
            _ => false
        };
    }

    private bool AllowDirection(XYZ direction)  {
        // With both flags set or both cleared, the answer is decided without looking at the
        // direction.
        if (_config is { IncludeVerticalLines: true, IncludeOtherLines: true })  {
            return true;
        }

        if (_config is { IncludeVerticalLines: false, IncludeOtherLines: false })  {
            return false;
        }

        var normalized = direction.Normalize();
        var z          = normalized.Z;

        // A Z magnitude above 0.995 means within about 5.7 degrees of vertical; direction (0,
        // 0.05, 1) normalizes to Z ≈ 0.99875 and counts as vertical.
        var isVertical = (z is > 0.995 or < -0.995);

        if (normalized.IsZeroLength())  {
            return false;
        }

        if (_config.IncludeVerticalLines && isVertical) return true;
        if (_config.IncludeOtherLines    && !isVertical) return true;

        return false;
    }

    /// <summary>
    /// Inherits the segmentation settings that LineSegmentCreator reads.
    /// </summary>
    public class Config : LineSegmentConfig
    {
        public bool IncludeVerticalLines { get; set; }
        public bool IncludeOtherLines    { get; set; }
        public bool IncludeArcs          { get; set; }
        public bool IncludeLines         { get; set; }
        public bool IncludeSplines       { get; set; }
    }
}
