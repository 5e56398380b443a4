/*
 * Describes one particle vertex as eleven consecutive floats: position, velocity and random values
 * as three-float vectors, then a size scale and a time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Particles
{
  public struct VertexParticle
  {
    /// <summary>
    /// Offsets are in bytes. Velocity and the random values are both tagged as normals, told apart
    /// by usage index 0 and 1, and the two scalars are texture coordinates 0 and 1.
    /// </summary>
    public static VertexElement[] VertexElements = new VertexElement[]
    {
      new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
      new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
      new VertexElement(0, sizeof(float) * 6, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 1),
      new VertexElement(0, sizeof(float) * 9, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
      new VertexElement(0, sizeof(float) * 10, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
    };

    public static int SizeInBytes = sizeof(float) * 11;

    /// <summary>
    /// Field order must match the element offsets above.
    /// </summary>
    public Vector3 Position;
    public Vector3 Velocity;
    public Vector3 RandomValues;
    public float SizeScale;
    public float Time;
  }
}
