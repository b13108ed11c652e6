/*
 * Points are numbered automatically or from a host element property.
 */
namespace Dratezo.McNext.RevitPlugin.Controls
{
    public enum NumberingMethod
    {
        Automatically,
        UsePropertyOfHostElement,
    }
}
