/*
 * Feeds tab-separated deviation text through ImportDeviationsModel and checks what it keeps. The
 * header keys set the unit, 2D or 3D comparison, and whether points within tolerance are imported.
 * Each line then becomes a Deviation with its number, rotation, shift text, location in model
 * units, and an octant from the signs of dX, dY and dZ. The text is read from memory, so no file
 * is needed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Deviations;
using Dratezo.Shared;
using Xunit;

namespace McNext.Tests
{
    /// <summary>
    /// The deviation commands take the RevitApplication, which Mono cannot build: this runs the
    /// import's parser (007's ImportDeviationsModel with the Deviation line) and the rules of
    /// tolerance and octant they rest on.
    /// </summary>
    public class DeviationTests
    {
        /// <summary>
        /// The model must read all the text in its constructor, because the reader is disposed as
        /// soon as the constructor returns.
        /// </summary>
        private static ImportDeviationsModel Read(string text)
        {
            using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))))
            {
                return new ImportDeviationsModel(reader, null, null, null, Transform.Identity);
            }
        }

        private const string Lines =
            "[Deviations]\n" +
            "Number\tX\tY\tZ\tDescription\tRotation\tdX\tdY\tdZ\tAboveTolerance\n" +
            "1\t304.8\t0\t0\tWall\t90\t12\t-3\t-20\tYes\n" +
            "2\t0\t0\t0\tWall\t0\t1\t1\t1\tNo\n" +
            "3\t0\t0\t0\tFloor\t0\t-9\t4\t2\tYes\n";

        [Fact]
        public void Import_keeps_the_deviations_above_tolerance_in_the_files_units()
        {
            var model = Read("Unit=0\nComparison=3D\nToleranceXY=5\nImportAllComparisonPoints=No\n" + Lines);

            Assert.True(model.ThreeDComparison);
            Assert.Equal(new[] { "1", "3" }, model.Deviations.Select(x => x.Number));
            Deviation first = model.Deviations[0];
            Assert.Equal(Octant.BottomRightFront, first.Octant);
            Assert.Equal(90, first.Rotation);
            Assert.Equal("dX=12, dY=-3, dZ=-20", first.DeviationText);
            // 304.8 mm is one foot of the model.
            Assert.Equal(1.0, first.Location.X, 9);
            Assert.Equal(Octant.TopLeftBack, model.Deviations[1].Octant);
        }

        [Fact]
        public void Import_of_all_points_in_2D_keeps_those_below_tolerance_and_ignores_the_height()
        {
            var model = Read("Unit=3\nComparison=2D\nImportAllComparisonPoints=Yes\n" + Lines);

            // ImportAllComparisonPoints=Yes keeps all three lines, each with its own
            // AboveTolerance flag.
            Assert.Equal(new[] { true, false, true }, model.Deviations.Select(x => x.AboveTolerance));
            Assert.Equal(Octant.TopRightFront, model.Deviations[0].Octant);
            Assert.Equal("dX=12, dY=-3", model.Deviations[0].DeviationText);
        }

        [Fact]
        public void A_deviation_line_without_all_fields_is_a_format_error()
        {
            // Nine fields where the header has ten columns: the missing AboveTolerance field must
            // end in a FormatException.
            Assert.Throws<FormatException>(() => new Deviation("1\t0\t0\t0\tWall\t0\t1\t1\t1", UnitKind.Meters, Transform.Identity, true));
        }

        /// <summary>
        /// The sign of dX picks Left or Right, dY Front or Back, and dZ Bottom or Top. The eight
        /// rows cover every sign combination; zero shifts are not covered.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 1, Octant.TopRightBack)]
        [InlineData(-1, 1, 1, Octant.TopLeftBack)]
        [InlineData(-1, -1, 1, Octant.TopLeftFront)]
        [InlineData(1, -1, 1, Octant.TopRightFront)]
        [InlineData(1, 1, -1, Octant.BottomRightBack)]
        [InlineData(-1, 1, -1, Octant.BottomLeftBack)]
        [InlineData(-1, -1, -1, Octant.BottomLeftFront)]
        [InlineData(1, -1, -1, Octant.BottomRightFront)]
        public void The_octant_follows_the_signs_of_the_shift(double dx, double dy, double dz, Octant expected)
        {
            Assert.Equal(expected, Deviation.GetOctant(dx, dy, dz));
        }
    }
}
