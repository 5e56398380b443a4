/*
 * Builds a static, rendered terrain and its physics body from one model, choosing the body type by
 * the active physics framework. Under JigLibX it copies the first mesh part's vertices and
 * triangles into a BlocksPhysicsMesh; otherwise it hands the model to BlocksPhysicsTerrain. The
 * effect parameters then take their world matrix from the physics object.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Blocks.Assets;
using Blocks.Physics;
using Blocks.Physics.Objects;



namespace Blocks.Entities
{
    public class PhysicsTerrain : PhysicsEntity
    {
        #region Member Variables
        private Entity _backdrop;
        public Entity Backdrop { get { return _backdrop; } }
        #endregion


        public PhysicsTerrain(Model terrainModel, Material material, BlocksPhysicsMaterial mat)
            : base(terrainModel, material, PhysicsType.Static)
        {
            switch (BlocksPhysics.Instance.PhysicsFramework)
            {
                case PhysicsFramework.JIGLIBX:
                    // The terrain model's Tag must hold a second Model, which is drawn with the
                    // Shadow material as the backdrop.
                    _backdrop = new Entity((Model)terrainModel.Tag, AssetManager.Instance.GetMaterial("Shadow"));

                    _physicsObj = new BlocksPhysicsMesh(_type, mat);

                    Matrix[] xforms = new Matrix[terrainModel.Bones.Count];
                    terrainModel.CopyAbsoluteBoneTransformsTo(xforms);
                    // Vertices are stored in mesh space, so they are moved by the first mesh's
                    // absolute parent bone transform before they enter the physics mesh.
                    Matrix parentBoneXform = xforms[terrainModel.Meshes[0].ParentBone.Index];

                    VertexPositionTexture[] meshVertices = new VertexPositionTexture[terrainModel.Meshes[0].MeshParts[0].NumVertices];

                    // Reads only as many vertices as the first mesh part holds, using that part's
                    // stride; any later mesh parts are not read.
                    terrainModel.Meshes[0].VertexBuffer.GetData(0, meshVertices, 0, meshVertices.Length, terrainModel.Meshes[0].MeshParts[0].VertexStride);

                    Vector3 tmpVert;
                    //Get vertexes of terrain
                    foreach (VertexPositionTexture vert in meshVertices)
                    {
                        tmpVert = Vector3.Transform(vert.Position, parentBoneXform);
                        (_physicsObj as BlocksPhysicsMesh).AddVertex(tmpVert);
                    }

                    //Get indexes of terrain
                    ushort[] meshIndices = new ushort[terrainModel.Meshes[0].MeshParts[0].PrimitiveCount * 3];
                    terrainModel.Meshes[0].IndexBuffer.GetData(meshIndices);

                    // Each triangle's indices are passed in reverse order, which flips its
                    // winding; the indices are read as 16-bit values.
                    for (int d0 = 0; d0 < meshIndices.Length; d0 += 3)
                    {
                        (_physicsObj as BlocksPhysicsMesh).AddIndices(meshIndices[d0 + 2],
                        meshIndices[d0 + 1],
                        meshIndices[d0]);
                    }

                    (_physicsObj as BlocksPhysicsMesh).FinalizeMesh(Vector3.Zero);
                    break;
                default:
                    _physicsObj = new BlocksPhysicsTerrain(terrainModel, mat);
                    break;
            }
        }

        public override void SetEffectParameters()
        {
            SetEffectParameters(false);
        }

        public override void SetEffectParameters(bool shadowCast)
        {
            // The physics object's Translation matrix serves as the world transform for both the
            // normal material and the shadow-casting material.
            Matrix physTransform = _physicsObj.Translation;
            if (shadowCast)
                _shadowCastMaterial.SetEffectParameters(physTransform);
            else
                _material.SetEffectParameters(physTransform);
        }

        public override void Draw()
        {
            base.Draw();
        }
    }
}
