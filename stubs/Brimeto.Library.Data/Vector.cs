// Stand-in for the Brimeto data library: a 3D vector with the origin and the unit axes.
namespace Brimeto.Library.Data.Geometry
{
    public class Vector
    {
        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector Zero => new Vector(0, 0, 0);
        public static Vector XAxis => new Vector(1, 0, 0);
        public static Vector YAxis => new Vector(0, 1, 0);
        public static Vector ZAxis => new Vector(0, 0, 1);
    }
}
