/*
 * Eight path orders selectable on Surface; Surface.Create defaults to UpperLeftRight.
 */
namespace Brimeto.FieldLink.Data
{
    public enum PathType
    {
        LowerLeftUp,
        LowerLeftRight,
        UpperRightDown,
        UpperRightLeft,
        UpperLeftDown,
        UpperLeftRight,
        LowerRightUp,
        LowerRightLeft
    }
}
