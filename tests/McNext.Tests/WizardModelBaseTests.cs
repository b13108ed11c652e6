/*
 * Checks how WizardModelBase loads a source group, refuses bad input and remembers prefixes. Each
 * refused setter throws and leaves a message readable by property name through IDataErrorInfo, and
 * where checked also through Error. The prefix and rotation cases also check that the previous
 * value is kept, and that a later valid rotation clears the message.
 */
using System;
using System.ComponentModel;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.Shared.Points;
using Xunit;

namespace McNext.Tests
{
    public class WizardModelBaseTests
    {
        [Fact]
        public void A_source_group_is_loaded_and_listed_with_the_highest_start_number()
        {
            var source = new PointGroup("Walls", 1);
            source.Points.Add("7", WizardModel.NewPoint("7", 0, 0, 0));

            // The other groups start at 12 and 40. The highest, 40, becomes StartNumber and is
            // also the StartId listed for Walls, although Walls was built with 1.
            var model = new WizardModel(source, new[] { new PointGroup("Floor", 12), new PointGroup("Roof", 40) });

            Assert.Equal(40, model.StartNumber);
            Assert.Equal("Walls", model.GroupName);
            Assert.Single(model.Points);
            Assert.Contains(model.Groups, g => g.Name == "Walls" && g.StartId == 40);
        }

        [Theory]
        [InlineData("A1")]
        public void Other_prefixes_are_refused_and_reported(string prefix)
        {
            var model = new WizardModel(null, new PointGroup[0]);

            // "A1" is refused: the setter throws, Prefix stays null, and the message remains
            // afterwards.
            Assert.Throws<FormatException>(() => model.Prefix = prefix);

            Assert.Null(model.Prefix);
            Assert.NotEmpty(((IDataErrorInfo)model)["Prefix"]);
            Assert.NotEmpty(model.Error);
        }

        [Fact]
        public void Only_an_explicit_prefix_is_remembered_for_its_group()
        {
            var state = new WizardModelState();
            // Walls gets the explicit prefix "W", which the shared state is expected to record.
            var model = new WizardModel(null, new PointGroup[0], state) { GroupName = "Walls", Prefix = "W" };

            model.GroupName = "Roof";
            // Choosing "<Default>" for Roof is expected to store an empty string rather than that
            // text, so only "W" is remembered.
            model.Prefix = "<Default>";

            Assert.Equal("W", state.GetPrefixState("Walls"));
            Assert.Equal(string.Empty, state.GetPrefixState("Roof"));
        }

        [Theory]
        [InlineData(360)]
        public void Rotation_outside_one_turn_is_refused_until_a_valid_one_clears_it(double rotation)
        {
            var model = new WizardModel(null, new PointGroup[0]) { Rotation = 90 };

            // 360 is a full turn and is refused; Rotation keeps its earlier 90.
            Assert.Throws<ArgumentOutOfRangeException>(() => model.Rotation = rotation);
            Assert.Equal(90, model.Rotation);
            Assert.NotEmpty(((IDataErrorInfo)model)["Rotation"]);

            // A value just under one turn is accepted and clears both the per-property message and
            // Error.
            model.Rotation = 359.9;

            Assert.Empty(((IDataErrorInfo)model)["Rotation"]);
            Assert.Empty(model.Error);
        }

        [Fact]
        public void An_empty_group_name_no_points_and_a_size_of_zero_are_refused()
        {
            var model = new WizardModel(null, new PointGroup[0]);

            // Four setters, each expected to fail with its own exception type; afterwards all four
            // property names must carry a message.
            Assert.Throws<ArgumentNullException>(() => model.GroupName = "");
            Assert.Throws<ArgumentNullException>(() => model.Points = null);
            Assert.Throws<ArgumentOutOfRangeException>(() => model.PointSize = 0);
            Assert.Throws<ArgumentNullException>(() => model.Symbol = null);

            var errors = (IDataErrorInfo)model;
            Assert.All(new[] { "GroupName", "Points", "PointSize", "Symbol" }, name => Assert.NotEmpty(errors[name]));
        }
    }
}
