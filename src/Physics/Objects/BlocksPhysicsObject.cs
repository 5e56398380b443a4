/*
 * Wraps one physics object behind a single API that can drive either JigLibX or the Oops physics
 * library, choosing between them on each call from BlocksPhysics.Instance.PhysicsFramework.
 * JigLibX state lives in _body, _collisionSkin, _controller and _constraint. Oops state lives in
 * _rigidBody, _collisionGroup and _collisionShape. The base constructor leaves every handle null,
 * so a subclass must fill the handles for the active back end before forces, velocity, activation
 * or callbacks are used. _totalPosition and _totalOrientation record the last transform applied,
 * so that SetTransform can first undo it through ResetTransform. Mesh and terrain subclasses are
 * skipped by the force and transform methods.
 */
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Blocks.Physics.Objects;
using Blocks.Physics.Forces;
using Blocks.Physics.Constraints;
using Blocks.Physics;
using Microsoft.Xna.Framework.Graphics;
using Blocks.Entities;
using Oops.Xna.Framework.Physics;
using Blocks.Utils;
using JigLibX.Math;

namespace Blocks.Physics.Objects
{
    public abstract class BlocksPhysicsObject
    {
        protected PhysicsType _type;
        protected BoundingBox _boundingBox;
        protected CollisionSkin _collisionSkin;
        protected Body _body;
        protected Vector3 _centerOfMass;
        protected BlocksPhysicsController _controller;
        protected JigLibX.Physics.Constraint _constraint;
        protected CollisionShape _collisionShape;
        protected CollisionGroup _collisionGroup;
        protected RigidBody _rigidBody;
        /// <summary>
        /// Last position and orientation applied through SetTransform. ResetTransform moves the
        /// body by the negation and the inverse of these, then folds them back to zero and
        /// identity.
        /// </summary>
        protected Vector3 _totalPosition;
        protected Matrix _totalOrientation;
        /// <summary>
        /// Kept so that JigLibXCollisionCallback, which has the signature JigLibX expects, can
        /// forward to it.
        /// </summary>
        protected CollisionCallbackDelegate _callback;

        public CollisionSkin CollisionSkin { get { return _collisionSkin; } }
        public Body Body { get { return _body; } }
        /// <summary>
        /// JigLibX uses the body position when there is a body, or else the position of the skin's
        /// first primitive. Oops prefers the rigid body, then the collision group. When none of
        /// these is set, or another framework is active, the result is Identity.
        /// </summary>
        public Matrix Translation
        {
            get
            {
                if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
                {
                    if (_body == null)
                    {
                        if (_collisionSkin != null)
                            return Matrix.CreateTranslation(_collisionSkin.GetPrimitiveLocal(0).Transform.Position);
                    }
                    else
                        return Matrix.CreateTranslation(_body.Position);
                }
                else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
                {
                    if (_rigidBody != null)
                        return Matrix.CreateTranslation(_rigidBody.Position); ;
                    if (_collisionGroup != null)
                        return Matrix.CreateTranslation(_collisionGroup.Position);
                }

                return Matrix.Identity;
            }
        }
        /// <summary>
        /// When a JigLibX body and a skin both exist, the first primitive's local orientation is
        /// multiplied by the body's orientation. Under XNA's row-vector convention, this applies
        /// the primitive rotation first and the body rotation second. Unset handles fall through to
        /// Identity.
        /// </summary>
        public Matrix Orientation
        {
            get
            {
                if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
                {
                    if (_body == null)
                    {
                        if (_collisionSkin != null)
                            return _collisionSkin.GetPrimitiveLocal(0).Transform.Orientation;
                    }
                    else
                    {
                        if (_collisionSkin == null)
                            return _body.Orientation;
                        // This reads the skin through _body.CollisionSkin, while the null test
                        // just above checks the _collisionSkin field.
                        return _body.CollisionSkin.GetPrimitiveLocal(0).Transform.Orientation * _body.Orientation;
                    }
                }
                else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
                {
                    if (_rigidBody != null)
                        return _rigidBody.Orientation;
                    if (_collisionGroup != null)
                        return _collisionGroup.Orientation;
                }

                return Matrix.Identity;
            }
        }
        /// <summary>
        /// Every back-end handle starts null, and the running totals start at zero and identity.
        /// Code that dereferences a handle without checking it needs a subclass to have set that
        /// handle first.
        /// </summary>
        public BlocksPhysicsObject(PhysicsType type)
        {
            _body = null ;
            _collisionSkin = null ;
            _constraint = null ;
            _collisionGroup = null;
            _collisionShape = null;
            _rigidBody = null;
            _controller = null;
            _boundingBox = new BoundingBox();
            _centerOfMass = Vector3.Zero;
            _totalPosition = Vector3.Zero;
            _totalOrientation = Matrix.Identity;
            _type = type;
        }

        public BlocksPhysicsObject()
            : this(PhysicsType.Static)
        {
        }

        /// <summary>
        /// Works only under JigLibX with a body, and otherwise returns Vector3.Zero. A solid,
        /// mass-typed primitive description is passed to the skin, which writes back the mass, the
        /// centre of mass and both inertia matrices. The incoming mass parameter is overwritten by
        /// the value the skin returns. Because the skin is dereferenced whenever _body is set, the
        /// skin must also be non-null.
        /// </summary>
        protected Vector3 SetMassProperties(float mass)
        {
            if (BlocksPhysics.Instance.PhysicsFramework != PhysicsFramework.JIGLIBX)
                return Vector3.Zero;
            if (_body != null)
            {
                Matrix inertia;
                Matrix inverseInertia;
                PrimitiveProperties primitiveProperties = new PrimitiveProperties( PrimitiveProperties.MassDistributionEnum.Solid, PrimitiveProperties.MassTypeEnum.Mass, mass);
                _collisionSkin.GetMassProperties(primitiveProperties, out mass, out _centerOfMass, out inertia, out inverseInertia);
                _body.BodyInertia = inverseInertia;
                _body.Mass = mass;
                return _centerOfMass;
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// Calls are ignored for meshes, terrain, or while physics is paused. Under JigLibX the
        /// call goes to _controller, which must be set. Under Oops the force is first scaled by
        /// OOPS_FORCE_RATIO.
        /// </summary>
        public void ApplyForce(Vector3 force, ForceType forceType)
        {
            if (this is BlocksPhysicsMesh || this is BlocksPhysicsTerrain || BlocksPhysics.Instance.Paused)
                return;
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
                _controller.ApplyForce(force, forceType);
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                force *= BlocksPhysics.OOPS_FORCE_RATIO;
                if (forceType == ForceType.LOCAL)
                    _rigidBody.ApplyLocalForce(ref force);
                else
                    _rigidBody.ApplyWorldForce(ref force);
            }
        }

        /// <summary>
        /// For a local force under Oops, both the force and the point are rotated by the body's
        /// orientation, and the point is then offset by the body's position. This turns body-space
        /// input into world space before a world force is applied. Example: with identity
        /// orientation and the body at (0,10,0), a local point (1,0,0) becomes world point
        /// (1,10,0).
        /// </summary>
        public void ApplyForceAt(Vector3 force, Vector3 position, ForceType forceType)
        {
            if (this is BlocksPhysicsMesh || this is BlocksPhysicsTerrain || BlocksPhysics.Instance.Paused)
                return;
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
                _controller.ApplyForceAt(force, position, forceType);
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                force *= BlocksPhysics.OOPS_FORCE_RATIO;
                if (forceType == ForceType.LOCAL)
                {
                    force = Vector3.Transform(force, _rigidBody.Orientation);
                    position = Vector3.Transform(position, _rigidBody.Orientation);
                    position += _rigidBody.Position;
                    _rigidBody.ApplyWorldForce(ref force, ref position);
                }
                else
                    _rigidBody.ApplyWorldForce(ref force, ref position);
            }
        }

        /// <summary>
        /// Only JigLibX is handled. A body takes precedence over a bare skin, so only one of the
        /// two is removed. The controller and constraint are removed separately when they are
        /// present.
        /// </summary>
        public virtual void RemoveFromPhysicsSystem()
        {
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                if (_body != null)
                    BlocksPhysics.Instance.RemoveObject(_body);
                else if (_collisionSkin != null)
                    BlocksPhysics.Instance.RemoveObject(_collisionSkin);
                if (_controller != null)
                    BlocksPhysics.Instance.JigLibX.RemoveController(_controller);
                if (_constraint != null)
                    BlocksPhysics.Instance.JigLibX.RemoveConstraint(_constraint);
            }
        }

        /// <summary>
        /// Adds only the body, or else the skin. The controller and constraint are not added here,
        /// although RemoveFromPhysicsSystem removes them.
        /// </summary>
        public virtual void AddToPhysicsSystem()
        {
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                if (_body != null)
                    BlocksPhysics.Instance.AddObject(_body);
                else if (_collisionSkin != null)
                    BlocksPhysics.Instance.AddObject(_collisionSkin);
            }
        }

        /// <summary>
        /// There is no null check, so the matching body or rigid body must exist.
        /// </summary>
        public void Activate()
        {
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
                _body.EnableBody();
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
                _rigidBody.Activate();
        }

        /// <summary>
        /// Example: a last transform of (5,0,2) gives undoPos (-5,0,-2), which is passed to MoveTo
        /// or UpdateTransform. Afterwards _totalPosition is zero and _totalOrientation is total
        /// times its inverse, which is identity. Under Oops, forces, velocity and rotation are also
        /// cleared.
        /// </summary>
        public void ResetTransform()
        {
            if ((this is BlocksPhysicsTerrain || this is BlocksPhysicsMesh))
                return;
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                if (_body != null)
                {
                    Vector3 undoPos = _totalPosition * -1;
                    Matrix undoOrientation = Matrix.Invert(_totalOrientation);
                    _body.MoveTo(undoPos, undoOrientation);
                    _totalPosition += undoPos;
                    _totalOrientation = _totalOrientation * undoOrientation;
                }
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                if (_rigidBody != null)
                {
                    Vector3 undoPos = _totalPosition * -1; ;
                    Matrix undoOrientation = Matrix.Invert(_totalOrientation);
                    _rigidBody.UpdateTransform(ref undoPos, ref undoOrientation);
                    _rigidBody.ClearForces();
                    _rigidBody.Velocity = Vector3.Zero;
                    _rigidBody.Rotation = Vector3.Zero;
                    _totalPosition += undoPos;
                    _totalOrientation = _totalOrientation * undoOrientation;
                }
            }
        }

        /// <summary>
        /// The reset runs first so the running totals start from zero and identity. The new
        /// position and orientation then replace the totals rather than adding to them. Under Oops,
        /// forces are cleared and the body is activated after the move.
        /// </summary>
        public void SetTransform(Vector3 position, Matrix orientation)
        {
            if (this is BlocksPhysicsTerrain || this is BlocksPhysicsMesh)
                return;
            ResetTransform();

            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                if (_body != null)
                {
                    _body.MoveTo(position, orientation);
                    _totalPosition = position;
                    _totalOrientation = orientation;
                }
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                if (_rigidBody != null)
                {
                    _rigidBody.UpdateTransform(ref position, ref orientation);
                    _totalPosition = position;
                    _totalOrientation = orientation;
                    _rigidBody.ClearForces();
                    _rigidBody.Activate();
                }
            }
        }

        /// <summary>
        /// A non-kinematic object sets the body velocity directly. A kinematic object writes
        /// DesiredVelocity on its constraint, so that constraint must be a
        /// KinematicZConstraint_JigLibX; otherwise the "as" cast gives null. Under Oops this method
        /// does nothing.
        /// </summary>
        public void SetVelocity(Vector3 velocity)
        {
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                if (_type != PhysicsType.Kinematic)
                    _body.Velocity = velocity;
                else
                    (_constraint as KinematicZConstraint_JigLibX).DesiredVelocity = velocity;
            }
        }

        /// <summary>
        /// Mirrors SetVelocity for JigLibX. Under Oops it reads the rigid body's velocity. In every
        /// remaining case it returns zero.
        /// </summary>
        public Vector3 GetVelocity()
        {
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                if (_type != PhysicsType.Kinematic)
                    return _body.Velocity;
                else
                    return (_constraint as KinematicZConstraint_JigLibX).DesiredVelocity;
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                if (_rigidBody != null)
                    return _rigidBody.Velocity;
            }

            return Vector3.Zero;
        }

        /// <summary>
        /// The result is cached in _boundingBox. If no handle is set, the box from the previous
        /// call is returned, or a default BoundingBox if there has been no earlier call. Under
        /// JigLibX only the first primitive's local box is used.
        /// </summary>
        public BoundingBox GetBoundingBox()
        {
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                if (_body != null)
                {
                    var box = _body.CollisionSkin.GetPrimitiveLocal(0).GetBoundingBox();
                    _boundingBox.Min = box.MinPos;
                    _boundingBox.Max = box.MaxPos;
                }
                else if (_collisionSkin != null)
                {
                    var box = _collisionSkin.GetPrimitiveLocal(0).GetBoundingBox();
                    _boundingBox.Min = box.MinPos;
                    _boundingBox.Max = box.MaxPos;
                }
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                if (_rigidBody != null)
                {
                    _boundingBox = _rigidBody.CollisionGroup.AABB;
                }
                else if (_collisionGroup != null)
                {
                    _boundingBox = _collisionGroup.AABB;
                }
            }

            return _boundingBox;
        }

        /// <summary>
        /// Under JigLibX, _collisionSkin must be set. Its local wireframe is transformed by the
        /// body when one exists. Under Oops, only CollisionBox shapes are drawn, and the rigid
        /// body's first shape replaces _collisionShape when a rigid body exists.
        /// </summary>
        public virtual void DrawPhysicsDebug()
        {
            if (PhysicsDebug.Instance.Enabled)
            {
                if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
                {
                    VertexPositionColor[] box = _collisionSkin.GetLocalSkinWireframe();
                    if (_body != null && _body.CollisionSkin != null)
                        _body.TransformWireframe(box);
                    PhysicsDebug.Instance.DrawDebugShape(box);
                }

                else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
                {
                    CollisionShape shapeToDraw = _collisionShape;
                    if (_rigidBody != null)
                        shapeToDraw = _rigidBody.CollisionGroup.CollisionShapes[0];
                    if (shapeToDraw is CollisionBox)
                    {
                        Vector3[] corners = (shapeToDraw as CollisionBox).Corners;

                        // Read as consecutive pairs, the 30 vertices give 15 segments. These cover
                        // all 12 distinct pairings used among the eight corners, with the pairs
                        // 4–7, 3–2 and 6–5 each appearing twice.
                        VertexPositionColor[] verts = new VertexPositionColor[30];
                        verts[0] = new VertexPositionColor(corners[0], Color.Blue);
                        verts[1] = new VertexPositionColor(corners[1], Color.Blue);
                        verts[2] = new VertexPositionColor(corners[1], Color.Green);
                        verts[3] = new VertexPositionColor(corners[2], Color.Green);
                        verts[4] = new VertexPositionColor(corners[2], Color.Blue);
                        verts[5] = new VertexPositionColor(corners[3], Color.Blue);
                        verts[6] = new VertexPositionColor(corners[3], Color.Green);
                        verts[7] = new VertexPositionColor(corners[0], Color.Green);


                        verts[8] = new VertexPositionColor(corners[0], Color.Red);
                        verts[9] = new VertexPositionColor(corners[4], Color.Red);
                        verts[10] = new VertexPositionColor(corners[4], Color.Blue);
                        verts[11] = new VertexPositionColor(corners[5], Color.Blue);
                        verts[12] = new VertexPositionColor(corners[5], Color.Green);
                        verts[13] = new VertexPositionColor(corners[6], Color.Green);
                        verts[14] = new VertexPositionColor(corners[6], Color.Blue);
                        verts[15] = new VertexPositionColor(corners[7], Color.Blue);
                        verts[16] = new VertexPositionColor(corners[7], Color.Green);
                        verts[17] = new VertexPositionColor(corners[4], Color.Green);

                        verts[18] = new VertexPositionColor(corners[4], Color.Green);
                        verts[19] = new VertexPositionColor(corners[7], Color.Green);
                        verts[20] = new VertexPositionColor(corners[7], Color.Red);
                        verts[21] = new VertexPositionColor(corners[3], Color.Red);
                        verts[22] = new VertexPositionColor(corners[3], Color.Blue);
                        verts[23] = new VertexPositionColor(corners[2], Color.Blue);
                        verts[24] = new VertexPositionColor(corners[2], Color.Red);
                        verts[25] = new VertexPositionColor(corners[6], Color.Red);
                        verts[26] = new VertexPositionColor(corners[6], Color.Green);
                        verts[27] = new VertexPositionColor(corners[5], Color.Green);
                        verts[28] = new VertexPositionColor(corners[5], Color.Red);
                        verts[29] = new VertexPositionColor(corners[1], Color.Red);
                        PhysicsDebug.Instance.DrawDebugShape(verts);
                    }
                }
            }
        }

        /// <summary>
        /// JigLibX only. The call is skipped when the other entity has no skin, and it requires
        /// this object's own skin to be set.
        /// </summary>
        public void AddNonCollidable(PhysicsEntity entity)
        {
            if (BlocksPhysics.Instance.PhysicsFramework != PhysicsFramework.JIGLIBX || entity.CollisionSkin == null)
                return;
            _collisionSkin.NonCollidables.Add(entity.CollisionSkin);
        }

        /// <summary>
        /// Each call replaces _callback. Under JigLibX, each call also subscribes the adapter again
        /// with +=, so calling this twice makes the stored callback run twice per collision.
        /// </summary>
        public void SetCollisionCallback(CollisionCallbackDelegate callback)
        {
            _callback = callback;
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
                _collisionSkin.callbackFn += JigLibXCollisionCallback;
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
                BlocksPhysics.Instance.SetCollisionCallbackOops(_collisionShape, callback);
        }

        /// <summary>
        /// Forwards both skins to the stored callback. The value handed back to JigLibX is always
        /// true, whatever the callback did.
        /// </summary>
        private bool JigLibXCollisionCallback(ref CollisionSkin owner, ref CollisionSkin collidee)
        {
            _callback(ref owner, ref collidee);
            return true;
        }
    }
}
