// Stand-in for Microsoft.Xna.Framework.Quaternion (XNA 3.1).
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X, Y, Z, W;
        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Quaternion(Vector3 v, float w) { X = v.X; Y = v.Y; Z = v.Z; W = w; }

        internal N.Quaternion ToNumerics() => new N.Quaternion(X, Y, Z, W);
        internal static Quaternion From(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

        public static Quaternion Identity => new Quaternion(0, 0, 0, 1);
        public float Length() => ToNumerics().Length();
        public void Normalize() { this = From(N.Quaternion.Normalize(ToNumerics())); }
        public static Quaternion Normalize(Quaternion q) => From(N.Quaternion.Normalize(q.ToNumerics()));
        public static Quaternion Conjugate(Quaternion q) => From(N.Quaternion.Conjugate(q.ToNumerics()));
        public static Quaternion Inverse(Quaternion q) => From(N.Quaternion.Inverse(q.ToNumerics()));
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll) => From(N.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float a) => From(N.Quaternion.CreateFromAxisAngle(new N.Vector3(axis.X, axis.Y, axis.Z), a));
        public static Quaternion CreateFromRotationMatrix(Matrix m) => From(N.Quaternion.CreateFromRotationMatrix(m.ToNumerics()));
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => From(N.Quaternion.Slerp(a.ToNumerics(), b.ToNumerics(), t));
        public static Quaternion Multiply(Quaternion a, Quaternion b) => a * b;

        public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.ToNumerics() * b.ToNumerics());
        public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public bool Equals(Quaternion o) => this == o;
        public override bool Equals(object o) => o is Quaternion q && this == q;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
        public override string ToString() => "{X:" + X + " Y:" + Y + " Z:" + Z + " W:" + W + "}";
    }
}
