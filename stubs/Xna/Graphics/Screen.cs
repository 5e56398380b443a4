// Part of the XNA stand-in: the console "screen", recording what sprite batches draw each frame and printing changes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// What each frame drew through sprite batches: strings and texture asset names, in order, repeats removed.
    /// After a frame, a change is printed to standard output with the frame number, at most once every
    /// <see cref="MinFramesBetweenPrints"/> frames; a change held back is printed at the next allowed frame or on exit.
    /// </summary>
    public static class Screen
    {
        public const int MinFramesBetweenPrints = 30;

        /// <summary>Set to false to keep the screen off standard output (tests).</summary>
        public static bool Print { get; set; } = true;

        static readonly List<(string Text, bool Texture)> current = new List<(string, bool)>();
        static List<(string Text, bool Texture)> last = new List<(string, bool)>();
        static List<(string Text, bool Texture)> printed = new List<(string, bool)>();
        static long frames, lastPrintAt = long.MinValue / 2;

        /// <summary>What the last finished frame drew (texts and texture asset names).</summary>
        public static IReadOnlyList<string> Drawn => last.Select(i => i.Text).ToList();
        /// <summary>The texts the last finished frame drew.</summary>
        public static IReadOnlyList<string> Texts => last.Where(i => !i.Texture).Select(i => i.Text).ToList();
        /// <summary>The texture asset names the last finished frame drew.</summary>
        public static IReadOnlyList<string> Textures => last.Where(i => i.Texture).Select(i => i.Text).ToList();
        /// <summary>The frame number of the last finished frame (of the game that ran it).</summary>
        public static int Frame { get; private set; }

        /// <summary>True when some item the last frame drew contains <paramref name="text"/>.</summary>
        public static bool Contains(string text) => last.Any(i => i.Text.Contains(text, StringComparison.Ordinal));

        /// <summary>Forgets everything recorded and printed.</summary>
        public static void Reset()
        {
            current.Clear(); last = new List<(string, bool)>(); printed = new List<(string, bool)>();
            frames = 0; lastPrintAt = long.MinValue / 2; Frame = 0;
        }

        internal static void RecordText(string text)
        {
            if (!string.IsNullOrWhiteSpace(text)) Add((text, false));
        }

        internal static void RecordTexture(Texture2D texture)
        {
            if (texture != null && texture.Name != null) Add((texture.Name, true));
        }

        static void Add((string, bool) item)
        {
            if (!current.Contains(item)) current.Add(item);
        }

        internal static void EndFrame(int frame)
        {
            Frame = frame;
            frames++;
            last = new List<(string, bool)>(current);
            current.Clear();
            if (!last.SequenceEqual(printed) && frames - lastPrintAt >= MinFramesBetweenPrints) Write(frame);
        }

        /// <summary>Prints the latest change if the rate limit held it back.</summary>
        internal static void Flush()
        {
            if (!last.SequenceEqual(printed)) Write(Frame);
        }

        static void Write(int frame)
        {
            printed = last;
            lastPrintAt = frames;
            if (!Print) return;
            var sb = new System.Text.StringBuilder();
            sb.Append("--- frame ").Append(frame).AppendLine(" ---");
            foreach (var (text, texture) in last)
                sb.AppendLine(texture ? "[" + text + "]" : text);
            Console.Out.Write(sb.ToString());
            Console.Out.Flush();
        }
    }
}
