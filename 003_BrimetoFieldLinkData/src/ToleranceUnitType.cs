/*
 * Units for surface tolerances, from Meters (0) to Centimeters (9); Surface.Create defaults to
 * Meters.
 */
namespace Brimeto.FieldLink.Data
{
    public enum ToleranceUnitType
    {
        Meters,
        Feet,
        Feet_inch_1_4,
        Feet_inch_1_8,
        Feet_inch_1_16,
        Inches_1_4,
        Inches_1_8,
        Inches_1_16,
        Millimeters,
        Centimeters
    }
}
