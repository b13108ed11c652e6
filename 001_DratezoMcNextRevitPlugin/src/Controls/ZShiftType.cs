/*
 * A Z shift is either relative or a fixed value.
 */
namespace Dratezo.McNext.RevitPlugin.Controls
{
    public enum ZShiftType
    {
        Relative,
        Fixed,
    }
}
