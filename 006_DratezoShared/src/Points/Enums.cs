/*
 * Enumerations that choose point labels, a corner and a point ordering.
 */
namespace Dratezo.Shared.Points
{
    /// <summary>
    /// Lists every single label part and every pair and triple of point number, description, height
    /// and coordinates; no member combines all four.
    /// </summary>
    public enum Annotation
    {
        None,
        PointNumber,
        Description,
        Height,
        Coordinates,
        PointNumberDescription,
        PointNumberHeight,
        PointNumberCoordinates,
        DescriptionHeight,
        DescriptionCoordinates,
        HeightCoordinates,
        PointNumberDescriptionHeight,
        PointNumberDescriptionCoordinates,
        PointNumberHeightCoordinates,
        DescriptionHeightCoordinates
    }

    /// <summary>
    /// Corners are numbered 1 to 4 clockwise from top left, so no member has the default value 0.
    /// </summary>
    public enum Corner
    {
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4
    }

    public enum PointSortOrder
    {
        CreationOrder,
        Zxy,
        Zyx,
        ZXdescYdesc,
        ZYdescXdesc 
    }
}
