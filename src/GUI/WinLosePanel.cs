/*
 * Shows the end-of-level panel in one of three modes: hidden, a win screen (background, time,
 * rating, unlock badges and replay, menu and next buttons), or a fail screen (message plus replay
 * and menu buttons). The constructor loads the textures, sizes every rectangle from one scale
 * factor and registers six colour tweens with TweenManager, which advances them. ShowWin or
 * ShowFail sets the mode and starts the tweens, and Draw reads their current colours. Update
 * should run each frame before Draw: it resizes the growing message, lays out the rating and
 * badges, and clears Fading once the next-button tween ends. Hide returns to hidden and resets
 * some tweens.
 */
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Blocks.Assets;
using Blocks.GUI.Text;
using Blocks.Levels;
using Blocks.Utils;
using Blocks.Utils.Tweening;

namespace Blocks.GUI
{
    public class WinLosePanel
    {
        /// <summary>
        /// Completion time in seconds passed to ShowWin; Draw reformats it into _timeString on
        /// every frame.
        /// </summary>
        private float _time;
        private bool _newRecord;
        private bool _newLevels;
        private bool _perfection;
        private StringBuilder _timeString;

        /// <summary>
        /// Whether the win screen draws the next button; only ShowWin sets it.
        /// </summary>
        private bool _showNext;

        /// <summary>
        /// Screen centre, taken once in the constructor and used for all later layout.
        /// </summary>
        private float _halfScreenHeight;
        private float _halfScreenWidth;

        public const float DEFAULT_FADE_TIME = 0.3f;

        /// <summary>
        /// Multipliers on top of _sizeRatio: buttons are drawn at 85% of their scaled texture size,
        /// and rating and unlock badges at 110%.
        /// </summary>
        public const float OPTIONS_SIZE_RATIO = 0.85f;
        public const float RATINGS_SIZE_RATIO = 1.1f;
        public const float UNLOCK_SIZE_RATIO = 1.1f;
        /// <summary>
        /// Background width as a fraction of the title-safe width; _sizeRatio is derived from it.
        /// </summary>
        public const float BACKGROUND_SIZE_RATIO = 0.7f;

        public const float BACKGROUND_FADE_TIME = 0.5f;
        /// <summary>
        /// Peak background alpha, so the scene behind the panel stays partly visible.
        /// </summary>
        public const float BACKGROUND_MAX_FADE = 0.75f;
        public const float MESSAGE_FADE_TIME = 0.5f;
        /// <summary>
        /// Vertical offset of the success or failed message from screen centre, in
        /// background-texture pixels before scaling by _sizeRatio.
        /// </summary>
        public const int MESSAGE_Y_OFFSET = -150;
        /// <summary>
        /// The message scale starts here and grows with the message tween's alpha (see Update).
        /// </summary>
        public const float MESSAGE_START_SCALE = 0.75f;
        public const float MESSAGE_END_SCALE = 1.0f;

        private SpriteFont _font;
        private Texture2D _backgroundTexture, _successTexture, _failedTexture, _replayTexture, _menuTexture, _nextTexture;
        private Texture2D _decentTexture, _goodTexture, _jawesomeTexture;
        /// <summary>
        /// Rating texture chosen by ShowWin from the level's gold and silver times.
        /// </summary>
        private Texture2D _currentRatingTexture;
        private Texture2D _perfectionTexture;
        private Texture2D _newLevelTexture, _newRecordTexture;
        private Rectangle _guiRectangle, _successRectangle, _replayRectangle, _menuRectangle, _nextRectangle;
        private Rectangle _ratingRectangle, _perfectionRectangle, _newLevelRectangle, _newRecordRectangle;
        /// <summary>
        /// Replay and menu rectangles for the fail screen, placed higher and closer together than
        /// the win-screen buttons.
        /// </summary>
        private Rectangle _replay2Rectangle, _menu2Rectangle;

        private TweenColor _backgroundTween, _messageTween, _timeTween, _replayTween, _menuTween, _nextTween;
        /// <summary>
        /// True from ShowWin or ShowFail until Update sees _nextTween ended; Hide does not clear
        /// it.
        /// </summary>
        private bool _fading;
        public bool Fading { get { return _fading; } }

        private PanelMode _panelMode;
        public bool Visible { get { return _panelMode != PanelMode.HIDDEN; } }
        public PanelMode Mode { get { return _panelMode; } }

        /// <summary>
        /// Scale from background-texture pixels to screen pixels; every rectangle size and every
        /// hard-coded offset below is multiplied by it.
        /// </summary>
        private float _sizeRatio;

        /// <summary>
        /// Outline colour for the time text. Its alpha is copied from _timeTween each Update, so
        /// the stroke fades in with the text; it starts fully transparent.
        /// </summary>
        private Color _timeStrokeColor;

        public WinLosePanel()
        {
            // A capacity of 15 matches the length of the initial text.
            _timeString = new StringBuilder("Time:  00:00:00", 15);
            _font = AssetManager.Instance.GetFont("BlocksSmall");
            _backgroundTexture = AssetManager.Instance.GetTexture("GUIBackground");
            _successTexture = AssetManager.Instance.GetTexture("WinSuccess");
            _failedTexture = AssetManager.Instance.GetTexture("Failed");
            _replayTexture = AssetManager.Instance.GetTexture("WinButtonReplay");
            _menuTexture = AssetManager.Instance.GetTexture("WinButtonMenu");
            _nextTexture = AssetManager.Instance.GetTexture("WinButtonNext");
            _decentTexture = AssetManager.Instance.GetTexture("WinDecent");
            _goodTexture = AssetManager.Instance.GetTexture("WinGood");
            _jawesomeTexture = AssetManager.Instance.GetTexture("WinJawesome");
            _perfectionTexture = AssetManager.Instance.GetTexture("WinPerfection");
            _newLevelTexture = AssetManager.Instance.GetTexture("WinLevels");
            _newRecordTexture = AssetManager.Instance.GetTexture("WinRecord");

            _currentRatingTexture = _decentTexture;

            _halfScreenWidth = Blocks.ScreenRectangle.Width / 2.0f;
            _halfScreenHeight = Blocks.ScreenRectangle.Height / 2.0f;
            // Example: a 1000-pixel title-safe width and a 1000-pixel-wide background give 1000 /
            // 1000 × 0.7 = 0.7, so the background is drawn 700 pixels wide, centred on screen.
            _sizeRatio = ((float)Blocks.TitleSafeArea.Width / _backgroundTexture.Width) * BACKGROUND_SIZE_RATIO;

            _guiRectangle = new Rectangle();
            _guiRectangle.Width = (int)(_backgroundTexture.Width * _sizeRatio);
            _guiRectangle.Height = (int)(_backgroundTexture.Height * _sizeRatio);
            _guiRectangle.X = (int)(_halfScreenWidth - _guiRectangle.Width / 2.0f);
            _guiRectangle.Y = (int)(_halfScreenHeight - _guiRectangle.Height / 2.0f);

            // Left empty here; Update sizes and places it every frame from the message tween.
            _successRectangle = new Rectangle();
            _replayRectangle = new Rectangle();
            _replayRectangle.Width = (int)(_replayTexture.Width * _sizeRatio * OPTIONS_SIZE_RATIO);
            _replayRectangle.Height = (int)(_replayTexture.Height * _sizeRatio * OPTIONS_SIZE_RATIO);
            // Button offsets and Y positions are in background-texture pixels scaled by
            // _sizeRatio. The Y values are measured from the top of the screen, not from
            // _guiRectangle.
            _replayRectangle.X = (int)(_halfScreenWidth - _replayRectangle.Width / 2.0f - (400.0f * _sizeRatio));
            _replayRectangle.Y = (int)(970.0f * _sizeRatio);

            _replay2Rectangle = new Rectangle();
            _replay2Rectangle.Width = (int)(_replayTexture.Width * _sizeRatio * OPTIONS_SIZE_RATIO);
            _replay2Rectangle.Height = (int)(_replayTexture.Height * _sizeRatio * OPTIONS_SIZE_RATIO);
            _replay2Rectangle.X = (int)(_halfScreenWidth - _replayRectangle.Width / 2.0f - (250.0f * _sizeRatio));
            _replay2Rectangle.Y = (int)(810.0f * _sizeRatio);

            _menuRectangle = new Rectangle();
            _menuRectangle.Width = (int)(_menuTexture.Width * _sizeRatio * OPTIONS_SIZE_RATIO);
            _menuRectangle.Height = (int)(_menuTexture.Height * _sizeRatio * OPTIONS_SIZE_RATIO);
            _menuRectangle.X = (int)(_halfScreenWidth - _menuRectangle.Width / 2.0f);
            _menuRectangle.Y = (int)(1000.0f * _sizeRatio);

            _menu2Rectangle = new Rectangle();
            _menu2Rectangle.Width = (int)(_menuTexture.Width * _sizeRatio * OPTIONS_SIZE_RATIO);
            _menu2Rectangle.Height = (int)(_menuTexture.Height * _sizeRatio * OPTIONS_SIZE_RATIO);
            _menu2Rectangle.X = (int)(_halfScreenWidth - _menuRectangle.Width / 2.0f + (250.0f * _sizeRatio));
            _menu2Rectangle.Y = (int)(840.0f * _sizeRatio);

            _nextRectangle = new Rectangle();
            _nextRectangle.Width = (int)(_nextTexture.Width * _sizeRatio * OPTIONS_SIZE_RATIO);
            _nextRectangle.Height = (int)(_nextTexture.Height * _sizeRatio * OPTIONS_SIZE_RATIO);
            _nextRectangle.X = (int)(_halfScreenWidth - _nextRectangle.Width / 2.0f + (400.0f * _sizeRatio));
            _nextRectangle.Y = (int)(1000.0f * _sizeRatio);

            _perfectionRectangle = new Rectangle();
            _perfectionRectangle.Width = (int)(_perfectionTexture.Width * _sizeRatio * RATINGS_SIZE_RATIO);
            _perfectionRectangle.Height = (int)(_perfectionTexture.Height * _sizeRatio * RATINGS_SIZE_RATIO);
            _perfectionRectangle.X = (int)(_halfScreenWidth - _perfectionRectangle.Width / 2.0f);
            // Perfection and rating badges share a row; Update moves them apart when perfection is
            // shown.
            _perfectionRectangle.Y = (int)(810.0f * _sizeRatio);

            _ratingRectangle = new Rectangle();
            _ratingRectangle.Width = (int)(_currentRatingTexture.Width * _sizeRatio * RATINGS_SIZE_RATIO);
            _ratingRectangle.Height = (int)(_currentRatingTexture.Height * _sizeRatio * RATINGS_SIZE_RATIO);
            _ratingRectangle.X = (int)(_halfScreenWidth - _ratingRectangle.Width / 2.0f);
            _ratingRectangle.Y = (int)(810.0f * _sizeRatio);

            _newLevelRectangle = new Rectangle();
            _newLevelRectangle.Width = (int)(_newLevelTexture.Width * _sizeRatio * UNLOCK_SIZE_RATIO);
            _newLevelRectangle.Height = (int)(_newLevelTexture.Height * _sizeRatio * UNLOCK_SIZE_RATIO);
            _newLevelRectangle.X = (int)(_halfScreenWidth - _newLevelRectangle.Width / 2.0f);
            // Record and unlock badges start at the same centred spot; Update spreads them apart
            // when both appear.
            _newLevelRectangle.Y = (int)(300.0f * _sizeRatio);

            _newRecordRectangle = new Rectangle();
            _newRecordRectangle.Width = (int)(_newRecordTexture.Width * _sizeRatio * UNLOCK_SIZE_RATIO);
            _newRecordRectangle.Height = (int)(_newRecordTexture.Height * _sizeRatio * UNLOCK_SIZE_RATIO);
            _newRecordRectangle.X = (int)(_halfScreenWidth - _newRecordRectangle.Width / 2.0f);
            _newRecordRectangle.Y = (int)(300.0f * _sizeRatio);

            _timeStrokeColor = Color.TransparentBlack;

            // The background fades to BACKGROUND_MAX_FADE alpha while the other elements fade to
            // opaque white. The time, replay, menu and next tweens also pass a fourth argument
            // with distinct values: BACKGROUND_FADE_TIME, 0.1, 0.2 and DEFAULT_FADE_TIME.
            _backgroundTween = new TweenColor(Color.TransparentWhite, new Color(1.0f, 1.0f, 1.0f, BACKGROUND_MAX_FADE), BACKGROUND_FADE_TIME);
            _messageTween = new TweenColor(Color.TransparentWhite, Color.White, MESSAGE_FADE_TIME);
            _timeTween = new TweenColor(Color.TransparentWhite, Color.White, DEFAULT_FADE_TIME, BACKGROUND_FADE_TIME);
            _replayTween = new TweenColor(Color.TransparentWhite, Color.White, DEFAULT_FADE_TIME, 0.1f);
            _menuTween = new TweenColor(Color.TransparentWhite, Color.White, DEFAULT_FADE_TIME, 0.2f);
            _nextTween = new TweenColor(Color.TransparentWhite, Color.White, DEFAULT_FADE_TIME, DEFAULT_FADE_TIME);

            // Registered once here; TweenManager advances them, and this class only starts, resets
            // and reads them.
            TweenManager.Instance.AddTween(_backgroundTween);
            TweenManager.Instance.AddTween(_messageTween);
            TweenManager.Instance.AddTween(_timeTween);
            TweenManager.Instance.AddTween(_replayTween);
            TweenManager.Instance.AddTween(_menuTween);
            TweenManager.Instance.AddTween(_nextTween);

            // Starts hidden, so Draw does nothing until ShowWin or ShowFail is called.
            _panelMode = PanelMode.HIDDEN;
        }

        public void Update(GameTime gt)
        {
            _timeStrokeColor.A = _timeTween.Value.A;

            // Maps message alpha 0–255 to a scale of 0.75–1.0. For example, alpha 128 gives 128 /
            // 255 × 0.25 + 0.75 ≈ 0.875, so the message grows as it fades in.
            float lerp = (_messageTween.Value.A / 255.0f) * 0.25f + MESSAGE_START_SCALE; 
            _successRectangle.Width = (int)(_successTexture.Width * lerp * _sizeRatio);
            _successRectangle.Height = (int)(_successTexture.Height * lerp * _sizeRatio);
            _successRectangle.X = (int)(_halfScreenWidth - _successRectangle.Width / 2.0f);
            // Centred horizontally and lifted above screen centre by the scaled MESSAGE_Y_OFFSET;
            // the fail screen draws its message in this same rectangle.
            _successRectangle.Y = (int)(_halfScreenHeight - _successRectangle.Height / 2.0f) + (int)(MESSAGE_Y_OFFSET * _sizeRatio);

            // With perfection, the two badges sit side by side: the perfection badge's left edge
            // and the rating's right edge both land on the screen centre.
            if (_perfection)
            {
                _perfectionRectangle.X = (int)_halfScreenWidth;

                // The rating size is recomputed every frame because ShowWin may swap in a texture
                // of a different size.
                _ratingRectangle.Width = (int)(_currentRatingTexture.Width * _sizeRatio * RATINGS_SIZE_RATIO);
                _ratingRectangle.Height = (int)(_currentRatingTexture.Height * _sizeRatio * RATINGS_SIZE_RATIO);
                _ratingRectangle.X = (int)(_halfScreenWidth -  _ratingRectangle.Width);
            }
            else
            {
                _ratingRectangle.Width = (int)(_currentRatingTexture.Width * _sizeRatio * RATINGS_SIZE_RATIO);
                _ratingRectangle.Height = (int)(_currentRatingTexture.Height * _sizeRatio * RATINGS_SIZE_RATIO);
                _ratingRectangle.X = (int)(_halfScreenWidth - _ratingRectangle.Width / 2.0f);                
            }

            // X positions are re-centred every frame before the optional spread below, so the
            // shifts never accumulate.
            _newLevelRectangle.X = (int)(_halfScreenWidth - _newLevelRectangle.Width / 2.0f);
            _newRecordRectangle.X = (int)(_halfScreenWidth - _newRecordRectangle.Width / 2.0f);
            // Both shifts use the unlock badge's width. For example, a 200-pixel-wide badge moves
            // right by 100 + 30 = 130 and the record badge moves left by 130, so their centres end
            // up 260 pixels apart.
            if (_newRecord && _newLevels)
            {
                _newLevelRectangle.X += (int)(_newLevelRectangle.Width / 2.0f) + 30;
                _newRecordRectangle.X -= (int)(_newLevelRectangle.Width / 2.0f) + 30;
            }

            if (_nextTween.State == TweenState.ENDED)
            {
                _fading = false;
            }
        }

        public void Draw()
        {
            if (_panelMode == PanelMode.HIDDEN)
            {
                return;
            }

            if (_panelMode == PanelMode.WIN)
            {
                // Drawn back to front: background, message, time, badges, rating, then buttons.
                Blocks.SpriteBatch.Draw(_backgroundTexture, _guiRectangle, _backgroundTween.Value);
                Blocks.SpriteBatch.Draw(_successTexture, _successRectangle, _messageTween.Value);

                // The time text is rebuilt from _time on every frame.
                Utilities.SecondsToString(_timeString, _time);
                Vector2 temp = _font.MeasureString(_timeString);
                // Centres the measured text on the screen.
                temp.X = _halfScreenWidth - temp.X / 2.0f;
                temp.Y = _halfScreenHeight - temp.Y / 2.0f;
                TextRenderer.Instance.DrawWithStroke(_timeString, temp, _font, _timeTween.Value, 3.0f, _timeStrokeColor);

                // Both unlock badges use the next tween's colour, so they fade in with the next
                // button.
                if (_newRecord)
                {
                    Blocks.SpriteBatch.Draw(_newRecordTexture, _newRecordRectangle, _nextTween.Value);
                }

                if (_newLevels)
                {
                    Blocks.SpriteBatch.Draw(_newLevelTexture, _newLevelRectangle, _nextTween.Value);
                }

                // Rating and perfection badges share the menu tween's colour.
                Blocks.SpriteBatch.Draw(_currentRatingTexture, _ratingRectangle, _menuTween.Value);

                if (_perfection)
                {
                    Blocks.SpriteBatch.Draw(_perfectionTexture, _perfectionRectangle, _menuTween.Value);
                }

                Blocks.SpriteBatch.Draw(_replayTexture, _replayRectangle, _replayTween.Value);
                Blocks.SpriteBatch.Draw(_menuTexture, _menuRectangle, _menuTween.Value);
                if (_showNext)
                {
                    Blocks.SpriteBatch.Draw(_nextTexture, _nextRectangle, _nextTween.Value);
                }
            }
            else if (_panelMode == PanelMode.LOSE)
            {
                // The fail screen draws no background or time, only the failed message in the
                // success rectangle and the repositioned replay and menu buttons.
                Blocks.SpriteBatch.Draw(_failedTexture, _successRectangle, _messageTween.Value);
                Blocks.SpriteBatch.Draw(_replayTexture, _replay2Rectangle, _replayTween.Value);
                Blocks.SpriteBatch.Draw(_menuTexture, _menu2Rectangle, _menuTween.Value);
            }
        }

        public void ShowWin(Level currentLevel, float time, bool newRecord, bool levelsUnlocked, bool perfection, bool showNext)
        {
            _time = time;
            _newRecord = newRecord;
            _newLevels = levelsUnlocked;
            _perfection = perfection;

            // Lower times rate higher, and a time equal to a threshold meets it. For example, with
            // gold 30 and silver 45, a time of 40 gets the good rating and 50 gets decent.
            if(time <= currentLevel.LevelDefinition.GoldTime)
            {
                _currentRatingTexture = _jawesomeTexture;
            }
            else if(time <= currentLevel.LevelDefinition.SilverTime)
            {
                _currentRatingTexture = _goodTexture;
            }
            else
            {
                _currentRatingTexture = _decentTexture;
            }

            _timeString = Utilities.SecondsToString(_timeString, time);

            _panelMode = PanelMode.WIN;

            // All six tweens are started, including the time tween that ShowFail skips.
            _backgroundTween.Start();
            _messageTween.Start();
            _timeTween.Start();
            _replayTween.Start();
            _menuTween.Start();
            _nextTween.Start();

            _fading = true;

            _showNext = showNext;
        }

        public void ShowFail()
        {
            // Unlike ShowWin, this leaves the time tween unstarted and keeps earlier win state
            // such as _showNext. The next tween still starts because Update watches it to clear
            // Fading.
            _panelMode = PanelMode.LOSE;

            _backgroundTween.Start();
            _messageTween.Start();
            _replayTween.Start();
            _menuTween.Start();
            _nextTween.Start();

            _fading = true;
        }

        public void Hide()
        {
            // Only the background, message and time tweens are reset; the button tweens and Fading
            // keep their state until the next Show call starts them again.
            _panelMode = PanelMode.HIDDEN;

            _backgroundTween.Reset();
            _messageTween.Reset();
            _timeTween.Reset();
        }
    }
}
