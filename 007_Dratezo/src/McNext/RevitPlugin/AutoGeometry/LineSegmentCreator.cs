using Autodesk.Revit.DB;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

/// <summary>
/// Creates line segments based on the configuration. Adds these points to a set of points.
/// </summary>
public class LineSegmentCreator
{
    private readonly LineSegmentConfig _config;

    public LineSegmentCreator(LineSegmentConfig config)
    {
        _config = config;
    }


    /// <summary>
    /// This method determines the amount of segments to use when segmenting the curve. If a segmentation mode is selected which requires a max distance it will calculate the amount of segments based on that max distance.
    /// </summary>
    private int GetAmountOfSegments(Curve curve)
    {
        var result = _config.SegmentationMode switch
        {
            SegmentationMode.None => 1,
            SegmentationMode.ByAmount => ByAmount(),
            SegmentationMode.ByMaxLength => ByMaxLength(curve),
            SegmentationMode.BothByAmountAndMaxLength => ByAmountAndLength(curve),
            _ => 1
        };
        return result;
    }

    private int ByAmountAndLength(Curve curve)
    {
        var maxLength = _config.MaxSegmentLength;
        // Example: a 10 ft curve with max length 3 gives ceil(3.33) = 4; with AmountOfSegments 2
        // the result is max(2, 4) = 4.
        var amountBasedOnMaxLength = (int)Math.Ceiling(curve.Length / maxLength);
        return Math.Max(Math.Max(_config.AmountOfSegments, 1), amountBasedOnMaxLength);
    }

    private int ByMaxLength(Curve curve)
    {
        var maxLength = _config.MaxSegmentLength;
        return (int)Math.Ceiling(curve.Length / maxLength);
    }

    private int ByAmount()
    {
        return _config.AmountOfSegments;
    }

    private static bool IsVerticalLine(XYZ direction)
    {
        var normalizedDirection = direction.Normalize();
        // 0.995 is the cosine of about 5.7 degrees, so lines within that angle of the Z axis count
        // as vertical.
        var isVertical = normalizedDirection.Z is > 0.995 or < -0.995;
        // A zero-length direction never counts as vertical.
        if (normalizedDirection.IsZeroLength()) return false;
        return isVertical;
    }

    public void SegmentCurve(Curve curve, HashSet<Vec3d> pointSet)
    {
        // Normalized evaluation at 0 and 1 needs a bound curve; unbound curves add no points.
        if (!curve.IsBound) return;
        // If the line is vertical, and we don't want to segment vertical lines, we add only its endpoints
        if (!_config.SegmentVerticalLines)
        {
            if (curve is Line line && IsVerticalLine(line.Direction))
            {
                pointSet.Add(Vec3d.FromXyz(curve.Evaluate(0, true)));
                pointSet.Add(Vec3d.FromXyz(curve.Evaluate(1, true)));
                return;
            }
        }
        
        var amountOfSegments = GetAmountOfSegments(curve);
        // Start point
        pointSet.Add(Vec3d.FromXyz(curve.Evaluate(0, true)));
        // Interior points sit at i/n of the normalized parameter. Example: n = 4 adds 0.25, 0.5
        // and 0.75 between the endpoints, five points in all.
        for (var i = 1; i < amountOfSegments; i++)
        {
            var t = (double)i / amountOfSegments;
            // The set keeps one copy of points that are equal under Vec3d equality, such as
            // endpoints shared by adjacent curves.
            pointSet.Add(Vec3d.FromXyz(curve.Evaluate(t, true)));
        }
        // End point
        pointSet.Add(Vec3d.FromXyz(curve.Evaluate(1, true)));
    }
}
