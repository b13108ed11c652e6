/*
 * Three ways to describe points: none, a host element property, or custom text.
 */
namespace Dratezo.McNext.RevitPlugin.Controls
{
    public enum DescriptionMethod
    {
        NoDescription,
        UsePropertyOfHostElement,
        UseCustomDescription,
    }
}
