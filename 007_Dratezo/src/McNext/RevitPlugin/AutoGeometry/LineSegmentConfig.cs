namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

/// <summary>
/// Represents the configuration for line segmentation. This class is used within autoGeometry to how lines should be segmented.
/// </summary>
public class LineSegmentConfig
{
    /// <summary>
    /// With None a curve yields only its start and end points. An AmountOfSegments of 0 or 1 also
    /// gives just the endpoints.
    /// </summary>
    public SegmentationMode SegmentationMode { get; set; }

    /// <summary>
    /// The amount of segments to use when segmenting in <see cref="SegmentationMode.ByAmount"/> or <see cref="SegmentationMode.BothByAmountAndMaxLength"/> mode
    /// </summary>
    public int AmountOfSegments { get; set; }
    
    /// <summary>
    /// The maximum length of a segment when segmenting in <see cref="SegmentationMode.ByMaxLength"/> or <see cref="SegmentationMode.BothByAmountAndMaxLength"/> mode in feet.
    /// </summary>
    public double MaxSegmentLength { get; set; }
    
    /// <summary>
    /// Whether vertical lines should be segmented.
    /// </summary>
    public required bool SegmentVerticalLines { get; set; }
}
