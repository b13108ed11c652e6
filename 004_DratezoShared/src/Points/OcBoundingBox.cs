/*
 * Immutable axis-aligned box with a minimum and maximum per axis, giving a point's distance
 * outside the box and a containment test, which the octree uses to prune lookups and route points.
 */
using System;

namespace Dratezo.Shared.Points
{
    public class OcBoundingBox
    {
        public OcBoundingBox( double minX, double maxX, double minY, double maxY, double minZ, double maxZ )
        {
            MinX = minX;
            MaxX = maxX;
            MinY = minY;
            MaxY = maxY;
            MinZ = minZ;
            MaxZ = maxZ;
        }

        public double MaxX { get; }

        public double MinX { get; }

        public double MaxY { get; }

        public double MinY { get; }

        public double MaxZ { get; }

        public double MinZ { get; }

        /// <summary>
        /// Each axis outside its range adds its gap to the nearer face, and an axis inside adds
        /// zero; the gaps combine as a Euclidean length. For example, box 0..10 with point (13, 5,
        /// -4) gives gaps 3, 0, 4 and returns 5.
        /// </summary>
        public double BorderDistance( double x, double y, double z )
        {
            var dx = 0.0;
            var dy = 0.0;
            var dz = 0.0;

            if( x < MinX || x > MaxX )
            {
                dx = Math.Min( Math.Abs( x - MinX ), Math.Abs( x - MaxX ) );
            }

            if( y < MinY || y > MaxY )
            {
                dy = Math.Min( Math.Abs( y - MinY ), Math.Abs( y - MaxY ) );
            }

            if( z < MinZ || z > MaxZ )
            {
                dz = Math.Min( Math.Abs( z - MinZ ), Math.Abs( z - MaxZ ) );
            }

            return Math.Sqrt( Math.Pow( dx, 2 ) + Math.Pow( dy, 2 ) + Math.Pow( dz, 2 ) );
        }

        /// <summary>
        /// Half-open on each axis, so a point on a shared face belongs to one box only; a point
        /// exactly on MaxX has BorderDistance 0 yet is not Inside.
        /// </summary>
        public bool Inside( Autodesk.Revit.DB.XYZ location )
        {
            var xcontained = ( MinX <= location.X ) && ( location.X < MaxX );
            var ycontained = ( MinY <= location.Y ) && ( location.Y < MaxY );
            var zcontained = ( MinZ <= location.Z ) && ( location.Z < MaxZ );

            return xcontained && ycontained && zcontained;
        }
    }
}
