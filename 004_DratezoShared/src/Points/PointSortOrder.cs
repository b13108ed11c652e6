/*
 * Point sort choices, where CreationOrder is the default value 0.
 */
namespace Dratezo.Shared.Points
{
	public enum PointSortOrder
	{
		CreationOrder,
		Zxy,
		Zyx,
		ZXdescYdesc,
		ZYdescXdesc,
	}
}
