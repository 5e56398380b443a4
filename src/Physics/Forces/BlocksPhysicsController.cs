/*
 * Feeds one pending world-space force and one body-space force into a JigLibX body. Callers set
 * them through ApplyForce, ApplyForceAt or the properties. UpdateController hands both to the body
 * and then clears all four values, so a force acts for one update only and must be set again each
 * step to keep acting.
 */
using Microsoft.Xna.Framework;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;

namespace Blocks.Physics.Forces
{
    public class BlocksPhysicsController : Controller
    {
        private Body _body;
        private Vector3 _worldForce;
        private Vector3 _worldForcePosition;
        private Vector3 _localForce;
        private Vector3 _localForcePosition;

        public Vector3 WorldForce
        {
            get { return _worldForce; }
            set { _worldForce = value; }
        }

        public Vector3 WorldForcePosition
        {
            get { return _worldForcePosition; }
            set { _worldForcePosition = value; }
        }

        public Vector3 LocalForce
        {
            get { return _localForce; }
            set { _localForce = value; }
        }

        public Vector3 LocalForcePosition
        {
            get { return _localForcePosition; }
            set { _localForcePosition = value; }
        }

        public BlocksPhysicsController( Body body )
        {
            _body = body;
            ResetForces();
        }

        public void ResetForces()
        {
            _localForce             = Vector3.Zero;
            _localForcePosition     = Vector3.Zero;
            _worldForce             = Vector3.Zero;
            _worldForcePosition     = Vector3.Zero;
        }

        public override void UpdateController( float dt )
        {
            // A zero position also means "no position", so the overload without a point is used. A
            // force meant to act exactly at the origin point is handled the same way.
            if ( _worldForcePosition == Vector3.Zero )
            {
                _body.AddWorldForce( _worldForce );
            }
            else
            {
                _body.AddWorldForce( _worldForce, _worldForcePosition );
            }

            if ( _localForcePosition == Vector3.Zero )
            {
                _body.AddBodyForce( _localForce );
            }
            else
            {
                _body.AddBodyForce( _localForce, _localForcePosition );
            }

            // Clearing here stops the same force from being added again on the next update.
            ResetForces();
        }

        /// <summary>
        /// Overwrites rather than adds, so a second call before the next update replaces the first
        /// force. Any position set earlier by ApplyForceAt is kept.
        /// </summary>
        public void ApplyForce( Vector3 force, ForceType type )
        {
            if ( type == ForceType.LOCAL )
            {
                _localForce = force;
            }
            else
            {
                _worldForce = force;
            }
        }

        public void ApplyForceAt( Vector3 force, Vector3 position, ForceType type )
        {
            if ( type == ForceType.LOCAL )
            {
                _localForce = force;
                _localForcePosition = position;
            }
            else
            {
                _worldForce = force;
                _worldForcePosition = position;
            }
        }
    }
}
