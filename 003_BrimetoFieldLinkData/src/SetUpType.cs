/*
 * Station setup kinds from OverPoint (0) to LOCATION_END (6), stored by Station.Create.
 */
namespace Brimeto.FieldLink.Data
{
    public enum SetUpType
    {
        OverPoint,
        Anywhere,
        NoData,
        SightNorth,
        Component,
        Grid,
        LOCATION_END
    }
}
