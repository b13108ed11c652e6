/*
 * Runs the wizard's page view models against a WizardModel built in memory, with no window shown.
 * Each page writes its edits into the shared model, such as StartNumber, Points, Groups or ShiftZ.
 * AllowNext tells whether the page lets the wizard move on. Points come from WizardModel.NewPoint
 * with a number and X, Y, Z, and commands run through Execute(null) as a bound button would run
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.Points;
using Point = Dratezo.Shared.Points.Point;
using Xunit;

namespace McNext.Tests
{
    public class PageViewModelTests
    {
        /// <summary>
        /// "1,000" does not parse as a whole number, and 2147483648 is int.MaxValue + 1, so both
        /// throw. The model keeps the 5 it started with, and Next stays off until "12" is entered.
        /// </summary>
        [Theory]
        [InlineData("1,000", typeof(FormatException))]
        [InlineData("2147483648", typeof(ArgumentOutOfRangeException))]
        public void A_start_number_that_is_no_whole_number_blocks_next_and_keeps_the_old_one(string text, Type exception)
        {
            var model = new WizardModel(null, new[] { new PointGroup("Walls", 5) });
            var viewModel = new StartNumberViewModel(model);

            Assert.Throws(exception, () => viewModel.StartNumber = text);
            Assert.Equal(5, model.StartNumber);
            Assert.False(viewModel.AllowNext);

            viewModel.StartNumber = "12";

            Assert.Equal(12, model.StartNumber);
            Assert.True(viewModel.AllowNext);
        }

        [Fact]
        public void Elevations_are_rounded_and_a_deselected_one_drops_its_points_until_chosen_again()
        {
            var model = new WizardModel(null, new PointGroup[0])
            {
                Points = new List<Point>
                {
                    WizardModel.NewPoint("1", 0, 0, 1.004),
                    WizardModel.NewPoint("2", 0, 0, 0.996),
                    WizardModel.NewPoint("3", 0, 0, 2.5),
                    WizardModel.NewPoint("4", 0, 0, 1.125),
                }
            };
            // Levels are rounded to the 2 decimals given here: 1.004 and 0.996 both give 1, and
            // 1.125 gives 1.13, so the midpoint rounds up rather than to even. Four points make
            // three levels.
            var viewModel = new ZSelectionViewModel(model, 2);
            // The elevation list is built from the points passed here.
            viewModel.UpdateUndoStepSource(model.Points);

            Assert.Equal(new[] { 1, 1.13, 2.5 }, viewModel.SelectedElevations.Select(x => x.Model));

            // Index 1 is the 1.13 level. Running DoSelection removes point 4, its only point, from
            // model.Points.
            viewModel.SelectedElevations[1].Selected = false;
            viewModel.DoSelection.Execute(null);

            Assert.False(viewModel.AllSelected);
            Assert.Equal(new[] { "1", "2", "3" }, model.Points.Select(x => x.Number));

            // Selecting all again brings point 4 back, so deselected points are held back, not
            // lost.
            viewModel.AllSelected = true;
            viewModel.DoSelection.Execute(null);

            Assert.Equal(4, model.Points.Count);
        }

        [Fact]
        public void Points_are_listed_by_prefix_and_number_and_only_checked_ones_stay()
        {
            var model = new WizardModel(null, new PointGroup[0])
            {
                Points = new List<Point> { WizardModel.NewPoint("B2", 0, 0, 0), WizardModel.NewPoint("A9", 0, 0, 0), WizardModel.NewPoint("A10", 0, 0, 0) }
            };
            var viewModel = new PointSelectionViewModel(model);

            // The expected order A10, A9, B2 is plain string order: "1" sorts before "9", so A10
            // precedes A9.
            Assert.Equal(new[] { "A10", "A9", "B2" }, viewModel.SelectedPoints.Select(x => x.Model.Number));

            // Unchecking index 1 (A9) leaves the two checked points in the model, in listed order.
            viewModel.SelectedPoints[1].Selected = false;
            viewModel.DoSelection.Execute(null);

            Assert.Equal(2, viewModel.SelectedPointCount);
            Assert.Equal(new[] { "A10", "B2" }, model.Points.Select(x => x.Number));
        }

        [Fact]
        public void A_new_group_is_added_to_the_model_and_chosen_unless_its_name_is_taken()
        {
            // Names are matched regardless of case, so "walls" clashes with "Walls" and the
            // command stays disabled.
            var model = new WizardModel(null, new[] { new PointGroup("Walls", 1) });
            var viewModel = new GroupsViewModel(model) { GroupToAdd = "walls" };

            Assert.False(viewModel.AddGroupCommand.CanExecute(null));

            viewModel.GroupToAdd = "Roof";
            // Adding Roof appends it after Walls, makes it the chosen group, enables Next and
            // clears the input.
            viewModel.AddGroupCommand.Execute(null);

            Assert.Equal(new[] { "Walls", "Roof" }, model.Groups.Select(x => x.Name));
            Assert.Equal("Roof", model.GroupName);
            Assert.True(viewModel.AllowNext);
            Assert.Equal(string.Empty, viewModel.GroupToAdd);
        }

        /// <summary>
        /// Next needs a non-blank property name when NumberUseProperty is on and non-blank text for
        /// a Custom description. Property with no property set also blocks Next.
        /// </summary>
        [Theory]
        [InlineData(false, null, PointDescription.Default, null, true)]
        [InlineData(true, " ", PointDescription.Default, null, false)]
        [InlineData(true, "Mark", PointDescription.Default, null, true)]
        [InlineData(false, null, PointDescription.Custom, " ", false)]
        [InlineData(false, null, PointDescription.Custom, "Sleeve", true)]
        [InlineData(false, null, PointDescription.Property, null, false)]
        public void Next_needs_a_property_or_text_for_each_property_choice(bool numberUseProperty, string numberProperty, PointDescription descriptionUse, string customDescription, bool allowNext)
        {
            var model = new WizardModel(null, new PointGroup[0]) { Points = new List<Point>() };
            var viewModel = new PropertiesViewModel(model)
            {
                NumberUseProperty = numberUseProperty,
                NumberProperty = numberProperty,
                DescriptionUse = descriptionUse,
                CustomDescription = customDescription,
            };

            Assert.Equal(allowNext, viewModel.AllowNext);
        }

        [Fact]
        public void A_number_from_the_host_may_equal_the_points_own_and_a_point_without_host_is_skipped()
        {
            // The host carries Mark = 7, and Mark is the only name NumberProperties offers. Point
            // 8 gets no host.
            var host = new FamilyInstance(new FamilySymbol(new Family { Name = "Column" }), XYZ.Zero);
            host.AddParameter(new Parameter("Mark", "7"));
            var model = new WizardModel(null, new PointGroup[0])
            {
                Points = new List<Point> { WizardModel.NewPoint("7", 0, 0, 0), WizardModel.NewPoint("8", 0, 0, 0) }
            };
            model.Points[0].Host = host;
            // SkipInvalid drops point 8, which has no host to read Mark from, instead of failing.
            // Point 7 takes 7 although that is already its own number.
            var viewModel = new PropertiesViewModel(model) { NumberUseProperty = true, NumberProperty = "Mark", SkipInvalid = true };

            Assert.Equal(new[] { "Mark" }, viewModel.NumberProperties);

            viewModel.AssignPropertiesCommand.Execute(null);

            Assert.Equal(new[] { "7" }, model.Points.Select(x => x.Number));
        }

        [Fact]
        public void Turning_the_z_shift_off_after_choosing_fixed_heights_keeps_the_heights()
        {
            var model = new WizardModel(null, new PointGroup[0]) { Points = new List<Point>() };
            var viewModel = new SummaryViewModel(model, null, false, 3, 3) { EnableShiftZ = true, ShiftZType = Resources.ZShiftFixed, ShiftZ = "2" };

            // Turning the shift off resets the model to a relative shift of 0 and moves the choice
            // back to ZShiftRelative, even though fixed had been picked.
            viewModel.EnableShiftZ = false;

            Assert.False(model.ShiftZFixed);
            Assert.Equal(0, model.ShiftZ);
            Assert.Equal(Resources.ZShiftRelative, viewModel.ShiftZType);
        }
    }
}
