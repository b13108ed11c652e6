using System;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.Utilities
{
    /// <summary>
    /// Turns an internal length (feet) into the value shown in a unit, rounded for display.
    /// </summary>
    public static class UnitDisplayHelper
    {
        /// <summary>
        /// Without a rounding the scaled value is returned as it is.
        /// </summary>
        public static double ScaleAndRound(UnitKind unit, double valueInFeet, int? rounding)
        {
            var value = valueInFeet * UnitKind.GetScaleFactor(UnitKind.Feet, unit);
            return rounding.HasValue ? Math.Round(value, rounding.Value, MidpointRounding.AwayFromZero) : value;
        }
    }
}
