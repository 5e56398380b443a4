// Stand-in for Microsoft.Xna.Framework.BoundingBox and BoundingSphere (XNA 3.1).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Only a few of XNA's members are here, and BoundingBox.Contains returns bool, true on the
    /// faces too, where XNA returns a ContainmentType.
    /// </summary>
    [Serializable]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        public Vector3 Min, Max;
        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }

        public bool Intersects(BoundingBox b) =>
            Min.X <= b.Max.X && Max.X >= b.Min.X && Min.Y <= b.Max.Y && Max.Y >= b.Min.Y && Min.Z <= b.Max.Z && Max.Z >= b.Min.Z;
        public bool Contains(Vector3 p) =>
            p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
        public static bool operator ==(BoundingBox a, BoundingBox b) => a.Min == b.Min && a.Max == b.Max;
        public static bool operator !=(BoundingBox a, BoundingBox b) => !(a == b);
        public bool Equals(BoundingBox o) => this == o;
        public override bool Equals(object o) => o is BoundingBox b && this == b;
        public override int GetHashCode() => HashCode.Combine(Min, Max);
        public override string ToString() => "{Min:" + Min + " Max:" + Max + "}";
    }

    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;
        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public bool Intersects(BoundingSphere s) => Vector3.DistanceSquared(Center, s.Center) <= (Radius + s.Radius) * (Radius + s.Radius);
        public static bool operator ==(BoundingSphere a, BoundingSphere b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(BoundingSphere a, BoundingSphere b) => !(a == b);
        public bool Equals(BoundingSphere o) => this == o;
        public override bool Equals(object o) => o is BoundingSphere s && this == s;
        public override int GetHashCode() => HashCode.Combine(Center, Radius);
    }
}
