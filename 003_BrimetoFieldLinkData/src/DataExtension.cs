/*
 * Extends DesignPoint with IsHidden, which is true only for Arc and SetupLinked points; Design and
 * Control return false.
 */
namespace Brimeto.FieldLink.Data
{
    public static class DataExtension
    {
            public static bool IsHidden(this DesignPoint designPoint)
            {
                return designPoint.PointType == PointType.Arc || designPoint.PointType == PointType.SetupLinked;
            }
    }
}
