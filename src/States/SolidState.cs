#region Using Statments
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion



namespace Blocks.States
{
    /// <summary>
    /// This is a state for a simple solid background
    /// </summary>
    class SolidState : State
    {
        #region Fields
        #region Texture
        /// <summary>
        /// Tint multiplied with the texture; White draws it unchanged.
        /// </summary>
        private Color _color;
        /// <summary>
        /// Texture to display
        /// </summary>
        private Texture2D _texture;
        #endregion
        #endregion



        #region Properties
        #region Foreground Texture Property
        public Texture2D Texture
        {
            get
            {
                return _texture;
            }
            set
            {
                // The setter accepts any value with no check; the texture is drawn as given on the
                // next Draw2D.
                this._texture = value;
            }
        }
        #endregion

        #region Color Property
        public Color Color
        {
            get
            {
                return this._color;
            }
            set
            {
                this._color = value;
            }
        }
        #endregion
        #endregion



        #region Constructors
        /// <summary>
        /// Normal background constructor
        /// </summary>
        /// <param name="texture">Texture: Texture to use as the background</param>
        /// <param name="color">Color: Tint to draw the texture with</param>
        public SolidState(Texture2D texture, Color color)
            : base()
        {
            // The texture is stored as given; Draw2D passes it straight to SpriteBatch without
            // checking it.
            this._texture = texture;
            this._color = color;
        }
        #endregion



        #region Methods
        #region Class methods
        /// <summary>
        /// Draw the background in 2D, which is basically just
        /// a textured quad stretched over the screen
        /// </summary>
        public override void Draw2D()
        {
            // draw to the screen
            Blocks.SpriteBatch.Draw(this._texture, Blocks.ScreenRectangle, this._color);
        }
        #endregion
        #endregion
    }
}
