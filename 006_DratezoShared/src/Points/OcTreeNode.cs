/*
 * Stores points for spatial lookup. Add sends a point down to the leaf whose box holds it and
 * splits full leaves into octants. Get returns the nearest point strictly within a radius and
 * skips children whose box is already too far away. Enumeration yields leaf points depth-first in
 * child index order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.Points
{
    /// <summary>
    /// An octree node. A leaf holds up to 8 points, and the 9th point splits it into 8 equal child
    /// boxes, unless all of its points share one location.
    /// </summary>
    public class OcTreeNode : IEnumerable<Point>
    {
        /// <summary>
        /// Serves as both the leaf capacity and the number of octants; a leaf splits once its count
        /// exceeds it.
        /// </summary>
        private const int MaxItems = 8;
        /// <summary>
        /// Only leaves hold points; Split empties this list once the points have moved into
        /// children.
        /// </summary>
        private readonly List<Point> points = new List<Point>(MaxItems);
        /// <summary>
        /// Null while the node is a leaf; once Split sets it, it is never reset.
        /// </summary>
        private OcTreeNode[] children;
        public OcTreeNode(OcBoundingBox boundingBox)
        {
            this.BoundingBox = boundingBox;
        }

        public OcBoundingBox BoundingBox { get; private set; }

        public void Add(Point point)
        {
            if (this.children == null)
            {
                this.points.Add(point);

                // Points with identical locations never separate, so a leaf holding only such
                // points is not split.
                if (this.points.Count > MaxItems && this.HasDistinctLocations())
                {
                    this.Split();
                }
            }
            else
            {
                var isAdded = false;
                // The half-open Inside test makes sibling boxes disjoint, so at most one child
                // accepts the point.
                foreach (var child in this.children)
                {
                    if (child.BoundingBox.Inside(point.Location))
                    {
                        child.Add(point);
                        isAdded = true;
                    }
                }

                // Reached when no child's half-open box holds the location, such as a point
                // outside the root or exactly on its max face. A leaf stores points without this
                // check, so it can also happen while Split re-adds points.
                if (!isAdded)
                {
                    throw new ArgumentException(Resources.PointOutsideBoundingBox, "point");
                }
            }
        }

        /// <summary>
        /// Distances must be strictly below delta, so a delta of 0 or less always yields false.
        /// </summary>
        public bool Contains(XYZ location, double delta)
        {
            return this.Get(location.X, location.Y, location.Z, delta) != null;
        }

        /// <summary>
        /// Returns the closest point strictly closer than delta, or null if there is none. Delta
        /// shrinks to each better distance found, so later points and children must beat the best
        /// match so far.
        /// </summary>
        public Point Get(double x, double y, double z, double delta)
        {
            Point result = null;
            if (this.children == null)
            {
                foreach (var item in this.points)
                {
                    // Euclidean distance from the query to the stored location.
                    var distance = Math.Sqrt(Math.Pow(x - item.Location.X, 2) + Math.Pow(y - item.Location.Y, 2) + Math.Pow(z - item.Location.Z, 2));
                    if (distance < delta)
                    {
                        result = item;
                        delta = distance;
                    }
                }
            }
            else
            {
                foreach (var child in this.children)
                {
                    var xyzDistance = child.BoundingBox.BorderDistance(x, y, z);
                    // If the nearest face of a child is already at least delta away, no point
                    // inside it can be closer, so that subtree is skipped. Example: once delta has
                    // shrunk to 0.4, a child 0.5 away is never visited.
                    if (xyzDistance >= delta)
                    {
                        continue;
                    }

                    // The child is searched with the current radius, so any point it returns is
                    // already closer than the best match so far.
                    var item = child.Get(x, y, z, delta);
                    if (item == null)
                    {
                        continue;
                    }

                    // The distance is recomputed here because the child returns only the point,
                    // and the new distance becomes the tighter radius.
                    var distance = Math.Sqrt(Math.Pow(x - item.Location.X, 2) + Math.Pow(y - item.Location.Y, 2) + Math.Pow(z - item.Location.Z, 2));
                    if (!(distance < delta))
                    {
                        continue;
                    }

                    result = item;
                    delta = distance;
                }
            }

            return result;
        }

        /// <summary>
        /// Lazy and recursive: a leaf yields its own points, and an inner node yields each child's
        /// points in index order 0 to 7.
        /// </summary>
        public IEnumerator<Point> GetEnumerator()
        {
            if (this.children == null)
            {
                foreach (var item in this.points)
                {
                    yield return item;
                }
            }
            else
            {
                foreach (var child in this.children)
                {
                    foreach (var item in child)
                    {
                        yield return item;
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Uses exact floating-point comparison, so locations that differ by any amount count as
        /// distinct. It assumes the list is not empty, which holds because Add calls it right after
        /// appending.
        /// </summary>
        private bool HasDistinctLocations()
        {
            var first = this.points[0].Location;
            foreach (var item in this.points)
            {
                if (item.Location.X != first.X || item.Location.Y != first.Y || item.Location.Z != first.Z)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Points are redistributed through Add. If all of them land in one child, that child
        /// splits again in turn; the identical-location guard in Add stops this from recursing
        /// without end.
        /// </summary>
        private void Split()
        {
            var minX = this.BoundingBox.MinX;
            var minY = this.BoundingBox.MinY;
            var minZ = this.BoundingBox.MinZ;
            var maxX = this.BoundingBox.MaxX;
            var maxY = this.BoundingBox.MaxY;
            var maxZ = this.BoundingBox.MaxZ;

            // Midpoint per axis. For example, bounds 0 and 10 give 5.
            var midX = minX + ((maxX - minX) / 2);
            var midY = minY + ((maxY - minY) / 2);
            var midZ = minZ + ((maxZ - minZ) / 2);

            // The array must be assigned before the re-add loop. Otherwise Add would treat this
            // node as a leaf and append to the list being enumerated.
            this.children = new OcTreeNode[MaxItems];

            // Index bit 0 selects the upper x half, bit 1 the upper y half and bit 2 the upper z
            // half.
            this.children[0] = new OcTreeNode(new OcBoundingBox(minX, midX, minY, midY, minZ, midZ));
            this.children[1] = new OcTreeNode(new OcBoundingBox(midX, maxX, minY, midY, minZ, midZ));
            this.children[2] = new OcTreeNode(new OcBoundingBox(minX, midX, midY, maxY, minZ, midZ));
            this.children[3] = new OcTreeNode(new OcBoundingBox(midX, maxX, midY, maxY, minZ, midZ));

            this.children[4] = new OcTreeNode(new OcBoundingBox(minX, midX, minY, midY, midZ, maxZ));
            this.children[5] = new OcTreeNode(new OcBoundingBox(midX, maxX, minY, midY, midZ, maxZ));
            this.children[6] = new OcTreeNode(new OcBoundingBox(minX, midX, midY, maxY, midZ, maxZ));
            this.children[7] = new OcTreeNode(new OcBoundingBox(midX, maxX, midY, maxY, midZ, maxZ));

            // With children now set, each Add call takes the routing branch and leaves this.points
            // unchanged during the loop.
            foreach (var point in this.points)
            {
                this.Add(point);
            }

            // Emptied only after the loop, because the loop reads from this list.
            this.points.Clear();
        }
    }
}
