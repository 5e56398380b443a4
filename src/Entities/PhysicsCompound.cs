/*
 * Builds an entity whose physics body is a compound of boxes. Boxes are added through AddBox until
 * Finalize is called with mass, position and orientation; after that, further AddBox calls are
 * ignored. Finalize also refreshes the drawable transforms and points the body's ExternalData back
 * at this entity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Blocks.Assets;
using Blocks.Physics;
using Blocks.Physics.Objects;

namespace Blocks.Entities
{
    public class PhysicsCompound : PhysicsEntity
    {
        private bool _finalized;

        public PhysicsCompound(Model model, Material material, Vector3 modelScale, PhysicsType type, bool zConstrain) : base(model, material, type)
        {
            SetScale(modelScale);
            _physicsObj = new BlocksPhysicsCompound(type, zConstrain);
        }

        public new void AddBox(Vector3 position, Matrix orientation, Vector3 scale, BlocksPhysicsMaterial mat)
        {
            // Once finalized, the compound's shape is fixed, so any later box is silently dropped.
            if (_finalized)
            {
                return;
            }

            (_physicsObj as BlocksPhysicsCompound).AddBox(position, orientation, scale, mat);
        }

        public void Finalize(float mass, Vector3 position, Matrix orientation)
        {
            _finalized = true;
            (_physicsObj as BlocksPhysicsCompound).Finalize(mass, position, orientation);

            UpdateDrawableTransforms();

            // Set last, so the body refers back to this entity only once it is complete.
            _physicsObj.Body.ExternalData = this;
        }
    }
}
