/*
 * Declares product identifiers with explicit, non-sequential numeric values that must stay fixed.
 */
namespace Dratezo.Shared
{
    public enum DratezoProduct
    {
        TpcEducational2013 = 25,
        Tpc2013 = 28,
        McEducationalBoth2013 = 36,
        McStart2013 = 300,
        McNext2013 = 301,
    }
}
