using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlocksExternalLibrary;
using Blocks.Assets;
using Blocks.Physics;
using Blocks.Particles;

namespace Blocks.Entities
{
    /// <summary>
    /// Merges up to 50 entities into one vertex and index buffer drawn in a single call; each
    /// vertex carries its entity's slot so the shader applies that entity's world matrix and alpha.
    /// </summary>
    public class Batch : Entity
    {
        /// <summary>
        /// Bounds the lengths of WorldArray and AlphaArray sent to the shader.
        /// </summary>
        public const int MAX_ENTITIES_PER_BATCH = 50;

        private List<Entity> _entities;
        private Matrix[] _matrices; //Will be permanently set array of our matrices to send to the sahder
        private float[] _alphas;
        private bool _finalized;
        private bool _tangentFrames;

        private static VertexDeclaration _vertexDeclaration;
        private static VertexDeclaration _vertexBasicDeclaration;
        private VertexBuffer _vb;
        private IndexBuffer _ib;

        private int _vertexCount;
        private int _indexCount;
        private int _primitiveCount;

        private List<VertexNormalMapBatch> _vertexBuildList;
        private List<VertexBasicBatch> _vertexBasicBuildList;
        private List<int> _indexBuildList;

        public List<Entity> Entities
        {
            get { return _entities; }
        }

        public Batch(Material material, Material shadowMaterial, bool tangentFrames)
            : base(null, material)
        {
            _entities = new List<Entity>();
            _vertexBuildList = new List<VertexNormalMapBatch>();
            _vertexBasicBuildList = new List<VertexBasicBatch>();
            _indexBuildList = new List<int>();
            _finalized = false;
            _tangentFrames = tangentFrames;
            _shadowCastMaterial = shadowMaterial;

            // Both declarations are static and shared by every batch, so only the first Batch
            // constructor builds them.
            if (_vertexDeclaration == null)
            {
                _vertexDeclaration = new VertexDeclaration(Blocks.Device, VertexNormalMapBatch.VertexElements);
                _vertexBasicDeclaration = new VertexDeclaration(Blocks.Device, VertexBasicBatch.VertexElements);
            }
        }

        public Batch(Material material, Material shadowMaterial)
            : this(material, shadowMaterial, true)
        {
        }

        public void Dispose()
        {
            // A batch that was never finalized has no buffers.
            if (_vb != null)
                _vb.Dispose();
            _vb = null;

            if (_ib != null)
                _ib.Dispose();
            _ib = null;

            _matrices = null;
            _alphas = null;

            _entities.Clear();
            _entities = null;
        }

        public override void SetEffectParameters()
        {
            SetEffectParameters(null, false);
        }

        public override void SetEffectParameters(bool shadowCast)
        {
            SetEffectParameters(null, shadowCast);
        }

        public override void SetEffectParameters(Material mat)
        {
            SetEffectParameters(mat, false);
        }

        public override void SetEffectParameters(Material mat, bool shadowCast)
        {
            // Nothing is set before FinalizeBatch, since _matrices and the buffers do not exist
            // until then.
            if (_visible && _finalized)
            {
                if (mat == null)
                {
                    mat = _material;
                }

                // In a shadow pass the shadow material replaces even an explicitly passed
                // material.
                if (shadowCast && _shadowCastMaterial != null)
                {
                    mat = _shadowCastMaterial;
                }

                // Cull mode is changed only when it differs, avoiding redundant render state
                // writes.
                if (mat.CullMode != Blocks.Device.RenderState.CullMode)
                {
                    Blocks.Device.RenderState.CullMode = mat.CullMode;
                }

                if (!shadowCast)
                {
                    mat.Effect.Parameters["uvOffset"].SetValue(_uvOffset);
                    mat.Effect.Parameters["uvScale"].SetValue(_uvScale);
                }

                // Refreshes per-entity matrices and alphas just before they are uploaded, so
                // moving entities draw where they currently are.
                UpdateEntityInfo();

                mat.Effect.Parameters["WorldArray"].SetValue(_matrices);

                if (!shadowCast)
                {
                    mat.Effect.Parameters["alpha"].SetValue(_alpha);
                    mat.Effect.Parameters["AlphaArray"].SetValue(_alphas);
                }

                // Identity world, because the real transforms arrive through WorldArray per
                // vertex.
                mat.SetEffectParameters(Matrix.Identity);
            }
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
            if (_visible && _finalized)
            {
                // Shadow casting is judged from the batch's own material, not the override.
                if (shadowCast && _material.CastShadows == false)
                {
                    return;
                }

                if (mat == null)
                {
                    mat = _material;
                }

                if (shadowCast && _shadowCastMaterial != null)
                {
                    mat = _shadowCastMaterial;
                }

                // Stride must match the vertex type the buffer was built with in FinalizeBatch.
                if (_tangentFrames)
                {
                    Blocks.Device.VertexDeclaration = _vertexDeclaration;
                    Blocks.Device.Vertices[0].SetSource(_vb, 0, VertexNormalMapBatch.SizeInBytes);
                }
                else
                {
                    Blocks.Device.VertexDeclaration = _vertexBasicDeclaration;
                    Blocks.Device.Vertices[0].SetSource(_vb, 0, VertexBasicBatch.SizeInBytes);
                }

                Blocks.Device.Indices = _ib;

                mat.Effect.Begin();
                mat.Effect.CurrentTechnique.Passes[0].Begin();

                // One call draws every entity; vertex positions stay in model space and are moved
                // by the shader.
                Blocks.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, _vertexCount, 0, _primitiveCount);

                mat.Effect.CurrentTechnique.Passes[0].End();
                mat.Effect.End();
            }
        }

        /// <summary>
        /// Primary function to add an entity to this batch. We only wanna do this
        /// before the entire batch has been finalized. Returns true if we succesfully
        /// added the entity, or false if we reached the maximum number of entities
        /// per batch OR if the batch has been finalized.
        /// </summary>
        /// <param name="newEntity">Model to add to the batch</param>
        public bool AddEntity(Entity newEntity, Vector2 uvOffset, Vector2 uvScale)
        {
            // Rejected entities leave the batch unchanged, so callers can start a new batch on
            // false.
            if (_finalized || _entities.Count >= MAX_ENTITIES_PER_BATCH)
            {
                return false;
            }

            //Store the current ID
            int currentEntityID = _entities.Count;

            //Add the new model to our list of entities (this object).
            _entities.Add(newEntity);

            //Store our absolute bone transforms on our stack
            Matrix[] tempBones = new Matrix[newEntity.Model.Bones.Count];
            // Bone transforms are fetched but not applied; vertices are kept in model space.
            newEntity.Model.CopyAbsoluteBoneTransformsTo(tempBones);

            //For every mesh in our model we want to add to this batch...
            foreach (ModelMesh mesh in newEntity.Model.Meshes)
            {
                Matrix worldPos = Matrix.Identity;
                Matrix normalPos = Matrix.Identity;

                //For every mesh part in the mesh (which all share one big vertex/index buffer)...
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    //Store where our index buffer would start from at the moment
                    int startingIndex = 0;

                    if (_tangentFrames)
                    {
                        // Part indices are local to the part, so they are rebased by the number of
                        // vertices already gathered.
                        startingIndex = _vertexBuildList.Count;
                    }
                    else
                    {
                        startingIndex = _vertexBasicBuildList.Count;
                    }

                    //Create our new vertex array that we're gonna push off to our vertex buffer (aribtrary for temporary)
                    VertexNormalMapBatch[] vertexArray = new VertexNormalMapBatch[meshPart.NumVertices];
                    VertexBasicBatch[] vertexBasicArray = new VertexBasicBatch[meshPart.NumVertices];

                    //Store the offset of the part so we dont get data from other meshes
                    int partOffset = meshPart.StreamOffset + meshPart.BaseVertex * meshPart.VertexStride;

                    VertexPositionNormalTextureTangentBinormal[] verts = new VertexPositionNormalTextureTangentBinormal[meshPart.NumVertices];
                    VertexPositionNormalTexture[] vertsBasic = new VertexPositionNormalTexture[meshPart.NumVertices];

                    if (_tangentFrames)
                    {
                        // Reading with the part's stride assumes the model's vertex layout matches
                        // the chosen vertex type.
                        mesh.VertexBuffer.GetData(partOffset, verts, 0, meshPart.NumVertices, meshPart.VertexStride);
                    }
                    else
                    {
                        mesh.VertexBuffer.GetData(partOffset, vertsBasic, 0, meshPart.NumVertices, meshPart.VertexStride);
                    }

                    //Transform our vertex positions and normals (for model space to world/tangent space)
                    for (int v = 0; v < meshPart.NumVertices; v++)
                    {
                        if (_tangentFrames)
                        {
                            // Scale first, then offset, so the UV maps into a sub-rectangle: 0.5 *
                            // 0.5 + 0.25 = 0.5.
                            verts[v].TextureCoordinate = verts[v].TextureCoordinate * uvScale;
                            verts[v].TextureCoordinate = verts[v].TextureCoordinate + uvOffset;

                            vertexArray[v].TextureCoordinate = verts[v].TextureCoordinate;
                            vertexArray[v].BatchIndex = currentEntityID;
                            Vector3.Transform(ref verts[v].Position, ref worldPos, out vertexArray[v].Position);
                            Vector3.Transform(ref verts[v].Normal, ref normalPos, out vertexArray[v].Normal);
                            Vector3.Transform(ref verts[v].Tangent, ref normalPos, out vertexArray[v].Tangent);
                            Vector3.Transform(ref verts[v].Binormal, ref normalPos, out vertexArray[v].Binormal);
                            _vertexBuildList.Add(vertexArray[v]);
                        }
                        else
                        {
                            vertsBasic[v].TextureCoordinate = vertsBasic[v].TextureCoordinate * uvScale;
                            vertsBasic[v].TextureCoordinate = vertsBasic[v].TextureCoordinate + uvOffset;

                            vertexBasicArray[v].TextureCoordinate = vertsBasic[v].TextureCoordinate;
                            vertexBasicArray[v].BatchIndex = currentEntityID;
                            Vector3.Transform(ref vertsBasic[v].Position, ref worldPos, out vertexBasicArray[v].Position);

                            _vertexBasicBuildList.Add(vertexBasicArray[v]);
                        }
                    }

                    //Make sure our 16-bit index buffer was used
                    if (mesh.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
                    {
                        // Source indices are read as shorts, so 32-bit model indices cannot be
                        // copied.
                        throw new Exception("Batch.AddEntity(): Can't handle 32-bit indices");
                    }

                    //Create our temporary index array
                    ushort[] indexArray = new ushort[meshPart.PrimitiveCount * 3];
                    // StartIndex counts 16-bit indices, so it is doubled to get a byte offset.
                    mesh.IndexBuffer.GetData(meshPart.StartIndex * 2, indexArray, 0, meshPart.PrimitiveCount * 3);

                    //Push it into our index build list
                    for (int i = 0; i < indexArray.Length; i++)
                    {
                        int val = indexArray[i];
                        // Rebased indices can exceed 65535, which is why the batch uses a 32-bit
                        // index buffer.
                        val += startingIndex;

                        _indexBuildList.Add(val);
                    }

                    vertexArray = null;
                    vertexBasicArray = null;
                    verts = null;
                    vertsBasic = null;
                    indexArray = null;
                }
            }

            tempBones = null;

            //We succeeded, we found room for it
            return true;
        }

        public bool AddEntity(Entity newEntity)
        {
            return AddEntity(newEntity, Vector2.Zero, Vector2.One);
        }

        /// <summary>
        /// When called, stops anything else from being able to be added to
        /// this batch, and finalizes the batch structure (building the world
        /// and alpha arrays and the vertex and index buffers).
        /// </summary>
        public void FinalizeBatch()
        {
            //Setup our world array
            int numMatrices = _entities.Count;
            // Starts every slot at identity with alpha 1; real values are filled on each
            // SetEffectParameters.
            _matrices = new Matrix[numMatrices];
            _alphas = new float[numMatrices];
            for (int i = 0; i < numMatrices; i++)
            {
                _matrices[i] = Matrix.Identity;
                _alphas[i] = 1;
            }

            //Build our vertex buffer, setting it's size to the vertex
            //build list and push our array to it
            if (_tangentFrames)
            {
                VertexNormalMapBatch[] verts = _vertexBuildList.ToArray();
                _vertexCount = verts.Length;

                _vb = new VertexBuffer(Blocks.Device, typeof(VertexNormalMapBatch), _vertexCount, BufferUsage.WriteOnly);
                _vb.SetData<VertexNormalMapBatch>(verts);

                verts = null;
            }
            else
            {
                VertexBasicBatch[] verts = _vertexBasicBuildList.ToArray();
                _vertexCount = verts.Length;

                _vb = new VertexBuffer(Blocks.Device, typeof(VertexBasicBatch), _vertexCount, BufferUsage.WriteOnly);
                _vb.SetData<VertexBasicBatch>(verts);

                verts = null;
            }

            //Create our 32-bit index buffer, pushing our built index list to that
            //array
            int[] indices = _indexBuildList.ToArray();
            _indexCount = indices.Length;
            // Triangle list, so three indices per primitive.
            _primitiveCount = _indexCount / 3;
            _ib = new IndexBuffer(Blocks.Device, typeof(int), _indexCount, BufferUsage.WriteOnly);
            _ib.SetData<int>(indices);

            indices = null;

            //Clear our temporary aggregate arrays
            _vertexBuildList.Clear();
            _vertexBasicBuildList.Clear();
            _indexBuildList.Clear();

            // The build lists are dropped, so any later AddEntity would fail; _finalized blocks
            // that path first.
            _vertexBuildList = null;
            _vertexBasicBuildList = null;
            _indexBuildList = null;

            //Apply hyper-restriction
            _finalized = true;
        }

        public void UpdateEntityInfo()
        {
            //Update model specific info such as the world transforms and alphas
            for (int i = 0; i < _entities.Count; i++)
            {
                // Physics entities sync their drawable transform from the body before World is
                // read.
                if (_entities[i] is PhysicsEntity)
                {
                    (_entities[i] as PhysicsEntity).UpdateDrawableTransforms();
                }

                _matrices[i] = _entities[i].World;
                _alphas[i] = _entities[i].Alpha;
            }
        }
    }
}
