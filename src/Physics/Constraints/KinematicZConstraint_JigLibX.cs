/*
 * Constraint that drives a JigLibX body at a chosen velocity in X and Y while holding its Z
 * velocity and all rotation at zero.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Physics;

namespace Blocks.Physics.Constraints
{
  public class KinematicZConstraint_JigLibX : Constraint
  {
    private Body _body;
    private Vector3 _desiredVelocity;

    public Vector3 DesiredVelocity
    {
      get { return _desiredVelocity; }
      set { _desiredVelocity = value; }
    }

    public KinematicZConstraint_JigLibX(Body body)
    {
      _body = body;
      _desiredVelocity = Vector3.Zero;
    }

    /// <summary>
    /// Detaches from the body before dropping the reference, then disables the constraint.
    /// </summary>
    public override void Destroy()
    {
      if (_body != null)
      {
        _body.RemoveConstraint(this);
      }
      _body = null;
      DisableConstraint();
    }

    public override void PreApply(float dt)
    {
      // Marks the constraint unsatisfied and the body immovable until Apply runs, which writes the
      // velocities and makes the body movable again.
      Satisfied = false;
      _body.Immovable = true;
    }

    public override bool Apply(float dt)
    {
      JigLibX.Math.TransformRate trfRate = _body.TransformRate;
      trfRate.Velocity.Z = 0;
      trfRate.Velocity.X = _desiredVelocity.X;
      trfRate.Velocity.Y = _desiredVelocity.Y;
      trfRate.AngularVelocity.X = 0;
      trfRate.AngularVelocity.Y = 0;
      trfRate.AngularVelocity.Z = 0;
      _body.TransformRate = trfRate;
      Satisfied = true;
      _body.Immovable = false;

      return true;
    }
  }
}
