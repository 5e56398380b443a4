// Stand-in helper for the JigLibX.Utils namespace: converts between XNA math (row vectors) and Jitter2 math (column vectors).
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace JigLibX.Utils
{
    internal static class JitterConvert
    {
        public static JVector ToJ(Vector3 v) { return new JVector(v.X, v.Y, v.Z); }
        public static Vector3 ToXna(JVector v) { return new Vector3(v.X, v.Y, v.Z); }

        /// <summary>XNA orientation (v * M) to the Jitter2 matrix (J * v): the 3x3 part transposed.</summary>
        public static JMatrix ToJ(Matrix m)
        {
            return new JMatrix(m.M11, m.M21, m.M31, m.M12, m.M22, m.M32, m.M13, m.M23, m.M33);
        }

        public static Matrix ToXna(JMatrix j)
        {
            return new Matrix(j.M11, j.M21, j.M31, 0, j.M12, j.M22, j.M32, 0, j.M13, j.M23, j.M33, 0, 0, 0, 0, 1);
        }

        public static JQuaternion ToJQuaternion(Matrix m)
        {
            JMatrix j = ToJ(m);
            return JQuaternion.Normalize(JQuaternion.CreateFromMatrix(j));
        }

        public static Matrix ToXna(JQuaternion q) { return ToXna(JMatrix.CreateFromQuaternion(q)); }

        /// <summary>Rotates v by the 3x3 part of an XNA matrix (v * M).</summary>
        public static Vector3 Rotate(Vector3 v, Matrix m)
        {
            return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }
    }
}
