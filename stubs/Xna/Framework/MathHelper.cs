// Stand-in for Microsoft.Xna.Framework.MathHelper, PlayerIndex, Rectangle and Point (XNA 3.1).
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = MathF.PI, TwoPi = MathF.PI * 2, PiOver2 = MathF.PI / 2, PiOver4 = MathF.PI / 4;
        public static float ToRadians(float degrees) => degrees * (MathF.PI / 180f);
        public static float ToDegrees(float radians) => radians * (180f / MathF.PI);
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
    }

    public enum PlayerIndex { One = 0, Two = 1, Three = 2, Four = 3 }

    [Serializable]
    public struct Point : IEquatable<Point>
    {
        public int X, Y;
        public Point(int x, int y) { X = x; Y = y; }
        public static Point Zero => new Point();
        public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point a, Point b) => !(a == b);
        public bool Equals(Point o) => this == o;
        public override bool Equals(object o) => o is Point p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => "{X:" + X + " Y:" + Y + "}";
    }

    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        public static Rectangle Empty => new Rectangle();
        public int Left => X;
        public int Right => X + Width;
        public int Top => Y;
        public int Bottom => Y + Height;
        public Point Location { get => new Point(X, Y); set { X = value.X; Y = value.Y; } }
        public Point Center => new Point(X + Width / 2, Y + Height / 2);
        public bool Contains(int x, int y) => x >= X && x < X + Width && y >= Y && y < Y + Height;
        public bool Contains(Point p) => Contains(p.X, p.Y);
        public bool Intersects(Rectangle r) => r.Left < Right && Left < r.Right && r.Top < Bottom && Top < r.Bottom;
        public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
        public bool Equals(Rectangle o) => this == o;
        public override bool Equals(object o) => o is Rectangle r && this == r;
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public override string ToString() => "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}";
    }
}
