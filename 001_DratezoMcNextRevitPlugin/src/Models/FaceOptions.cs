/*
 * Faces taken: all, only the top face, or only the bottom face.
 */
namespace Dratezo.McNext.RevitPlugin.Models
{
    public enum FaceOptions
    {
        All,

        TopFace,
        BottomFace,
    }
}
