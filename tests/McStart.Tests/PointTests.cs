using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Dratezo.McStart.RevitPlugin.Import;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;
using Xunit;
using Point = Dratezo.Shared.Points.Point;

namespace McStart.Tests
{
    /// <summary>
    /// The live-folder import takes the RevitApplication (Mono cannot build it) and reads the live
    /// folder from the ini file (kernel32). This reads mcsImport.txt through McStart's import
    /// command, in the unit of a metric (millimetre) project, as the import places the points.
    /// </summary>
    public class PointTests
    {
        private class LiveFolderImport : ImportFromFileCommand
        {
            public IEnumerable<PointGroup> Read(string file, Application application, SettingModelBase settings) =>
                ReadFileToPoints(file, application, settings, Transform.Identity);
        }

        [Fact]
        public void LiveFolderFileIsReadInTheDocumentUnitAndPlacedInFeet()
        {
            var host = new Host();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[Design Point]\n1\t1\t2\t0.5\tkerb\n");

            PointGroup read = new LiveFolderImport().Read(file, host.Application, new TestSettings(host.Document)).Single();
            File.Delete(file);

            Point point = read.Points["1"];
            Assert.Equal(new[] { 1000.0, 2000.0, 500.0 }, new[] { point.X, point.Y, point.Z });
            Assert.True(new XYZ(1000 / 304.8, 2000 / 304.8, 500 / 304.8).IsAlmostEqualTo(point.Location));
        }
    }
}
