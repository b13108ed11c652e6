/*
 * Point description source: default, a property, or custom text.
 */
namespace Dratezo.McNext.RevitPlugin.Models
{
    public enum PointDescription
    {
        Default,
        Property,
        Custom,
    }
}
