/*
 * Vertex layout for batched normal-mapped geometry: position, normal, texture coordinate, tangent,
 * binormal and batch index, packed in field order as fifteen floats. VertexElements describes the
 * same layout to the device and SizeInBytes gives its stride, so any change to the fields must be
 * matched in both, keeping each element offset equal to the float count of the fields before it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Entities
{
    public struct VertexNormalMapBatch
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Vector3 Tangent;
        public Vector3 Binormal;
        /// <summary>
        /// A float because the layout declares it as a single float in the second
        /// texture-coordinate channel; the constructor converts its int index.
        /// </summary>
        public float BatchIndex;

        public VertexNormalMapBatch(Vector3 position, Vector3 normal, Vector2 textureCoordinate, Vector3 tangent, Vector3 binormal, int index)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
            Tangent = tangent;
            Binormal = binormal;
            BatchIndex = index;
        }

        // Define the byte size of one vertex
        public static int SizeInBytes
        {
            get
            {
                // Fifteen floats of four bytes give 60 bytes, which matches the last element's
                // offset of 14 floats plus its own single float.
                return (3 + 3 + 2 + 3 + 3 + 1) * sizeof(float);
            }
        }

        // Define the vertex format
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, sizeof(float) * 8, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
            new VertexElement(0, sizeof(float) * 11, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Binormal, 0),
            new VertexElement(0, sizeof(float) * 14, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
        };
    }
}
