/*
 * Axis-aligned box given by six scalar bounds, with a half-open containment test and a
 * distance-to-box measure used to prune octree searches.
 */
using System;
using Autodesk.Revit.DB;

namespace Dratezo.Shared.Points
{
    public class OcBoundingBox
    {
        public OcBoundingBox(double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
        {
            this.MinX = minX;
            this.MaxX = maxX;
            this.MinY = minY;
            this.MaxY = maxY;
            this.MinZ = minZ;
            this.MaxZ = maxZ;
        }

        public double MaxX { get; private set; }

        public double MinX { get; private set; }

        public double MaxY { get; private set; }

        public double MinY { get; private set; }

        public double MaxZ { get; private set; }

        public double MinZ { get; private set; }

        /// <summary>
        /// Per axis, takes 0 when the value lies within the bounds, otherwise the gap to the nearer
        /// face, then combines the three gaps as a Euclidean length. Example: box 0..10 on every
        /// axis and point (13, 14, 5) give gaps 3, 4 and 0, so the result is 5. Any point inside or
        /// on the box gives 0.
        /// </summary>
        public double BorderDistance(double x, double y, double z)
        {
            var xOut = 0.0;
            var yOut = 0.0;
            var zOut = 0.0;
            if (x < this.MinX ||
                x > this.MaxX)
            {
                xOut = Math.Min(Math.Abs(x - this.MinX), Math.Abs(x - this.MaxX));
            }

            if (y < this.MinY ||
                y > this.MaxY)
            {
                yOut = Math.Min(Math.Abs(y - this.MinY), Math.Abs(y - this.MaxY));
            }

            if (z < this.MinZ ||
                z > this.MaxZ)
            {
                zOut = Math.Min(Math.Abs(z - this.MinZ), Math.Abs(z - this.MaxZ));
            }

            return Math.Sqrt(Math.Pow(xOut, 2) + Math.Pow(yOut, 2) + Math.Pow(zOut, 2));
        }

        /// <summary>
        /// Min bounds are inclusive and max bounds exclusive, so a location on a shared face
        /// between two sibling boxes belongs to only one of them. A location on the outer max face
        /// is not inside.
        /// </summary>
        public bool Inside(XYZ location)
        {
            return this.MinX <= location.X &&
                   location.X < this.MaxX &&
                   this.MinY <= location.Y &&
                   location.Y < this.MaxY &&
                   this.MinZ <= location.Z &&
                   location.Z < this.MaxZ;
        }
    }
}
