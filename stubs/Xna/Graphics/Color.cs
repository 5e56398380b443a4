// Stand-in for Microsoft.Xna.Framework.Graphics.Color (XNA 3.1 keeps Color in the Graphics namespace).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(Vector3 v) : this(v.X, v.Y, v.Z, 1f) { }
        public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }
        public Color(Color c, byte a) : this(c.R, c.G, c.B, a) { }

        static byte ToByte(float f) => (byte)MathF.Round(Math.Clamp(f, 0f, 1f) * 255f);

        public uint PackedValue
        {
            get => (uint)(A << 24 | R << 16 | G << 8 | B);
            set { A = (byte)(value >> 24); R = (byte)(value >> 16); G = (byte)(value >> 8); B = (byte)value; }
        }
        public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

        public static Color TransparentBlack => new Color(0, 0, 0, 0);
        public static Color TransparentWhite => new Color(255, 255, 255, 0);
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Black => new Color(0, 0, 0, 255);
        public static Color Red => new Color(255, 0, 0, 255);
        public static Color Green => new Color(0, 128, 0, 255);
        public static Color Blue => new Color(0, 0, 255, 255);
        public static Color Gray => new Color(128, 128, 128, 255);
        public static Color DarkGray => new Color(169, 169, 169, 255);
        public static Color DarkRed => new Color(139, 0, 0, 255);
        public static Color Cyan => new Color(0, 255, 255, 255);
        public static Color HotPink => new Color(255, 105, 180, 255);
        public static Color Yellow => new Color(255, 255, 0, 255);

        public static bool operator ==(Color a, Color b) => a.PackedValue == b.PackedValue;
        public static bool operator !=(Color a, Color b) => a.PackedValue != b.PackedValue;
        public bool Equals(Color o) => this == o;
        public override bool Equals(object o) => o is Color c && this == c;
        public override int GetHashCode() => (int)PackedValue;
        public override string ToString() => "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";
    }
}
