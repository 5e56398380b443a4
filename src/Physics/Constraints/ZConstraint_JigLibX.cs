/*
 * A JigLibX constraint that keeps a body moving in the XY plane. On each Apply it clears the
 * body's Z velocity and its angular velocity about X and Y, leaving only spin about Z. PreApply
 * marks the constraint unsatisfied at the start of each step so the solver calls Apply again.
 * Destroy detaches it from its body.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Physics;
using JigLibX.Geometry;

namespace Blocks.Physics.Constraints
{
    public class ZConstraint_JigLibX : JigLibX.Physics.Constraint
    {
        private Body _body;

        public ZConstraint_JigLibX(Body body)
        {
            _body = body;
        }

        #region Constraint Members

        public override void Destroy()
        {
            // After the first Destroy the body reference is null, so a second Destroy skips
            // removal and only disables the constraint.
            if (_body != null)
            {
                _body.RemoveConstraint(this);
            }

            _body = null;
            DisableConstraint();
        }

        public override void PreApply(float dt)
        {
            Satisfied = false;
        }

        public override bool Apply(float dt)
        {
            // The rate is read out, edited and then assigned back as a whole, so the zeroed
            // components actually reach the body.
            JigLibX.Math.TransformRate rate = _body.TransformRate;
            rate.Velocity.Z = 0f;
            rate.AngularVelocity.X = 0f;
            rate.AngularVelocity.Y = 0f;
            _body.TransformRate = rate;

            Satisfied = true;
            return true;
        }
    }

    #endregion
}
