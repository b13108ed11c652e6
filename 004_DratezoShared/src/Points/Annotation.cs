/*
 * Annotation choices: none, one of point number, description, height or coordinates, or a
 * combination of two or three of them.
 */
namespace Dratezo.Shared.Points
{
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
		DescriptionHeightCoordinates,
	}
}
