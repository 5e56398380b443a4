// Stand-in part of JigLibX's collision detection: Jitter2 filters that honour NonCollidables and run the skins' callbackFn.
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using JigLibX.Collision;
using JigLibX.Physics;

namespace JigLibX
{
    /// <summary>Skips non-collidable pairs; runs both skins' callbacks once per pair and step, dropping the contact on false.</summary>
    internal sealed class SkinFilter : IBroadPhaseFilter, INarrowPhaseFilter
    {
        /// <summary>
        /// Shapes whose body lacks a CollisionSkin tag pass both filters; one combined callback
        /// result is stored under (a, b) and (b, a), so the reversed pair reuses it.
        /// </summary>
        private readonly PhysicsSystem _system;

        public SkinFilter(PhysicsSystem system) { _system = system; }

        private static CollisionSkin SkinOf(object proxy)
        {
            RigidBodyShape shape = proxy as RigidBodyShape;
            return shape == null || shape.RigidBody == null ? null : shape.RigidBody.Tag as CollisionSkin;
        }

        public bool Filter(IDynamicTreeProxy proxyA, IDynamicTreeProxy proxyB)
        {
            CollisionSkin a = SkinOf(proxyA), b = SkinOf(proxyB);
            if (a == null || b == null)
                return true;
            return a != b && !a.NonCollidables.Contains(b) && !b.NonCollidables.Contains(a);
        }

        public bool Filter(RigidBodyShape shapeA, RigidBodyShape shapeB, ref JVector pointA, ref JVector pointB, ref JVector normal, ref float penetration)
        {
            CollisionSkin a = SkinOf(shapeA), b = SkinOf(shapeB);
            if (a == null || b == null || (!a.HasCallback && !b.HasCallback))
                return true;
            bool keep;
            if (!_system.PairResults.TryGetValue((a, b), out keep))
            {
                keep = a.RunCallbacks(b);
                keep &= b.RunCallbacks(a);
                _system.PairResults[(a, b)] = _system.PairResults[(b, a)] = keep;
            }
            return keep;
        }
    }
}
