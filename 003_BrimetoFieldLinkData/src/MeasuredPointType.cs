/*
 * Classifies a measured point as Measured, Backsight, Reference, Verified or Archive.
 */
namespace Brimeto.FieldLink.Data
{
    public enum MeasuredPointType
    {
        Measured,
        Backsight,
        Reference,
        Verified,
        Archive
    }
}
