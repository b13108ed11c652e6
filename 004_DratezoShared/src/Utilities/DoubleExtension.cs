namespace Dratezo.Shared.Utilities
{
    /// <summary>
    /// Extension Methods on the double typ.
    /// </summary>
    public static class DoubleExtension
    {
        /// <summary>
        /// Gets the degrees.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <returns>The angle in degress.</returns>
        public static double ToDegrees(this double angle)
        {
            // Example: Math.PI / 2 gives 90.
            return angle * (180.0 / System.Math.PI);
        }

        /// <summary>
        /// Gets the radians.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <returns>The angle in radians.</returns>
        public static double ToRadians(this double angle)
        {
            // Example: 180 gives Math.PI. No wrapping is applied, so 540 gives 3 * Math.PI.
            return System.Math.PI * angle / 180.0;
        }
    }
}
