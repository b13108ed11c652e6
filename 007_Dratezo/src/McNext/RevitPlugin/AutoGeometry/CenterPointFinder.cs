/*
 * Finds center points of the horizontal top and bottom faces of Revit elements' solids. Family
 * instances typed with one of the plugin's own symbols are skipped. For every other element, the
 * geometry of the element, its subelements and, for family instances, its subcomponents is walked
 * recursively down to solids. Each solid yields one point per qualifying edge loop, the average of
 * that loop's vertices, and points are deduplicated per element and paired with it. A trace of the
 * walk goes to the Revit journal, and the transaction opened for symbol lookup is always rolled
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public class CenterPointFinder : IPointFinder
{
    private readonly Document _document;
    private readonly RevitApplication _revitApplication;
    private readonly Config _config;

    public CenterPointFinder(Document document, RevitApplication revitApplication, Config config)  {
        _document = document;
        _revitApplication = revitApplication;
        _config = config;
    }

    public IEnumerable<PointData> GetPointData(IEnumerable<Element> elements)  {
        // Fine detail and computed references apply to every get_Geometry call below.
        using var options = _document.Application.Create.NewGeometryOptions();
        options.ComputeReferences = true;
        options.DetailLevel = ViewDetailLevel.Fine;

        using var tx = new Transaction(_document, Resources.AutoInsertGeometryButtonText);
        tx.Start();
        var insertedSymbol  = _revitApplication.DeviationSymbolAboveTolerance.GetFromDocument(_document);
        var insertedSymbol1 = _revitApplication.DeviationSymbolBelowTolerance.GetFromDocument(_document);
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
            // One set per element: duplicate centers from the element and its parts collapse
            // within the 1e-07 tolerance, but equal centers on different elements are kept.
            var pointSet = new HashSet<Vec3d>(new Vec3dEqualityComparer(1e-07));

            var itemGeometry = allowedElement.get_Geometry(options);
            FromGeometryElement(itemGeometry, pointSet, sb);

            foreach (var subelement in allowedElement.GetSubelements())  {
                var subGeometry = subelement.Element.get_Geometry(options);
                FromGeometryElement(subGeometry, pointSet, sb);
            }

            if (allowedElement is FamilyInstance fam)  {
                var ids = fam.GetSubComponentIds();

                foreach (var id in ids)  {
                    var element = _document.GetElement(id);

                    if (element is null)  {
                        continue;
                    }

                    var subGeometry = element.get_Geometry(options);
                    FromGeometryElement(subGeometry, pointSet, sb);
                }
            }

            points.AddRange(pointSet.Select(x => new PointData(new XYZ(x.X, x.Y, x.Z), allowedElement)));
        }
        
        _document.Application.WriteJournalComment(sb.ToString(), false);
        
        tx.RollBack();

        return points;
    }

    private void FromGeometryElement(GeometryElement geometryElement, HashSet<Vec3d> pointSet, StringBuilder sb)  {
        // Elements with no geometry under these options come back as null and add nothing.
        if (geometryElement is null) return;
        sb.AppendLine("Processing geometry element: " + geometryElement.Id);
        
        foreach (var item in geometryElement)  {
            FromGeometryObject(item, pointSet, sb);
        }
    }

    private void FromGeometryObject(GeometryObject geometryObject, HashSet<Vec3d> pointSet, StringBuilder sb)  {
        sb.AppendLine("Processing geometry object: " + geometryObject.Id + " of type " + geometryObject.GetType().FullName);
        
        switch (geometryObject)  {
            case Solid solid:
                FromSolid(solid, pointSet, sb);
                break;
            
            // GetInstanceGeometry returns the symbol geometry placed by the instance transform, so
            // nested family points come out in model coordinates.
            case GeometryInstance instance:
                FromGeometryElement(instance.GetInstanceGeometry(), pointSet, sb);
                break;
            
            case GeometryElement element:
                FromGeometryElement(element, pointSet, sb);
                break;
            
            // Meshes, loose edges, curves and any other object kind only get a log line and
            // contribute no points.
            case Mesh:
            case Edge:
            case Curve:
            default:
                sb.AppendLine($"Unknown type in {nameof(FromGeometryObject)}: {geometryObject.GetType().FullName}");
                break;
        }
    }

    private void FromSolid(Solid solid, HashSet<Vec3d> pointSet, StringBuilder sb)  {
        var faces = solid.Faces.Cast<Face>().ToArray();

        // Reuses the set's tolerance comparer to deduplicate loop vertices.
        var comparer = pointSet.Comparer;

        double highestPoint = double.MinValue;
        double lowestPoint = double.MaxValue;
        
        var validFaces = new List<Face>();
        
        // First pass: pick the horizontal faces allowed by Config and record the Z range of their
        // edge endpoints across the whole solid.
        for (var index = 0; index < faces.Length; index++)  {
            var face = faces[index];

            var triangledMesh = face.Triangulate();
            var normals = triangledMesh.GetNormals();

            // A face counts as top or bottom only if every triangle normal is within about 5.7
            // degrees of straight up or straight down; sloped or curved faces are skipped.
            var isTop = normals.All(x => x.Normalize().Z > 0.995);
            var isBottom = normals.All(x => x.Normalize().Z < -0.995);

            if (!(isTop || isBottom)) continue;
            if (isBottom && !_config.IncludeBottomFace) continue;
            if (isTop && !_config.IncludeTopFace) continue;

            validFaces.Add(face);
            
            var edgeArrays = face.EdgeLoops.OfType<EdgeArray>().ToArray();

            sb.AppendLine($"Face {index} has {edgeArrays.Length} edge arrays.");
            foreach (var edgeArray in edgeArrays)  {
                foreach (var edge in edgeArray.OfType<Edge>())  {
                    var curve = edge.AsCurve();
                    if (curve == null) continue;

                    var point1 = curve.GetEndPoint(0);
                    var point2 = curve.GetEndPoint(1);

                    highestPoint = Math.Max(highestPoint, point1.Z);
                    highestPoint = Math.Max(highestPoint, point2.Z);
                    
                    lowestPoint = Math.Min(lowestPoint, point1.Z);
                    lowestPoint = Math.Min(lowestPoint, point2.Z);
                }
            }
        }

        // Second pass: each edge loop of a chosen face gives its own point, so a face with a hole
        // yields one point for the outer boundary and one for the hole.
        foreach (var face in validFaces)  {
            var edgeArrays = face.EdgeLoops.OfType<EdgeArray>().ToArray();
            
            foreach (var edgeArray in edgeArrays)  {
                var edgePoints = edgeArray.OfType<Edge>()
                                          .Select(x => x.AsCurve())
                                          .SelectMany(x => new[] { x.GetEndPoint(0), x.GetEndPoint(1) })
                                          .Select(Vec3d.FromXyz)
                                          .Distinct(comparer)
                                          .ToList();
                var zPoints = edgePoints
                              .Select(x => x.Z)
                              .ToList();

                // A loop is kept only if all its vertices lie within 0.0001 of the solid's highest
                // Z (top allowed) or lowest Z (bottom allowed); on a stepped solid with tops at Z
                // 3 and 5, only the Z 5 loop qualifies.
                if (!(_config.IncludeTopFace && zPoints.All(x => Math.Abs(x - highestPoint) < 0.0001)) &&
                    !(_config.IncludeBottomFace && zPoints.All(x => Math.Abs(x - lowestPoint) < 0.0001)))
                {
                    continue;
                }

                // Each edge adds both endpoints, so shared corners are removed by Distinct first.
                // The center is the plain vertex average, not the area centroid: corners (0,0,3),
                // (2,0,3), (2,2,3), (0,2,3) give (1,1,3).
                var result = new Vec3d(
                    edgePoints.Average(x => x.X),
                    edgePoints.Average(x => x.Y),
                    edgePoints.Average(x => x.Z)
                );
                
                pointSet.Add(result);
            }
        }
    }
    
    /// <summary>
    /// With both flags cleared no face is valid, so solids give no points.
    /// </summary>
    public class Config
    {
        public bool IncludeTopFace    { get; set; }
        public bool IncludeBottomFace { get; set; }
    }
}
