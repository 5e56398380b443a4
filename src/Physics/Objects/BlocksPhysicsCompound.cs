/*
 * Builds one rigid body out of box primitives for whichever physics backend BlocksPhysics.Instance
 * selects (JigLibX, Oops or Box2D) and hands it to that backend. Callers construct it with a
 * physics type, add boxes with AddBox, then call Finalize to set mass, place it in the world and
 * enable or register it. AddBox has no effect once Finalize has run. Under JigLibX the shapes live
 * in a CollisionSkin attached to a Body. Under Oops a static compound keeps only a CollisionGroup
 * and a dynamic one a RigidBody with its own group, while the Box2D branches create nothing.
 */
using System;

using Blocks.Physics.Constraints;
using Blocks.Physics.Forces;
using Blocks.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Oops.Xna.Framework.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace Blocks.Physics.Objects
{
    class BlocksPhysicsCompound : BlocksPhysicsObject
    {
        /// <summary>
        /// Set by Finalize; once true, AddBox returns at once, so the set of shapes cannot change
        /// after mass and placement are computed.
        /// </summary>
        private bool _finalized;

        /// <summary>
        /// Each later method branches on the same framework setting and uses the fields built in
        /// the matching branch here, so those fields exist only for the framework active at
        /// construction.
        /// </summary>
        public BlocksPhysicsCompound(PhysicsType type, bool zConstrain)
            : base(type)
        {
            _finalized = false;
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                _body = new Body();

                _collisionSkin = new CollisionSkin(_body);
                _body.CollisionSkin = _collisionSkin;

                // Static compounds are immovable in JigLibX, and only non-static ones get a
                // BlocksPhysicsController below.
                _body.Immovable = (type == PhysicsType.Static) ? true : false;

                if (type != PhysicsType.Static)
                {
                    _controller = new BlocksPhysicsController(_body);
                    _controller.EnableController();
                }

                // Under JigLibX the Z constraint is attached to the body itself, whereas the Oops
                // branch registers it with BlocksPhysics.
                if (zConstrain)
                {
                    ZConstraint_JigLibX constraint = new ZConstraint_JigLibX(_body);
                    _body.AddConstraint(constraint);
                    constraint.EnableConstraint();
                }
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                // A static Oops compound has no RigidBody, only a CollisionGroup, and zConstrain
                // is ignored for it. AddBox and Finalize choose between the two by type, and
                // DrawPhysicsDebug by whether _rigidBody is set.
                if (type == PhysicsType.Static)
                {
                    _collisionGroup = new CollisionGroup();
                }
                else
                {
                    _rigidBody = new RigidBody();
                    _rigidBody.Flags = 0;

                    if (zConstrain)
                    {
                        ZConstraint_Oops constraint = new ZConstraint_Oops(_rigidBody);
                        BlocksPhysics.Instance.AddConstraint(constraint);
                    }
                }
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.BOX2D)
            {
            }
        }


        // Adds a box to the compound.
        public void AddBox(Vector3 position, Matrix orientation, Vector3 scale, BlocksPhysicsMaterial mat)
        {
            if (_finalized)
                return;

            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                // The box is shifted back by half its size: position (0,0,0) with scale (2,4,2)
                // gives a corner at (-1,-2,-1) and, with identity orientation, spans to (1,2,1).
                Box jigBox = new Box(position - 0.5f * scale, orientation, scale);
                MaterialProperties jigProps = new MaterialProperties(mat.Restitution, mat.StaticFriction, mat.DynamicFriction);
                _collisionSkin.AddPrimitive(jigBox, jigProps);
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                CollisionBox collisionBox = new CollisionBox();

                collisionBox.OffsetPosition = position;
                collisionBox.OffsetOrientation = orientation;
                // Oops boxes take half-extents, so scale (2,4,2) becomes extents (1,2,1); Finalize
                // doubles them again to get volume.
                collisionBox.Extents = scale / 2;
                collisionBox.StaticFriction = mat.StaticFriction;
                collisionBox.DynamicFriction = mat.DynamicFriction;
                collisionBox.Restitution = mat.Restitution;

                if (_type == PhysicsType.Static)
                {
                    _collisionGroup.CollisionShapes.Add(collisionBox);
                }
                else
                {
                    _rigidBody.CollisionGroup.CollisionShapes.Add(collisionBox);
                }
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.BOX2D)
            {
            }
        }

        // Finalize the compound by moving it to the appropriate position.
        public void Finalize(float mass, Vector3 position, Matrix orientation)
        {
            // No más box additions allowed.
            _finalized = true;

            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                SetMassProperties(mass);

                // The body keeps an identity orientation; the requested rotation is applied
                // instead to the collision skin's primitives, as a local transform about the body
                // origin.
                _body.MoveTo(position, Matrix.Identity);
                _collisionSkin.ApplyLocalTransform(new Transform(Vector3.Zero, orientation));

                // Enabling comes last, so the body joins the simulation after its mass and
                // position are set.
                _body.EnableBody();
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                if (_type == PhysicsType.Static)
                {
                    // A static Oops compound is only positioned and added as a bare collision
                    // group, with no mass.
                    _collisionGroup.UpdateTransform(ref position, ref orientation);
                    BlocksPhysics.Instance.AddObject(_collisionGroup);
                }
                else
                {
                    // Calculate total volume for mass calculations.
                    float totalVolume = 0.0f;
                    // Only CollisionBox shapes count toward volume; any other shape adds nothing.
                    foreach (CollisionShape shape in _rigidBody.CollisionGroup.CollisionShapes)
                    {
                        if (shape is CollisionBox)
                        {
                            // Doubling the half-extents recovers the side lengths: extents (1,2,1)
                            // give 2*4*2 = 16.
                            Vector3 extents = (shape as CollisionBox).Extents * 2.0f;
                            totalVolume += extents.X * extents.Y * extents.Z;
                        }
                    }
                    // With no boxes, a volume of 1 avoids dividing by zero, and the density passed
                    // on equals the mass.
                    if (totalVolume == 0.0f)
                        totalVolume = 1.0f;

                    // Mass is spread evenly by volume: mass 8 over volume 16 passes a density of
                    // 0.5.
                    _rigidBody.CalculateMassProperties(mass / totalVolume);

                    _rigidBody.UpdateTransform(ref position, ref orientation);

                    BlocksPhysics.Instance.AddObject(_rigidBody);
                }
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.BOX2D)
            {
            }
        }

        /// <summary>
        /// Draws only while PhysicsDebug is enabled. JigLibX and Box2D use the base drawing, while
        /// Oops boxes are drawn here from their corners.
        /// </summary>
        public override void DrawPhysicsDebug()
        {
            if (PhysicsDebug.Instance.Enabled)
            {

                if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
                {
                    base.DrawPhysicsDebug();
                }
                else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
                {
                    // Dynamic compounds draw the RigidBody's group; static ones, which have no
                    // RigidBody, use _collisionGroup.
                    CollisionGroup cg = _collisionGroup;
                    if (_rigidBody != null)
                    {
                        cg = _rigidBody.CollisionGroup;
                    }

                    foreach (CollisionShape shape in cg.CollisionShapes)
                    {
                        if (shape is CollisionBox)
                        {
                            Vector3[] c = (shape as CollisionBox).Corners;

                            // Taken two at a time, the 30 vertices pair corners 0-1, 1-2, 2-3,
                            // 3-0, 0-4, 4-5, 5-6, 6-7, 7-4, 4-7, 7-3, 3-2, 2-6, 6-5 and 5-1.
                            // Between them these join all 12 edges when corners 0-3 and 4-7 form
                            // opposite faces. A new array is built for each box on every call.
                            VertexPositionColor[] points = new VertexPositionColor[30];
                            points[0] = new VertexPositionColor(c[0], Color.Blue);
                            points[1] = new VertexPositionColor(c[1], Color.Blue);
                            points[2] = new VertexPositionColor(c[1], Color.Green);
                            points[3] = new VertexPositionColor(c[2], Color.Green);
                            points[4] = new VertexPositionColor(c[2], Color.Blue);
                            points[5] = new VertexPositionColor(c[3], Color.Blue);
                            points[6] = new VertexPositionColor(c[3], Color.Green);
                            points[7] = new VertexPositionColor(c[0], Color.Green);
                            points[8] = new VertexPositionColor(c[0], Color.Red);
                            points[9] = new VertexPositionColor(c[4], Color.Red);

                            points[10] = new VertexPositionColor(c[4], Color.Blue);
                            points[11] = new VertexPositionColor(c[5], Color.Blue);
                            points[12] = new VertexPositionColor(c[5], Color.Green);
                            points[13] = new VertexPositionColor(c[6], Color.Green);
                            points[14] = new VertexPositionColor(c[6], Color.Blue);
                            points[15] = new VertexPositionColor(c[7], Color.Blue);
                            points[16] = new VertexPositionColor(c[7], Color.Green);
                            points[17] = new VertexPositionColor(c[4], Color.Green);

                            points[18] = new VertexPositionColor(c[4], Color.Green);
                            points[19] = new VertexPositionColor(c[7], Color.Green);
                            points[20] = new VertexPositionColor(c[7], Color.Red);
                            points[21] = new VertexPositionColor(c[3], Color.Red);
                            points[22] = new VertexPositionColor(c[3], Color.Blue);
                            points[23] = new VertexPositionColor(c[2], Color.Blue);
                            points[24] = new VertexPositionColor(c[2], Color.Red);
                            points[25] = new VertexPositionColor(c[6], Color.Red);

                            points[26] = new VertexPositionColor(c[6], Color.Green);
                            points[27] = new VertexPositionColor(c[5], Color.Green);
                            points[28] = new VertexPositionColor(c[5], Color.Red);
                            points[29] = new VertexPositionColor(c[1], Color.Red);

                            PhysicsDebug.Instance.DrawDebugShape(points);
                        }
                    }
                }
                else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.BOX2D)
                {
                    base.DrawPhysicsDebug();
                }
            }
        }
    }
}
