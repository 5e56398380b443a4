/*
 * Keeps named Profile objects and draws them as an overlay. The overlay is a block of labels
 * showing the profile's name and its minimum, maximum and average times, followed by a dot graph
 * of its recent samples. Initialize must run first, since it creates the profile table, labels and
 * colours; the Font setter then measures those labels to lay out the columns. GetProfile creates
 * profiles on demand, and both Draw overloads read their stored statistics.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Blocks.Utils
{
    public class Profiler
    {
        private const float DEFAULT_GRAPH_HEIGHT = 75.0f;

        #region Member Variables
        private Dictionary<string, Profile> _profiles;

        #region Drawing
        private SpriteFont _font;
        /// <summary>
        /// Only Y is set, to the font's line spacing, so adding multiples of it steps down one text
        /// row at a time.
        /// </summary>
        private Vector2 _fontHeight;
        private Texture2D _background;
        #endregion


        #region Colors
        private Color _bgColor;
        private Color _labelColor;
        private Color _nameColor;
        private Color _graphColor;
        private Color _timeColor;
        #endregion


        #region Labels
        private string _profileLabel;
        private string _minMSLabel;
        private string _maxMSLabel;
        private string _avgMSLabel;
        #endregion


        #region Cached Sizes
        private Vector2 _profileLabelSize;
        private Vector2 _minMSLabelSize;
        private Vector2 _maxMSLabelSize;
        private Vector2 _avgMSLabelSize;

        /// <summary>
        /// Only X is set, to the width of the widest label, so adding it shifts text right into the
        /// value column.
        /// </summary>
        private Vector2 _labelMaxWidth;
        private Vector2 _timeWidth;
        private Vector2 _buffer;
        private float _dotWidth;
        #endregion


        private float _graphHeight;
        #endregion


        #region Properties
        public Texture2D Background { get { return _background; } set { _background = value; } }
        public Color BackgroundColor { get { return _bgColor; } set { _bgColor = value; } }
        public Color LabelColor { get { return _labelColor; } set { _labelColor = value; } }
        public Color NameColor { get { return _nameColor; } set { _nameColor = value; } }
        public Color GraphColor { get { return _graphColor; } set { _graphColor = value; } }
        public Color TimeColor { get { return _timeColor; } set { _timeColor = value; } }
        public float GraphHeight { get { return _graphHeight; } set { _graphHeight = value; } }
        
        public SpriteFont Font 
        {
            get { return _font; }
            set 
            {
                // Set this after Initialize, because it measures the label strings assigned there;
                // a null font is ignored and the old one is kept.
                if (value == null) return;
                _font = value;
                _profileLabelSize = _font.MeasureString(_profileLabel);
                _minMSLabelSize = _font.MeasureString(_minMSLabel);
                _maxMSLabelSize = _font.MeasureString(_maxMSLabel);
                _avgMSLabelSize = _font.MeasureString(_avgMSLabel);
                _labelMaxWidth.X = _profileLabelSize.X;
                if (_minMSLabelSize.X > _labelMaxWidth.X)
                    _labelMaxWidth.X = _minMSLabelSize.X;
                if (_maxMSLabelSize.X > _labelMaxWidth.X)
                    _labelMaxWidth.X = _maxMSLabelSize.X;
                if (_avgMSLabelSize.X > _labelMaxWidth.X)
                    _labelMaxWidth.X = _avgMSLabelSize.X;

                // A sample of the formatted time's width, used to reserve space for the value
                // column.
                _timeWidth.X = _font.MeasureString("0.00000").X;

                // Each graph dot advances by half the width of a period, so 200 samples take up
                // 100 period widths.
                _dotWidth = _font.MeasureString(".").X / 2;

                _fontHeight.Y = _font.LineSpacing;
            }
        }
        #endregion


        #region Singleton
        /// <summary>
        /// The single shared instance, created by the private constructor; Initialize still has to
        /// be called on it.
        /// </summary>
        private static readonly Profiler instance = new Profiler();

        public static Profiler Instance
        {
            get { return instance; }
        }

        private Profiler() { }
        #endregion


        public void Initialize()
        {
            _graphHeight = DEFAULT_GRAPH_HEIGHT;

            _profiles = new Dictionary<string,Profile>();

            _profileLabel = "Profile: ";
            _minMSLabel = "Minimum MS: ";
            _maxMSLabel = "Maximum MS: ";
            _avgMSLabel = "Average MS: ";
            _buffer = new Vector2(20, 0);

            _bgColor = new Color(0, 0, 0, 0.65f);
            _labelColor = Color.White;
            _graphColor = Color.HotPink;
            _timeColor = Color.Cyan;
            _nameColor = Color.Yellow;
        }

        public void Draw(string profileName, Vector2 position, SpriteBatch sb)
        {
            // An unknown name draws nothing and, unlike GetProfile, creates no profile.
            if (_profiles.ContainsKey(profileName))
            {
                Draw(_profiles[profileName], position, sb);
            }
        }

        public void Draw(Profile profile, Vector2 position, SpriteBatch sb)
        {
            //Draw background
            if (_background != null)
            {
                // The background is scaled to five text rows in height and, in width, the label,
                // value, gap and graph widths together; with a one-pixel texture the scale equals
                // the size in pixels.
                sb.Draw(_background, position, null, _bgColor, 0.0f, Vector2.Zero, 
                    new Vector2(_timeWidth.X * 2 + _labelMaxWidth.X + _buffer.X * 2 + profile.TimeList.Count * _dotWidth, 
                        _fontHeight.Y * 5),
                    SpriteEffects.None, 1.0f);
            }

            //Draw labels
            sb.DrawString(_font, _profileLabel, position, _labelColor);
            sb.DrawString(_font, _minMSLabel, position + _fontHeight, _labelColor);
            sb.DrawString(_font, _maxMSLabel, position + _fontHeight * 2, _labelColor);
            sb.DrawString(_font, _avgMSLabel, position + _fontHeight * 3, _labelColor);

            //Draw data
            sb.DrawString(_font, profile.Name, position + _labelMaxWidth, _nameColor);
            // Values are printed with five decimal places, which matches the width measured as
            // _timeWidth.
            sb.DrawString(_font, string.Format("{0:0.00000}", profile.MinimumMS), position + _labelMaxWidth + _fontHeight, _timeColor);
            sb.DrawString(_font, string.Format("{0:0.00000}", profile.MaximumMS), position + _labelMaxWidth + _fontHeight * 2, _timeColor);
            sb.DrawString(_font, string.Format("{0:0.00000}", profile.AverageMS), position + _labelMaxWidth + _fontHeight * 3, _timeColor);

            // The graph starts after the label column, one value column and the 20-pixel gap.
            DrawGraph(ref profile, position + _timeWidth + _labelMaxWidth + _buffer, sb);
        }

        private void DrawGraph(ref Profile profile, Vector2 position, SpriteBatch sb)
        {
            Vector2 pos = Vector2.Zero;
            // Scales samples so that the maximum reaches the top: with a 4 ms maximum and a height
            // of 75, the ratio is 18.75, and a 2 ms sample lands 37.5 pixels below the graph's
            // top.
            float ratio = 1.0f / (float)profile.MaximumMS * _graphHeight;
            for (int i = 0; i < profile.TimeList.Count; i++)
            {
                pos.X = position.X + _dotWidth * i;
                pos.Y = position.Y + (_graphHeight - (float)profile.TimeList[i] * ratio);

                sb.DrawString(_font, ".", pos, _graphColor);
            }

            //Draw graph axes labels
            pos = position;
            // The axis labels sit just right of the last dot, at the heights for zero, half the
            // maximum and the maximum.
            pos.X += _dotWidth * profile.TimeList.Count;
            pos.Y += _graphHeight - 4f;                                 // The 4f is for the height of the caret that forms the dot
            sb.DrawString(_font, "_ 0", pos, _labelColor);

            pos.Y = position.Y + _graphHeight / 2.0f - 4f;
            sb.DrawString(_font, "_ " + string.Format("{0:0.00000}", profile.MaximumMS / 2.0), pos, _labelColor);

            pos.Y = position.Y - 4f;
            sb.DrawString(_font, "_ " + string.Format("{0:0.00000}", profile.MaximumMS), pos, _labelColor);
        }

        public Profile GetProfile(string profileName)
        {
            if (_profiles.ContainsKey(profileName))
                return _profiles[profileName];
            else
            {
                // A missing name gets a new Profile that is stored, so later calls with that name
                // return the same object.
                Profile newProfile = new Profile(profileName);
                _profiles.Add(profileName, newProfile);
                return newProfile;
            }
        }
    }
}
