/*
 * Checks how SortOrderViewModel orders the wizard's points and renumbers them from the model's
 * StartNumber. Five points with known coordinates are sorted by each PointSortOrder, and the
 * resulting descriptions spell out the route.
 */
using System.Collections.Generic;
using System.Linq;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.Points;
using Xunit;

namespace McNext.Tests
{
    public class SortOrderTests
    {
        /// <summary>
        /// a to e in creation order. d is lowest; e's Z rounds to 0.00 with two decimals, so it
        /// ties with a, b and c and falls to the plan axes.
        /// </summary>
        private static WizardModel Model(PointSortOrder order) => new WizardModel(null, new PointGroup[0])
        {
            StartNumber = 7,
            SortOrder = order,
            Points = new List<Point>
            {
                Named("a", 1, 2, 0),
                Named("b", 1, 1, 0),
                Named("c", 2, 0, 0),
                Named("d", 5, 5, -1),
                Named("e", 0, 9, 0.004),
            }
        };

        /// <summary>
        /// NewPoint's first argument is the number, so each point's number starts equal to its
        /// description. This shows whether renumbering happened.
        /// </summary>
        private static Point Named(string description, double x, double y, double z)
        {
            var point = WizardModel.NewPoint(description, x, y, z);
            point.Description = description;
            return point;
        }

        /// <summary>
        /// In Zxy the tied points order by X then Y: e(0,9), b(1,1), a(1,2), c(2,0). The desc
        /// orders reverse an axis; for example, ZYdescXdesc gives e, a, b, c by falling Y.
        /// </summary>
        [Theory]
        [InlineData(PointSortOrder.Zxy, "debac")]
        [InlineData(PointSortOrder.Zyx, "dcbae")]
        [InlineData(PointSortOrder.ZXdescYdesc, "dcabe")]
        [InlineData(PointSortOrder.ZYdescXdesc, "deabc")]
        [InlineData(PointSortOrder.CreationOrder, "abcde")]
        public void Points_are_routed_and_numbered_on_from_the_start_number(PointSortOrder order, string route)
        {
            var model = Model(order);

            // With SortOption.None the points are renumbered from 7 in their new order, even for
            // CreationOrder.
            new SortOrderViewModel(model, 2, 2, SortOption.None, null).SortCommand.Execute(null);

            Assert.Equal(route, string.Concat(model.Points.Select(x => x.Description)));
            Assert.Equal(new[] { "7", "8", "9", "10", "11" }, model.Points.Select(x => x.Number));
        }

        [Fact]
        public void Creation_order_on_a_grid_keeps_points_and_numbers()
        {
            var model = Model(PointSortOrder.CreationOrder);

            // With UseGrid and CreationOrder, neither the order nor the numbers change, so the
            // numbers are still a to e.
            new SortOrderViewModel(model, 2, 2, SortOption.UseGrid, null).SortCommand.Execute(null);

            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, model.Points.Select(x => x.Number));
        }
    }
}
