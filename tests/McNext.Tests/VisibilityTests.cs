/*
 * Builds a document with one floor-plan view and three point groups, each holding one instance of
 * its own type. It then puts them in three states: one instance hidden in the view, one tagged
 * there, one left alone. The groups go to the visibility view model, and the test checks the
 * Selected, TagVisible and HasTags flags each row opens with. It then checks that showing a label
 * selects its group, and that unselecting every group turns the tagged group's label off. AddGroup
 * builds each group the same way.
 */
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Deviations;
using Dratezo.McNext.RevitPlugin.Markers;
using Dratezo.McNext.RevitPlugin.Visibility;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Xunit;
using Point = Dratezo.Shared.Points.Point;

namespace McNext.Tests
{
    /// <summary>
    /// VisibilityCommand opens a WPF window, so it does not run under Mono; its view model, which
    /// reads the dialog's starting state from the view, does.
    /// </summary>
    public class VisibilityTests
    {
        [Fact]
        public void Dialog_opens_as_the_view_shows_and_tag_boxes_follow_the_labels()
        {
            var document = new Document(new Application());
            var view = new View(ViewType.FloorPlan);
            document.AddElement(view);
            var family = new Family { Name = "Point" };
            document.AddElement(family);
            PointGroup hidden = AddGroup(document, family, "Walls");
            PointGroup tagged = AddGroup(document, family, "Roof");
            PointGroup plain = AddGroup(document, family, "Floor");
            // Hides the Walls instance stored under number "1", so the Walls row is expected to
            // open unselected with no tags.
            view.HideElements(new[] { hidden.Points["1"].Instance.Id });
            // Tags the Roof instance in this view, which is what makes Roof open as (true, true,
            // true). Floor, shown but untagged, is expected as (true, false, false).
            IndependentTag.Create(document, view.Id, new Reference(tagged.Points["1"].Instance), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, XYZ.BasisY);

            // Empty deviation and marker group arrays leave the point groups as the only input
            // under test.
            var viewModel = new VisibilityViewModel(new[] { hidden, tagged, plain }, new DeviationGroup[0], new MarkerGroup[0], view);

            TagSelectedItemViewModel<PointGroup> walls = viewModel.PointGroups.Single(x => x.Description == "Walls");
            TagSelectedItemViewModel<PointGroup> roof = viewModel.PointGroups.Single(x => x.Description == "Roof");
            TagSelectedItemViewModel<PointGroup> floor = viewModel.PointGroups.Single(x => x.Description == "Floor");
            Assert.Equal((false, false, false), (walls.Selected, walls.TagVisible, walls.HasTags));
            Assert.Equal((true, true, true), (roof.Selected, roof.TagVisible, roof.HasTags));
            Assert.Equal((true, false, false), (floor.Selected, floor.TagVisible, floor.HasTags));

            // A shown label shows its group; hiding all groups hides their labels.
            walls.TagVisible = true;
            Assert.True(walls.Selected);
            // Runs with a null parameter; afterwards Roof's label, visible at the start, is
            // expected to be off.
            viewModel.UnselectAllPointGroupsCommand.Execute(null);
            Assert.False(roof.TagVisible);
        }

        /// <summary>
        /// Creates a type named after the group that carries the four parameters the point code
        /// reads. It places one instance at the origin, sets the first ordered parameter to "1",
        /// and adds the point to a new group under the same key "1".
        /// </summary>
        private static PointGroup AddGroup(Document document, Family family, string name)
        {
            var symbol = new FamilySymbol(family) { Name = name };
            symbol.AddParameter(new Parameter("Number", string.Empty));
            symbol.AddParameter(new Parameter("Point Description", string.Empty));
            symbol.AddParameter(new Parameter("Size", 0.0));
            symbol.AddParameter(new Parameter("Coordinates", string.Empty));
            document.AddElement(symbol);
            var instance = new FamilyInstance(symbol, XYZ.Zero);
            document.AddElement(instance);
            instance.GetOrderedParameters()[0].Set("1");
            var group = new PointGroup(name, 2);
            group.Points.Add("1", new Point(instance, UnitKind.Millimeters, Transform.Identity));
            return group;
        }
    }
}
