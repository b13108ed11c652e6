/*
 * Converts angles between radians and degrees; for example, Math.PI gives 180, and 90 gives
 * Math.PI / 2.
 */
using System;

namespace Dratezo.Shared.Utilities
{
    public static class DoubleExtension
    {
        public static double ToDegrees(this double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        public static double ToRadians(this double angle)
        {
            return (Math.PI * angle) / 180.0;
        }
    }
}
