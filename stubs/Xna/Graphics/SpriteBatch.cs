// Stand-in for Microsoft.Xna.Framework.Graphics.SpriteBatch and SpriteFont (XNA 3.1): sprites are only recorded on the Screen.
using System;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice device) { GraphicsDevice = device; }

        /// <summary>
        /// Begin and End keep no state, so draws outside Begin/End or a nested Begin pass silently,
        /// where XNA throws InvalidOperationException.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix) { }
        public void End() { }

        /// <summary>
        /// Only the texture's Name is recorded; position, color and the rest are ignored, and a
        /// null texture is skipped where XNA throws ArgumentNullException.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) => Screen.RecordTexture(texture);
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) => Screen.RecordTexture(texture);
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) => Screen.RecordTexture(texture);
        public void Draw(Texture2D texture, Vector2 position, Color color) => Screen.RecordTexture(texture);
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) => Screen.RecordTexture(texture);
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) => Screen.RecordTexture(texture);
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) => Screen.RecordTexture(texture);

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color) => Screen.RecordText(text);
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) => Screen.RecordText(text);
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) => Screen.RecordText(text);
        public void DrawString(SpriteFont font, StringBuilder text, Vector2 position, Color color) => Screen.RecordText(text?.ToString());
        public void DrawString(SpriteFont font, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) => Screen.RecordText(text?.ToString());
        public void DrawString(SpriteFont font, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) => Screen.RecordText(text?.ToString());
    }

    /// <summary>A font whose glyphs all have one fixed size.</summary>
    public class SpriteFont
    {
        public const int GlyphWidth = 12, GlyphHeight = 24;

        internal SpriteFont(string name) { Name = name; }
        public string Name { get; private set; }
        public int LineSpacing { get; set; } = GlyphHeight;
        public float Spacing { get; set; }

        public Vector2 MeasureString(StringBuilder text) => MeasureString(text?.ToString() ?? "");
        /// <summary>
        /// Every glyph counts as 12 wide plus Spacing, not XNA's per-glyph widths: "Score" measures
        /// 60 by 24.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.Zero;
            string[] lines = text.Split('\n');
            int widest = 0;
            foreach (string l in lines) widest = Math.Max(widest, l.TrimEnd('\r').Length);
            return new Vector2(widest * (GlyphWidth + Spacing), lines.Length * LineSpacing);
        }
    }
}
