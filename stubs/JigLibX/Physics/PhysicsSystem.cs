// Stand-in for JigLibX.Physics.PhysicsSystem: a Jitter2 World stepped by Integrate, with JigLibX's controllers, constraints and skin callbacks.
using System.Collections.Generic;
using Jitter2;
using JigLibX.Collision;
using JigLibX.Utils;
using Microsoft.Xna.Framework;

namespace JigLibX.Physics
{
    public class PhysicsSystem
    {
        public enum Solver { Normal }

        /// <summary>Jitter2 restitution is 0..1; the game's elasticities (up to 2.5) are clamped and scaled by this.</summary>
        internal const float RestitutionScale = 0.2f;
        private const float MaxStep = 1f / 60f;

        private readonly List<Body> _bodies = new List<Body>();
        private readonly List<Controller> _controllers = new List<Controller>();
        private readonly List<Constraint> _constraints = new List<Constraint>();
        private readonly List<CollisionInfo> _collisions = new List<CollisionInfo>();
        internal readonly Dictionary<(CollisionSkin, CollisionSkin), bool> PairResults = new Dictionary<(CollisionSkin, CollisionSkin), bool>();
        private CollisionSystem _collisionSystem;
        private Vector3 _gravity;

        internal readonly World World;

        public static PhysicsSystem CurrentPhysicsSystem { get; set; }

        public PhysicsSystem()
        {
            World = new World();
            World.AllowDeactivation = false;
            World.SolveMode = SolveMode.Deterministic;
            World.SubstepCount = 4;
            World.SolverIterations = (8, 4);
            var filter = new JigLibX.SkinFilter(this);
            World.BroadPhaseFilter = filter;
            World.NarrowPhaseFilter = filter;
            World.PostSubStep += step => ApplyConstraints((float)step.SubstepDt);
            Gravity = new Vector3(0f, -9.81f, 0f);
            CurrentPhysicsSystem = this;
        }

        public Vector3 Gravity
        {
            get { return _gravity; }
            set { _gravity = value; World.Gravity = JitterConvert.ToJ(value); }
        }

        public CollisionSystem CollisionSystem
        {
            get { return _collisionSystem; }
            set { _collisionSystem = value; if (value != null) value.System = this; }
        }

        // Held only: Jitter2 runs its own solver with the iterations set above.
        public Solver SolverType { get; set; }
        public int NumCollisionIterations { get; set; }
        public int NumContactIterations { get; set; }
        public int NumPenetrationRelaxtionTimesteps { get; set; }

        public List<Body> Bodies { get { return _bodies; } }
        public List<CollisionInfo> Collisions { get { return _collisions; } }

        public void AddBody(Body body)
        {
            body.EnableIn(this);
        }

        public bool RemoveBody(Body body)
        {
            return body.DisableIn(this);
        }

        internal void Register(Body body)
        {
            if (!_bodies.Contains(body))
                _bodies.Add(body);
        }

        internal void Unregister(Body body)
        {
            _bodies.Remove(body);
        }

        internal void AddController(Controller controller)
        {
            if (!_controllers.Contains(controller))
                _controllers.Add(controller);
        }

        public bool RemoveController(Controller controller) { return _controllers.Remove(controller); }

        internal void AddConstraint(Constraint constraint)
        {
            if (!_constraints.Contains(constraint))
                _constraints.Add(constraint);
        }

        public bool RemoveConstraint(Constraint constraint) { return _constraints.Remove(constraint); }

        /// <summary>
        /// One step of dt seconds: controllers add their forces, which change the velocities at once;
        /// constraints run PreApply and Apply (Apply again after every Jitter2 substep); Jitter2 then
        /// integrates gravity, collides and moves the bodies, calling the skins' callbacks per contact pair.
        /// </summary>
        public void Integrate(float dt)
        {
            if (dt <= 0f)
                return;
            PairResults.Clear();
            foreach (Controller c in _controllers.ToArray())
                c.UpdateController(dt);
            foreach (Body b in _bodies)
                b.ApplyForces(dt);
            Body[] bodies = _bodies.ToArray();
            foreach (Body b in bodies)
                b.BeginIntegrate();
            foreach (Constraint c in _constraints.ToArray())
                c.PreApply(dt);
            ApplyConstraints(dt);
            foreach (Body b in bodies)
                b.SyncMotion();

            // Unlike JigLibX, which runs dt as one time step, this splits dt into equal Jitter2
            // steps of at most about 1/60 s. For example, dt = 0.05 gives ceil(3 - 0.001) = 3
            // steps of 1/60 s. The small offset keeps a dt that float rounding pushes just over a
            // multiple of 1/60 from gaining an extra step.
            int steps = (int)System.MathF.Ceiling(dt / MaxStep - 1e-3f);
            if (steps < 1)
                steps = 1;
            for (int i = 0; i < steps; i++)
                World.Step(dt / steps, false);
            foreach (Body b in bodies)
                b.EndIntegrate();
        }

        private void ApplyConstraints(float dt)
        {
            foreach (Constraint c in _constraints.ToArray())
                c.Apply(dt);
        }
    }
}
