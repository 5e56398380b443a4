/*
 * Draws a rectangle filled with a texture and a tint through the game's shared sprite batch. The
 * bounds and tint can be changed between draws.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Blocks.GUI
{
    public class GuiBox
    {
        private Texture2D _texture;
        
        private Rectangle _rect;
        private Color _color;
        
        public Rectangle Rectangle
        {
            get { return _rect; }
            set { _rect = value; }
        }
        
        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public GuiBox(Texture2D texture, Rectangle rect, Color color)
        {
            _texture = texture;
            _rect = rect;
            _color = color;
        }

        public void Draw()
        {
            // XNA requires this between Begin and End on the shared SpriteBatch.
            Blocks.SpriteBatch.Draw(_texture, _rect, _color);
        }
    }
}
