// Plain stand-in for the Revit API: the members McNext's automatic placement calls (autoplace, auto
// geometry, points on grid intersections, MEP fabrication parts) that the rest of the stand-in lacks.
// Curves evaluate and intersect with real arithmetic; geometry is what a host hands an element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB
{
    #region Curves

    public enum SetComparisonResult
    {
        Disjoint,
        Overlap,
        Subset,
        Superset,
        Equal,
    }

    public partial class IntersectionResult
    {
        public IntersectionResult(XYZ point)
        {
            XYZPoint = point;
        }

        public XYZ XYZPoint { get; }
    }

    public partial class IntersectionResultArray : IEnumerable
    {
        private readonly List<IntersectionResult> _results = new List<IntersectionResult>();

        public int Size => _results.Count;

        public void Append(IntersectionResult item) => _results.Add(item);

        public IEnumerator GetEnumerator() => _results.GetEnumerator();
    }

    public abstract partial class Curve : GeometryObject
    {
        /// <summary>All curves of the stand-in are bound.</summary>
        public bool IsBound => true;

        /// <summary>The length of a polyline through 64 evaluated points.</summary>
        public virtual double ApproximateLength
        {
            get
            {
                double length = 0;
                XYZ previous = Evaluate(0, true);
                for (int i = 1; i <= 64; i++)
                {
                    XYZ next = Evaluate(i / 64d, true);
                    length += previous.DistanceTo(next);
                    previous = next;
                }

                return length;
            }
        }

        /// <summary>The point at a parameter; normalized runs from 0 (start) to 1 (end).</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);

        /// <summary>A copy of the curve moved by a transform.</summary>
        public abstract Curve CreateTransformed(Transform transform);

        /// <summary>
        /// Where two curves cross. Two lines meet in one point within both segments (Overlap), or not
        /// (Disjoint); other curves are intersected as polylines through 64 evaluated points.
        /// </summary>
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = new IntersectionResultArray();
            var found = new List<XYZ>();
            foreach (var a in Segments(this))
            {
                foreach (var b in Segments(curve))
                {
                    XYZ point = IntersectSegments(a.Item1, a.Item2, b.Item1, b.Item2);
                    if (point != null && found.All(p => p.DistanceTo(point) > 1e-9))
                    {
                        found.Add(point);
                        resultArray.Append(new IntersectionResult(point));
                    }
                }
            }

            return found.Count > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }

        private static IEnumerable<Tuple<XYZ, XYZ>> Segments(Curve curve)
        {
            if (curve is Line)
            {
                yield return Tuple.Create(curve.GetEndPoint(0), curve.GetEndPoint(1));
                yield break;
            }

            for (int i = 0; i < 64; i++)
            {
                yield return Tuple.Create(curve.Evaluate(i / 64d, true), curve.Evaluate((i + 1) / 64d, true));
            }
        }

        private static XYZ IntersectSegments(XYZ p, XYZ p2, XYZ q, XYZ q2)
        {
            XYZ r = p2 - p;
            XYZ s = q2 - q;
            XYZ rxs = r.CrossProduct(s);
            double denominator = rxs.DotProduct(rxs);
            // Parallel and collinear segments give no point here, so two overlapping lines come
            // out Disjoint, unlike Revit, which reports collinear overlaps as Equal, Subset or
            // Superset.
            if (denominator < 1e-18)
            {
                return null;
            }

            XYZ qp = q - p;
            double t = qp.CrossProduct(s).DotProduct(rxs) / denominator;
            double u = qp.CrossProduct(r).DotProduct(rxs) / denominator;
            const double tolerance = 1e-9;
            if (t < -tolerance || t > 1 + tolerance || u < -tolerance || u > 1 + tolerance)
            {
                return null;
            }

            XYZ onFirst = p + r * t;
            XYZ onSecond = q + s * u;
            return onFirst.DistanceTo(onSecond) < 1e-6 ? onFirst : null;
        }
    }

    public partial class Line
    {
        public override XYZ Evaluate(double parameter, bool normalized) =>
            GetEndPoint(0) + (GetEndPoint(1) - GetEndPoint(0)) * (normalized ? parameter : parameter / Length);

        public override Curve CreateTransformed(Transform transform) =>
            CreateBound(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1)));
    }

    public partial class Arc : Curve
    {
        private Arc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
            // The axes are normalized here, unlike Revit's Arc.Create, which requires unit-length
            // axes and throws otherwise.
            XDirection = xAxis.Normalize();
            YDirection = yAxis.Normalize();
        }

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) =>
            new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);

        public XYZ Center { get; }

        public double Radius { get; }

        public XYZ XDirection { get; }

        public XYZ YDirection { get; }

        private double StartAngle { get; }

        private double EndAngle { get; }

        public override double ApproximateLength => Radius * Math.Abs(EndAngle - StartAngle);

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double angle = normalized ? StartAngle + (EndAngle - StartAngle) * parameter : parameter;
            return Center + XDirection * (Radius * Math.Cos(angle)) + YDirection * (Radius * Math.Sin(angle));
        }

        /// <summary>
        /// Any index other than 0 gives the end point in this stub, unlike Revit, which throws for
        /// an index other than 0 or 1.
        /// </summary>
        public override XYZ GetEndPoint(int index) => Evaluate(index == 0 ? 0 : 1, true);

        public override Curve CreateTransformed(Transform transform) =>
            Create(transform.OfPoint(Center), Radius, StartAngle, EndAngle, transform.OfVector(XDirection), transform.OfVector(YDirection));
    }

    public partial class Ellipse : Curve
    {
        private Ellipse(XYZ center, double xRadius, double yRadius, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter)
        {
            Center = center;
            RadiusX = xRadius;
            RadiusY = yRadius;
            XDirection = xAxis.Normalize();
            YDirection = yAxis.Normalize();
            StartParameter = startParameter;
            EndParameter = endParameter;
        }

        public static Ellipse CreateCurve(XYZ center, double xRadius, double yRadius, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter) =>
            new Ellipse(center, xRadius, yRadius, xAxis, yAxis, startParameter, endParameter);

        public XYZ Center { get; }

        public double RadiusX { get; }

        public double RadiusY { get; }

        public XYZ XDirection { get; }

        public XYZ YDirection { get; }

        private double StartParameter { get; }

        private double EndParameter { get; }

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double angle = normalized ? StartParameter + (EndParameter - StartParameter) * parameter : parameter;
            return Center + XDirection * (RadiusX * Math.Cos(angle)) + YDirection * (RadiusY * Math.Sin(angle));
        }

        public override XYZ GetEndPoint(int index) => Evaluate(index == 0 ? 0 : 1, true);

        public override Curve CreateTransformed(Transform transform) =>
            CreateCurve(transform.OfPoint(Center), RadiusX, RadiusY, transform.OfVector(XDirection), transform.OfVector(YDirection), StartParameter, EndParameter);
    }

    /// <summary>A spline through its control points (evaluated as the polyline joining them).</summary>
    public partial class NurbSpline : Curve
    {
        private NurbSpline(IList<XYZ> controlPoints)
        {
            CtrlPoints = controlPoints.ToList();
        }

        /// <summary>
        /// The weights are ignored and their count is not checked against the control points,
        /// unlike Revit, which uses the weights to shape a smooth curve.
        /// </summary>
        public static NurbSpline Create(IList<XYZ> controlPoints, IList<double> weights) => new NurbSpline(controlPoints);

        public IList<XYZ> CtrlPoints { get; }

        /// <summary>
        /// The normalized flag is ignored, so a raw parameter is read as normalized, unlike Revit,
        /// whose raw parameters run over the spline's own domain.
        /// </summary>
        public override XYZ Evaluate(double parameter, bool normalized) => PolylinePoint(CtrlPoints, parameter);

        public override XYZ GetEndPoint(int index) => index == 0 ? CtrlPoints.First() : CtrlPoints.Last();

        public override Curve CreateTransformed(Transform transform) => Create(CtrlPoints.Select(transform.OfPoint).ToList(), null);

        internal static XYZ PolylinePoint(IList<XYZ> points, double parameter)
        {
            if (points.Count == 1)
            {
                return points[0];
            }

            double scaled = Math.Max(0, Math.Min(1, parameter)) * (points.Count - 1);
            int i = Math.Min((int)Math.Floor(scaled), points.Count - 2);
            return points[i] + (points[i + 1] - points[i]) * (scaled - i);
        }
    }

    /// <summary>A Hermite spline through its control points, tangents from the neighbouring points.</summary>
    public partial class HermiteSpline : Curve
    {
        private HermiteSpline(IList<XYZ> controlPoints)
        {
            ControlPoints = controlPoints.ToList();
        }

        /// <summary>
        /// The periodic flag is ignored here; Revit closes a periodic Hermite spline.
        /// </summary>
        public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic) => new HermiteSpline(controlPoints);

        public IList<XYZ> ControlPoints { get; }

        /// <summary>
        /// As with NurbSpline, the normalized flag is ignored and the parameter is always read as
        /// normalized.
        /// </summary>
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            IList<XYZ> p = ControlPoints;
            if (p.Count < 3)
            {
                return NurbSpline.PolylinePoint(p, parameter);
            }

            double scaled = Math.Max(0, Math.Min(1, parameter)) * (p.Count - 1);
            int i = Math.Min((int)Math.Floor(scaled), p.Count - 2);
            double t = scaled - i;
            XYZ m0 = (p[Math.Min(i + 1, p.Count - 1)] - p[Math.Max(i - 1, 0)]) * 0.5;
            XYZ m1 = (p[Math.Min(i + 2, p.Count - 1)] - p[i]) * 0.5;
            double t2 = t * t, t3 = t2 * t;
            return p[i] * (2 * t3 - 3 * t2 + 1) + m0 * (t3 - 2 * t2 + t) + p[i + 1] * (-2 * t3 + 3 * t2) + m1 * (t3 - t2);
        }

        public override XYZ GetEndPoint(int index) => index == 0 ? ControlPoints.First() : ControlPoints.Last();

        public override Curve CreateTransformed(Transform transform) => Create(ControlPoints.Select(transform.OfPoint).ToList(), false);
    }

    public partial class LocationCurve : Location
    {
        public LocationCurve(Curve curve)
        {
            Curve = curve;
        }

        public Curve Curve { get; set; }
    }

    #endregion

    #region Geometry

    public abstract partial class GeometryObject
    {
    }

    public enum ViewDetailLevel
    {
        Undefined,
        Coarse,
        Medium,
        Fine,
    }

    public partial class Options : IDisposable
    {
        public bool ComputeReferences { get; set; }

        public View View { get; set; }

        public ViewDetailLevel DetailLevel { get; set; }

        /// <summary>
        /// Dispose does nothing here, unlike Revit, where it releases the native object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }

        public XYZ Max { get; set; }
    }

    /// <summary>The geometry of an element: the objects its host handed it.</summary>
    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;

        public GeometryElement(IEnumerable<GeometryObject> objects)
        {
            _objects = objects.ToList();
        }

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Every object moved by a transform, as Revit hands back an instance's geometry placed.</summary>
        internal GeometryElement GetTransformed(Transform transform) =>
            new GeometryElement(_objects.Select(o => Transformed(o, transform)));

        private static GeometryObject Transformed(GeometryObject geometryObject, Transform transform)
        {
            switch (geometryObject)
            {
                case Curve curve:
                    return curve.CreateTransformed(transform);
                case Point point:
                    return Point.Create(transform.OfPoint(point.Coord));
                case Mesh mesh:
                    return new Mesh(mesh.Vertices.Select(transform.OfPoint).ToList(), mesh.Triangles);
                case PolyLine polyLine:
                    return PolyLine.Create(polyLine.GetCoordinates().Select(transform.OfPoint).ToList());
                case Edge edge:
                    return new Edge(edge.AsCurve().CreateTransformed(transform));
                case Face face:
                    var loops = new EdgeArrayArray(face.EdgeLoops.Cast<EdgeArray>()
                        .Select(loop => new EdgeArray(loop.Cast<Edge>().Select(e => (Edge)Transformed(e, transform)))));
                    return face is PlanarFace planarFace ? new PlanarFace(loops, transform.OfVector(planarFace.FaceNormal)) : new Face(loops);
                case Solid solid:
                    return new Solid(solid.Faces.Cast<Face>().Select(f => (Face)Transformed(f, transform)));
                case Profile profile:
                    var moved = new Profile();
                    foreach (Curve curve in profile.Curves)
                    {
                        moved.Curves.Append(curve.CreateTransformed(transform));
                    }

                    return moved;
                case GeometryElement element:
                    return element.GetTransformed(transform);
                case GeometryInstance instance:
                    return new GeometryInstance(instance.SymbolGeometry, transform.Multiply(instance.Transform));
                default:
                    return geometryObject;
            }
        }
    }

    /// <summary>The symbol geometry of a family instance, placed by the instance's transform.</summary>
    public partial class GeometryInstance : GeometryObject
    {
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            SymbolGeometry = symbolGeometry;
            Transform = transform;
        }

        public GeometryElement SymbolGeometry { get; }

        public Transform Transform { get; }

        public GeometryElement GetInstanceGeometry() => SymbolGeometry.GetTransformed(Transform);
    }

    public partial class Point : GeometryObject
    {
        private Point(XYZ coord)
        {
            Coord = coord;
        }

        public static Point Create(XYZ coord) => new Point(coord);

        public XYZ Coord { get; }
    }

    public partial class PolyLine : GeometryObject
    {
        private readonly List<XYZ> _coordinates;

        private PolyLine(IList<XYZ> coordinates)
        {
            _coordinates = coordinates.ToList();
        }

        public static PolyLine Create(IList<XYZ> coordinates) => new PolyLine(coordinates);

        public IList<XYZ> GetCoordinates() => _coordinates.ToList();
    }

    public partial class MeshTriangle
    {
        private readonly XYZ[] _vertices;

        internal MeshTriangle(XYZ v0, XYZ v1, XYZ v2)
        {
            _vertices = new[] { v0, v1, v2 };
        }

        public XYZ get_Vertex(int idx) => _vertices[idx];
    }

    /// <summary>Vertices and triangles (three vertex indices each).</summary>
    public partial class Mesh : GeometryObject
    {
        public Mesh(IList<XYZ> vertices, IList<int[]> triangles)
        {
            Vertices = vertices.ToList();
            Triangles = triangles.ToList();
        }

        public IList<XYZ> Vertices { get; }

        internal IList<int[]> Triangles { get; }

        public int NumTriangles => Triangles.Count;

        public MeshTriangle get_Triangle(int idx) =>
            new MeshTriangle(Vertices[Triangles[idx][0]], Vertices[Triangles[idx][1]], Vertices[Triangles[idx][2]]);
    }

    public partial class Edge : GeometryObject
    {
        private readonly Curve _curve;

        public Edge(Curve curve)
        {
            _curve = curve;
        }

        public Curve AsCurve() => _curve;
    }

    public partial class EdgeArray : IEnumerable
    {
        private readonly List<Edge> _edges;

        public EdgeArray(IEnumerable<Edge> edges)
        {
            _edges = edges.ToList();
        }

        public int Size => _edges.Count;

        public IEnumerator GetEnumerator() => _edges.GetEnumerator();
    }

    public partial class EdgeArrayArray : IEnumerable
    {
        private readonly List<EdgeArray> _loops;

        public EdgeArrayArray(IEnumerable<EdgeArray> loops)
        {
            _loops = loops.ToList();
        }

        public int Size => _loops.Count;

        public IEnumerator GetEnumerator() => _loops.GetEnumerator();
    }

    /// <summary>A face bounded by its edge loops; it triangulates as a fan over its loop vertices.</summary>
    public partial class Face : GeometryObject
    {
        public Face(EdgeArrayArray edgeLoops)
        {
            EdgeLoops = edgeLoops;
        }

        public EdgeArrayArray EdgeLoops { get; }

        public Mesh Triangulate()
        {
            // Only the first edge loop is fanned from its first vertex, so inner loops (holes) and
            // curved surfaces are ignored, unlike Revit, which tessellates the real face.
            List<XYZ> vertices = EdgeLoops.Cast<EdgeArray>().First().Cast<Edge>().Select(e => e.AsCurve().GetEndPoint(0)).ToList();
            var triangles = new List<int[]>();
            for (int i = 1; i + 1 < vertices.Count; i++)
            {
                triangles.Add(new[] { 0, i, i + 1 });
            }

            return new Mesh(vertices, triangles);
        }
    }

    public partial class PlanarFace : Face
    {
        public PlanarFace(EdgeArrayArray edgeLoops, XYZ faceNormal)
            : base(edgeLoops)
        {
            FaceNormal = faceNormal.Normalize();
        }

        public XYZ FaceNormal { get; }
    }

    public partial class FaceArray : IEnumerable
    {
        private readonly List<Face> _faces;

        public FaceArray(IEnumerable<Face> faces)
        {
            _faces = faces.ToList();
        }

        public int Size => _faces.Count;

        public IEnumerator GetEnumerator() => _faces.GetEnumerator();
    }

    public partial class Solid : GeometryObject
    {
        public Solid(IEnumerable<Face> faces)
        {
            Faces = new FaceArray(faces);
        }

        public FaceArray Faces { get; }
    }

    public partial class CurveArray : IEnumerable
    {
        private readonly List<Curve> _curves = new List<Curve>();

        public int Size => _curves.Count;

        public void Append(Curve curve) => _curves.Add(curve);

        public IEnumerator GetEnumerator() => _curves.GetEnumerator();
    }

    public partial class Profile : GeometryObject
    {
        public CurveArray Curves { get; } = new CurveArray();
    }

    public partial class Element
    {
        /// <summary>What a host sets as the element's geometry; get_Geometry hands it out.</summary>
        public GeometryElement Geometry { get; set; }

        public BoundingBoxXYZ BoundingBox { get; set; }

        /// <summary>
        /// The options are ignored and the same stored geometry comes back, unlike Revit, where the
        /// view, detail level and ComputeReferences shape the result.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => Geometry;

        /// <summary>
        /// The view is ignored here, unlike Revit, which can return a view-specific box.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;
    }

    #endregion

    #region Grids

    public partial class Grid : Element
    {
        public Grid(Curve curve)
        {
            Curve = curve;
        }

        public Curve Curve { get; }
    }

    #endregion

    #region Fabrication parts

    public enum Domain
    {
        DomainUndefined,
        DomainHvac,
        DomainElectrical,
        DomainPiping,
        DomainCableTrayConduit,
    }

    public enum ConnectorDomainType
    {
        Undefined,
        Hvac,
        Electrical,
        Piping,
        CableTrayConduit,
    }

    public partial class MEPConnectorInfo
    {
        public bool IsPrimary { get; set; }
    }

    public partial class Connector
    {
        private readonly MEPConnectorInfo _info;

        public Connector(XYZ origin, Domain domain, bool isPrimary)
        {
            Origin = origin;
            Domain = domain;
            _info = new MEPConnectorInfo { IsPrimary = isPrimary };
        }

        public XYZ Origin { get; set; }

        public Domain Domain { get; }

        public MEPConnectorInfo GetMEPConnectorInfo() => _info;
    }

    public partial class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> _connectors = new List<Connector>();

        public int Size => _connectors.Count;

        public bool Insert(Connector connector)
        {
            // Duplicates are added and true is always returned, unlike Revit's set, which returns
            // false when the connector is already present.
            _connectors.Add(connector);
            return true;
        }

        public IEnumerator GetEnumerator() => _connectors.GetEnumerator();
    }

    public partial class ConnectorManager
    {
        public ConnectorSet Connectors { get; } = new ConnectorSet();
    }

    public partial class FabricationPartType : ElementType
    {
        public string FamilyName { get; set; }
    }

    public partial class FabricationPart : Element
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();

        public ConnectorDomainType DomainType { get; set; }

        public string ServiceName { get; set; }

        /// <summary>True for a straight (a run); fittings and hangers are parts.</summary>
        public bool Straight { get; set; }

        public bool IsAStraight() => Straight;
    }

    #endregion

    #region Elements, views and categories

    public partial class FamilyInstance
    {
        private readonly List<ElementId> _subComponentIds = new List<ElementId>();

        /// <summary>The instance this one is nested in, or null.</summary>
        public Element SuperComponent { get; private set; }

        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;

        /// <summary>Nests an instance in this one (the stand-in's way for a host to build a nested family).</summary>
        public void AddSubComponent(FamilyInstance subComponent)
        {
            subComponent.SuperComponent = this;
            _subComponentIds.Add(subComponent.Id);
        }

        public ICollection<ElementId> GetSubComponentIds() => _subComponentIds.ToList();

        /// <summary>From the family's own coordinates to the model: turned about Z by the location's rotation, moved to its point.</summary>
        public Transform GetTotalTransform()
        {
            // Only a rotation about Z and the location point are used, unlike Revit, whose total
            // transform also carries mirroring, flipping and host orientation; an instance without
            // a LocationPoint throws an InvalidCastException here.
            var location = (LocationPoint)Location;
            Transform transform = Transform.CreateRotation(XYZ.BasisZ, location.Rotation);
            transform.Origin = location.Point;
            return transform;
        }
    }

    public partial class Level
    {
        /// <summary>The elevation above the project base point.</summary>
        public double ProjectElevation => Elevation;
    }

    public partial class View
    {
        public Level GenLevel { get; set; }

        public bool GetCategoryHidden(ElementId categoryId) => IsCategoryHidden(Document.FindCategory(categoryId));

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            SetCategoryHidden(Document.FindCategory(categoryId), hide);
            Document?.MarkModified(Id);
        }
    }

    public partial class Category
    {
        /// <summary>
        /// Each Category object draws a fresh id from this counter, unlike Revit, whose built-in
        /// categories have fixed negative ids.
        /// </summary>
        private static long _lastId;

        /// <summary>Categories have negative ids, as Revit's built-in ones do.</summary>
        public ElementId Id { get; } = new ElementId(-1000000L - System.Threading.Interlocked.Increment(ref _lastId));
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _categoryId;

        public ElementCategoryFilter(ElementId categoryId)
        {
            _categoryId = categoryId;
        }

        public override bool PassesFilter(Element element) => element.Category != null && element.Category.Id == _categoryId;
    }

    /// <summary>The categories of a document: those of its elements.</summary>
    public partial class Categories : IEnumerable
    {
        private readonly List<Category> _categories;

        internal Categories(IEnumerable<Category> categories)
        {
            _categories = categories.ToList();
        }

        public int Size => _categories.Count;

        public IEnumerator GetEnumerator() => _categories.GetEnumerator();
    }

    public partial class Settings
    {
        private readonly Document _document;

        internal Settings(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Only categories that some element of the document uses are listed, unlike Revit, which
        /// lists the document's categories whether or not an element uses them; so FindCategory
        /// throws for an unused category.
        /// </summary>
        public Categories Categories => new Categories(_document.Elements.Select(e => e.Category).Where(c => c != null).Distinct());
    }

    public partial class Document
    {
        public Settings Settings => new Settings(this);

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        internal Category FindCategory(ElementId categoryId) =>
            Settings.Categories.Cast<Category>().FirstOrDefault(c => c.Id == categoryId) ??
            throw new Autodesk.Revit.Exceptions.ArgumentException("No category with this id in the document.");
    }

    #endregion
}

namespace Autodesk.Revit.Creation
{
    /// <summary>Application.Create: makes objects that belong to no document.</summary>
    public partial class Application
    {
        public Autodesk.Revit.DB.Options NewGeometryOptions() => new Autodesk.Revit.DB.Options();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        /// <summary>
        /// Only the count is written to the console, unlike Revit, which zooms and highlights the
        /// elements in a view.
        /// </summary>
        public void ShowElements(ICollection<ElementId> elementIds) =>
            Console.WriteLine($"[Revit] Showing {elementIds.Count} element(s).");

        public void ShowElements(ElementSet elements) => ShowElements(elements.Cast<Element>().Select(e => e.Id).ToList());
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing,
        Element,
        PointOnElement,
        Edge,
        Face,
        LinkedElement,
        Subelement,
    }

    public partial class Selection
    {
        private List<ElementId> _selected = new List<ElementId>();

        /// <summary>The elements the user will click at the next element prompts.</summary>
        public IList<Element> PickedElements { get; } = new List<Element>();

        public ICollection<ElementId> GetElementIds() => _selected;

        public void SetElementIds(ICollection<ElementId> elementIds) => _selected = elementIds.ToList();

        /// <summary>The next of PickedElements the filter allows; with none left the user presses Escape.</summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter)
        {
            Console.WriteLine("[Revit] Select an element.");
            // The object type is ignored and a whole-element reference is always returned, unlike
            // Revit, which lets the user pick edges, faces or points when asked.
            Element element = PickedElements.FirstOrDefault(selectionFilter.AllowElement) ??
                              throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
            PickedElements.Remove(element);
            return new Reference(element);
        }

        /// <summary>All of PickedElements the filter allows, then Finish; with none the user presses Escape.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter)
        {
            Console.WriteLine("[Revit] Select elements, then press Finish.");
            List<Element> elements = PickedElements.Where(selectionFilter.AllowElement).ToList();
            if (elements.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
            }

            PickedElements.Clear();
            return elements.Select(e => new Reference(e)).ToList();
        }
    }
}
