// Stand-in for JigLibX.Physics.Controller and Constraint: game subclasses called by PhysicsSystem.Integrate every step.
namespace JigLibX.Physics
{
    public abstract class Controller
    {
        private PhysicsSystem _system;

        /// <summary>Called once per Integrate, before the step, to add forces.</summary>
        public abstract void UpdateController(float dt);

        public void EnableController()
        {
            _system = PhysicsSystem.CurrentPhysicsSystem;
            if (_system != null)
                _system.AddController(this);
        }

        public void DisableController()
        {
            if (_system != null)
                _system.RemoveController(this);
        }
    }

    public abstract class Constraint
    {
        private PhysicsSystem _system;

        public bool Satisfied { get; set; }

        /// <summary>Called once per Integrate before any Apply.</summary>
        public abstract void PreApply(float dt);

        /// <summary>Called before the step and after every Jitter2 substep; sets velocities on its bodies.</summary>
        public abstract bool Apply(float dt);

        public virtual void Destroy()
        {
            DisableConstraint();
        }

        public void EnableConstraint()
        {
            _system = PhysicsSystem.CurrentPhysicsSystem;
            if (_system != null)
                _system.AddConstraint(this);
        }

        public void DisableConstraint()
        {
            if (_system != null)
                _system.RemoveConstraint(this);
        }
    }
}
