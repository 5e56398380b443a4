// Stand-in for JigLibX.Math.Transform and TransformRate: a pose (position + XNA orientation) and a body's rates.
using Microsoft.Xna.Framework;

namespace JigLibX.Math
{
    public struct Transform
    {
        public Vector3 Position;
        public Matrix Orientation;

        public Transform(Vector3 position, Matrix orientation)
        {
            Position = position;
            Orientation = orientation;
        }

        /// <summary>Applies a first, then b (XNA row vectors: p * a * b).</summary>
        public static Transform operator *(Transform a, Transform b)
        {
            return new Transform(Utils.JitterConvert.Rotate(a.Position, b.Orientation) + b.Position, a.Orientation * b.Orientation);
        }
    }

    /// <summary>Linear and angular velocity, world space. Public fields so callers can set components.</summary>
    public struct TransformRate
    {
        public Vector3 Velocity;
        public Vector3 AngularVelocity;
    }
}
