/*
 * Export settings: ignored group names, which start as an empty list, and an origin that defaults
 * to UseSurveyPointAsOrigin.
 */
using System.Collections.Generic;

namespace Dratezo.Shared.Export
{
	public class ExportSettingsModel
	{
		public List<string> IgnoredGroups { get; set; } = new List<string>();

		public ExportCoordinateSystem CoordinateSystem { get; set; }
	}
}
