using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Blocks;
using Blocks.Assets;

namespace Blocks.Entities
{
    public class Entity
    {
        protected List<Entity> _children;
        protected Material _material;
        protected Material _shadowCastMaterial;
        protected bool _visible;
        protected Model _model;
        /// <summary>
        /// Absolute bone transforms, copied once in the constructor. The entry for the first mesh's
        /// parent bone is the model-space base of every world matrix built here.
        /// </summary>
        protected Matrix[] _boneTransforms;
        protected int _boneCount;
        protected Model _shadowStandIn; // a separate model to draw if the real model casts a shadow - to improve performance

        protected Vector3 _position;
        protected Vector3 _scale;
        protected Matrix _scaleMatrix;
        protected Matrix _orientation;
        protected Vector2 _uvOffset;
        protected Vector2 _uvScale;
        protected float _alpha;

        public float Alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        public Model Model
        {
            get { return _model; }
        }

        public Model ShadowStandIn
        {
            get { return _shadowStandIn; }
        }

        public Material Material
        {
            get { return _material; }
            set { _material = value; }
        }

        public Material ShadowCastMaterial
        {
            get { return _shadowCastMaterial; }
            set { _shadowCastMaterial = value; }
        }

        public Vector3 Scale
        {
            get { return _scale; }
        }

        public Matrix ScaleMatrix
        {
            get { return _scaleMatrix; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public virtual Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public virtual Matrix Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        public virtual Matrix World
        {
            // A vertex is transformed by the root bone, then the scale, then the orientation, then
            // the translation. For example, scale 2 and position (5, 0, 0) with identity
            // orientation take a model vertex at (1, 0, 0) to (2, 0, 0) and then to (7, 0, 0).
            get { return _boneTransforms[_model.Meshes[0].ParentBone.Index] * _scaleMatrix * _orientation * Matrix.CreateTranslation(_position); }
        }


        /////////////////////////////////////////////////////////////////////
        //
        // CONSTRUCTOR
        //
        /////////////////////////////////////////////////////////////////////

        public Entity(Model model, Material material)
        {
            _model = model;
            _material = material;
            _shadowCastMaterial = null;
            _visible = true;
            SetScale(Vector3.One);
            _position = Vector3.Zero;
            _orientation = Matrix.Identity;
            _uvOffset = Vector2.Zero;
            _uvScale = Vector2.One;
            _alpha = 1f;

            // With a null model no bone transforms exist, so World, SetEffectParameters and Draw
            // in this class need a model. PhysicsEntity handles the missing bones when it builds
            // the world matrix.
            if (model != null)
            {
                _boneCount = _model.Bones.Count;
                _boneTransforms = new Matrix[_boneCount];
                _model.CopyAbsoluteBoneTransformsTo(_boneTransforms);
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        // PUBLIC METHODS
        //
        /////////////////////////////////////////////////////////////////////

        public virtual void Update(GameTime gt)
        {

        }

        public virtual void SetEffectParameters()
        {
            SetEffectParameters(null, false);
        }

        public virtual void SetEffectParameters(bool shadowCast)
        {
            SetEffectParameters(null, shadowCast);
        }

        public virtual void SetEffectParameters(Material mat)
        {
            SetEffectParameters(mat, false);
        }

        public virtual void SetEffectParameters(Material mat, bool shadowCast)
        {
            if (_visible)
            {
                if (mat == null)
                    mat = _material;
                // On a shadow pass the entity's own shadow material wins over both the passed
                // material and _material. Draw repeats this precedence, so both calls use the same
                // effect.
                if (shadowCast && _shadowCastMaterial != null)
                    mat = _shadowCastMaterial;

                // The cull mode is written only when it differs from the device's, which avoids a
                // redundant state change for each entity.
                if(mat.CullMode != Blocks.Device.RenderState.CullMode)
                    Blocks.Device.RenderState.CullMode = mat.CullMode;

                Matrix world = _boneTransforms[_model.Meshes[0].ParentBone.Index] * _scaleMatrix * _orientation * Matrix.CreateTranslation(_position);
                
                // UV and alpha values are set only on normal passes, so a shadow effect does not
                // need those parameters. Any other effect used here must declare uvOffset, uvScale
                // and alpha.
                if (!shadowCast)
                {
                    mat.Effect.Parameters["uvOffset"].SetValue(_uvOffset);
                    mat.Effect.Parameters["uvScale"].SetValue(_uvScale);
                }
                if (!shadowCast)
                {
                    mat.Effect.Parameters["alpha"].SetValue(_alpha);
                }
                mat.SetEffectParameters(world);
            }
        }

        public virtual void Draw()
        {
            Draw(null, false);
        }

        public virtual void Draw(Material mat)
        {
            Draw(mat, false);
        }

        public virtual void Draw(bool shadowCast)
        {
            Draw(null, shadowCast);
        }

        public virtual void Draw(Material mat, bool shadowCast)
        {
            if (_visible)
            {
                // This check reads _material, not the override. An entity whose own material does
                // not cast shadows is therefore skipped on every shadow pass, whatever material is
                // passed in.
                if (shadowCast && !_material.CastShadows)
                    return;
                if (mat == null)
                    mat = _material;
                if (shadowCast && _shadowCastMaterial != null)
                    mat = _shadowCastMaterial;

                Model mod = _model;
                if (shadowCast && _shadowStandIn != null)
                    mod = _shadowStandIn;

                // Binds the first mesh's buffers directly and issues one indexed draw, so any
                // further meshes or mesh parts are not drawn.
                Blocks.Device.VertexDeclaration = mod.Meshes[0].MeshParts[0].VertexDeclaration;
                Blocks.Device.Indices = mod.Meshes[0].IndexBuffer;
                Blocks.Device.Vertices[0].SetSource(mod.Meshes[0].VertexBuffer, 0, mod.Meshes[0].MeshParts[0].VertexStride);
                
                // Nothing here sets the entity's parameters, so the effect must already hold them
                // from SetEffectParameters.
                mat.Effect.Begin();
                mat.Effect.CurrentTechnique.Passes[0].Begin();

                Blocks.Device.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, mod.Meshes[0].MeshParts[0].NumVertices, 0, mod.Meshes[0].MeshParts[0].PrimitiveCount);
                
                mat.Effect.CurrentTechnique.Passes[0].End();
                mat.Effect.End();
            }
        }

        /// <summary>
        /// Keeps _scaleMatrix in step with _scale. Scale has no setter, so this is the only way to
        /// change both.
        /// </summary>
        public void SetScale(Vector3 scale)
        {
            _scale = scale;
            _scaleMatrix = Matrix.CreateScale(_scale);
        }

        public virtual void SetTransform(Vector3 position, Matrix orientation)
        {
            _position = position;
            _orientation = orientation;
        }

        public void SetUVOffsetAndScale(Vector2 offset, Vector2 scale)
        {
            _uvOffset = offset;
            _uvScale = scale;
        }

        public void SetAlpha(float alpha)
        {
            _alpha = alpha;
        }

        public void SetShadowStandIn(Model standIn)
        {
            _shadowStandIn = standIn;
        }

        public Matrix GetRootBoneTransform()
        {
            return _boneTransforms[_model.Meshes[0].ParentBone.Index];
        }
    }
}
