#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Blocks.Entities
{
    /// <summary>
    /// Represents a vertex with position, normal, UV coordinate, tangent, and binormal information.
    /// </summary>
    public struct VertexPositionNormalTextureTangentBinormal
    {
        #region Data

        /// <summary>
        /// Position in object space.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// Normal in object space.
        /// </summary>
        public Vector3 Normal;

        /// <summary>
        /// UV coordinates in texture space.
        /// </summary>
        public Vector2 TextureCoordinate;

        /// <summary>
        /// Tangent vector coordinates (U).
        /// </summary>
        public Vector3 Tangent;

        /// <summary>
        /// Binormal vector coordinates (V).
        /// </summary>
        public Vector3 Binormal;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the VertexPositionNormalTextureTangentBinormal structure.
        /// </summary>
        /// <param name="position">Vertex position.</param>
        /// <param name="normal">Vertex normal.</param>
        /// <param name="textureCoordinate">Vertex texture coordinates.</param>
        /// <param name="tangent">Tangent (U texture coordinate direction).</param>
        /// <param name="binormal">Binormal (V texture coordinate direction).</param>
        public VertexPositionNormalTextureTangentBinormal(Vector3 position, Vector3 normal, Vector2 textureCoordinate, Vector3 tangent, Vector3 binormal)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
            Tangent = tangent;
            Binormal = binormal;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the size of this structure.
        /// </summary>
        public static int SizeInBytes
        {
            // 3 floats each for position, normal, tangent and binormal plus 2 for the UV: 12*4 +
            // 2*4 = 56 bytes. This must match the stride implied by the offsets in VertexElements.
            get { return sizeof(float) * 3 * 4 + sizeof(float) * 2; }
        }

        /// <summary>
        /// Gets the vertex elements.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
{
    new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
    new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
    new VertexElement(0, sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
    new VertexElement(0, sizeof(float) * 8, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
    new VertexElement(0, sizeof(float) * 11, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Binormal, 0)
};

        #endregion
    }
}
