/*
 * Flag values stored on a Station; the factories copy the caller's choice unchanged.
 */
namespace Brimeto.FieldLink.Data
{
    public enum Flags
    {
        Default = 0x1,
        IsVertical = 0x2,
        IsGNSS = 0x3,
        IsLastStation = 0x4
    }
}
