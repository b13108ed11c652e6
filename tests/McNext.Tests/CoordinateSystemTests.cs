using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.DefineCoordinateSystem;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.Shared;
using Xunit;

namespace McNext.Tests
{
    /// <summary>
    /// The define-coordinate-system command shows a WPF dialog, so Mono runs its model and the
    /// argument it rests on, not the command.
    /// </summary>
    public class CoordinateSystemTests
    {
        [Theory]
        [InlineData(0, 10, 0)]
        [InlineData(10, 10, 50)]
        [InlineData(10, 0, 100)]
        [InlineData(0, -10, 200)]
        [InlineData(-10, 0, 300)]
        [InlineData(-10, 10, 350)]
        public void The_argument_is_counted_clockwise_from_north_in_gon(double dx, double dy, double gon)
        {
            Assert.Equal(gon, ArgumentCalculator.CalculateArgument(5, 5, 5 + dx, 5 + dy), 9);
        }

        [Fact]
        public void The_model_gives_both_angles_in_gon_and_allows_submit_once_both_points_are_picked()
        {
            var model = new DefineCoordinateSystemModel
            {
                ExistingNames = new[] { "Internal" },
                DisplayUnitOfLength = UnitKind.Meters,
                NewName = "Site",
                NewBx = 10,
                NewBy = 10,
                OldBx = -10,
            };

            Assert.Equal(0, model.NewAngle);
            Assert.False(model.AllowSubmit);

            model.PointA = XYZ.Zero;
            model.PointB = new XYZ(1, 0, 0);

            Assert.Equal(50, model.NewAngle, 9);
            Assert.Equal(300, model.OldAngle, 9);
            Assert.True(model.AllowSubmit);

            model.NewName = "Internal";
            Assert.False(model.AllowSubmit);
        }
    }
}
