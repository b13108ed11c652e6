/*
 * Chooses the export origin; the settings store saves it as its int value.
 */
namespace Dratezo.Shared.Export
{
	public enum ExportCoordinateSystem
	{
		UseSurveyPointAsOrigin,
		UseInternalCoordinatesAsOrigin,
	}
}
