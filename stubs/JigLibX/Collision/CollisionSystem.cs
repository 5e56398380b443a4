// Stand-in for JigLibX.Collision.CollisionSystem, CollisionSystemSAP and CollisionInfo: the skin registry; Jitter2 does the detection.
using System.Collections.Generic;
using Jitter2.Dynamics;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    public abstract class CollisionSystem
    {
        private readonly List<CollisionSkin> _skins = new List<CollisionSkin>();

        /// <summary>Set when assigned to PhysicsSystem.CollisionSystem.</summary>
        internal PhysicsSystem System;

        /// <summary>Held only; Jitter2 decides its own sweeping.</summary>
        public bool UseSweepTests { get; set; }

        public List<CollisionSkin> CollisionSkins { get { return _skins; } }

        /// <summary>Registers a skin; a body-less skin becomes a static Jitter2 body (a mesh in world space).</summary>
        public void AddCollisionSkin(CollisionSkin skin)
        {
            if (!_skins.Contains(skin))
                _skins.Add(skin);
            if (skin.Owner == null && skin.Rigid == null && System != null)
            {
                RigidBody rb = System.World.CreateRigidBody();
                rb.MotionType = MotionType.Static;
                rb.Tag = skin;
                skin.Rigid = rb;
                skin.RebuildShapes();
            }
        }

        public bool RemoveCollisionSkin(CollisionSkin skin)
        {
            if (skin == null)
                return false;
            if (skin.Owner == null && skin.Rigid != null)
            {
                System.World.Remove(skin.Rigid);
                skin.Rigid = null;
            }
            return _skins.Remove(skin);
        }
    }

    public class CollisionSystemSAP : CollisionSystem
    {
    }

    /// <summary>Element type of PhysicsSystem.Collisions; the stand-in keeps that list empty.</summary>
    public class CollisionInfo
    {
    }
}
