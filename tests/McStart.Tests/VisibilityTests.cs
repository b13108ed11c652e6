/*
 * Places one design point and one measurement point, hides the first and tags the second in a
 * floor-plan view, and wraps each in a one-point group named after its type. The test checks the
 * flags the visibility view model opens with, and that unselecting all groups turns the
 * measurement label off.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.McStart.RevitPlugin;
using Dratezo.McStart.RevitPlugin.Visibility;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Point = Dratezo.Shared.Points.Point;
using Xunit;

namespace McStart.Tests
{
    /// <summary>
    /// VisibilityCommand opens a WPF window, so it does not run under Mono; its view model does.
    /// </summary>
    public class VisibilityTests
    {
        [Fact]
        public void DialogOpensAsTheViewShowsAndDeselectingHidesTags()
        {
            var host = new Host();
            var view = new View(ViewType.FloorPlan);
            host.Document.AddElement(view);
            FamilyInstance hidden = host.Place(host.Design, XYZ.Zero, "1");
            FamilyInstance tagged = host.Place(host.Measurement, XYZ.BasisX, "1");
            IndependentTag.Create(host.Document, view.Id, new Reference(tagged), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, XYZ.BasisY);
            view.HideElements(new[] { hidden.Id });
            // Each group is named after its type, which is how its row is found again by
            // Description below.
            var groups = new[] { (hidden, host.Design), (tagged, host.Measurement) }.Select(pair =>
            {
                var group = new PointGroup(pair.Item2.Name, 1);
                group.Points.Add("1", new Point(pair.Item1, UnitKind.Millimeters, Transform.Identity));
                return group;
            });

            // ToList runs the lazy Select once, so the view model receives exactly these groups
            // rather than fresh ones on each enumeration.
            var viewModel = new VisibilityViewModel(groups.ToList(), view);

            var design = viewModel.PointGroups.Single(x => x.Description == RevitApplication.DesignPointSymbolName);
            var measurement = viewModel.PointGroups.Single(x => x.Description == RevitApplication.MeasurementPointSymbolName);
            // The hidden design point opens unselected with its label off; the tagged measurement
            // point opens with both on.
            Assert.False(design.Selected);
            Assert.False(design.TagVisible);
            Assert.True(measurement.Selected);
            Assert.True(measurement.TagVisible);

            viewModel.UnselectAllPointGroupsCommand.Execute(null);
            Assert.False(measurement.TagVisible);
        }
    }
}
