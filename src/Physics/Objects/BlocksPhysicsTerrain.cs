/*
 * Creates the collision body for terrain from a model, depending on the active physics framework;
 * only the Oops path builds one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Oops.Xna.Framework.Physics;


namespace Blocks.Physics.Objects
{
    public class BlocksPhysicsTerrain : BlocksPhysicsObject
    {
        public BlocksPhysicsTerrain(Model model, BlocksPhysicsMaterial mat)
        {
            switch (BlocksPhysics.Instance.PhysicsFramework)
            {
                case PhysicsFramework.OOPS:
                    // Builds a triangle collision mesh straight from the model's geometry, then
                    // copies the friction and restitution values from the material.
                    _collisionShape = new CollisionMesh(new ModelCollisionMeshProxy(model));
                    _collisionShape.DynamicFriction = mat.DynamicFriction;
                    _collisionShape.StaticFriction = mat.StaticFriction;
                    _collisionShape.Restitution = mat.Restitution;

                    _collisionGroup = new CollisionGroup();
                    _collisionGroup.CollisionShapes.Add(_collisionShape);

                    // The shape is wrapped in its own collision group, and it is that group which
                    // gets registered with the physics system.
                    BlocksPhysics.Instance.AddObject(_collisionGroup);
                    
                    
                    break;
                // Under BOX2D and any other framework no collision shape is created, so this
                // terrain is not solid there.
                case PhysicsFramework.BOX2D:
                    break;
                default:
                    break;
            }
        }
    }
}
