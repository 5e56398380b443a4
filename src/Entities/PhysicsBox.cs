/*
 * Builds a box-shaped physics entity whose physics body uses the same scale as the drawn model. It
 * syncs the drawable transform once so the box is placed before the first Update, and stores
 * itself on the body as ExternalData.
 */
using Blocks.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Blocks.Physics.Objects;
using Blocks.Assets;

namespace Blocks.Entities
{
    public class PhysicsBox : PhysicsEntity
    {
        public PhysicsBox(Model model, Material material, Vector3 position, Matrix orientation, Vector3 scale,
                           BlocksPhysicsMaterial physicsMaterial, float mass, PhysicsType type, bool zConstrain)
            : base(model, material, type)
        {
            SetScale(scale);
            _physicsObj = new BlocksPhysicsBox(position, orientation, scale, mass, type, physicsMaterial, zConstrain);
            UpdateDrawableTransforms();
            _physicsObj.Body.ExternalData = this;
        }
    }
}
