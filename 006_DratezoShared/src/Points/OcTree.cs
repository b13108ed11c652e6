/*
 * Root node of the octree, built from min/max pairs per axis in x, y, z order.
 */
namespace Dratezo.Shared.Points
{
    public class OcTree : OcTreeNode
    {
        public OcTree(double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
            : base(new OcBoundingBox(minX, maxX, minY, maxY, minZ, maxZ))
        {
        }
    }
}
