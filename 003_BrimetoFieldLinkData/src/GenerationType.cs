/*
 * Values for MeasuredPoint.GenerationType, running from UNDEFINED (0) to APP_TYPE_END (8).
 */
namespace Brimeto.FieldLink.Data
{
    public enum GenerationType
    {
        UNDEFINED,
        H_LAYOUT,
        V_LAYOUT,
        AS_BUILT,
        COLLECTED_POINT,
        STATION_SETUP,
        COLLECTED_LINE_POINT,
        PLANE_LAYOUT,
        APP_TYPE_END
    }
}
