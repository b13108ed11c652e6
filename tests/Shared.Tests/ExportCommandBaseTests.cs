/*
 * Drives ExportCommandBase.ExportPointsToFile through a small subclass and reads the file back as
 * UTF-16. The file starts with a [Units] section whose code follows the document's length unit.
 * Each group follows as a [name] section in name order, with its points in number order. Numbers
 * are written with '.' even under a German culture, and a unit without a code makes the export
 * fail after the header. Each test gets a fresh temporary file, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.Shared;
using Dratezo.Shared.Export;
using Dratezo.Shared.Points;
using Point = Dratezo.Shared.Points.Point;
using Xunit;

namespace Shared.Tests
{
    public class ExportCommandBaseTests : IDisposable
    {
        private readonly string _file = Path.GetTempFileName();

        public void Dispose() => File.Delete(_file);

        [Fact]
        public void ExportPointsToFile_writes_units_then_sorted_groups_and_points_in_invariant_culture()
        {
            var settings = new TestSettings(UnitKind.Meters);
            // Groups are given as B then A, and B's points as 2 then 1. The file is expected to
            // list A first and point 1 before 2, so both levels are sorted.
            var groups = new[] { Group("B", "2\t0.5\t0\t0", "1\t10.25\t-3.5\t0.125\tPole"), Group("A", "7\t1\t2\t3\tNail") };
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as the decimal separator, so "10.25" in the output shows
            // the writer ignores the thread culture. The finally block restores the culture even
            // if Export throws.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Result result;
            try
            {
                result = new Exporter().Export(settings, groups, _file);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(Result.Succeeded, result);
            // Point 2 has no description, yet its line is expected to end with a tab after Z.
            Assert.Equal(
                new[] { "[Units]", "units=3", "[A]", "7\t1\t2\t3\tNail", "[B]", "1\t10.25\t-3.5\t0.125\tPole", "2\t0.5\t0\t0\t" },
                File.ReadAllLines(_file, Encoding.Unicode));
            // Encoding.Unicode is little-endian UTF-16, whose two-byte byte-order mark must open
            // the file.
            Assert.Equal(Encoding.Unicode.GetPreamble(), File.ReadAllBytes(_file).Take(2));
        }

        [Theory]
        [InlineData("Millimeters", "units=0")]
        [InlineData("Centimeters", "units=1")]
        [InlineData("MetersCentimeters", "units=3")]
        [InlineData("FeetFractionalInches", "units=5")]
        [InlineData("FractionalInches", "units=6")]
        public void ExportPointsToFile_writes_the_unit_code_of_the_document_unit(string unit, string line)
        {
            new Exporter().Export(new TestSettings(UnitNames.ByName(unit)), new PointGroup[0], _file);

            Assert.Equal(new[] { "[Units]", line }, File.ReadAllLines(_file, Encoding.Unicode));
        }

        [Fact]
        public void ExportPointsToFile_fails_on_a_unit_without_code_and_keeps_only_the_header()
        {
            // UsSurveyFeet has no unit code: the export returns Failed and the file holds only the
            // [Units] line, with no groups.
            Result result = new Exporter().Export(new TestSettings(UnitKind.UsSurveyFeet), new[] { Group("A", "1\t0\t0\t0") }, _file);

            Assert.Equal(Result.Failed, result);
            Assert.Equal(new[] { "[Units]" }, File.ReadAllLines(_file, Encoding.Unicode));
        }

        private static PointGroup Group(string name, params string[] lines)
        {
            var group = new PointGroup(name, 1);
            foreach (string line in lines)
            {
                // Each line is parsed as metres in the same tab-separated layout the export
                // writes, and keyed by its parsed number.
                var point = new Point(line, UnitKind.Meters, false, Transform.Identity);
                group.Points.Add(point.Number, point);
            }

            return group;
        }

        private sealed class Exporter : ExportCommandBase
        {
            public Result Export(TestSettings settings, IEnumerable<PointGroup> groups, string file) =>
                ExportPointsToFile(settings.Document, groups, file, null, settings, false, Guid.NewGuid());
        }
    }
}
