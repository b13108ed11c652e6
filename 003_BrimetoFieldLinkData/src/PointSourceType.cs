/*
 * Source kind stored on DesignPoint; the factories default it to None.
 */
namespace Brimeto.FieldLink.Data
{
    public enum PointSourceType
    {
        None,
        TotalStation,
        AprilTag
    }
}
