/*
 * Stores points in an octree and finds the nearest stored point within a given distance. A leaf
 * collects points until it holds more than eight distinct locations, then splits its box into
 * eight halves and passes its points down, so afterwards only leaves hold points. Lookups descend
 * only into children whose box is nearer than the best distance found so far.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.Points
{
    public class OcTree : OcTreeNode
    {
        public OcTree( double minX, double maxX, double minY, double maxY, double minZ, double maxZ )
            : base( new OcBoundingBox( minX, maxX, minY, maxY, minZ, maxZ ) )
        {
        }
    }

    public class OcTreeNode : IEnumerable<Point>
    {
        private const int MaxItems = 8;
        /// <summary>
        /// A leaf's points; this list is emptied once a split succeeds, and from then on children
        /// routes every Add.
        /// </summary>
        private readonly List<Point> points = new List<Point>( MaxItems );
        private OcTreeNode[] children;

        public OcTreeNode( OcBoundingBox boundingBox )
        {
            BoundingBox = boundingBox;
        }

        public OcBoundingBox BoundingBox { get; }

        /// <summary>
        /// Children are walked in index order, so an internal node yields only its subtrees and
        /// never its own cleared list.
        /// </summary>
        public IEnumerator<Point> GetEnumerator()
        {
            if( children != null )
            {
                foreach( var node in children )
                {
                    foreach( var p in node )
                    {
                        yield return p;
                    }
                }
            }
            else
            {
                foreach( var p in this.points )
                {
                    yield return p;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add( Point point )
        {
            if( children == null )
            {
                points.Add( point );

                // The ninth point in a leaf triggers the split, unless all points share one location.
                if( points.Count > MaxItems && !AllSameLocation() )
                {
                    Split();
                }
            }
            else
            {
                // Because Inside is half-open, a point reaches at most one child. A point inside
                // none, such as one on the root's maximum face, is rejected.
                var success = false;
                foreach( var node in children )
                {
                    if( node.BoundingBox.Inside( point.Location ) )
                    {
                        node.Add( point );
                        success = true;
                    }
                }

                if( !success )
                {
                    throw new ArgumentException( Resources.PointOutsideBoundingBox, nameof(point) );
                }
            }
        }

        public bool Contains( Autodesk.Revit.DB.XYZ location, double delta )
        {
            return Get( location.X, location.Y, location.Z, delta ) != null;
        }

        /// <summary>
        /// Returns the closest point strictly nearer than delta, or null if there is none. Delta
        /// shrinks to each better distance found, so children whose box is at least that far away
        /// are skipped. For example, delta 1 with points at distances 0.6 and then 0.3 returns the
        /// 0.3 one.
        /// </summary>
        public Point Get( double x, double y, double z, double delta )
        {
            Point nearest = null;

            if( children == null )
            {
                foreach( var point in points )
                {
                    var d = Math.Sqrt( Math.Pow( x - point.Location.X, 2 ) + Math.Pow( y - point.Location.Y, 2 ) + Math.Pow( z - point.Location.Z, 2 ) );
                    if( d < delta )
                    {
                        nearest = point;
                        delta = d;
                    }
                }
            }
            else
            {
                foreach( var node in children )
                {
                    if( node.BoundingBox.BorderDistance( x, y, z ) >= delta )
                    {
                        continue;
                    }

                    var point = node.Get( x, y, z, delta );
                    if( point == null )
                    {
                        continue;
                    }

                    // The child already compared d with the delta it was given; recomputing d here
                    // lowers this node's delta for the remaining children.
                    var d = Math.Sqrt( Math.Pow( x - point.Location.X, 2 ) + Math.Pow( y - point.Location.Y, 2 ) + Math.Pow( z - point.Location.Z, 2 ) );
                    if( d < delta )
                    {
                        nearest = point;
                        delta = d;
                    }
                }
            }

            return nearest;
        }

        private void Split()
        {
            var minX = BoundingBox.MinX;
            var minY = BoundingBox.MinY;
            var minZ = BoundingBox.MinZ;
            var maxX = BoundingBox.MaxX;
            var maxY = BoundingBox.MaxY;
            var maxZ = BoundingBox.MaxZ;

            // Midpoints on each axis; for example, x from 0 to 10 splits at 5 into [0,5) and
            // [5,10).
            var xSplit = minX + ( ( maxX - minX ) / 2 );
            var ySplit = minY + ( ( maxY - minY ) / 2 );
            var zSplit = minZ + ( ( maxZ - minZ ) / 2 );

            // Index bit 0 selects the upper x half, bit 1 the upper y half, and bit 2 the upper z
            // half.
            children = new OcTreeNode[8];
            children[0] = new OcTreeNode( new OcBoundingBox( minX, xSplit, minY, ySplit, minZ, zSplit ) );
            children[1] = new OcTreeNode( new OcBoundingBox( xSplit, maxX, minY, ySplit, minZ, zSplit ) );
            children[2] = new OcTreeNode( new OcBoundingBox( minX, xSplit, ySplit, maxY, minZ, zSplit ) );
            children[3] = new OcTreeNode( new OcBoundingBox( xSplit, maxX, ySplit, maxY, minZ, zSplit ) );
            children[4] = new OcTreeNode( new OcBoundingBox( minX, xSplit, minY, ySplit, zSplit, maxZ ) );
            children[5] = new OcTreeNode( new OcBoundingBox( xSplit, maxX, minY, ySplit, zSplit, maxZ ) );
            children[6] = new OcTreeNode( new OcBoundingBox( minX, xSplit, ySplit, maxY, zSplit, maxZ ) );
            children[7] = new OcTreeNode( new OcBoundingBox( xSplit, maxX, ySplit, maxY, zSplit, maxZ ) );

            try
            {
                // With children set, Add routes each point downward without touching this list, so
                // iterating it here is allowed; a child that receives nine points may split in
                // turn.
                foreach( var p in points )
                {
                    Add( p );
                }
            }
            catch( ArgumentException )
            {
                // A point outside every child keeps this node a leaf holding all its points.
                children = null;
                // The leaf keeps all its points, and each later Add retries the split while it
                // holds more than eight.
                return;
            }

            // The list is cleared only after every point is placed, so it stays intact if the
            // catch resets children.
            points.Clear();
        }

        /// <summary>
        /// This is called only when the leaf has more than eight points, so points[0] exists.
        /// Coordinates are compared exactly, so nearly equal points still count as different.
        /// Identical points always land in the same child, so splitting could never separate them.
        /// </summary>
        private bool AllSameLocation()
        {
            var first = points[0].Location;
            foreach( var p in points )
            {
                if( p.Location.X != first.X || p.Location.Y != first.Y || p.Location.Z != first.Z )
                {
                    return false;
                }
            }

            return true;
        }
    }
}
