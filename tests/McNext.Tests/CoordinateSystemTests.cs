/*
 * Runs DefineCoordinateSystemModel directly: it checks the gon angles the model reports once both
 * picked points are set, when it allows submit, and how a meters-and-centimeters document is
 * shown.
 */
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.DefineCoordinateSystem;
using Dratezo.Shared;
using Xunit;

namespace McNext.Tests
{
    /// <summary>
    /// The define-coordinate-system command shows a WPF dialog, so Mono runs its model, not the
    /// command.
    /// </summary>
    public class CoordinateSystemTests
    {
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

            // Before any point is picked, the test expects an angle of 0 and no submit.
            Assert.Equal(0, model.NewAngle);
            Assert.False(model.AllowSubmit);

            model.PointA = XYZ.Zero;
            model.PointB = new XYZ(1, 0, 0);

            // With 400 gon to a full turn, 50 is an eighth of a turn and 300 is three quarters;
            // both are compared to nine decimals.
            Assert.Equal(50, model.NewAngle, 9);
            Assert.Equal(300, model.OldAngle, 9);
            Assert.True(model.AllowSubmit);

            // A name already in ExistingNames blocks submit again, even with both points set.
            model.NewName = "Internal";
            Assert.False(model.AllowSubmit);
        }

        [Fact]
        public void A_meters_and_centimeters_document_shows_its_coordinates_in_meters()
        {
            var model = new DefineCoordinateSystemModel { ExistingNames = new string[0], DisplayUnitOfLength = UnitKind.MetersCentimeters };

            // A scale factor of 1 shows the model treats meters-and-centimeters as plain meters,
            // labelled "m".
            Assert.Equal(1, UnitKind.GetScaleFactor(model.DisplayUnitOfLength, UnitKind.Meters));
            Assert.Equal("m", model.DisplayUnitOfLengthString);
        }
    }
}
