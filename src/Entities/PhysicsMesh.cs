/*
 * Merges several triangle models into one static entity, with a single vertex buffer, a single
 * index buffer and a single physics mesh. AddModel moves each mesh part into world space, applies
 * UV scale and offset, and appends its vertices and rebased indices to build lists. It sends the
 * same positions and triangles to the physics object, and under Box2D it also registers a 2D
 * shape. FinalizeMesh turns the lists into GPU buffers and sets _finalized. Before that, Draw does
 * nothing; after it, AddModel does nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Blocks.Assets;
using Blocks.Physics;
using Blocks.Physics.Objects;

namespace Blocks.Entities
{
	public class PhysicsMesh : PhysicsEntity
	{
		/// <summary>
		/// The single gate between building and drawing. It is false until FinalizeMesh runs.
		/// </summary>
		bool _finalized;
		/// <summary>
		/// Fixed at construction. It picks the vertex format, the declaration, the stride and which
		/// build list is filled.
		/// </summary>
		bool _tangentFrames;

		List<VertexPositionNormalTextureTangentBinormal> _vertexTangentFrameBuildList;
		List<VertexPositionTexture> _vertexBuildList;
		/// <summary>
		/// Indices point into the combined vertex list. Each part's indices are shifted by the
		/// vertex count at the moment the part started.
		/// </summary>
		List<int> _indexBuildList;
		int _primitiveCount;
		int _vertexCount;
		VertexDeclaration _vd;
		VertexBuffer _vb;
		IndexBuffer _ib;

		public PhysicsMesh(Material material, BlocksPhysicsMaterial mat, bool tangentFrames)
			: base(null, material, PhysicsType.Static)
		{
			_physicsObj = new BlocksPhysicsMesh(_type, mat);

			_vertexTangentFrameBuildList = new List<VertexPositionNormalTextureTangentBinormal>();
			_vertexBuildList = new List<VertexPositionTexture>();
			_indexBuildList = new List<int>();
			_tangentFrames = tangentFrames;

			_primitiveCount = 0;
			_vertexCount = 0;
			if (_tangentFrames)
				_vd = new VertexDeclaration(Blocks.Device, VertexPositionNormalTextureTangentBinormal.VertexElements);
			else
				_vd = new VertexDeclaration(Blocks.Device, VertexPositionTexture.VertexElements);
			_finalized = false;
		}

		/// <summary>
		/// Call only after FinalizeMesh, which creates _vb and _ib; before that they are null.
		/// </summary>
		public void Dispose()
		{
			_vb.Dispose();
			_vb = null;
			_ib.Dispose();
			_ib = null;
			_vd.Dispose();
			_vd = null;
		}

		public override void Draw() { Draw(null, false); }
		public override void Draw(Material mat) { Draw(mat, false); }
		public override void Draw(bool shadowCast) { Draw(null, shadowCast); }

		/// <summary>
		/// When shadowCast is set and a shadow-cast material exists, that material replaces even an
		/// explicitly passed one. Only pass 0 of the current technique is drawn.
		/// </summary>
		public override void Draw(Material mat, bool shadowCast)
		{
			if (!_visible) { return; }
			if (!_finalized) { return; }

			if (mat == null) { mat = _material; }
			if (shadowCast && _shadowCastMaterial != null) { mat = _shadowCastMaterial; }

			// The declaration and stream stride must match the format chosen in the constructor,
			// or the vertices will be read at wrong offsets.
			Blocks.Device.VertexDeclaration = _vd;

			if (_tangentFrames)
				Blocks.Device.Vertices[0].SetSource(_vb, 0, VertexPositionNormalTextureTangentBinormal.SizeInBytes);
			else
				Blocks.Device.Vertices[0].SetSource(_vb, 0, VertexPositionTexture.SizeInBytes);
            Blocks.Device.Indices = _ib;

			mat.Effect.Begin();
			mat.Effect.CurrentTechnique.Passes[0].Begin();
			// Draws every accumulated triangle in one call over all _vertexCount vertices.
			Blocks.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, _vertexCount, 0, _primitiveCount);
			mat.Effect.CurrentTechnique.Passes[0].End();
			mat.Effect.End();

			DrawPhysicsDebug();
		}

		// Model should be completely triangle based
		public void AddModel(Model model, Vector3 position, Matrix orientation, Vector3 scale)
		{
			AddModel(model, position, orientation, scale, Vector2.One, Vector2.Zero);
		}

		// Model should be completely triangle based
		public void AddModel(Model model, Vector3 position, Matrix orientation, Vector3 scale, Vector2 uvScale, Vector2 uvOffset)
		{
			// Calls after FinalizeMesh are ignored. The build lists are null by then.
			if (_finalized) { return; }

			// Add predefined shapes if we're using Box2D as our physics framework
			if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.BOX2D)
			{
                // A model is matched by reference against the asset manager's named models.
                // Anything else becomes a custom shape. Only X and Y of position and scale reach
                // the 2D physics.
                BlocksPredefinedShape shape = BlocksPredefinedShape.Custom;
                if (model == AssetManager.Instance.GetModel("Box")) { shape = BlocksPredefinedShape.Box; }
				else if (model == AssetManager.Instance.GetModel("Wedge")) { shape = BlocksPredefinedShape.Wedge; }
				else if (model == AssetManager.Instance.GetModel("HalfWedge")) { shape = BlocksPredefinedShape.HalfWedge; }
				else if (model == AssetManager.Instance.GetModel("QuarterWedge")) { shape = BlocksPredefinedShape.QuarterWedge; }

                if (shape != BlocksPredefinedShape.Custom)
                {
                    (_physicsObj as BlocksPhysicsMesh).AddPredefinedShape(shape, new Vector2(position.X, position.Y), new Vector2(scale.X, scale.Y), orientation);
                }
                else
                {
					(_physicsObj as BlocksPhysicsMesh).AddCustomShape(model, new Vector2(position.X, position.Y), new Vector2(scale.X, scale.Y), orientation);
				}
			}

			// Add the model's geometry
			Matrix[] boneTransforms = new Matrix[model.Bones.Count];
			// Absolute bone transforms place each mesh by its parent bone, including nested bones.
			model.CopyAbsoluteBoneTransformsTo(boneTransforms);
			foreach (ModelMesh mesh in model.Meshes)
			{
				// Row-vector order applies bone, then scale, then orientation, then translation.
				// Example: vertex (1,0,0), scale (2,1,1), identity bone and orientation, position
				// (0,5,0) gives (2,5,0).
				Matrix worldMatrix = boneTransforms[mesh.ParentBone.Index] * Matrix.CreateScale(scale) * orientation * Matrix.CreateTranslation(position);
				// Scale and translation are left out here. Normals, tangents and binormals are
				// rotated but not renormalized.
				Matrix rotationMatrix = boneTransforms[mesh.ParentBone.Index] * orientation;

				foreach (ModelMeshPart meshPart in mesh.MeshParts)
				{
					// The vertex count before this part's vertices are added; it becomes the
					// offset for the part's indices.
					int start = _tangentFrames ? _vertexTangentFrameBuildList.Count : _vertexBuildList.Count;

					VertexPositionNormalTextureTangentBinormal[] m_pVertices = new VertexPositionNormalTextureTangentBinormal[meshPart.NumVertices];
					VertexPositionTexture[] m_pVertices2 = new VertexPositionTexture[meshPart.NumVertices];

					// A byte offset into the shared vertex buffer. With StreamOffset 0, BaseVertex
					// 10 and stride 32, reading starts at byte 320.
					int vertexOffset = meshPart.StreamOffset + meshPart.BaseVertex * meshPart.VertexStride;
					// Vertices are read in the chosen format using the model's stride. The model's
					// actual layout must match for the fields to line up.
					if (_tangentFrames)
						mesh.VertexBuffer.GetData<VertexPositionNormalTextureTangentBinormal>(
							vertexOffset, m_pVertices, 0, meshPart.NumVertices, meshPart.VertexStride);
					else
						mesh.VertexBuffer.GetData<VertexPositionTexture>(
							vertexOffset, m_pVertices2, 0, meshPart.NumVertices, meshPart.VertexStride);

					for (int i = 0; i < meshPart.NumVertices; i++)
					{
						if (_tangentFrames)
						{
							// Use our specified UV scale and offset
							m_pVertices[i].TextureCoordinate *= uvScale;
							m_pVertices[i].TextureCoordinate += uvOffset;
							
							Vector3.Transform(ref m_pVertices[i].Position, ref worldMatrix, out m_pVertices[i].Position);
							Vector3.TransformNormal(ref m_pVertices[i].Normal, ref rotationMatrix, out m_pVertices[i].Normal);
							Vector3.TransformNormal(ref m_pVertices[i].Tangent, ref rotationMatrix, out m_pVertices[i].Tangent);
							Vector3.TransformNormal(ref m_pVertices[i].Binormal, ref rotationMatrix, out m_pVertices[i].Binormal);

							// The same world-space position goes to both lists, so render and
							// physics indices refer to the same vertices.
							_vertexTangentFrameBuildList.Add(m_pVertices[i]);
							(_physicsObj as BlocksPhysicsMesh).AddVertex(m_pVertices[i].Position);
						}
						else
						{
							// Use our specified UV scale and offset
							m_pVertices2[i].TextureCoordinate *= uvScale;
							m_pVertices2[i].TextureCoordinate += uvOffset;

							Vector3.Transform(ref m_pVertices2[i].Position, ref worldMatrix, out m_pVertices2[i].Position);

							_vertexBuildList.Add(m_pVertices2[i]);
							(_physicsObj as BlocksPhysicsMesh).AddVertex(m_pVertices2[i].Position);
						}
					}

					// Only 16-bit index buffers are read. The StartIndex * 2 below is the byte
					// offset for two-byte indices.
					if (mesh.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
					{
						throw new Exception("PhysicsMesh.AddModel(): Can't handle 32-bit indices");
					}

					ushort[] pIndices = new ushort[meshPart.PrimitiveCount * 3];
					mesh.IndexBuffer.GetData<ushort>(meshPart.StartIndex * 2, pIndices, 0, meshPart.PrimitiveCount * 3);

					for (int i = 0; i < meshPart.PrimitiveCount; i++)
					{
						// The physics mesh receives each triangle in reversed order (i2,i1,i0),
						// while the render list keeps i0,i1,i2.
						int i2 = pIndices[i * 3 + 2] + start;
						int i1 = pIndices[i * 3 + 1] + start;
						int i0 = pIndices[i * 3 + 0] + start;
						(_physicsObj as BlocksPhysicsMesh).AddIndices(i2, i1, i0);
						_indexBuildList.Add(i0);
						_indexBuildList.Add(i1);
						_indexBuildList.Add(i2);
					}
				}
			}
		}

		/// <summary>
		/// Run once, after every AddModel call. The build lists are released here, so geometry can
		/// no longer be added.
		/// </summary>
		public void FinalizeMesh(Vector3 finalOffset)
		{
			// Finish the physics object
			(_physicsObj as BlocksPhysicsMesh).FinalizeMesh(finalOffset);

			// Set the primitive and vertex counts
			_primitiveCount = _indexBuildList.Count / 3; // 3 vertices per triangle
			if (_tangentFrames)
				_vertexCount = _vertexTangentFrameBuildList.Count;
			else
				_vertexCount = _vertexBuildList.Count;

			// Create the buffers
			if (_tangentFrames)
			{
				_vb = new VertexBuffer(Blocks.Device, typeof(VertexPositionNormalTextureTangentBinormal),
					_vertexCount, BufferUsage.WriteOnly);
				VertexPositionNormalTextureTangentBinormal[] m_pVertices = _vertexTangentFrameBuildList.ToArray();
				_vb.SetData<VertexPositionNormalTextureTangentBinormal>(m_pVertices);
				m_pVertices = null;
			}
			else
			{
				_vb = new VertexBuffer(Blocks.Device, typeof(VertexPositionTexture), _vertexCount, BufferUsage.WriteOnly);
				VertexPositionTexture[] m_pVertices2 = _vertexBuildList.ToArray();
				_vb.SetData<VertexPositionTexture>(m_pVertices2);
				m_pVertices2 = null;
			}
			// Indices are stored as 32-bit ints. The merged mesh may therefore exceed 65535
			// vertices even though each source part is 16-bit.
			_ib = new IndexBuffer(Blocks.Device, typeof(int), _indexBuildList.Count, BufferUsage.WriteOnly);
			int[] m_pIndices = _indexBuildList.ToArray();
			_ib.SetData<int>(m_pIndices);
			m_pIndices = null;

			_vertexTangentFrameBuildList.Clear();
			_vertexBuildList.Clear();
			_indexBuildList.Clear();
			_vertexTangentFrameBuildList = null;
			_vertexBuildList = null;
			_indexBuildList = null;

			_finalized = true;

			// Force the drawables correct
			UpdateDrawableTransforms();

			// Make the collision skin point back to me
			_physicsObj.CollisionSkin.ExternalData = this;
		}
	}
}
