// Stand-in for Oops PhysicsComponent and its collision systems; the game never selects Oops (LoadState picks JIGLIBX), so these only hold what they are given.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Oops.Xna.Framework.Physics
{
    /// <summary>
    /// Holds what it is given and simulates nothing: Initialize, BeginUpdate, EndUpdate and Dispose
    /// have empty bodies, so Callback.OnCollided is never called.
    /// </summary>
    public class PhysicsComponent
    {
        private readonly List<Constraint> _constraints = new List<Constraint>();
        private readonly List<RigidBody> _rigidBodies = new List<RigidBody>();

        public PhysicsComponent(Game game, CollisionSystem collisionSystem, ICollisionCallback callback)
        {
            Game = game;
            CollisionSystem = collisionSystem;
            Callback = callback;
        }

        public Game Game { get; private set; }
        public CollisionSystem CollisionSystem { get; private set; }
        public ICollisionCallback Callback { get; private set; }
        public int ContactIterationCount { get; set; }
        public int CollisionIterationCount { get; set; }
        public float CollisionTolerance { get; set; }
        public List<Constraint> Constraints { get { return _constraints; } }
        public List<RigidBody> RigidBodies { get { return _rigidBodies; } }

        public void Initialize() { }
        public void BeginUpdate(GameTime gameTime) { }
        public void EndUpdate() { }
        public void Dispose() { }
    }

    public abstract class CollisionSystem
    {
        private readonly List<CollisionGroup> _groups = new List<CollisionGroup>();

        public List<CollisionGroup> CollisionGroups { get { return _groups; } }
    }

    public interface ICollisionCallback
    {
        bool OnCollided(CollisionShape shape0, CollisionShape shape1, ref Vector3 normal, IList<CollisionPoint> points);
    }

    public class CollisionPoint
    {
    }
}

namespace Oops.Xna.Framework.Physics.CollisionSystems
{
    public class SweepAndPruneCollisionSystem : CollisionSystem
    {
    }
}
