/*
 * Box corners, numbered clockwise from TopLeft and starting at 1 rather than 0.
 */
namespace Dratezo.Shared.Points
{
	public enum Corner
	{
		TopLeft = 1,
		TopRight,
		BottomRight,
		BottomLeft,
	}
}
