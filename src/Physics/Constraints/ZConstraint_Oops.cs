/*
 * A constraint that pins one rigid body to the game's Z plane and zeroes the X and Y parts of its
 * Rotation each time it is solved, marking itself unsatisfied again before every step.
 */
using Microsoft.Xna.Framework;
using Oops.Xna.Framework.Physics;

namespace Blocks.Physics.Constraints
{
    public class ZConstraint_Oops : Constraint
    {
        private RigidBody _rigidBody;

        public ZConstraint_Oops(RigidBody body)
        {
            _rigidBody = body;
        }

        protected override void OnAdded()
        {
            base.OnAdded();
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            // After removal the body reference is gone, so Solve must not run on a removed
            // constraint.
            _rigidBody = null;
        }

        protected override void PreStep(float elapsed)
        {
            // Clearing the flag on each pre-step makes the solver call Solve again on every step.
            satisfied = false;
        }

        protected override bool Solve(float elapsed)
        {
            _rigidBody.Rotation.X = 0;
            _rigidBody.Rotation.Y = 0;

            _rigidBody.Position.Z = Blocks.ZPlane;

            satisfied = true;

            return true;
        }
    }
}
