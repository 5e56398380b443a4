/*
 * Vertex layout for batched geometry without normals: position, texture coordinate and a batch
 * index, packed in field order as six floats. VertexElements describes the same layout to the
 * device and SizeInBytes gives its stride, so fields, offsets and size must change together.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Entities
{
    public struct VertexBasicBatch
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;
        /// <summary>
        /// A float because the layout declares it as a single float in the second
        /// texture-coordinate channel; the constructor converts its int.
        /// </summary>
        public float BatchIndex;

        public VertexBasicBatch(Vector3 position, Vector2 textureCoordinate, int index)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
            BatchIndex = index;
        }

        // Define the byte size of one vertex
        public static int SizeInBytes
        {
            get
            {
                // Six floats of four bytes each give a stride of 24 bytes.
                return (3 + 2 + 1) * sizeof(float);
            }
        }

        // Define the vertex format
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, sizeof(float) * 5, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
        };
    }
}
