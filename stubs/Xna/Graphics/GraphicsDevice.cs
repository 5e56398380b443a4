// Stand-in for Microsoft.Xna.Framework.Graphics.GraphicsDevice and its state objects (XNA 3.1): a 1280x720 device that draws nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice : IDisposable
    {
        readonly RenderTarget2D[] renderTargets = new RenderTarget2D[4];

        /// <summary>
        /// Unlike XNA's constructor, this one takes no adapter, window or presentation parameters,
        /// and it fixes the viewport and depth buffer at 1280x720.
        /// </summary>
        public GraphicsDevice()
        {
            PresentationParameters = new PresentationParameters();
            Viewport = new Viewport { Width = 1280, Height = 720, MaxDepth = 1 };
            DepthStencilBuffer = new DepthStencilBuffer(this, 1280, 720, DepthFormat.Depth24);
        }

        public PresentationParameters PresentationParameters { get; private set; }
        /// <summary>
        /// Each read gives a new 1280x720 mode, whatever the display is.
        /// </summary>
        public DisplayMode DisplayMode => new DisplayMode(1280, 720, SurfaceFormat.Color);
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; } = new RenderState();
        public TextureCollection Textures { get; } = new TextureCollection();
        public VertexStreamCollection Vertices { get; } = new VertexStreamCollection();
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Clearing, drawing, resolving and presenting all do nothing here.
        /// </summary>
        public void Clear(Color color) { }
        public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
        public void DrawPrimitives(PrimitiveType type, int startVertex, int primitiveCount) { }
        public void DrawUserPrimitives<T>(PrimitiveType type, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }
        /// <summary>
        /// Only stores the target, since nothing is ever rendered into it.
        /// </summary>
        public void SetRenderTarget(int index, RenderTarget2D target) { renderTargets[index] = target; }
        public RenderTarget2D GetRenderTarget(int index) => renderTargets[index];
        public void Present() { }
        public void Dispose() { IsDisposed = true; }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; } = 1280;
        public int BackBufferHeight { get; set; } = 720;
        public SurfaceFormat BackBufferFormat { get; set; } = SurfaceFormat.Color;
        public DepthFormat AutoDepthStencilFormat { get; set; } = DepthFormat.Depth24;
        public bool IsFullScreen { get; set; }
        public int MultiSampleQuality { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
    }

    public struct DisplayMode
    {
        public DisplayMode(int width, int height, SurfaceFormat format) { Width = width; Height = height; Format = format; }
        public int Width { get; }
        public int Height { get; }
        public SurfaceFormat Format { get; }
        public float AspectRatio => (float)Width / Height;
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }
        public float AspectRatio => Height == 0 ? 0 : (float)Width / Height;
        /// <summary>The inner 80% of the viewport, as on a television.</summary>
        public Rectangle TitleSafeArea => new Rectangle(X + Width / 10, Y + Height / 10, Width * 8 / 10, Height * 8 / 10);
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; } = CompareFunction.Always;
        public bool AlphaTestEnable { get; set; }
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
        public bool DepthBufferEnable { get; set; } = true;
        public bool DepthBufferWriteEnable { get; set; } = true;
        public Blend SourceBlend { get; set; } = Blend.One;
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public float PointSizeMax { get; set; } = 64;
        public bool PointSpriteEnable { get; set; }
        public int ReferenceAlpha { get; set; }
    }

    public class TextureCollection
    {
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public Texture this[int index]
        {
            get => textures.TryGetValue(index, out var t) ? t : null;
            set => textures[index] = value;
        }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }
        public void SetSource(VertexBuffer buffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = buffer; OffsetInBytes = offsetInBytes; VertexStride = vertexStride;
        }
    }

    public class VertexStreamCollection
    {
        readonly VertexStream[] streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };
        public VertexStream this[int index] => streams[index];
    }

    public class EffectPool { }
}
