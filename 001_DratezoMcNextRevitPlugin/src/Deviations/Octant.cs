/*
 * Eight octants numbered from 1 because TopRightBack = 1. The four top octants are 1 to 4 and the
 * bottom ones 5 to 8.
 */
namespace Dratezo.McNext.RevitPlugin.Deviations
{
    public enum Octant
    {
        TopRightBack = 1,
        TopLeftBack,
        TopLeftFront,
        TopRightFront,

        BottomRightBack,
        BottomLeftBack,
        BottomLeftFront,
        BottomRightFront,
    }
}
