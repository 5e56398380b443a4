// Stand-in for Microsoft.Xna.Framework.Graphics.Model and its bones, meshes and parts (XNA 3.1, buffers on the mesh).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Model
    {
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public ModelBone Root => Bones.Count > 0 ? Bones[0] : null;
        public object Tag { get; set; }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone b = Bones[i];
                destinationBoneTransforms[i] = b.Parent == null ? b.Transform : b.Transform * destinationBoneTransforms[b.Parent.Index];
            }
        }

        public void CopyBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++) destinationBoneTransforms[i] = Bones[i].Transform;
        }
    }

    public class ModelBone
    {
        internal ModelBone(int index, string name, ModelBone parent, Matrix transform)
        {
            Index = index; Name = name; Parent = parent; Transform = transform;
        }
        public int Index { get; private set; }
        public string Name { get; private set; }
        public ModelBone Parent { get; private set; }
        public Matrix Transform { get; set; }
    }

    public class ModelMesh
    {
        internal ModelMesh(string name, ModelBone parentBone, VertexBuffer vertexBuffer, IndexBuffer indexBuffer, BoundingSphere sphere, IList<ModelMeshPart> parts)
        {
            Name = name; ParentBone = parentBone; VertexBuffer = vertexBuffer; IndexBuffer = indexBuffer; BoundingSphere = sphere;
            MeshParts = new ModelMeshPartCollection(parts);
        }
        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public object Tag { get; set; }
        /// <summary>
        /// Draws nothing here, whereas XNA draws each mesh part with its effect.
        /// </summary>
        public void Draw() { }
    }

    public class ModelMeshPart
    {
        internal ModelMeshPart(int numVertices, int primitiveCount, VertexDeclaration declaration, int vertexStride)
        {
            NumVertices = numVertices; PrimitiveCount = primitiveCount; VertexDeclaration = declaration; VertexStride = vertexStride;
        }
        /// <summary>
        /// BaseVertex, StartIndex and StreamOffset are never set in this stub, so they are always
        /// 0, while XNA fills them from the loaded model.
        /// </summary>
        public int BaseVertex { get; private set; }
        public int NumVertices { get; private set; }
        public int PrimitiveCount { get; private set; }
        public int StartIndex { get; private set; }
        public int StreamOffset { get; private set; }
        public int VertexStride { get; private set; }
        public VertexDeclaration VertexDeclaration { get; private set; }
        public Effect Effect { get; set; }
        public object Tag { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list) : base(list) { }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list) : base(list) { }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list) : base(list) { }
    }

    /// <summary>The 56-byte vertex of loaded models: position, normal, texture coordinate, tangent, binormal.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ModelVertex
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Vector3 Tangent;
        public Vector3 Binormal;
        public const int SizeInBytes = 56;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 32, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
            new VertexElement(0, 44, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Binormal, 0),
        };
    }
}
