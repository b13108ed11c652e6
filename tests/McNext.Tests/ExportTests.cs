using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin;
using Dratezo.McNext.RevitPlugin.Export;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Export;
using Dratezo.Shared.Points;
using Xunit;
using Point = Dratezo.Shared.Points.Point;

namespace McNext.Tests
{
    /// <summary>
    /// The export commands take the RevitApplication (Mono cannot build it) and the settings command
    /// shows a WPF window: this runs what they share, the export settings stored on the project
    /// information under McNext's id and read back by McNext's points export.
    /// </summary>
    public class ExportTests
    {
        private class PointsExport : ExportToFileCommand
        {
            public Result Write(Document document, IEnumerable<PointGroup> groups, string file) =>
                ExportPointsToFile(document, groups, file, null, new SettingModel(document, null), false, RevitApplication.ApplicationId);
        }

        [Fact]
        public void Stored_export_settings_leave_out_ignored_groups_and_give_internal_coordinates()
        {
            var document = new Document(new Application());
            new ExportSettingsSchemaStore(document, RevitApplication.ApplicationId).Store(new ExportSettingsModel
            {
                IgnoredGroups = { "Measurement" },
                CoordinateSystem = ExportCoordinateSystem.UseInternalCoordinatesAsOrigin
            });

            ExportSettingsModel stored = new ExportSettingsSchemaStore(document, RevitApplication.ApplicationId).Retrieve();
            Assert.Equal(new[] { "Measurement" }, stored.IgnoredGroups);
            Assert.Equal(ExportCoordinateSystem.UseInternalCoordinatesAsOrigin, stored.CoordinateSystem);

            // The survey point lies 100 ft east of the internal origin; the export leaves it out and
            // writes meters, whatever the document unit (millimeters here, unit code 0).
            Transform survey = Transform.CreateTranslation(new XYZ(100, 0, 0));
            var design = new PointGroup("Design", 1);
            design.Points.Add("1", new Point(new XYZ(10, 20, 0), UnitKind.Meters, survey) { Number = "1" });
            var measurement = new PointGroup("Measurement", 1);
            measurement.Points.Add("2", new Point(new XYZ(30, 0, 0), UnitKind.Meters, survey) { Number = "2" });
            string file = Path.GetTempFileName();
            Result result = new PointsExport().Write(document, new[] { measurement, design }, file);
            string[] lines = File.ReadAllLines(file, Encoding.Unicode);
            File.Delete(file);

            Assert.Equal(Result.Succeeded, result);
            Assert.Equal(new[] { "[Units]", "units=0", "[Design]" }, lines.Take(3));
            Assert.Equal(4, lines.Length);
            string[] fields = lines[3].Split('\t');
            Assert.Equal("1", fields[0]);
            Assert.Equal(3.048, double.Parse(fields[1], CultureInfo.InvariantCulture), 9);
            Assert.Equal(6.096, double.Parse(fields[2], CultureInfo.InvariantCulture), 9);
        }
    }
}
