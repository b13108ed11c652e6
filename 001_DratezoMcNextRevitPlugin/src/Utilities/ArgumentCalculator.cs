using System;

namespace Dratezo.McNext.RevitPlugin.Utilities
{
    /// <summary>
    /// The argument (direction angle) of a line in the plane, in gon (400 per full turn).
    /// </summary>
    public static class ArgumentCalculator
    {
        /// <summary>
        /// The direction from (x1, y1) to (x2, y2), counted clockwise from the Y axis (north) and
        /// given in [0, 400). For example, a line to the east gives 100, to the south 200.
        /// </summary>
        public static double CalculateArgument(double x1, double y1, double x2, double y2)
        {
            var argument = Math.Atan2(x2 - x1, y2 - y1) / (2 * Math.PI) * 400.0;
            return argument < 0 ? argument + 400.0 : argument;
        }
    }
}
