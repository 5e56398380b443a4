/*
 * Builds a box collider for whichever physics framework BlocksPhysics reports. Under JigLibX, the
 * box primitive is offset by -0.5 * scale so that it is centred on the body. Static boxes are
 * immovable, kinematic ones ignore gravity, and non-static ones get a controller. Under Oops,
 * static boxes become a collision group and others become rigid bodies with mass spread by volume.
 * Under Box2D nothing is created.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using Oops.Xna.Framework;
using Oops.Xna.Framework.Physics;
using Blocks;
using Blocks.Physics;
using Blocks.Physics.Constraints;

namespace Blocks.Physics.Objects
{
	class BlocksPhysicsBox : BlocksPhysicsObject
	{
		public BlocksPhysicsBox(Vector3 position, Matrix orientation, Vector3 scale, float mass, PhysicsType type, 
			BlocksPhysicsMaterial mat, bool zConstrain)
			: base(type)
		{
			// **** Check which physics framework we're using ****
			if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
			{
				// JigLibX
				Box box = new Box(-0.5f * scale, Matrix.Identity, scale);
				_body = new Body();
				_collisionSkin = new CollisionSkin(_body);
				_collisionSkin.AddPrimitive(box, new MaterialProperties(mat.Restitution, mat.StaticFriction, mat.DynamicFriction));
				_body.CollisionSkin = _collisionSkin;

				// Static bodies are immovable. Kinematic bodies can still move but have gravity
				// switched off.
				_body.Immovable = (type == PhysicsType.Static);
				if (type == PhysicsType.Kinematic)
					_body.ApplyGravity = false;
				if (type != PhysicsType.Static)
				{
					_controller = new global::Blocks.Physics.Forces.BlocksPhysicsController(_body);
					_controller.EnableController();
				}

				// Kinematic bodies get their own Z constraint variant, and all other types get the
				// plain one. Without zConstrain, no constraint is added.
				if (zConstrain && _type == PhysicsType.Kinematic)
				{
					_constraint = new KinematicZConstraint_JigLibX(_body);
					_body.AddConstraint(_constraint);
					_constraint.EnableConstraint();
				}
				else if (zConstrain)
				{
					_constraint = new ZConstraint_JigLibX(_body);
					_body.AddConstraint(_constraint);
					_constraint.EnableConstraint();
				}

				// The body is moved with an identity orientation. The orientation and the centre
				// of mass returned by SetMassProperties are then applied through the skin's local
				// transform.
				Vector3 com = SetMassProperties(mass);
				_body.MoveTo(position, Matrix.Identity);
				
				_collisionSkin.ApplyLocalTransform(new JigLibX.Math.Transform(com, orientation));
				_body.EnableBody();
			}
			else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
			{
				// Oops
     			_collisionShape = new Oops.Xna.Framework.Physics.CollisionBox();
           		(_collisionShape as CollisionBox).Extents = scale / 2.0f;
           		_collisionShape.StaticFriction = mat.StaticFriction;
           		_collisionShape.DynamicFriction = mat.DynamicFriction;
           		_collisionShape.Restitution = mat.Restitution;

           		// A static box has no rigid body: only a positioned collision group is added to
           		// the world.
           		if (type == PhysicsType.Static)
           		{
					_collisionGroup = new CollisionGroup();
	                _collisionGroup.CollisionShapes.Add(_collisionShape);
	                _collisionGroup.UpdateTransform(ref position, ref orientation);
	                BlocksPhysics.Instance.AddObject(_collisionGroup);
           		}
           		else
           		{
					_rigidBody = new RigidBody();
	                _rigidBody.CollisionGroup.CollisionShapes.Add(_collisionShape);
					
					// The mass is turned into a density. With scale (2,1,1) and mass 4, the
					// density is 2. A zero volume is treated as 1, so the mass is used as the
					// density directly.
					float volume = scale.X * scale.Y * scale.Z;
					if (volume == 0.0f)
						volume = 1.0f;
					_rigidBody.CalculateMassProperties(mass / volume);
	                _rigidBody.UpdateTransform(ref position, ref orientation);

					if (zConstrain)
					{
	               		ZConstraint_Oops z = new ZConstraint_Oops(this._rigidBody);
	               		BlocksPhysics.Instance.AddConstraint(z);
					}
					// Flags are reset to their default before the body is added to the world.
					_rigidBody.Flags = default(RigidBodyFlags);
	                BlocksPhysics.Instance.AddObject(_rigidBody);
           		}
			}
			else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.BOX2D)
			{
				// Do nothing, because Box2D is 2D
			}
		}
	}
}
