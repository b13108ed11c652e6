/*
 * Five geometry choices. The wizard window sends each one to a different page.
 */
namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public enum GeometryChoice
    {
        VertexPoints,
        CenterPoints,
        CenterLines,
        Origin,
        Advanced,
    }
}
