namespace Dratezo.Shared
{
    using System;

    /// <summary>
    /// An immutable implementation of a three dimensional vector.
    /// </summary>
    public record Vec3d
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Vec3d"/> class.
        /// </summary>
        /// <param name="X">The x-coordinate of the vector.</param>
        /// <param name="Y">The y-coordinate of the vector.</param>
        /// <param name="Z">The z-coordinate of the vector.</param>
        public Vec3d(double X, double Y, double Z)
        {
            // Record equality compares these three doubles exactly, so 0.1 + 0.2 and 0.3 are not
            // equal. Use Vec3dEqualityComparer when tolerance-based matching is needed.
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }

        /// <summary>
        /// Gets the X coordinate of the vector.
        /// </summary>
        /// <value>The X coordinate of the vector.</value>
        public double X { get; init; }

        /// <summary>
        /// Gets the Y coordinate of the vector.
        /// </summary>
        /// <value>The Y coordinate of the vector.</value>
        public double Y { get; init; }

        /// <summary>
        /// Gets the Z coordinate of the vector.
        /// </summary>
        /// <value>The Z coordinate of the vector.</value>
        public double Z { get; init; }

        /// <summary>
        /// Gets a zero vector.
        /// </summary>
        /// <value>A zero vector.</value>
        public static Vec3d Zero => new(0.0, 0.0, 0.0);

        /// <summary>
        /// Creates a new instance of the <see cref="Vec3d"/> class from a Revit point.
        /// </summary>
        /// <param name="xyz">The vector to copy.</param>
        /// <returns>The new vector.</returns>
        public static Vec3d FromXyz(Autodesk.Revit.DB.XYZ xyz)
        {
            // Copies the coordinates as they are, with no unit conversion. A null xyz throws
            // NullReferenceException.
            return new Vec3d(xyz.X, xyz.Y, xyz.Z);
        }

        /// <summary>
        /// Returns the distance between two vectors.
        /// </summary>
        /// <param name="a">The vector from.</param>
        /// <param name="b">The vector to.</param>
        /// <returns>The distance from vector a to vector b.</returns>
        public static double Distance(Vec3d a, Vec3d b)
        {
            // Swapping a and b only flips the sign of each difference, so Distance(a, b) equals
            // Distance(b, a).
            var delta = new Vec3d(
                a.X - b.X,
                a.Y - b.Y,
                a.Z - b.Z);

            // Example: from (0, 0, 0) to (3, 4, 0) the sum is 9 + 16 = 25, giving 5. Components
            // beyond about 1e154 overflow to infinity when squared.
            return Math.Sqrt((delta.X * delta.X) + (delta.Y * delta.Y) + (delta.Z * delta.Z));
        }

        /// <summary>
        /// Deconstructs the vector into its coordinates.
        /// </summary>
        /// <param name="X">The x-coordinate of the vector.</param>
        /// <param name="Y">The y-coordinate of the vector.</param>
        /// <param name="Z">The z-coordinate of the vector.</param>
        public void Deconstruct(out double X, out double Y, out double Z)
        {
            // The constructor is declared explicitly, so the record gets no generated Deconstruct.
            // This hand-written one enables var (x, y, z) = v.
            X = this.X;
            Y = this.Y;
            Z = this.Z;
        }
    }
}
