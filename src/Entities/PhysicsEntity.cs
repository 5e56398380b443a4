/*
 * Ties an Entity to a physics object so that its drawn transform follows the simulation. Each
 * Update copies position and orientation from the physics object into cached drawable fields, and
 * World and SetEffectParameters build the world matrix from those caches. Transform setters and
 * resets go to the physics object and then re-sync the caches straight away. Most other methods
 * forward directly to the physics object, which a subclass constructor must create before any of
 * them is called.
 */
using System;
using Blocks;
using Blocks.Assets;
using Blocks.Physics;
using Blocks.Physics.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;

namespace Blocks.Entities
{
    public abstract class PhysicsEntity : Entity
    {
        protected PhysicsType _type;
        protected BlocksPhysicsObject _physicsObj;
        /// <summary>
        /// Cached copies read by Position, Orientation and World. They lag behind the simulation
        /// until Update or UpdateDrawableTransforms runs.
        /// </summary>
        protected Vector3 _drawablePosition;
        protected Matrix _drawableOrientation;

        public PhysicsType Type
        {
            get { return _type; }
        }

        public override Vector3 Position
        {
            get { return _drawablePosition;  }
            // Setting the position moves the physics body and keeps its current orientation.
            // Under JigLibX Orientation also holds the skin's own rotation, so the body's is used.
            set { SetTransform(value, _physicsObj.Body != null ? _physicsObj.Body.Orientation : _physicsObj.Orientation); }
        }

        public override Matrix Orientation
        {
            get { return _drawableOrientation; }
        }

        public CollisionSkin CollisionSkin
        {
            get { return _physicsObj.CollisionSkin; }
        }

        public override Matrix World
        {
            get 
            {
                // A physics entity may have no model, in which case the constructor created no
                // bone transforms and the root-bone term is dropped.
                if (_boneTransforms != null)
                {
                    return _boneTransforms[_model.Meshes[0].ParentBone.Index] * _scaleMatrix * _drawableOrientation *  Matrix.CreateTranslation(_drawablePosition);
                }
                return _scaleMatrix * _drawableOrientation * Matrix.CreateTranslation(_drawablePosition); 
            }
        }

        public PhysicsEntity(Model model, Material material, PhysicsType type)
            : base(model, material)
        {
            _type = type;
            SetScale(Vector3.One);
        }

        public override void Update(GameTime gt)
        {
            UpdateDrawableTransforms();
        }

        public void UpdateDrawableTransforms()
        {
            // Translation is a matrix here, and only its translation component becomes the
            // drawable position.
            _drawablePosition = _physicsObj.Translation.Translation;
            _drawableOrientation = _physicsObj.Orientation;
        }

        public override void SetEffectParameters()
        {
            SetEffectParameters(null, false);
        }

        public override void SetEffectParameters(Material mat)
        {
            SetEffectParameters(mat, false);
        }

        public override void SetEffectParameters(bool shadowCast)
        {
            SetEffectParameters(null, shadowCast);
        }

        /// <summary>
        /// Unlike the base version, this sets neither alpha nor cull mode. Only the UV offset, the
        /// UV scale and the world matrix reach the effect.
        /// </summary>
        public override void SetEffectParameters(Material mat, bool shadowCast)
        {
            if (!_visible)
                return;
            if (mat == null)
                mat = _material;
            if (shadowCast && _shadowCastMaterial != null)
                mat = _shadowCastMaterial;

            Matrix world;

            if (_boneTransforms != null)
            {
                world = _boneTransforms[_model.Meshes[0].ParentBone.Index] * _scaleMatrix * _drawableOrientation * Matrix.CreateTranslation(_drawablePosition);
            }
            else
            {
                world = _scaleMatrix * _drawableOrientation * Matrix.CreateTranslation(_drawablePosition);
            }
            if (!shadowCast)
            {
                mat.Effect.Parameters["uvOffset"].SetValue(_uvOffset);
                mat.Effect.Parameters["uvScale"].SetValue(_uvScale);
            }
            mat.SetEffectParameters(world);
        }

        public override void Draw()
        {
            Draw(null, false);
        }

        public override void Draw(Material mat)
        {
            Draw(mat, false);
        }

        public override void Draw(bool shadowCast)
        {
            Draw(null, shadowCast);
        }

        public override void Draw(Material mat, bool shadowCast)
        {
            // Drawing still reads the model's first mesh, so a model is needed here even though
            // World works without one.
            base.Draw(mat, shadowCast);
        }

        public virtual void DrawPhysicsDebug()
        {
            _physicsObj.DrawPhysicsDebug();
        }

        public void ApplyForce(Vector3 force, ForceType forceType)
        {
            _physicsObj.ApplyForce(force, forceType);
        }

        public void ApplyForceAt(Vector3 force, Vector3 position, ForceType forceType)
        {
            _physicsObj.ApplyForceAt(force, position, forceType);
        }

        public void Activate()
        {
            _physicsObj.Activate();
        }

        public void ResetTransform()
        {
            // Re-syncing straight after the physics change makes Position and World correct before
            // the next Update.
            _physicsObj.ResetTransform();
            UpdateDrawableTransforms();
        }

        public override void SetTransform(Vector3 position, Matrix orientation)
        {
            _physicsObj.SetTransform(position, orientation);
            UpdateDrawableTransforms();
        }

        public Vector3 GetVelocity()
        {
            return _physicsObj.GetVelocity();
        }

        public void SetVelocity(Vector3 velocity)
        {
            // Only the physics body changes here; the drawable caches catch up at the next Update.
            _physicsObj.SetVelocity(velocity);
        }

        public BoundingBox GetBoundingBox()
        {
            return _physicsObj.GetBoundingBox();
        }

        public void SetCollisionCallback(CollisionCallbackDelegate callback)
        {
            _physicsObj.SetCollisionCallback(callback);
        }

        public void RemoveFromPhysicsSystem()
        {
            // This and AddToPhysicsSystem touch only the physics object. Whether the entity is in
            // an EntityManager, and so whether it is drawn, is unchanged.
            _physicsObj.RemoveFromPhysicsSystem();
        }

        public void AddToPhysicsSystem()
        {
            _physicsObj.AddToPhysicsSystem();
        }

        public void AddNonCollidable(PhysicsEntity entity)
        {
            _physicsObj.AddNonCollidable(entity);
        }
    }
}
