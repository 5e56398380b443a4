// Stand-in for JigLibX.Physics.Body: a rigid body kept on a Jitter2 RigidBody while enabled, and in fields while not.
using System.Collections.Generic;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using JigLibX.Collision;
using JigLibX.Math;
using JigLibX.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Physics
{
    public class Body
    {
        private readonly List<Constraint> _constraints = new List<Constraint>();
        private PhysicsSystem _system;
        private RigidBody _rb;

        // State while not in a world.
        private Vector3 _position;
        private Matrix _orientation = Matrix.Identity;
        private Vector3 _velocity, _angularVelocity;

        private float _mass = 1f;
        private Matrix _bodyInertia = Matrix.Identity;
        private bool _immovable, _applyGravity = true;
        private bool _immovableInConstraints;   // made immovable during this step's constraint pass
        private bool _integrating;              // inside PhysicsSystem.Integrate: motion type changes wait
        private JVector _force, _torque;        // world space, cleared each step

        public CollisionSkin CollisionSkin { get; set; }
        public object ExternalData { get; set; }

        public bool Immovable
        {
            get { return _immovable; }
            set
            {
                _immovable = value;
                if (!_integrating)
                    SyncMotion();
                else if (value)
                    _immovableInConstraints = true;
            }
        }

        public bool ApplyGravity
        {
            get { return _applyGravity; }
            set { _applyGravity = value; if (_rb != null) _rb.AffectedByGravity = value; }
        }

        public float Mass
        {
            get { return _mass; }
            set { _mass = value; SyncMass(); }
        }

        /// <summary>Inertia tensor about the centre of mass, in body space.</summary>
        public Matrix BodyInertia
        {
            get { return _bodyInertia; }
            set { _bodyInertia = value; SyncMass(); }
        }

        public Vector3 Position
        {
            get { return _rb != null ? JitterConvert.ToXna(_rb.Position) : _position; }
            set { _position = value; if (_rb != null) _rb.Position = JitterConvert.ToJ(value); }
        }

        public Matrix Orientation
        {
            get { return _rb != null ? JitterConvert.ToXna(_rb.Orientation) : _orientation; }
            set { _orientation = value; if (_rb != null) _rb.Orientation = JitterConvert.ToJQuaternion(value); }
        }

        public Vector3 Velocity
        {
            get { return _rb != null ? JitterConvert.ToXna(_rb.Velocity) : _velocity; }
            set { _velocity = value; if (Moving) _rb.Velocity = JitterConvert.ToJ(value); }
        }

        public Vector3 AngularVelocity
        {
            get { return _rb != null ? JitterConvert.ToXna(_rb.AngularVelocity) : _angularVelocity; }
            set { _angularVelocity = value; if (Moving) _rb.AngularVelocity = JitterConvert.ToJ(value); }
        }

        public TransformRate TransformRate
        {
            get { return new TransformRate { Velocity = Velocity, AngularVelocity = AngularVelocity }; }
            set { Velocity = value.Velocity; AngularVelocity = value.AngularVelocity; }
        }

        // Jitter2 refuses velocities on static bodies.
        private bool Moving { get { return _rb != null && _rb.MotionType != MotionType.Static; } }

        /// <summary>Absolute placement; clears linear and angular velocity.</summary>
        public void MoveTo(Vector3 pos, Matrix orientation)
        {
            Position = pos;
            Orientation = orientation;
            Velocity = Vector3.Zero;
            AngularVelocity = Vector3.Zero;
        }

        public void AddConstraint(Constraint constraint)
        {
            if (!_constraints.Contains(constraint))
                _constraints.Add(constraint);
        }

        public bool RemoveConstraint(Constraint constraint) { return _constraints.Remove(constraint); }

        public void AddWorldForce(Vector3 force)
        {
            _force += JitterConvert.ToJ(force);
        }

        /// <summary>World force at a world point: also a torque about the body position.</summary>
        public void AddWorldForce(Vector3 force, Vector3 pos)
        {
            JVector f = JitterConvert.ToJ(force);
            _force += f;
            _torque += JVector.Cross(JitterConvert.ToJ(pos - Position), f);
        }

        public void AddBodyForce(Vector3 force)
        {
            AddWorldForce(JitterConvert.Rotate(force, Orientation));
        }

        /// <summary>Body-space force at a body-space point.</summary>
        public void AddBodyForce(Vector3 force, Vector3 pos)
        {
            Matrix o = Orientation;
            AddWorldForce(JitterConvert.Rotate(force, o), Position + JitterConvert.Rotate(pos, o));
        }

        public void EnableBody()
        {
            EnableIn(PhysicsSystem.CurrentPhysicsSystem);
        }

        public void DisableBody()
        {
            if (_system != null)
                DisableIn(_system);
        }

        public void SetActive()
        {
            if (_rb != null && _rb.MotionType != MotionType.Static)
                _rb.SetActivationState(true);
        }

        public void SetInactive()
        {
            if (_rb != null && _rb.MotionType != MotionType.Static)
                _rb.SetActivationState(false);
        }

        /// <summary>Moves debug wireframe points from body space to world space.</summary>
        public void TransformWireframe(VertexPositionColor[] wireframe)
        {
            Vector3 p = Position;
            Matrix o = Orientation;
            for (int i = 0; i < wireframe.Length; i++)
                wireframe[i].Position = p + JitterConvert.Rotate(wireframe[i].Position, o);
        }

        internal void EnableIn(PhysicsSystem system)
        {
            if (_rb != null || system == null)
                return;
            _system = system;
            _rb = system.World.CreateRigidBody();
            _rb.Tag = CollisionSkin;
            _rb.AffectedByGravity = _applyGravity;
            _rb.Damping = (0f, 0f);
            if (CollisionSkin != null)
            {
                CollisionSkin.Rigid = _rb;
                CollisionSkin.RebuildShapes();
                if (system.CollisionSystem != null && !system.CollisionSystem.CollisionSkins.Contains(CollisionSkin))
                    system.CollisionSystem.CollisionSkins.Add(CollisionSkin);
            }
            SyncMotion();
            SyncMass();
            _rb.Position = JitterConvert.ToJ(_position);
            _rb.Orientation = JitterConvert.ToJQuaternion(_orientation);
            Velocity = _velocity;
            AngularVelocity = _angularVelocity;
            system.Register(this);
        }

        internal bool DisableIn(PhysicsSystem system)
        {
            if (_rb == null || system != _system)
                return false;
            _position = Position;
            _orientation = Orientation;
            _velocity = Velocity;
            _angularVelocity = AngularVelocity;
            system.World.Remove(_rb);
            _rb = null;
            if (CollisionSkin != null)
                CollisionSkin.Rigid = null;
            system.Unregister(this);
            _system = null;
            return true;
        }

        /// <summary>Turns this step's forces into velocity changes (dv = F/m dt, dw = I^-1 T dt).</summary>
        internal void ApplyForces(float dt)
        {
            if (_rb != null && _rb.MotionType == MotionType.Dynamic && _mass > 0f)
            {
                _rb.Velocity += _force * (dt / _mass);
                JMatrix r = JMatrix.CreateFromQuaternion(_rb.Orientation);
                JMatrix invWorld = JMatrix.MultiplyTransposed(JMatrix.Multiply(r, _rb.InverseInertia.ToMatrix()), r);
                _rb.AngularVelocity += JVector.Transform(_torque, invWorld) * dt;
            }
            _force = JVector.Zero;
            _torque = JVector.Zero;
        }

        internal void BeginIntegrate()
        {
            _integrating = true;
            _immovableInConstraints = false;
        }

        internal void EndIntegrate()
        {
            _integrating = false;
        }

        /// <summary>
        /// Called after the constraint pass. A body made immovable there and freed again (the game's
        /// kinematic blocks) keeps the velocity its constraint gave it and is not pushed by contacts.
        /// </summary>
        internal void SyncMotion()
        {
            if (_rb == null)
                return;
            MotionType wanted = _immovable ? MotionType.Static : _immovableInConstraints ? MotionType.Kinematic : MotionType.Dynamic;
            if (_rb.MotionType != wanted)
            {
                JVector v = _rb.Velocity, w = _rb.AngularVelocity;
                _rb.MotionType = wanted;
                if (wanted != MotionType.Static)
                {
                    _rb.Velocity = v;
                    _rb.AngularVelocity = w;
                    SyncMass();
                }
            }
        }

        private void SyncMass()
        {
            if (_rb == null || _rb.MotionType == MotionType.Static)
                return;
            float mass = _mass > 0f ? _mass : 1f;
            JMatrix j = JitterConvert.ToJ(_bodyInertia);
            var inertia = new JSymmetricMatrix(j.M11, j.M12, j.M13, j.M22, j.M23, j.M33);
            // A tensor whose determinant is at most 1e-9, such as an all-zero one, is not used
            // here. Jitter2 then works out the inertia from the attached shapes with the given
            // mass, whereas JigLibX keeps whatever tensor it is given.
            if (j.Determinant() > 1e-9f)
                _rb.SetMassInertia(inertia, mass, false);
            else
                _rb.SetMassInertia(mass);
        }
    }
}
