/*
 * Collects numbered points from the geometry of the selected Revit elements, driven by flags that
 * the wizard pages set on this model. ExtractPoints walks each selected element, and with
 * Instances also its subcomponents, pushing its geometry, location curves and location points onto
 * one untyped stack. populateOCTree then pops that stack, pushes composite items (geometry
 * elements, instances, solids, faces, edges, profiles) back onto it, and turns leaf geometry into
 * points through createAndAddPoint. An OcTree bounded by the selection's box drops points within a
 * tolerance of an existing one. The work runs inside a transaction that is rolled back, and the
 * result ends up in Points.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry {
    /// <summary>
    /// Wizard model that also carries the settings for every page it implements; the page
    /// interfaces read and write the properties below, and ExtractPoints consumes them.
    /// </summary>
    public class AutoGeometryModel : WizardModelBase, IStartPage, IGeometryOptions, IWizardModel, IPointSettings, IGroups, ISortOrder, ISummary, IFinishPage {
        /// <summary>
        /// Document whose elements are read; it is only queried inside a rolled-back transaction.
        /// </summary>
        private readonly Document document;
        /// <summary>
        /// Supplies FormatCoordinates and FormatHeights, whose larger value sets the duplicate
        /// tolerance in ExtractPoints.
        /// </summary>
        private readonly McIniFileBase iniFile;

        /// <summary>
        /// Supplies the transformation matrix and the two deviation symbols whose instances are
        /// skipped.
        /// </summary>
        private readonly RevitApplication revitApplication;
        /// <summary>
        /// Owned copy of the caller's selection, so later changes to the source sequence do not
        /// alter which elements are processed.
        /// </summary>
        private readonly List<Element> selection;
        private readonly SettingModel settingModel;
        /// <summary>
        /// Backing field that stays at zero until the setter runs, which is why populateOCTree
        /// checks it again for a positive value.
        /// </summary>
        private double distanceOnCurve;
        /// <summary>
        /// Backing field that stays at zero until the setter runs; populateOCTree only uses it when
        /// it is positive.
        /// </summary>
        private int segments;

        /// <summary>
        /// The base receives the setting model's groups and the shared wizard state; page defaults
        /// are copied from settingModel, while annotation, label corner and shift number start
        /// fixed.
        /// </summary>
        public AutoGeometryModel( Document document, SettingModel settingModel, IEnumerable<Element> selection,
                                  RevitApplication revitApplication, McIniFileBase iniFile )
            : base( null, settingModel.Groups, revitApplication.wizardModelState ) {
            Points = new List<Point>();

            this.settingModel = settingModel;
            this.document = document;
            // The new List copies the sequence once, so a lazy enumerable is evaluated here and
            // not on each use.
            this.selection = new List<Element>( selection );
            this.revitApplication = revitApplication;
            this.iniFile = iniFile;

            GroupName = settingModel.Group.Name;
            Symbol = settingModel.Symbol;
            Annotation = Annotation.None;
            PointSize = settingModel.PointSize;
            Rotation = settingModel.Rotation;
            Prefix = settingModel.Prefix;
            Position = Corner.TopRight;
            ShiftNumber = 0;
        }

        public string FinishPageDescription => Resources.AutoGeometryFinishPageDescription;

        public string FinishPageSubtext => Resources.AutoGeometryFinishPageSubtext;

        /// <summary>
        /// Each of these flags selects one kind of geometry item in populateOCTree; a flag left
        /// false makes that kind yield no points or no further expansion.
        /// </summary>
        public bool Arcs { get; set; }

        public CenterLineOptions CenterLineOptions { get; set; }

        public bool CenterLines { get; set; }

        public bool CenterPoints { get; set; }

        /// <summary>
        /// Distance in the user's units; populateOCTree converts it to feet before dividing curve
        /// lengths by it.
        /// </summary>
        public double DistanceOnCurve {
            get => distanceOnCurve;
            set {
                // Zero and negative values record a model error and throw, so the stored value
                // stays unchanged; a valid value clears the error.
                if(value <= 0) {
                    AddModelError( nameof( DistanceOnCurve ), Resources.DistanceOnCurveOutOfRange );
                    throw new System.ArgumentOutOfRangeException( nameof( DistanceOnCurve ), Resources.DistanceOnCurveOutOfRange );
                }
                distanceOnCurve = value;
                RemoveModelError( nameof( DistanceOnCurve ) );
            }
        }

        public bool DoPoints { get; set; }

        public bool Elements { get; set; }

        public bool Ellipses { get; set; }

        public FaceOptions FaceOptions { get; set; }

        public bool HermiteSplines { get; set; }

        public bool Instances { get; set; }

        public bool Lines { get; set; }

        public bool Meshes { get; set; }

        public bool MidpointsArcs { get; set; }

        public bool MidpointsEllipses { get; set; }

        public bool MidpointsFaces { get; set; }

        public bool NurbSplines { get; set; }

        public bool Polylines { get; set; }

        public bool Profiles { get; set; }

        /// <summary>
        /// Minimum number of pieces a curve is split into; a curve split into N pieces yields N + 1
        /// evaluated points.
        /// </summary>
        public int Segments {
            get => segments;
            set {
                // Values below one record a model error and throw, leaving the previous value in
                // place.
                if(value < 1) {
                    AddModelError( nameof( Segments ), Resources.SegmentsOutOfRange );
                    throw new System.ArgumentOutOfRangeException( nameof( Segments ), Resources.SegmentsOutOfRange );
                }
                segments = value;
                RemoveModelError( nameof( Segments ) );
            }
        }

        public bool Solids { get; set; }

        public bool UseMinimumDistanceOnCurve { get; set; }

        public bool UseSegments { get; set; }

        /// <summary>
        /// Replaces Points with the result; every query runs under one transaction that is rolled
        /// back at the end.
        /// </summary>
        public void ExtractPoints() {
            var application = document.Application;
            // Non-generic because it holds mixed items: GeometryElement, Curve and XYZ here, and
            // later Edge, Face, GeometryObject and more.
            var stack = new Stack();
            var units = settingModel.UnitType;
            // Tolerance is one unit in the last shown decimal of the more precise format; with
            // formats 3 and 2 it is 10^-3 in the user's unit.
            var tolerance = System.Math.Pow( 10.0f, -System.Math.Max( iniFile.FormatCoordinates, iniFile.FormatHeights ) );
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue,
                   minZ = double.MaxValue, maxZ = double.MinValue;
            var matrix = revitApplication.GetTransformationMatrix( document );
            // Converts the tolerance to Revit's internal feet: 304.8 mm, 30.48 cm or 0.3048 m per
            // foot, so 0.001 m becomes about 0.00328 ft; other unit kinds keep the value
            // unchanged.
            if(units == UnitKind.Millimeters) {
                tolerance /= 12.0 * 25.4;
            } else if(units == UnitKind.Centimeters) {
                tolerance /= 12.0 * 2.54;
            } else if(units == UnitKind.Meters) {
                tolerance /= 12.0 * 25.4 / 1000.0;
            }
            // Fine detail gives the most detailed geometry, and computed references are requested
            // with it.
            using(var options = application.Create.NewGeometryOptions()) {
                options.ComputeReferences = true;
                options.DetailLevel = ViewDetailLevel.Fine;
                using(var transaction = new Transaction( document, Resources.AutoInsertGeometryButtonText )) {
                    transaction.Start();
                    foreach(var element in selection) {
                        // Instances of the configured point symbol's types or of either deviation
                        // symbol are skipped outright, adding neither bounds nor geometry.
                        if(element is FamilyInstance instance) {
                            if(Symbol.GetAllFromDocument( document ).Any( x => x.Id == instance.GetTypeId() ) ||
                                revitApplication.DeviationSymbolAboveTolerance.GetFromDocument( document ).Id == instance.GetTypeId() ||
                                revitApplication.DeviationSymbolBelowTolerance.GetFromDocument( document ).Id == instance.GetTypeId()) {
                                continue;
                            }
                        }
                        // Only the selected element's model bounding box widens the bounds;
                        // subcomponents found later do not, and elements without a box add
                        // nothing.
                        var boundingBox = element.get_BoundingBox( null );
                        if(boundingBox != null) {
                            var min = boundingBox.Min;
                            var max = boundingBox.Max;
                            if(min.X < minX) { minX = min.X; }
                            if(min.Y < minY) { minY = min.Y; }
                            if(min.Z < minZ) { minZ = min.Z; }
                            if(max.X > maxX) { maxX = max.X; }
                            if(max.Y > maxY) { maxY = max.Y; }
                            if(max.Z > maxZ) { maxZ = max.Z; }
                        }

                        // Worklist of this element and, when Instances is set, its nested
                        // subcomponents, visited depth first.
                        var elementStack = new Stack<Element>();
                        elementStack.Push( element );
                        while(elementStack.Count > 0) {
                            var currentElement = elementStack.Pop();
                            var geometry = currentElement.get_Geometry( options );
                            if(geometry != null) { stack.Push( geometry ); }
                            // Location curves count only when CenterLines is set; the option
                            // decides which curves are kept.
                            if(currentElement.Location is LocationCurve && CenterLines) {
                                var locationCurve = currentElement.Location as LocationCurve;
                                // All keeps every location curve regardless of shape or direction.
                                if(CenterLineOptions == CenterLineOptions.All) {
                                    stack.Push( locationCurve.Curve );
                                } else if(CenterLineOptions == CenterLineOptions.Vertical) {
                                    if(locationCurve.Curve is Line line) {
                                        if(pointingUp( line.Direction ) || pointingDown( line.Direction )) {
                                            stack.Push( locationCurve.Curve );
                                        }
                                    }
                                } else if(locationCurve.Curve is Line line) {
                                    if(!pointingUp( line.Direction ) && !pointingDown( line.Direction )) {
                                        stack.Push( locationCurve.Curve );
                                    }
                                } else {
                                    stack.Push( locationCurve.Curve );
                                }
                            }
                            // A location point becomes an XYZ on the stack, which populateOCTree
                            // turns into one point without any further flag.
                            if(currentElement.Location is LocationPoint && CenterPoints) {
                                var locationPoint = currentElement.Location as LocationPoint;
                                var point = locationPoint.Point;
                                stack.Push( point );
                            }
                            // Subcomponents are only followed when Instances is set; null elements
                            // from the id lookup are skipped.
                            if(currentElement is FamilyInstance fi) {
                                if(fi.GetSubComponentIds() != null) {
                                    if(Instances) {
                                        foreach(var subElement in fi.GetSubComponentIds().Select( x => document.GetElement( x ) )) {
                                            if(subElement != null) { elementStack.Push( subElement ); }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Each side is padded by the tolerance so points lying exactly on the
                    // selection's box still fall inside the tree.
                    var ocTree = new OcTree( minX - tolerance, maxX + tolerance, minY - tolerance, maxY + tolerance, minZ - tolerance,
                                             maxZ + tolerance );
                    // Numbering starts at StartNumber and increases only for points the tree
                    // accepts.
                    populateOCTree( StartNumber, (UnitKind) units, tolerance, stack, ocTree, matrix );
                    Points = ocTree.ToList();
                    // Rolling back leaves the document exactly as it was before the call.
                    transaction.RollBack();
                }
            }
        }

        /// <summary>
        /// The duplicate check uses the raw Revit coordinate against the tree, while the stored
        /// Point is built from that coordinate with the units and transformation.
        /// </summary>
        private static void createAndAddPoint( UnitKind units, OcTree ocTree, ref int counter, XYZ start, double delta,
                                               Transform transformation ) {
            var point = new Point( start, units, transformation );
            // A coordinate within delta of a stored point is dropped without using a number; with
            // counter at 1, two coincident line ends give one point numbered 1, and the next new
            // point gets 2.
            if(!ocTree.Contains( start, delta )) {
                point.Number = counter++.ToString();
                ocTree.Add( point );
            }
        }

        public PointSortOrder SortOrder { get; set; }

        public string StartPageDescription => Resources.AutoGeometryStartPageDescription;

        /// <summary>
        /// Fills the resource text's placeholder with the number of selected elements.
        /// </summary>
        public string StartPageSubtext => string.Format( Resources.AutoGeometryStartPageSubtext, selection.Count );

        /// <summary>
        /// Does nothing; no state from this model is written to the document.
        /// </summary>
        public void Save( Document document ) { }

        /// <summary>
        /// True when a unit vector is within 0.01 per component of (0, 0, -1).
        /// </summary>
        private bool pointingDown( XYZ xyz ) {
            var d = 0.01;
            return System.Math.Abs( xyz.X ) < d && System.Math.Abs( xyz.Y ) < d && System.Math.Abs( 1.0 + xyz.Z ) < d;
        }

        /// <summary>
        /// True when a unit vector is within 0.01 per component of (0, 0, 1).
        /// </summary>
        private bool pointingUp( XYZ xyz ) {
            var d = 0.01;
            return System.Math.Abs( xyz.X ) < d && System.Math.Abs( xyz.Y ) < d && System.Math.Abs( -1.0 + xyz.Z ) < d;
        }

        /// <summary>
        /// Drains the stack: composite items push their parts back onto it, and leaf geometry
        /// becomes points, so processing ends once nothing new is pushed.
        /// </summary>
        private void populateOCTree( int startId, UnitKind units, double delta, Stack stack, OcTree ocTree,
                                     Transform transformation ) {
            var counter = startId;
            var distanceOnCurve = DistanceOnCurve;
            // The positive checks cover the zero defaults left when the setters were never called.
            var useMinimumDistanceOnCurve = UseMinimumDistanceOnCurve && distanceOnCurve > 0;
            var useSegments = UseSegments && Segments > 0;
            // Same feet conversion as the tolerance: 100 mm becomes 100 / 304.8, about 0.328 ft.
            if(units == UnitKind.Millimeters) {
                distanceOnCurve /= 12.0 * 25.4;
            } else if(units == UnitKind.Centimeters) {
                distanceOnCurve /= 12.0 * 2.54;
            } else if(units == UnitKind.Meters) {
                distanceOnCurve /= 12.0 * 25.4 / 1000.0;
            }
            while(stack.Count > 0) {
                var item = stack.Pop();
                // Bare XYZ values come only from location points and always give a point.
                if(item is XYZ xyzPoint) {
                    createAndAddPoint( units, ocTree, ref counter, xyzPoint, delta, transformation );
                }
                if(item is Curve curve) {
                    // Unbound curves give no points at all.
                    if(curve.IsBound) {
                        // Straight lines give only their two end points.
                        if(curve is Line line && Lines) {
                            var start = line.GetEndPoint( 0 );
                            createAndAddPoint( units, ocTree, ref counter, start, delta, transformation );
                            var end = line.GetEndPoint( 1 );
                            createAndAddPoint( units, ocTree, ref counter, end, delta, transformation );
                        } else if(curve is Arc arc && ( Arcs || MidpointsArcs )) {
                            if(MidpointsArcs) {
                                createAndAddPoint( units, ocTree, ref counter, arc.Center, delta, transformation );
                            }
                            if(Arcs) {
                                // Example: a 1.0 ft arc with a 0.328 ft spacing needs ceil(3.05) =
                                // 4 pieces; with Segments 3 and both options on, max(3, 4) = 4;
                                // with neither option on, 1 piece gives just the two ends.
                                var segments = 1;
                                if(useMinimumDistanceOnCurve && useSegments) {
                                    segments = System.Math.Max( Segments, System.Convert.ToInt32( System.Math.Ceiling( arc.ApproximateLength / distanceOnCurve ) ) );
                                } else if(useMinimumDistanceOnCurve) {
                                    segments = System.Convert.ToInt32( System.Math.Ceiling( arc.ApproximateLength / distanceOnCurve ) );
                                } else if(useSegments) {
                                    segments = Segments;
                                }

                                // Uses normalized parameters 0, 1/n up to 1, so n pieces give n +
                                // 1 points including both ends.
                                for(var j = 0; j <= segments; j++) {
                                    var evaluation = j / (double) segments;
                                    var point = arc.Evaluate( evaluation, true );
                                    createAndAddPoint( units, ocTree, ref counter, point, delta, transformation );
                                }
                            }
                        } else if(curve is Ellipse ellipse && ( Ellipses || MidpointsEllipses )) {
                            // Center and evenly spaced points follow the same rules as for arcs.
                            if(MidpointsEllipses) {
                                createAndAddPoint( units, ocTree, ref counter, ellipse.Center, delta, transformation );
                            }
                            if(Ellipses) {
                                var segments = 1;
                                if(useMinimumDistanceOnCurve && useSegments) {
                                    segments = System.Math.Max( Segments,
                                                                  System.Convert.ToInt32( System.Math.Ceiling( ellipse.ApproximateLength /
                                                                                                 distanceOnCurve ) ) );
                                } else if(useMinimumDistanceOnCurve) {
                                    segments = System.Convert
                                                     .ToInt32( System.Math.Ceiling( ellipse.ApproximateLength / distanceOnCurve ) );
                                } else if(useSegments) {
                                    segments = Segments;
                                }

                                for(var j = 0; j <= segments; j++) {
                                    var evaluation = j / (double) segments;
                                    var point = ellipse.Evaluate( evaluation, true );
                                    createAndAddPoint( units, ocTree, ref counter, point, delta, transformation );
                                }

                            }
                        } else if(curve is NurbSpline spline && NurbSplines) {
                            // NURBS splines give their control points, which need not lie on the
                            // curve, rather than points evaluated along it.
                            foreach(var cp in spline.CtrlPoints) {
                                createAndAddPoint( units, ocTree, ref counter, cp, delta, transformation );
                            }
                        } else if(curve is HermiteSpline hermite && HermiteSplines) {
                            {
                                // Hermite splines are split by the same piece-count rules as arcs,
                                // with no center point.
                                var segments = 1;
                                if(useMinimumDistanceOnCurve && useSegments) {
                                    segments = System.Math.Max( Segments,
                                                                  System.Convert.ToInt32( System.Math.Ceiling( hermite.ApproximateLength /
                                                                                                 distanceOnCurve ) ) );
                                } else if(useMinimumDistanceOnCurve) {
                                    segments = System.Convert.ToInt32( System.Math.Ceiling( hermite.ApproximateLength / distanceOnCurve ) );
                                } else if(useSegments) {
                                    segments = Segments;
                                }

                                for(var j = 0; j <= segments; j++) {
                                    var evaluation = j / (double) segments;
                                    var point = hermite.Evaluate( evaluation, true );
                                    createAndAddPoint( units, ocTree, ref counter, point, delta, transformation );
                                }
                            }
                        }
                    }
                }
                // The edge's curve goes back on the stack so the curve flags above decide on a
                // later pop what it gives.
                if(item is Edge edge) {
                    var edgeCurve = edge.AsCurve();
                    stack.Push( edgeCurve );
                }
                // Face midpoints are only computed for planar faces; the edge handling further
                // down applies to any face.
                if(item is Face face) {
                    var planarFace = face as PlanarFace;
                    // For midpoints, All still needs a horizontal face whose normal points up or
                    // down; TopFace and BottomFace each accept one direction.
                    if(MidpointsFaces && planarFace != null) {
                        if(FaceOptions == FaceOptions.All && (pointingUp( planarFace.FaceNormal ) || pointingDown( planarFace.FaceNormal )) ||
                            FaceOptions == FaceOptions.TopFace && pointingUp( planarFace.FaceNormal ) ||
                            FaceOptions == FaceOptions.BottomFace && pointingDown( planarFace.FaceNormal )) {
                            // The triangle centroids are averaged without area weights; for a unit
                            // square split into two triangles, (2/3, 1/3) and (1/3, 2/3) average
                            // to (0.5, 0.5).
                            var mesh = face.Triangulate();
                            var points = new List<XYZ>( mesh.NumTriangles );
                            for(var j = 0; j < mesh.NumTriangles; j++) {
                                var triangle = mesh.get_Triangle( j );
                                var v1 = triangle.get_Vertex( 0 );
                                var v2 = triangle.get_Vertex( 1 );
                                var v3 = triangle.get_Vertex( 2 );
                                points.Add( new XYZ( ( v1.X + v2.X + v3.X ) / 3.0, ( v1.Y + v2.Y + v3.Y ) / 3.0,
                                                     ( v1.Z + v2.Z + v3.Z ) / 3.0 ) );
                            }
                            var centroid = new XYZ( points.Select( s => s.X ).Sum() / points.Count(), points.Select( s => s.Y ).Sum() / points.Count(),
                                                    points.Select( s => s.Z ).Sum() / points.Count() );
                            // Runs only when every edge of every loop is an arc, as with a
                            // circular face.
                            if(!face.EdgeLoops.Cast<EdgeArray>()
                                     .SelectMany( ea => ea.Cast<Edge>(), ( ea, e ) => new { ea, e } )
                                     .Select( c => new { c, curve = c.e.AsCurve() } )
                                     .Where( c => !( c.curve is Arc ) )
                                     .Select( c => c.c.e ).Any()
                               ) {
                                // Per-axis tolerance for deciding whether two arc centers are the
                                // same point.
                                var epsilon = 0.0033333333333333335;
                                XYZ center = null;
                                var more = false;
                                // The inner break only leaves the current loop, so the more flag
                                // is checked again to stop the outer loop.
                                foreach(EdgeArray ea in face.EdgeLoops) {
                                    foreach(Edge e in ea) {
                                        var edgeCurve = e.AsCurve();
                                        if(edgeCurve is Arc arc) {
                                            var c = arc.Center;
                                            if(center != null && ( System.Math.Abs( c.X - center.X ) > epsilon ||
                                                System.Math.Abs( c.Y - center.Y ) > epsilon || System.Math.Abs( c.Z - center.Z ) > epsilon )) {
                                                more = true;
                                                break;
                                            }
                                            center = c;
                                        }
                                    }
                                    if(more) {
                                        break;
                                    }
                                }
                                // When every arc shares one center, that exact center replaces the
                                // triangulated average.
                                if(!more) {
                                    centroid = center;
                                }
                            }
                            createAndAddPoint( units, ocTree, ref counter, centroid, delta, transformation );
                        }
                    }
                    // Edges are collected independently of MidpointsFaces. 'All' collects edges
                    // of every face, planar or not; the other options need a matching horizontal
                    // planar face.
                    if(FaceOptions == FaceOptions.All ||
                        FaceOptions == FaceOptions.TopFace && planarFace != null && pointingUp( planarFace.FaceNormal ) ||
                        FaceOptions == FaceOptions.BottomFace && planarFace != null && pointingDown( planarFace.FaceNormal )
                    ) {
                        // Each edge is pushed so that it becomes a curve and then points under the
                        // curve flags.
                        foreach(EdgeArray ea in face.EdgeLoops) {
                            foreach(Edge loopEdge in ea) {
                                stack.Push( loopEdge );
                            }
                        }
                    }
                }
                // The top-level result of get_Geometry is a GeometryElement, so without Elements
                // nothing from an element's geometry is expanded; only location curves and points
                // still count.
                if(item is GeometryElement geoEle && Elements) {
                    foreach(var geo in geoEle) {
                        stack.Push( geo );
                    }
                }
                // Instance geometry is pushed as a GeometryElement, so it is only expanded further
                // when Elements is also set.
                if(item is GeometryInstance geoInst && Instances) {
                    var geo = geoInst.GetInstanceGeometry();
                    stack.Push( geo );
                }
                // Every mesh vertex is offered, and coincident vertices collapse in the tree.
                if(item is Mesh mesh_ && Meshes) {
                    foreach(var vertex in mesh_.Vertices) {
                        createAndAddPoint( units, ocTree, ref counter, vertex, delta, transformation );
                    }
                }
                // Point geometry objects give their coordinate directly.
                if(item is Autodesk.Revit.DB.Point point_ && DoPoints) {
                    var coord = point_.Coord;
                    createAndAddPoint( units, ocTree, ref counter, coord, delta, transformation );
                }
                // Every polyline coordinate is offered as a point.
                if(item is PolyLine polyLine && Polylines) {
                    foreach(var xyz in polyLine.GetCoordinates()) {
                        createAndAddPoint( units, ocTree, ref counter, xyz, delta, transformation );
                    }
                }
                // Profile curves go back on the stack and follow the curve flags.
                if(item is Profile profile && Profiles) {
                    foreach(var profileItem in profile.Curves) {
                        stack.Push( profileItem );
                    }
                }
                // Solid faces go back on the stack, where the face options and MidpointsFaces
                // decide what they give.
                if(item is Solid solid && Solids) {
                    foreach(Face solidItem in solid.Faces) {
                        stack.Push( solidItem );
                    }
                }
            }
        }
    }
}
