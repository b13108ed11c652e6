/*
 * Route order is either creation order or Z first, with X and Y, some descending.
 */
namespace Dratezo.McNext.RevitPlugin.Controls
{
    public enum RoutingOrder
    {
        ByCreation,

        ZXY,
        ZYX,
        ZXDescYDesc,
        ZYDescXDesc,
    }
}
