/*
 * Fills an OcTree over a 30-foot cube with 27 points at the centres of 10-foot cells. It then
 * checks nearest-point lookup within a distance, that Contains needs a distance strictly below its
 * bound, that enumeration yields all points, and that a point outside the box is refused.
 */
using System;
using Autodesk.Revit.DB;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Point = Dratezo.Shared.Points.Point;
using Xunit;

namespace Shared.Tests
{
    public class OcTreeTests
    {
        private static OcTree GridTree()
        {
            // 27 points on a 3 x 3 x 3 grid of 10 ft: more than one leaf holds, so the tree splits.
            var tree = new OcTree(0, 30, 0, 30, 0, 30);
            for (int i = 0; i < 27; i++)
            {
                // i % 3, i / 3 % 3 and i / 9 pick the x, y and z cell. For example, i = 16 gives
                // (5 + 10, 5 + 20, 5 + 10) = (15, 25, 15).
                tree.Add(new Point(new XYZ(5 + 10 * (i % 3), 5 + 10 * (i / 3 % 3), 5 + 10 * (i / 9)), UnitKind.Feet, Transform.Identity));
            }

            return tree;
        }

        [Fact]
        public void Get_finds_the_nearest_point_strictly_within_delta_across_children()
        {
            OcTree tree = GridTree();

            Point found = tree.Get(15.3, 24.8, 5.1, 1.0);

            Assert.Equal(new[] { 15.0, 25.0, 5.0 }, new[] { found.X, found.Y, found.Z });
            // (25, 15, 24.5) lies 0.5 from the point at (25, 15, 25). It is found with 0.6 but not
            // with 0.5, so the distance must be strictly less than delta.
            Assert.True(tree.Contains(new XYZ(25.0, 15.0, 24.5), 0.6));
            Assert.False(tree.Contains(new XYZ(25.0, 15.0, 24.5), 0.5));
            // (10, 10, 10) is about 8.66 from each of its nearest grid points, which is beyond 5,
            // so Get returns null.
            Assert.Null(tree.Get(10, 10, 10, 5));
            Assert.Equal(27, System.Linq.Enumerable.Count(tree));
        }

        [Fact]
        public void Add_after_a_split_refuses_a_point_outside_the_box()
        {
            OcTree tree = GridTree();

            // x = 30 is the box's upper bound and is refused once the tree has split.
            Assert.Throws<ArgumentException>(() => tree.Add(new Point(new XYZ(30, 5, 5), UnitKind.Feet, Transform.Identity)));
        }
    }
}
