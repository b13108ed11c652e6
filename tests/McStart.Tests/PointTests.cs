using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McStart.RevitPlugin;
using Dratezo.McStart.RevitPlugin.Export;
using Dratezo.McStart.RevitPlugin.Import;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;
using Xunit;
using Point = Dratezo.Shared.Points.Point;

namespace McStart.Tests
{
    /// <summary>
    /// Insert points, the live-folder import and the export all take the RevitApplication (Mono
    /// cannot build it), and the import reads the live folder from the ini file (kernel32). These
    /// run the point rules those jobs rest on, through McStart's command classes where the rule is
    /// theirs.
    /// </summary>
    public class PointTests
    {
        private class LiveFolderImport : ImportFromFileCommand
        {
            public IEnumerable<PointGroup> Read(string file, Application application, SettingModelBase settings) =>
                ReadFileToPoints(file, application, settings, Transform.Identity);
        }

        private class PointsExport : ExportToFileCommand
        {
            public Result Write(Document document, IEnumerable<PointGroup> groups, string file, SettingModelBase settings) =>
                ExportPointsToFile(document, groups, file, null, settings, deviations: false, RevitApplication.ApplicationId);
        }

        [Fact]
        public void PlacedInstanceTakesItsNumberAndSizeInFeet()
        {
            var host = new Host();
            FamilyInstance instance = host.Place(host.Design, new XYZ(1, 2, 0), string.Empty);

            var point = new Point(instance, UnitKind.Millimeters, Transform.Identity) { Number = "P5", PointSize = 100 };
            point.Update(Annotation.PointNumber, false, 3, 3);

            var parameters = instance.GetOrderedParameters().ToDictionary(x => x.Definition.Name);
            Assert.Equal("P5", parameters["Number"].AsString());
            Assert.Equal(100 / 304.8, parameters["Size"].AsDouble(), 9);
            Assert.Equal(string.Empty, parameters["Coordinates"].AsString());
            Assert.True(new XYZ(1, 2, 0).IsAlmostEqualTo(((LocationPoint)instance.Location).Point));
        }

        [Fact]
        public void LiveFolderFileMovesExistingPointsAndAddsNewOnes()
        {
            var host = new Host();
            var settings = new TestSettings(host.Document);
            FamilyInstance existing = host.Place(host.Design, XYZ.Zero, "1");
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[Design Point]\n1\t0.3048\t0\t0\n2\t0\t0.6096\t0\tkerb\n");

            PointGroup read = new LiveFolderImport().Read(file, host.Application, settings).Single();
            File.Delete(file);
            using (var transaction = new Transaction(host.Document, "Update Project"))
            {
                transaction.Start();
                Point moved = new Point(existing, (UnitKind)settings.UnitType, Transform.Identity) { X = read.Points["1"].X };
                moved.Update(Annotation.PointNumber, false, 3, 3);
                Point added = read.Points["2"];
                added.GroupName = read.Name;
                added.PointSize = settings.PointSize;
                added.AddToDocument(host.Document, host.Design, Annotation.PointNumber, null, false, 3, 3);
                transaction.Commit();
            }

            Assert.Equal(304.8, read.Points["1"].X, 9);
            Assert.True(new XYZ(1, 0, 0).IsAlmostEqualTo(((LocationPoint)existing.Location).Point));
            FamilyInstance newInstance = read.Points["2"].Instance;
            Assert.True(new XYZ(0, 2, 0).IsAlmostEqualTo(((LocationPoint)newInstance.Location).Point));
            Assert.Equal("2", newInstance.GetOrderedParameters()[0].AsString());
            Assert.Equal("kerb", newInstance.GetOrderedParameters()[1].AsString());
        }

        [Fact]
        public void ExportWritesUnitsThenGroupsAndPointsInOrder()
        {
            var host = new Host();
            var settings = new TestSettings(host.Document);
            var design = new PointGroup(RevitApplication.DesignPointSymbolName, 1);
            foreach (string line in new[] { "2\t3.5\t4\t0\tb", "1\t1.5\t2\t0\ta" })
            {
                var point = new Point(line, UnitKind.Millimeters, false, Transform.Identity);
                design.Points.Add(point.Number, point);
            }

            string file = Path.GetTempFileName();
            Result result = new PointsExport().Write(host.Document, new[] { new PointGroup(RevitApplication.MeasurementPointSymbolName, 1), design }, file, settings);
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);

            Assert.Equal(Result.Succeeded, result);
            Assert.Equal(new[] { "[Units]", "units=0", "[Design Point]", "1\t1.5\t2\t0\ta", "2\t3.5\t4\t0\tb", "[Measurement Point]" }, lines);
        }
    }
}
