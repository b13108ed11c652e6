/*
 * Adds geometry extraction settings to the wizard model. There are switches for source kinds
 * (elements, instances, solids, meshes, profiles) and curve kinds (lines, arcs, ellipses,
 * polylines, Hermite and NURBS splines). There are switches for point kinds too: plain points,
 * center points, center lines and midpoints of arcs, ellipses and faces, plus filters on faces and
 * center lines. Curves are divided by a segment count or by a distance, selected by UseSegments
 * and UseMinimumDistanceOnCurve. ExtractPoints is the single method.
 */
namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface IGeometryOptions : IWizardModel
    {
        bool Arcs { get; set; }

        CenterLineOptions CenterLineOptions { get; set; }

        bool CenterLines { get; set; }

        bool CenterPoints { get; set; }

        double DistanceOnCurve { get; set; }

        bool DoPoints { get; set; }

        bool Elements { get; set; }

        bool Ellipses { get; set; }

        FaceOptions FaceOptions { get; set; }

        bool HermiteSplines { get; set; }

        bool Instances { get; set; }

        bool Lines { get; set; }

        bool Meshes { get; set; }

        bool MidpointsArcs { get; set; }

        bool MidpointsEllipses { get; set; }

        bool MidpointsFaces { get; set; }

        bool NurbSplines { get; set; }

        bool Polylines { get; set; }

        bool Profiles { get; set; }

        int Segments { get; set; }

        bool Solids { get; set; }

        bool UseMinimumDistanceOnCurve { get; set; }

        bool UseSegments { get; set; }

        void ExtractPoints();
    }
}
