/*
 * Measures frames per second over windows of a set length and draws the rate as text with a drop
 * shadow. Update counts frames and adds each frame's elapsed game time. When the window is
 * exceeded, it writes the whole-number rate into a reused StringBuilder and starts a new window,
 * so the shown number changes once per window.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Oops;

using Blocks.GUI.Text;

namespace Blocks.Utils
{
    public class FrameRateCounter
    {
        private StringBuilder _fpsText;

        private Vector2 _position;
        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        private Color _colorGood;
        public Color ColorGood
        {
            get { return _colorGood; }
            set { _colorGood = value; }
        }

        private Color _colorBad;
        public Color ColorBad
        {
            get { return _colorBad; }
            set { _colorBad = value; }
        }

        private double _fps;

        private int _frameCounter;

        private TimeSpan _elapsedTime;
        private TimeSpan _updateTime;

        private SpriteFont _font;
        public SpriteFont Font
        {
            get { return _font; }
            set { _font = value; }
        }

        private TextRenderer _textRenderer = TextRenderer.Instance;

        /// <summary>
        /// updateRate is the window length; Font starts null and must be set before Draw.
        /// </summary>
        public FrameRateCounter(TimeSpan updateRate)
        {
            _fpsText = new StringBuilder("0000", 4);
            _position = new Vector2(10, 100);
            _colorGood = Color.White;
            _colorBad = Color.Red;
            _font = null;
            _fps = 0;
            _frameCounter = 0;             
            _elapsedTime = TimeSpan.Zero;
            _updateTime = updateRate;
        }

        public void Update(GameTime gt)
        {
            _frameCounter++;
            _elapsedTime += gt.ElapsedGameTime;

            // The test is strictly greater, so a window runs slightly past updateRate. With a
            // one-second rate and 60 frames over 1.016 s, _fps is about 59.06 and 59 is shown.
            if (_elapsedTime > _updateTime)
            {
                _fps = _frameCounter / _elapsedTime.TotalSeconds;
                _fpsText = Utilities.IntToString(_fpsText, (int)_fps);
                
                _elapsedTime = TimeSpan.Zero;
                _frameCounter = 0;
                
            }            
        }

        public void Draw(bool runningSlow)
        {
            // A black copy offset by 2 units is drawn first and the colored text over it, forming
            // a shadow.
            _textRenderer.DrawTitleSafe(_fpsText, _position + Vector2.One * 2, _font, Color.Black);
            _textRenderer.DrawTitleSafe(_fpsText, _position, _font, runningSlow ? _colorBad : _colorGood);
        }

        public void Draw()
        {
            Draw(false);
        }
    }
}
