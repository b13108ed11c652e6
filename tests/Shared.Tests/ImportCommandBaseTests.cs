/*
 * Writes small point files to a temporary path and reads them through
 * ImportCommandBase.ReadFileToPoints, which the Importer subclass exposes. A section starts with
 * [name]. Each point line holds number, X, Y, Z and an optional description, separated by tabs and
 * given in metres. Values are converted to the document unit set in TestSettings. A repeated
 * section merges into the earlier group, blank lines are skipped, and UTF-16 text is read
 * correctly. A point before any header is refused, and so is a repeated number.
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
using Dratezo.Shared.Import;
using Dratezo.Shared.Points;
using Point = Dratezo.Shared.Points.Point;
using Dratezo.Shared.Settings;
using Xunit;

namespace Shared.Tests
{
    public class ImportCommandBaseTests : IDisposable
    {
        private readonly string _file = Path.GetTempFileName();

        public void Dispose() => File.Delete(_file);

        [Fact]
        public void ReadFileToPoints_reads_groups_and_points_in_meters_to_the_document_unit()
        {
            // Site A appears twice with a blank line between sections. Its later point joins the
            // first group, so only two groups result and Site A holds 1 and 2.
            File.WriteAllText(_file, "[Site A]\n1\t1.5\t2.25\t-0.5\tCorner\n\n[Site B]\nB7\t3.0\t4.0\t5.0\n[Site A]\n2\t0.001\t0.0\t0.0\tEdge\n");

            List<PointGroup> groups = Read(UnitKind.Millimeters);

            Assert.Equal(new[] { "Site A", "Site B" }, groups.Select(g => g.Name));
            Assert.Equal(new[] { "1", "2" }, groups[0].Points.Keys);
            Point first = groups[0].Points["1"];
            // In a millimetre document 1.5 m becomes 1500, 2.25 m becomes 2250 and -0.5 m becomes
            // -500.
            Assert.Equal(new[] { 1500.0, 2250.0, -500.0 }, new[] { first.X, first.Y, first.Z });
            Assert.Equal("Corner", first.Description);
            // 0.001 m becomes 1 mm, compared to nine places because the scaled value may not be
            // exact in floating point.
            Assert.Equal(1.0, groups[0].Points["2"].X, 9);
            // B7 has only four fields, so its description is null, not empty.
            Assert.Null(groups[1].Points["B7"].Description);
        }

        [Fact]
        public void ReadFileToPoints_reads_the_file_in_its_encoding()
        {
            // Written as UTF-16 with a byte-order mark; the umlauts and ß must come back intact.
            File.WriteAllText(_file, "[Größe]\nP1\t1.0\t2.0\t3.0\tÜberfahrt\n", Encoding.Unicode);

            PointGroup group = Read(UnitKind.Meters).Single();

            Assert.Equal("Größe", group.Name);
            Assert.Equal("Überfahrt", group.Points["P1"].Description);
        }

        [Fact]
        public void ReadFileToPoints_reads_each_coordinate_in_its_own_culture()
        {
            // One line mixes separators: 12.5 uses a point, 3,25 a comma.
            File.WriteAllText(_file, "[G]\n1\t100\t12.5\t3,25\n");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Point point;
            try
            {
                point = Read(UnitKind.Meters).Single().Points["1"];
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Under de-DE both 12.5 and 3,25 are expected to read as written, so neither separator
            // breaks the line.
            Assert.Equal(new[] { 100.0, 12.5, 3.25 }, new[] { point.X, point.Y, point.Z });
        }

        [Theory]
        [InlineData("1\t0.0\t0.0\t0.0\n[G]\n", typeof(FormatException), "Group header not found")]
        [InlineData("[G]\n1\t0.0\t0.0\t0.0\n1\t1.0\t1.0\t1.0\n", typeof(ArgumentException), null)]
        public void ReadFileToPoints_refuses_a_point_before_any_group_or_a_repeated_number(string content, Type error, string message)
        {
            File.WriteAllText(_file, content);

            Exception ex = Assert.Throws(error, () => Read(UnitKind.Meters));

            if (message != null)
            {
                Assert.Equal(message, ex.Message);
            }
        }

        private List<PointGroup> Read(UnitKind unit)
        {
            var settings = new TestSettings(unit);
            return new Importer().Read(_file, settings).ToList();
        }

        private sealed class Importer : ImportCommandBase
        {
            public IEnumerable<PointGroup> Read(string file, TestSettings settings) =>
                ReadFileToPoints(file, settings.Document.Application, settings, Transform.Identity);

            /// <summary>
            /// Only reading is exercised here, so the abstract import step just throws.
            /// </summary>
            public override Result ImportFromFile(Document document, IEnumerable<PointGroup> pointGroups, SettingModelBase settings, RevitApplicationBase revitApplication) =>
                throw new NotSupportedException();
        }
    }
}
