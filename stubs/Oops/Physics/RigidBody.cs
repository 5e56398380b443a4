// Stand-in for Oops RigidBody and Constraint; the game never selects Oops (LoadState picks JIGLIBX), so these only hold what they are given.
using Microsoft.Xna.Framework;

namespace Oops.Xna.Framework.Physics
{
    /// <summary>
    /// RigidBodyFlags has no members, and the force and activation methods ignore their arguments,
    /// so forces never change Velocity or Position.
    /// </summary>
    public enum RigidBodyFlags
    {
    }

    public class RigidBody
    {
        private readonly CollisionGroup _group = new CollisionGroup();

        public Vector3 Position;
        public Vector3 Rotation;

        public CollisionGroup CollisionGroup { get { return _group; } }
        public RigidBodyFlags Flags { get; set; }
        public Vector3 Acceleration { get; set; }
        public Matrix Orientation { get; private set; } = Matrix.Identity;
        public Vector3 Velocity { get; set; }
        public float Density { get; private set; }

        public void CalculateMassProperties(float density) { Density = density; }

        public void UpdateTransform(ref Vector3 position, ref Matrix orientation)
        {
            Position = position;
            Orientation = orientation;
            _group.UpdateTransform(ref position, ref orientation);
        }

        public void ApplyLocalForce(ref Vector3 force) { }
        public void ApplyWorldForce(ref Vector3 force) { }
        public void ApplyWorldForce(ref Vector3 force, ref Vector3 position) { }
        public void ClearForces() { }
        public void Activate() { }
    }

    public class Constraint
    {
        protected bool satisfied;

        protected virtual void OnAdded() { }
        protected virtual void OnRemoved() { }
        protected virtual void PreStep(float elapsed) { }
        protected virtual bool Solve(float elapsed) { return true; }
    }
}
