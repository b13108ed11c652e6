/*
 * Tolerance result for a SurfacePoint; new points start at NotCalculated, the zero value.
 */
namespace Brimeto.FieldLink.Data
{
    public enum ToleranceStatus
    {
        NotCalculated,
        Low,
        InTolerance,
        High
    }
}
