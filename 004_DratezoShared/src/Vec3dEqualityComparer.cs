namespace Dratezo.Shared
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class for a <see cref="Vec3d"/> comparer returning equality depending on set tolerances.
    /// </summary>
    public class Vec3dEqualityComparer : IEqualityComparer<Vec3d>
    {
        /// <summary>
        /// The tolerance to use.
        /// </summary>
        private Vec3d tolerance;

        /// <summary>
        /// Initializes a new instance of the <see cref="Vec3dEqualityComparer"/> class.
        /// </summary>
        /// <param name="tolerance">The tolerance to use.</param>
        public Vec3dEqualityComparer(Vec3d tolerance) =>
            this.tolerance = tolerance;

        /// <summary>
        /// Initializes a new instance of the <see cref="Vec3dEqualityComparer"/> class.
        /// </summary>
        /// <param name="x">Tolerance of the X coordinates.</param>
        /// <param name="y">Tolerance of the Y coordinates.</param>
        /// <param name="z">Tolerance of the Z coordinates.</param>
        public Vec3dEqualityComparer(double x, double y, double z)
            : this(new Vec3d(x, y, z))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vec3dEqualityComparer"/> class.
        /// </summary>
        /// <param name="tolerance">The default tolerance of all the coordinates.</param>
        public Vec3dEqualityComparer(double tolerance)
            : this(tolerance, tolerance, tolerance)
        {
        }

        /// <inheritdoc/>
        public bool Equals(Vec3d a, Vec3d b)
        {
            // Checks
            if (ReferenceEquals(a, b))
            {
                // The same reference is always equal, and that includes two nulls.
                return true;
            }
            else if (a is null)
            {
                return false;
            }
            else if (b is null)
            {
                return false;
            }
            else if (a.GetType() != b.GetType())
            {
                // A subclass of the record never matches a plain Vec3d, even when the coordinates
                // are identical.
                return false;
            }

            // Each axis uses its own tolerance, and the bound is inclusive: with tolerance 0.5, X
            // values 1.0 and 1.5 match. The relation is not transitive: 0.0 matches 0.5 and 0.5
            // matches 1.0, but 0.0 and 1.0 do not. A negative tolerance matches nothing except the
            // same reference.
            return
                Math.Abs(a.X - b.X) <= this.tolerance.X &&
                Math.Abs(a.Y - b.Y) <= this.tolerance.Y &&
                Math.Abs(a.Z - b.Z) <= this.tolerance.Z;
        }

        /// <summary>
        /// Provides a hash code. The hashcode is always 0, because every element could be within tolerance of any other element
        /// (except when the tolerances are set to zero).
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>Hash value.</returns>
        public int GetHashCode(Vec3d obj) => 0;
    }
}
