// Stand-in for the Microsoft.Xna.Framework.Graphics enumerations the game uses (XNA 3.1 shapes).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend { Zero, One, SourceColor, InverseSourceColor, SourceAlpha, InverseSourceAlpha, DestinationAlpha, InverseDestinationAlpha, DestinationColor, InverseDestinationColor }
    public enum BufferUsage { None, WriteOnly, Points }
    public enum CompareFunction { Always, Never, Less, LessEqual, Equal, GreaterEqual, Greater, NotEqual }
    public enum CubeMapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum DepthFormat { Unknown, Depth15Stencil1, Depth16, Depth24, Depth24Stencil8, Depth32 }
    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
    public enum MultiSampleType { None, NonMaskable, TwoSamples, FourSamples, EightSamples, SixteenSamples }
    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum RenderTargetUsage { DiscardContents, PreserveContents, PlatformContents }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteEffects { None, FlipHorizontally, FlipVertically }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    /// <summary>
    /// Only a few of XNA's surface formats are listed here.
    /// </summary>
    public enum SurfaceFormat { Color, Single, Vector2, Vector4, HalfVector4, Alpha8, Unknown }
    public enum TextureUsage { None, AutoGenerateMipMap, Linear, Tiled }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color, Byte4, Short2, Short4 }
    public enum VertexElementMethod { Default, UV, LookUp, LookUpPresampled }
    public enum VertexElementUsage { Position, Normal, TextureCoordinate, Tangent, Binormal, Color, PointSize, BlendIndices, BlendWeight }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    /// <summary>Placeholder so the game's `using` of this namespace compiles.</summary>
    public interface IPackedVector { }
}
