/*
 * Draws text through the shared Blocks.SpriteBatch, with overloads for string and StringBuilder
 * input. Every overload ends in one of the two five-argument Draw methods, which pass zero
 * rotation, a zero origin, no sprite effects and layer depth 0. DrawWithStroke builds an outline
 * by drawing the text four times in the stroke colour at diagonal offsets and then once in the
 * main colour. The title-safe variants first shift the position by the TitleSafeArea origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace Blocks.GUI.Text
{
    public class TextRenderer
    {
        /// <summary>
        /// The single shared instance; the private constructor keeps other code from creating more.
        /// </summary>
        private static readonly TextRenderer instance = new TextRenderer();

        public static TextRenderer Instance { get { return instance; } }

        private TextRenderer() { }

        public void Initialize() { }

        /// <summary>
        /// A null font skips the draw silently instead of throwing, so callers need no null check
        /// of their own.
        /// </summary>
        public void Draw(string text, Vector2 position, SpriteFont font, Color color, Vector2 scale)
        {
            if (font != null)
            {
                Blocks.SpriteBatch.DrawString(font, text, position, color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
            }
        }
        public void Draw(string text, Vector2 position, SpriteFont font, Color color)
        {
            Draw(text, position, font, color, Vector2.One);
        }
        public void Draw(StringBuilder text, Vector2 position, SpriteFont font, Color color, Vector2 scale)
        {
            if (font != null)
            {
                Blocks.SpriteBatch.DrawString(font, text, position, color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
            }
        }
        public void Draw(StringBuilder text, Vector2 position, SpriteFont font, Color color)
        {
            Draw(text, position, font, color, Vector2.One);
        }
        /// <summary>
        /// The four outline copies are drawn first and the main-colour text last, so the text
        /// covers them when sprites are layered in draw order. For strokeWidth 2 at (100, 50), the
        /// copies sit at (98, 48), (98, 52), (102, 48) and (102, 52).
        /// </summary>
        public void DrawWithStroke(string text, Vector2 position, SpriteFont font, Color color, float strokeWidth, Color strokeColor, bool titleSafe, Vector2 scale)
        {
            if (titleSafe)
            {
                // The extra strokeWidth keeps the top-left outline copy inside the safe area. With
                // the area at (32, 18), width 2 and position (0, 0), the text lands at (34, 20)
                // and that copy at (32, 18).
                position.X += Blocks.TitleSafeArea.X + strokeWidth;
                position.Y += Blocks.TitleSafeArea.Y + strokeWidth;
            }
            Draw(text, position + new Vector2(-1, -1) * strokeWidth, font, strokeColor, scale);
            Draw(text, position + new Vector2(-1, 1) * strokeWidth, font, strokeColor, scale);
            Draw(text, position + new Vector2(1, -1) * strokeWidth, font, strokeColor, scale);
            Draw(text, position + new Vector2(1, 1) * strokeWidth, font, strokeColor, scale);
            Draw(text, position, font, color, scale);
        }
        public void DrawWithStroke(string text, Vector2 position, SpriteFont font, Color color, float strokeWidth, Color strokeColor, bool titleSafe)
        {
            DrawWithStroke(text, position, font, color, strokeWidth, strokeColor, titleSafe, Vector2.One);
        }
        public void DrawWithStroke(string text, Vector2 position, SpriteFont font, Color color, float strokeWidth, Color strokeColor, Vector2 scale)
        {
            DrawWithStroke(text, position, font, color, strokeWidth, strokeColor, false, scale);
        }
        public void DrawWithStroke(string text, Vector2 position, SpriteFont font, Color color, float strokeWidth, Color strokeColor)
        {
            DrawWithStroke(text, position, font, color, strokeWidth, strokeColor, false, Vector2.One);
        }
        /// <summary>
        /// Uses the same outline scheme as the string version, but always at unit scale, since it
        /// calls the four-argument Draw.
        /// </summary>
        public void DrawWithStroke(StringBuilder text, Vector2 position, SpriteFont font, Color color, float strokeWidth, Color strokeColor, bool titleSafe)
        {
            if (titleSafe)
            {
                position.X += Blocks.TitleSafeArea.X + strokeWidth;
                position.Y += Blocks.TitleSafeArea.Y + strokeWidth;
            }
            Draw(text, position + new Vector2(-1, -1) * strokeWidth, font, strokeColor);
            Draw(text, position + new Vector2(-1, 1) * strokeWidth, font, strokeColor);
            Draw(text, position + new Vector2(1, -1) * strokeWidth, font, strokeColor);
            Draw(text, position + new Vector2(1, 1) * strokeWidth, font, strokeColor);
            Draw(text, position, font, color);
        }
        public void DrawWithStroke(StringBuilder text, Vector2 position, SpriteFont font, Color color, float strokeWidth, Color strokeColor)
        {
            DrawWithStroke(text, position, font, color, strokeWidth, strokeColor, false);
        }
        public void DrawTitleSafe(string text, Vector2 position, SpriteFont font, Color color)
        {
            // Position is taken as relative to the TitleSafeArea corner, and no stroke margin is
            // added here.
            position.X += Blocks.TitleSafeArea.X;
            position.Y += Blocks.TitleSafeArea.Y;
            Draw(text, position, font, color);
        }
        public void DrawTitleSafe(StringBuilder text, Vector2 position, SpriteFont font, Color color)
        {
            position.X += Blocks.TitleSafeArea.X;
            position.Y += Blocks.TitleSafeArea.Y;
            Draw(text, position, font, color);
        }
    }
}
