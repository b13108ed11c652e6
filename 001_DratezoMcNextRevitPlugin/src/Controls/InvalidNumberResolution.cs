/*
 * An invalid number is either replaced by a new number or skipped.
 */
namespace Dratezo.McNext.RevitPlugin.Controls
{
    public enum InvalidNumberResolution
    {
        AssignNewNumber,
        Skip,
    }
}
