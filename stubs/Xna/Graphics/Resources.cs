// Stand-in for the Microsoft.Xna.Framework.Graphics resources (XNA 3.1): textures, render targets and buffers keep the data set on them.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; protected set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Only sets the flag here, since no device memory is held or freed.
        /// </summary>
        public virtual void Dispose() { IsDisposed = true; }
        public override string ToString() => Name ?? base.ToString();
    }

    /// <summary>Raw bytes with typed reads and writes, shared by textures and buffers.</summary>
    internal sealed class DataStore
    {
        byte[] bytes;
        public Type ElementType;
        public DataStore(int size) { bytes = new byte[Math.Max(0, size)]; }

        void Ensure(int size) { if (size > bytes.Length) Array.Resize(ref bytes, size); }

        public void Set<T>(int offset, T[] data, int start, int count, int stride) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            if (stride == 0) stride = size;
            // Data past the end grows the store here instead of failing, as XNA's SetData would
            // for a buffer or texture that is too small.
            Ensure(offset + (count - 1) * stride + size);
            if (stride == size) MemoryMarshal.AsBytes(data.AsSpan(start, count)).CopyTo(bytes.AsSpan(offset));
            else for (int i = 0; i < count; i++)
                MemoryMarshal.AsBytes(data.AsSpan(start + i, 1)).CopyTo(bytes.AsSpan(offset + i * stride));
            if (offset == 0 && stride == size) ElementType = typeof(T);
        }

        public void Get<T>(int offset, T[] data, int start, int count, int stride) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            if (stride == 0) stride = size;
            // When T differs from the type recorded for the store, the fields with the same name
            // and type are copied one by one, whereas XNA copies raw bytes whatever the type.
            var map = ElementType == null || ElementType == typeof(T) ? null : FieldMap(ElementType, typeof(T));
            if (map == null && stride == size) { Copy(offset, MemoryMarshal.AsBytes(data.AsSpan(start, count)), 0, count * size); return; }
            for (int i = 0; i < count; i++)
            {
                Span<byte> dst = MemoryMarshal.AsBytes(data.AsSpan(start + i, 1));
                int src = offset + i * stride;
                if (map == null) Copy(src, dst, 0, size);
                else foreach (var (from, to, len) in map) Copy(src + from, dst, to, len);
            }
        }

        void Copy(int src, Span<byte> dst, int to, int len)
        {
            // A read past the stored bytes copies only what exists and leaves the rest of the
            // destination as it was, where XNA would throw.
            int n = Math.Min(len, bytes.Length - src);
            if (n > 0) bytes.AsSpan(src, n).CopyTo(dst.Slice(to));
        }

        // Reading one vertex type out of a buffer built with another copies the fields of the same name.
        static readonly Dictionary<(Type, Type), List<(int, int, int)>> maps = new Dictionary<(Type, Type), List<(int, int, int)>>();
        static List<(int, int, int)> FieldMap(Type stored, Type read)
        {
            lock (maps)
            {
                if (maps.TryGetValue((stored, read), out var m)) return m;
                m = new List<(int, int, int)>();
                foreach (FieldInfo f in read.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    FieldInfo s = stored.GetField(f.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (s != null && s.FieldType == f.FieldType)
                        m.Add(((int)Marshal.OffsetOf(stored, s.Name), (int)Marshal.OffsetOf(read, f.Name), Marshal.SizeOf(f.FieldType)));
                }
                if (m.Count == 0) m = null;
                maps[(stored, read)] = m;
                return m;
            }
        }
    }

    public abstract class Texture : GraphicsResource
    {
        public SurfaceFormat Format { get; protected set; } = SurfaceFormat.Color;
        public int LevelCount { get; protected set; } = 1;
    }

    public class Texture2D : Texture
    {
        /// <summary>Size of the blank placeholder textures the content manager makes.</summary>
        public const int PlaceholderSize = 64;
        readonly DataStore data;

        public Texture2D(GraphicsDevice device, int width, int height) : this(device, width, height, 1, TextureUsage.None, SurfaceFormat.Color) { }
        public Texture2D(GraphicsDevice device, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            GraphicsDevice = device; Width = width; Height = height; LevelCount = numberLevels; Format = format;
            // Only the first level is stored, and formats other than Color and Single take 16
            // bytes a texel, though XNA's Vector2, HalfVector4 and Alpha8 are smaller.
            data = new DataStore(width * height * (format == SurfaceFormat.Color || format == SurfaceFormat.Single ? 4 : 16));
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetData<T>(T[] data) where T : struct => this.data.Set(0, data, 0, data.Length, 0);
        /// <summary>
        /// The options argument is ignored here.
        /// </summary>
        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct => this.data.Set(0, data, startIndex, elementCount, 0);
        public void GetData<T>(T[] data) where T : struct => this.data.Get(0, data, 0, data.Length, 0);
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct => this.data.Get(0, data, startIndex, elementCount, 0);
    }

    public enum SetDataOptions { None, Discard, NoOverwrite }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice device, int width, int height, int numberLevels, SurfaceFormat format)
            : base(device, width, height, numberLevels, TextureUsage.None, format) { }
    }

    public class TextureCube : Texture
    {
        readonly DataStore[] faces = new DataStore[6];

        public TextureCube(GraphicsDevice device, int size, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            GraphicsDevice = device; Size = size; LevelCount = numberLevels; Format = format;
            // Each face takes four bytes a texel whatever the format, and only the first level is
            // kept.
            for (int i = 0; i < 6; i++) faces[i] = new DataStore(size * size * 4);
        }

        public int Size { get; private set; }
        public void SetData<T>(CubeMapFace face, T[] data) where T : struct => faces[(int)face].Set(0, data, 0, data.Length, 0);
        public void GetData<T>(CubeMapFace face, T[] data) where T : struct => faces[(int)face].Get(0, data, 0, data.Length, 0);
    }

    public class RenderTarget2D : GraphicsResource
    {
        readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice device, int width, int height, int numberLevels, SurfaceFormat format)
            : this(device, width, height, numberLevels, format, RenderTargetUsage.DiscardContents) { }
        /// <summary>
        /// The usage argument is ignored here.
        /// </summary>
        public RenderTarget2D(GraphicsDevice device, int width, int height, int numberLevels, SurfaceFormat format, RenderTargetUsage usage)
        {
            GraphicsDevice = device; Width = width; Height = height; Format = format;
            texture = new Texture2D(device, width, height, numberLevels, TextureUsage.None, format);
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        /// <summary>
        /// Returns the same texture each time, and it holds only data set on it, since nothing
        /// renders into the target.
        /// </summary>
        public Texture2D GetTexture() => texture;
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public DepthStencilBuffer(GraphicsDevice device, int width, int height, DepthFormat format)
        {
            GraphicsDevice = device; Width = width; Height = height; Format = format;
        }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public DepthFormat Format { get; private set; }
    }

    public class VertexBuffer : GraphicsResource
    {
        internal readonly DataStore data;

        public VertexBuffer(GraphicsDevice device, Type vertexType, int elementCount, BufferUsage usage)
            : this(device, elementCount * Marshal.SizeOf(vertexType), usage) { data.ElementType = vertexType; }
        public VertexBuffer(GraphicsDevice device, int sizeInBytes, BufferUsage usage)
        {
            GraphicsDevice = device; SizeInBytes = sizeInBytes; BufferUsage = usage; data = new DataStore(sizeInBytes);
        }

        public int SizeInBytes { get; private set; }
        public BufferUsage BufferUsage { get; private set; }

        public void SetData<T>(T[] data) where T : struct => this.data.Set(0, data, 0, data.Length, 0);
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct => this.data.Set(0, data, startIndex, elementCount, 0);
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
            => this.data.Set(offsetInBytes, data, startIndex, elementCount, vertexStride);
        public void GetData<T>(T[] data) where T : struct => this.data.Get(0, data, 0, data.Length, 0);
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct => this.data.Get(0, data, startIndex, elementCount, 0);
        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
            => this.data.Get(offsetInBytes, data, startIndex, elementCount, vertexStride);
    }

    public class IndexBuffer : GraphicsResource
    {
        readonly DataStore data;

        public IndexBuffer(GraphicsDevice device, Type indexType, int elementCount, BufferUsage usage)
            : this(device, elementCount * Marshal.SizeOf(indexType), usage,
                   indexType == typeof(int) || indexType == typeof(uint) ? IndexElementSize.ThirtyTwoBits : IndexElementSize.SixteenBits) { }
        public IndexBuffer(GraphicsDevice device, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
        {
            GraphicsDevice = device; SizeInBytes = sizeInBytes; BufferUsage = usage; IndexElementSize = elementSize;
            data = new DataStore(sizeInBytes);
        }

        public int SizeInBytes { get; private set; }
        public BufferUsage BufferUsage { get; private set; }
        public IndexElementSize IndexElementSize { get; private set; }

        public void SetData<T>(T[] data) where T : struct => this.data.Set(0, data, 0, data.Length, 0);
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct => this.data.Set(0, data, startIndex, elementCount, 0);
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct => this.data.Set(offsetInBytes, data, startIndex, elementCount, 0);
        public void GetData<T>(T[] data) where T : struct => this.data.Get(0, data, 0, data.Length, 0);
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct => this.data.Get(0, data, startIndex, elementCount, 0);
        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct => this.data.Get(offsetInBytes, data, startIndex, elementCount, 0);
    }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) { GraphicsDevice = device; Elements = elements; }
        internal VertexElement[] Elements { get; }
        public VertexElement[] GetVertexElements() => (VertexElement[])Elements.Clone();
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream; Offset = offset; VertexElementFormat = elementFormat; VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage; UsageIndex = usageIndex;
        }
        public short Stream { get; set; }
        public short Offset { get; set; }
        public VertexElementFormat VertexElementFormat { get; set; }
        public VertexElementMethod VertexElementMethod { get; set; }
        public VertexElementUsage VertexElementUsage { get; set; }
        public byte UsageIndex { get; set; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;
        public VertexPositionColor(Vector3 position, Color color) { Position = position; Color = color; }
        public static int SizeInBytes => 16;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;
        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate) { Position = position; TextureCoordinate = textureCoordinate; }
        public static int SizeInBytes => 20;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate) { Position = position; Normal = normal; TextureCoordinate = textureCoordinate; }
        public static int SizeInBytes => 32;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
