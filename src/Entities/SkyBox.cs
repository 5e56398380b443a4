/*
 * Draws a sky model that stays centred on the current camera, so the sky never gets nearer or
 * farther as the camera moves. The world matrix is the first mesh's bone transform, then a fixed
 * scale, then a translation to the camera position. Draw takes view and projection from that same
 * camera and binds every material texture. It then renders the first part of the first mesh
 * straight through the device, with clockwise faces culled and depth writes off, and finally sets
 * counter-clockwise culling and depth writes back on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Blocks.Assets;
using Blocks.Cameras;

namespace Blocks.Entities
{
    public class SkyBox : Entity
    {
        #region Constructors

        public SkyBox(Model model, Material material) : base(model, material)
        {
            // Uniform scale of 10 on every axis for the sky model.
            SetScale(new Vector3(10));
        }

        #endregion Constructors

        #region Methods

        // set effect parameters
        public override void SetEffectParameters()
        {
            // The translation is applied last, so the model is scaled about its own origin before
            // it is moved to the camera.
            _material.Effect.Parameters["World"].SetValue(_boneTransforms[_model.Meshes[0].ParentBone.Index] * _scaleMatrix * Matrix.CreateTranslation(CameraManager.Instance.CurrentCamera.Position));
        }

        // draw
        public override void Draw()
        {
            _material.Effect.Parameters["View"].SetValue(CameraManager.Instance.CurrentCamera.View);
            _material.Effect.Parameters["Projection"].SetValue(CameraManager.Instance.CurrentCamera.Projection);

            // set textures
            foreach (MaterialTexture tex in _material.Textures)
            {
                _material.Effect.Parameters[tex.EffectAttributeName].SetValue(tex.Texture);
            }
            // The camera sits inside the box, so the faces it must see have the opposite winding
            // from outside geometry. With depth writes off, anything drawn later is not hidden
            // behind the sky.
            Blocks.Device.RenderState.CullMode = CullMode.CullClockwiseFace;
            Blocks.Device.RenderState.DepthBufferWriteEnable = false;
            _material.Effect.Begin();
            _material.Effect.CurrentTechnique.Passes[0].Begin();

            // Only Meshes[0].MeshParts[0] is bound and drawn; other meshes or parts of the model
            // are ignored.
            Blocks.Device.VertexDeclaration = _model.Meshes[0].MeshParts[0].VertexDeclaration;
            Blocks.Device.Indices = _model.Meshes[0].IndexBuffer;
            Blocks.Device.Vertices[0].SetSource(_model.Meshes[0].VertexBuffer, 0, _model.Meshes[0].MeshParts[0].VertexStride);

            // primitive count is number of 3 sided polygons that need to be drawn
            Blocks.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, _model.Meshes[0].MeshParts[0].NumVertices, 0, _model.Meshes[0].MeshParts[0].PrimitiveCount);

            _material.Effect.CurrentTechnique.Passes[0].End();
            _material.Effect.End();
            // These states are set back so later draws get counter-clockwise culling and depth
            // writes again.
            Blocks.Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            Blocks.Device.RenderState.DepthBufferWriteEnable = true;
        }
        #endregion Methods
    }
}
