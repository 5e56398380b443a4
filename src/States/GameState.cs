/*
 * Runs one level of play as a screen state. It owns a Level and adds a staged start-of-level
 * sequence, a screen-darkening overlay, HUD items, an off-screen locator arrow and the win, fail
 * and locked-level panels on top of it. The constructor builds and registers each tween it owns
 * and hooks the gamepad-disconnect and sign-out events. CreateLevel must run before Update, Draw2D
 * or SetBlocksCamera, because it loads the panels, textures, fonts and the zero GameTime they use.
 * Tween callbacks chain the start sequence one step at a time. The fade and camera methods hand
 * control to the level-select or main menu states through callbacks queued on fades and camera
 * tweens.
 */
using System.Text;
using Blocks.Assets;
using Blocks.Cameras;
using Blocks.GUI;
using Blocks.GUI.Text;
using Blocks.Input;
using Blocks.Levels;
using Blocks.Physics;
using Blocks.Utils;
using Blocks.Utils.Tweening;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using JigLibX.Utils;

using BlocksExternalLibrary.Level;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Blocks.Sound;
using Microsoft.Xna.Framework.GamerServices;

namespace Blocks.States
{
    class GameState : State
    {
        /// <summary>
        /// Trial-mode ceiling: while Guide.IsTrialMode is set, advancing from a won level to any
        /// next index of 15 or more is refused with a message box.
        /// </summary>
        public const int TRIAL_MODE_LEVELS = 15;

        #region Fields
        // advancing is true if we're in the process of switching to the
        // next level...this lets us deal better with the player leaving the
        // level the game's on just as they're switching the level
        bool _advancing;
        /// <summary>
        /// Raised by ResetLevel while its fade-out/fade-in restart runs and cleared again by
        /// Activate. It is exposed through Resetting the same way Advancing exposes _advancing.
        /// </summary>
        bool _resetting;

        /// <summary>
        /// The level this state plays. It is created once in the constructor and reused across
        /// loads, resets and advances, so the properties below read straight from it.
        /// </summary>
        Level _level;

        public bool LevelLoaded
        {
            get { return _level.LevelLoaded; }
        }

        public Level CurrentLevel
        {
            get { return _level; }
        }

        public float LevelTime
        {
            get { return _level.LevelTime; }
        }

        public bool Advancing
        {
            get { return _advancing; }
        }

        public bool Resetting
        {
            get { return _resetting; }
        }

        /// <summary>
        /// Both panels are created in CreateLevel, so Update, Draw2D and the menu transitions that
        /// call Hide need CreateLevel to have run first.
        /// </summary>
        WinLosePanel _winLosePanel;
        LevelLockedPanel _levelLockedPanel;

        #region Locator Arrow
        /// <summary>
        /// Arrow state is recomputed each active frame by UpdateArrow and consumed by Draw2D; alpha
        /// ramps in 0.05 steps and is clamped to 0..1.
        /// </summary>
        Vector2 _arrowPosition;
        bool _arrowVisible;
        float _arrowRotation;
        Texture2D _arrowTexture;
        Vector2 _arrowCenter;
        float _arrowAlpha;

        /// <summary>
        /// Multiplies the arrow texture size in Draw2D; for example, a 128-pixel texture is drawn
        /// 32 pixels wide.
        /// </summary>
        public const float ARROW_SCALE = 0.25f;
        #endregion

        #region Countdown
        /// <summary>
        /// Tween durations for the start sequence: a 0.2 pause, 0.5 per digit and for "Go", and a
        /// 1.0 wait when the countdown is skipped in full replay. COUNTDOWN_SCALE halves the digit
        /// textures, and COUNTDOWN_OFFSET_Y lifts them 100 pixels above screen centre.
        /// </summary>
        public const float COUNTDOWN_PRE_TIME = 0.2f;
        public const float COUNTDOWN_TIMES = 0.5f;
        public const float COUNTDOWN_SKIP_TIME = 1.0f;
        public const float COUNTDOWN_SCALE = 0.5f;
        public const int COUNTDOWN_OFFSET_Y = -100;

        /// <summary>
        /// Current step of the start sequence. Update only runs input, panels and the level while
        /// this is COUNTDOWN_OVER or COUNTDOWN_GO, and Draw2D picks the overlay texture from it.
        /// </summary>
        CountdownStatus _countdownStatus;
        TweenFloat _countdownPre;
        TweenFloat _countdown1, _countdown2, _countdown3, _countdownGo;
        TweenFloat _countdownSkip;

        /// <summary>
        /// Steps in the order they are normally entered: PRE, TUTORIAL, LEVELNAME, 3, 2, 1, GO,
        /// OVER. SKIP replaces the whole chain in full replay and leads straight to OVER.
        /// </summary>
        public enum CountdownStatus
        {
            COUNTDOWN_PRE,
            COUNTDOWN_TUTORIAL,
            COUNTDOWN_LEVELNAME,
            COUNTDOWN_3,
            COUNTDOWN_2,
            COUNTDOWN_1,
            COUNTDOWN_GO,
            COUNTDOWN_OVER,
            COUNTDOWN_SKIP
        }

        #region Level Title
        /// <summary>
        /// The title fades in over LEVEL_NAME_FADE_TIME, holds for LEVEL_NAME_DELAY, then fades out
        /// over LEVEL_NAME_FADE_TIME. It is drawn LEVEL_NAME_OFFSET_Y pixels below screen centre.
        /// </summary>
        public const float LEVEL_NAME_DELAY = 2.0f;
        public const float LEVEL_NAME_FADE_TIME = 0.5f;
        public const int LEVEL_NAME_OFFSET_Y = 100;

        /// <summary>
        /// _levelNameTweenIn rises from 0 to 1, and _levelNameTween falls from 1 to 0 after its
        /// delay; Draw2D uses whichever is smaller as the title's alpha. _levelNameTimerTween only
        /// paces the hand-off to Countdown3.
        /// </summary>
        TweenFloat _levelNameTweenIn, _levelNameTween;
        TweenFloat _levelNameTimerTween;
        #endregion

        #endregion

        #region Replay Mode
        /// <summary>
        /// DARKEN_AMOUNT sets the overlay's target alpha as a fraction of 255; 0.5 gives 127 after
        /// the byte cast in Draw. REPLAY_TEXT_RATIO scales the replay banner, and REPLAY_FADE_TIME
        /// is the length of its color tween.
        /// </summary>
        public const float DARKEN_AMOUNT = 0.5f;
        public const float REPLAY_TEXT_RATIO = 0.75f;
        public const float REPLAY_FADE_TIME = 2.0f;

        TweenColor _replayColorTween;
        Texture2D _replayTexture;
        #endregion

        #region Restart
        Texture2D _restartTexture;
        Rectangle _restartRect;
        public const float RESTART_SCALE = 0.4f;
        #endregion

        #region Purchase
        Texture2D _purchaseTexture;
        Rectangle _purchaseRect;
        public const float PURCHASE_SCALE = 0.4f;
        #endregion

        /// <summary>
        /// Overlay opacity in the 0 to 255 range, drawn as a full-screen tinted pixel. Each Darken
        /// and Lighten variant retargets this single tween from its current value.
        /// </summary>
        TweenFloat _darkenTween;
        Color _darkenColor;
        Texture2D _pixel;

        /// <summary>
        /// Reused buffer for the elapsed-time HUD text; Utilities.SecondsToString rewrites it on
        /// every Update.
        /// </summary>
        StringBuilder _timeString;
        /// <summary>
        /// A default-constructed GameTime that SetBlocksCamera passes to the blocks camera.
        /// </summary>
        GameTime _gtZero;

        SpriteFont _fontExtraSmall;
        SpriteFont _fontSmall;
        SpriteFont _fontLarge;

        /// <summary>
        /// Indexed by the number shown: 0 holds "Go" and 1 to 3 hold the matching digits.
        /// </summary>
        Texture2D[] _countdownTextures;
        #endregion

        #region Level Creation
        /// <summary>
        /// Builds the reusable Level and all of this state's tweens but loads no assets. The
        /// countdown tweens run from 1 to 0 and drive both alpha and scale in Draw2D. Status starts
        /// at COUNTDOWN_OVER, so the first Activate outside full replay begins the pre-countdown.
        /// </summary>
        public GameState()
        {
            _advancing = false;
            _resetting = false;
            _level = new Level();

            // create tweens for countdown and level name
            _countdownPre = new TweenFloat(1.0f, 0.0f, COUNTDOWN_PRE_TIME, 0.0f, false, TweenType.LINEAR, EaseType.NONE);
            _countdown1 = new TweenFloat(1.0f, 0.0f, COUNTDOWN_TIMES, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            _countdown2 = new TweenFloat(1.0f, 0.0f, COUNTDOWN_TIMES, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            _countdown3 = new TweenFloat(1.0f, 0.0f, COUNTDOWN_TIMES, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            _countdownGo = new TweenFloat(1.0f, 0.0f, COUNTDOWN_TIMES, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            _countdownSkip = new TweenFloat(1.0f, 0.0f, COUNTDOWN_SKIP_TIME, 0.0f, false, TweenType.LINEAR, EaseType.NONE);
            _levelNameTweenIn = new TweenFloat(0.0f, 1.0f, LEVEL_NAME_FADE_TIME, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            _levelNameTween = new TweenFloat(1.0f, 0.0f, LEVEL_NAME_FADE_TIME, LEVEL_NAME_DELAY, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            _levelNameTimerTween = new TweenFloat(1.0f, 0.0f, LEVEL_NAME_FADE_TIME, 0.0f, false, TweenType.LINEAR, EaseType.NONE);
            TweenManager.Instance.AddTween(_countdownPre);
            TweenManager.Instance.AddTween(_countdown1);
            TweenManager.Instance.AddTween(_countdown2);
            TweenManager.Instance.AddTween(_countdown3);
            TweenManager.Instance.AddTween(_countdownGo);
            TweenManager.Instance.AddTween(_countdownSkip);
            TweenManager.Instance.AddTween(_levelNameTweenIn);
            TweenManager.Instance.AddTween(_levelNameTween);
            TweenManager.Instance.AddTween(_levelNameTimerTween);

            // Replay banner color tween, restarted by each LoadLevel.
            _replayColorTween = new TweenColor(Color.TransparentWhite, Color.White, REPLAY_FADE_TIME, 0.0f, true, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            TweenManager.Instance.AddTween(_replayColorTween);

            _darkenColor = Color.TransparentBlack;
            // Runs from 0 to 127.5 over 0.75; Darken and Lighten overwrite its start and end
            // values before running it again.
            _darkenTween = new TweenFloat(0.0f, 255.0f * DARKEN_AMOUNT, 0.75f, 0.0f, false, TweenType.LINEAR, EaseType.NONE);
            TweenManager.Instance.AddTween(_darkenTween);

            // Pre-sized for the eight-character "00:00:00" layout.
            _timeString = new StringBuilder("00:00:00", 8);
            _countdownStatus = CountdownStatus.COUNTDOWN_OVER;
            _arrowRotation = 0.0f;
            _arrowPosition = Vector2.Zero;
            _arrowVisible = false;
            
            // Both handlers act only while this state is active, and the sign-out handler also
            // checks the player index; each sends play back to a menu.
            InputManager.Instance.GamePadDisconnectEventHandler += OnGamePadDisconnect;
            SignedInGamer.SignedOut += OnGamerSignedOut;
        }

        /// <summary>
        /// Initializes the level and loads the panels and each texture and font this state draws
        /// with. It must run before the first Update, Draw2D or SetBlocksCamera.
        /// </summary>
        public void CreateLevel()
        {
            _level.Initialize();

            _pixel = AssetManager.Instance.GetTexture("Pixel");
            _winLosePanel = new WinLosePanel();
            _levelLockedPanel = new LevelLockedPanel();
            _replayTexture = AssetManager.Instance.GetTexture("Replay");

            _restartTexture = AssetManager.Instance.GetTexture("Restart");
            // The rectangle starts at the bottom-right corner of the screen at 40% of the texture
            // size, and Utilities.MakeTitleSafe with false then adjusts it. The purchase button
            // below starts from the bottom-left corner instead.
            _restartRect = new Rectangle(Blocks.ScreenRectangle.Width, Blocks.ScreenRectangle.Height,
                (int)(_restartTexture.Width * RESTART_SCALE), (int)(_restartTexture.Height * RESTART_SCALE));

            _restartRect = Utilities.MakeTitleSafe(_restartRect, false);

            _purchaseTexture = AssetManager.Instance.GetTexture("UnlockFullVersion");
            _purchaseRect = new Rectangle(0, Blocks.ScreenRectangle.Height,
                (int)(_purchaseTexture.Width * PURCHASE_SCALE), (int)(_purchaseTexture.Height * PURCHASE_SCALE));

            _purchaseRect = Utilities.MakeTitleSafe( _purchaseRect, false );

            _arrowTexture = AssetManager.Instance.GetTexture("ArrowHead");
            // Texture centre used as the rotation origin, so the arrow turns about its middle at
            // _arrowPosition.
            _arrowCenter = new Vector2(_arrowTexture.Width / 2f, _arrowTexture.Height / 2f);

            _gtZero = new GameTime();

            _fontExtraSmall = AssetManager.Instance.GetFont("BlocksExtraSmall");
            _fontSmall = AssetManager.Instance.GetFont("BlocksSmall");
            _fontLarge = AssetManager.Instance.GetFont("BlocksLarge");

            _countdownTextures = new Texture2D[4];
            _countdownTextures[0] = AssetManager.Instance.GetTexture("CountdownGo");
            _countdownTextures[1] = AssetManager.Instance.GetTexture("Countdown1");
            _countdownTextures[2] = AssetManager.Instance.GetTexture("Countdown2");
            _countdownTextures[3] = AssetManager.Instance.GetTexture("Countdown3");
        }

        public void CreateIsland(Vector3 islandPosition)
        {
            _level.CreateIsland(islandPosition);
        }

        public void TurnOffEnvironmentParticles()
        {
            _level.TurnOffEnvironmentEmitters();
        }

        public void RemoveIsland()
        {
            _level.RemoveIsland();
        }
        #endregion

        #region Update
        /// <summary>
        /// The timer text and the two pre-play checks run every frame. Everything else waits until
        /// the countdown reaches GO or OVER, so COUNTDOWN_SKIP also holds play for its whole
        /// duration.
        /// </summary>
        public override void Update(GameTime gt)
        {
            _timeString = Utilities.SecondsToString(_timeString, _level.LevelTime);
            CheckForCountdownSkip();
            CheckTutorial();

            // During PRE, TUTORIAL, LEVELNAME, 3, 2, 1 and SKIP the frame ends here: the level,
            // panels and arrow are not updated and ProcessInput does not run.
            if (_countdownStatus != CountdownStatus.COUNTDOWN_OVER && _countdownStatus != CountdownStatus.COUNTDOWN_GO)
            {
                return;
            }

            UpdateArrow();
            _winLosePanel.Update(gt);
            _levelLockedPanel.Update(gt);

            // The !Visible test keeps the panel from being shown again on every frame after the
            // win, and full replays never show it. The next-level lookup only tells the panel
            // whether a following level exists.
            if (_level.Win && !_winLosePanel.Visible && _level.ReplayMode != ReplayMode.FULL)
            {
                int current = AssetManager.Instance.GetLevelIndex(_level.LevelDefinition);
                int next = current + 1;
                LevelDefinition nextLevel = AssetManager.Instance.GetLevel(next);

                _winLosePanel.ShowWin(_level, _level.LevelTime, _level.NewRecord, _level.LevelsUnlocked, _level.Perfection, 
                    nextLevel != null);
                Darken();
            }
            else if (_level.Fail && !_winLosePanel.Visible && _level.ReplayMode != ReplayMode.FULL)
            {
                // A fail uses the same overlay tween, tinted dark red instead of black.
                _winLosePanel.ShowFail();
                Darken(Color.DarkRed);
            }

            ProcessInput();

            _level.Update(gt);
            // Opening the system guide or losing the controller mid-level drops back to the level
            // menu. This is checked after the level has updated for this frame.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible || !InputManager.Instance.IsConnected)
            {
                CameraToLevelMenu();
            }
        }

        /// <summary>
        /// Drives the tutorial step. Each A, Enter or left-click advances the level's tutorial, and
        /// once the level reports it finished, the title and numeric countdown begin. It does
        /// nothing in any other status.
        /// </summary>
        public void CheckTutorial()
        {
            if (_countdownStatus != CountdownStatus.COUNTDOWN_TUTORIAL)
            {
                return;
            }

            if (InputManager.Instance.SinglePress(Buttons.A) || InputManager.Instance.SinglePress(Keys.Enter)
                || InputManager.Instance.SinglePress(MouseButtons.LEFT))
            {
                _level.IncrementTutorial();
            }

            if (_level.TutorialFinished)
            {
                CountdownLevelName();
            }
        }

        /// <summary>
        /// Holding any of the turn inputs during 3, 2 or 1 jumps straight to GO. Clearing the three
        /// digit tweens' callbacks stops the running digit from later calling the next digit step
        /// or CountdownGo a second time.
        /// </summary>
        public void CheckForCountdownSkip()
        {
            if (_countdownStatus == CountdownStatus.COUNTDOWN_1 || _countdownStatus == CountdownStatus.COUNTDOWN_2 ||
                _countdownStatus == CountdownStatus.COUNTDOWN_3)
            {

                if (InputManager.Instance.MultiDown(Keys.Right, Buttons.RightTrigger, MouseButtons.RIGHT) ||
                    ( InputManager.Instance.GamePadState.IsButtonDown( Buttons.RightShoulder ) ||
                    InputManager.Instance.MultiDown( Keys.Left, Buttons.LeftTrigger, MouseButtons.LEFT ) ||
                    InputManager.Instance.GamePadState.IsButtonDown( Buttons.LeftShoulder )))
                {
                    _countdown1.ClearCallbacks(); _countdown2.ClearCallbacks(); _countdown3.ClearCallbacks();
                    CountdownGo();

                    // The title's fade-in is finished and its fade-out restarted with zero delay,
                    // so the name starts fading at once instead of holding over the start of play.
                    _levelNameTweenIn.Finish();
                    _levelNameTweenIn.ClearCallbacks();

                    _levelNameTween.Finish();
                    _levelNameTween.Delay = 0.0f;

                    _levelNameTween.Reset();
                    _levelNameTween.Start();
                }
            }
        }

        /// <summary>
        /// Handles restart, return-to-menu, purchase and next-level input. None of them fire while
        /// the win/fail panel is fading, and an open locked-level panel takes all input until it is
        /// dismissed.
        /// </summary>
        public void ProcessInput()
        {
            // check if we're restarting the level.
            //r OR Button.Y
            if (!_winLosePanel.Fading && !_levelLockedPanel.Visible && _level.ReplayMode != ReplayMode.FULL)
            {
                // R or Y restarts the level; this is not offered during a full replay.
                if (InputManager.Instance.SinglePress(Keys.R) ||
                    InputManager.Instance.SinglePress(Buttons.Y))
                {
                    ResetLevel();
                    _winLosePanel.Hide();
                }
            }

            // check if we're going to the level menu
            //esc OR Button.Start OR Button.B
            if (!_winLosePanel.Fading && !_levelLockedPanel.Visible)
            {
                // Escape, Start or B leave for the level menu, including during a full replay.
                if (InputManager.Instance.SinglePress(Keys.Escape) ||
                    InputManager.Instance.SinglePress(Buttons.Start) || InputManager.Instance.SinglePress(Buttons.B))
                {
                    CameraToLevelMenu();
                }
            }

            // check if the player wants to buy the full game.
            if (Guide.IsTrialMode && 
                !Guide.IsVisible &&
                !_winLosePanel.Fading && 
                !_levelLockedPanel.Visible && 
                InputManager.Instance.SinglePress(Buttons.X))
            {
                // The marketplace opens only for the signed-in gamer bound to the active
                // controller, and only if that profile may purchase content.
                foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex
                        && gamer.Privileges.AllowPurchaseContent)
                    {
                            CameraToLevelMenu();
                            Guide.ShowMarketplace(InputManager.Instance.PlayerIndex);
                        }
                }
            }

            // While the locked panel is up, the listed buttons close it and the method returns.
            // Without that return, the same A press would reach the next-level check below and
            // show the panel again.
            if (_levelLockedPanel.Visible)
            {
                if (InputManager.Instance.SinglePress(Keys.Enter) ||
                    InputManager.Instance.SinglePress(Buttons.Start) || InputManager.Instance.SinglePress(Buttons.Back) ||
                    InputManager.Instance.SinglePress(Buttons.A) || InputManager.Instance.SinglePress(Buttons.Y) || 
                    InputManager.Instance.SinglePress(Buttons.X) || InputManager.Instance.SinglePress(Buttons.B) )
                {
                    _levelLockedPanel.Hide();
                }
                return;
            }

            // check if we're moving to the next level.
            int index = AssetManager.Instance.GetLevelIndex(_level.LevelDefinition);
            int nextIndex = index + 1;
            LevelDefinition next = AssetManager.Instance.GetLevel(nextIndex);

            
            // Moving on requires a next level, a win panel in WIN mode that is not fading, and a
            // press of Enter or A.
            if (next != null && _winLosePanel.Mode == PanelMode.WIN && !_winLosePanel.Fading && !_levelLockedPanel.Visible)
            {
                if (InputManager.Instance.SinglePress(Keys.Enter) ||
                    InputManager.Instance.SinglePress(Buttons.A))
                {
                    // A locked next level shows the locked panel, and an unlocked one past the
                    // trial limit in trial mode shows a one-button message box. Otherwise the
                    // panel hides and the advance transition starts. Example: in trial mode,
                    // winning index 14 gives nextIndex 15, which is refused.
                    if (!UserData.Instance.IsLevelUnlocked(nextIndex))
                    {
                        _levelLockedPanel.Show();
                    }
                    else if( Guide.IsTrialMode && nextIndex >= TRIAL_MODE_LEVELS )
                    {
                        string message = "This level is only available in the full version.  You may purchase the full game from the main menu.";
                        string caption = "Upgrade Required";

                        string[] buttons = new string[] { "Return to game"};
                        Guide.BeginShowMessageBox(caption, message, buttons, 0, MessageBoxIcon.Warning,
                            null, null);
                    }
                    else
                    {
                        _winLosePanel.Hide();
                        NextLevel();
                    }
                }
            }
        }

        /// <summary>
        /// Points the arrow from the player's platform toward the island in the world X–Y plane and
        /// places it on an ellipse around screen centre.
        /// </summary>
        public void UpdateArrow()
        {
            if (_level.ReplayMode == ReplayMode.FULL)
            {
                _arrowVisible = false;
                _arrowAlpha = 0.0f;
                return;
            }

            // Only X and Y are compared, so height differences along Z do not move the arrow.
            float dirX = _level.IslandPosition.X - _level.Platform.Position.X;
            float dirY = _level.IslandPosition.Y - _level.Platform.Position.Y;

            float lengthSquared = dirX * dirX + dirY * dirY;
            float length = (float)System.Math.Sqrt(lengthSquared);

            dirX /= length;
            dirY /= length;

            // The radius is 30% of each screen dimension. Y is subtracted because screen Y grows
            // downward while world Y grows upward. Example on 1280×720 with the island straight
            // above (dirX 0, dirY 1): the position is (640, 144).
            _arrowPosition.X = Blocks.ScreenRectangle.Width * 0.5f + dirX * Blocks.ScreenRectangle.Width * 0.3f;
            _arrowPosition.Y = Blocks.ScreenRectangle.Height * 0.5f - dirY * Blocks.ScreenRectangle.Height * 0.3f;

            // Acos of the horizontal component gives 0 to π, and negating it when the island lies
            // in +Y mirrors the angle to match the flipped screen Y. Example: dirY 1 gives acos(0)
            // = π/2, stored as −π/2, a quarter turn counter-clockwise on screen.
            float angle = (float)System.Math.Acos(dirX);
            if (dirY > 0.0f)
            {
                _arrowRotation = -angle;
            }
            else
            {
                _arrowRotation = angle;
            }

            // The thresholds are on squared distance. Beyond 2000 (about 44.7 units), the arrow
            // fades in while play runs. Closer than that, it fades out but stays visible so the
            // fade can be seen. A value of exactly 2000, or a win or fail while far away, hides it
            // at once.
            if (lengthSquared > 2000.0f && !_level.Win && !_level.Fail)
            {
                if (_countdownStatus == CountdownStatus.COUNTDOWN_OVER ||
                    _countdownStatus == CountdownStatus.COUNTDOWN_SKIP ||
                    _countdownStatus == CountdownStatus.COUNTDOWN_GO)
                {
                    _arrowVisible = true;
                    // Alpha rises by 0.05 per call, so a full fade in or out takes 20 active
                    // frames.
                    _arrowAlpha += 0.05f;

                    if (_arrowAlpha > 1.0f)
                    {
                        _arrowAlpha = 1.0f;
                    }
                }
                else
                {
                    _arrowVisible = false;
                    _arrowAlpha = 0.0f;
                }
            }
            else if (lengthSquared < 2000.0f)
            {
                _arrowAlpha -= 0.05f;
                if (_arrowAlpha < 0.0f)
                {
                    _arrowAlpha = 0.0f;
                }
            }
            else
            {
                _arrowVisible = false;
                _arrowAlpha = 0.0f;
            }
        }
        #endregion

        #region Draw
        public override void PreDraw()
        {
            _level.PreDraw();
        }

        /// <summary>
        /// Draws the level, then the overlay only while the darkening tween is above zero. The
        /// tween value replaces the alpha of _darkenColor, so Darken's tint colour is kept but its
        /// own alpha is overridden.
        /// </summary>
        public override void Draw()
        {
            _level.Draw();

            if (_darkenTween.Value != 0.0f)
            {
                _darkenColor.A = (byte)_darkenTween.Value;
                // SaveState makes the sprite batch restore the device state that the 3D level draw
                // set once this overlay pass ends.
                Blocks.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                Blocks.SpriteBatch.Draw(_pixel, Blocks.ScreenRectangle, _darkenColor);
                Blocks.SpriteBatch.End();
            }
        }

        /// <summary>
        /// HUD items and the arrow are drawn only while this state is active; the panels, the level
        /// title and the countdown overlay draw regardless. Sprites go to Blocks.SpriteBatch with
        /// no Begin here, so this relies on the caller having begun it.
        /// </summary>
        public override void Draw2D()
        {
            if (Active)
            {
                // Draw time
                Vector2 timeSize = _fontSmall.MeasureString(_timeString);
                int timeWidth = (int)timeSize.X;
                int timeHeight = (int)timeSize.Y;

                // Both labels sit 10 pixels in from the top corners and pass through MakeTitleSafe
                // with true. The level label is right-aligned by subtracting its measured width.
                Rectangle timeRect = Utilities.MakeTitleSafe(new Rectangle(Blocks.ScreenRectangle.Left + 10, 10, timeWidth, timeHeight), true);
                TextRenderer.Instance.DrawWithStroke(_timeString, new Vector2(timeRect.X, timeRect.Y), _fontSmall, Color.White, 2, Color.Black);

                Vector2 levelNumSize = _fontExtraSmall.MeasureString(_level.LevelDefinition.TitleWithNumber);
                int levelNumWidth = (int)levelNumSize.X;
                int levelNumHeight = (int)levelNumSize.Y;

                Rectangle levelNumRect = Utilities.MakeTitleSafe(new Rectangle(Blocks.ScreenRectangle.Right - levelNumWidth - 10, 10, levelNumWidth, levelNumHeight), true);
                TextRenderer.Instance.DrawWithStroke(_level.LevelDefinition.TitleWithNumber, new Vector2(levelNumRect.X, levelNumRect.Y), _fontExtraSmall, Color.White, 2, Color.Black);

                // Draw replay text
                if (_level.ReplayMode == ReplayMode.FULL)
                {
                    // In full replay, the banner takes the place of the restart and purchase
                    // buttons. It is scaled by REPLAY_TEXT_RATIO and coloured by the replay tween.
                    Rectangle replayRect = Utilities.MakeTitleSafe(new Rectangle(Blocks.ScreenRectangle.Width, Blocks.ScreenRectangle.Height,
                        (int)(_replayTexture.Width * REPLAY_TEXT_RATIO), (int)(_replayTexture.Height * REPLAY_TEXT_RATIO)), false);

                    Blocks.SpriteBatch.Draw(_replayTexture, replayRect, _replayColorTween.Value);
                }
                else if(_level.TutorialFinished && !_level.Win && !_level.Fail && _countdownStatus == CountdownStatus.COUNTDOWN_OVER)
                {
                    Blocks.SpriteBatch.Draw(_restartTexture, _restartRect, Color.White);
                     if (Guide.IsTrialMode)
                    {
                        // The purchase button is drawn for each matching gamer, mirroring the
                        // purchase check in ProcessInput.
                        foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                        {
                            if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex
                                && gamer.Privileges.AllowPurchaseContent)
                            {
                                Blocks.SpriteBatch.Draw(_purchaseTexture,_purchaseRect, Color.White);
                            }
                        }
                    }
                }

                // Draw arrow
                if (_arrowVisible)
                {
                    Blocks.SpriteBatch.Draw(_arrowTexture, _arrowPosition, null, new Color(1.0f, 1.0f, 1.0f, _arrowAlpha), _arrowRotation, _arrowCenter, ARROW_SCALE, SpriteEffects.None, 0.0f);
                }
            }

            _winLosePanel.Draw();
            _levelLockedPanel.Draw();


            // Draw level name
            if (_level.LevelLoaded && _levelNameTween.Value != 0.0f)
            {
                string levelName = _level.LevelDefinition.Title;
                float levelNameLength = _fontLarge.MeasureString(levelName).X;
                Vector2 levelNameLocation = Blocks.ScreenCenter;
                levelNameLocation.X -= (int)(levelNameLength / 2);
                levelNameLocation.Y += LEVEL_NAME_OFFSET_Y;

                if(_levelNameTween.Value < _levelNameTweenIn.Value)
                {
                    TextRenderer.Instance.DrawWithStroke(levelName, levelNameLocation, _fontLarge, 
                        new Color(1.0f, 1.0f, 1.0f, _levelNameTween.Value), 5.0f, new Color(0.0f, 0.0f, 0.0f, _levelNameTween.Value));
                }
                else
                {
                    TextRenderer.Instance.DrawWithStroke(levelName, levelNameLocation, _fontLarge,
                        new Color(1.0f, 1.0f, 1.0f, _levelNameTweenIn.Value), 5.0f, new Color(0.0f, 0.0f, 0.0f, _levelNameTweenIn.Value));
                }
                
            }

            // Only the tutorial and the 3-2-1-Go steps pick a texture; PRE, LEVELNAME and SKIP
            // leave it null, so nothing is drawn for them.
            if (_countdownStatus == CountdownStatus.COUNTDOWN_OVER)
            {
                return;
            }

            Texture2D countdownTexture = null;
            Color countDownColor = Color.White;
            float countdownScale = 1.0f;
            float adjustScale = COUNTDOWN_SCALE;
            Vector2 textLocation = Blocks.ScreenCenter;

            switch (_countdownStatus)
            {
                // Tutorial pages are scaled by the resolution factor instead of COUNTDOWN_SCALE
                // and drawn opaque at screen centre.
                case CountdownStatus.COUNTDOWN_TUTORIAL:
                    countdownTexture = _level.CurrentTutorial;
                    adjustScale = Blocks.ResolutionScale;
                    break;

                // Digits fade from 255 to 0 alpha while their scale shrinks from 1.0 to 0.75,
                // times COUNTDOWN_SCALE 0.5, so 0.5 down to 0.375 on screen. Example: a tween
                // value of 0.5 gives alpha 127 and scale 0.875 × 0.5 = 0.4375.
                case CountdownStatus.COUNTDOWN_3:
                    countdownTexture = _countdownTextures[3];
                    countDownColor.A = (byte)(_countdown3.Value * 255);
                    countdownScale = _countdown3.Value * 0.25f + 0.75f;
                    textLocation.Y += COUNTDOWN_OFFSET_Y;
                    break;

                case CountdownStatus.COUNTDOWN_2:
                    countdownTexture = _countdownTextures[2];
                    countDownColor.A = (byte)(_countdown2.Value * 255);
                    countdownScale = _countdown2.Value * 0.25f + 0.75f;
                    textLocation.Y += COUNTDOWN_OFFSET_Y;
                    break;

                case CountdownStatus.COUNTDOWN_1:
                    countdownTexture = _countdownTextures[1];
                    countDownColor.A = (byte)(_countdown1.Value * 255);
                    countdownScale = _countdown1.Value * 0.25f + 0.75f;
                    textLocation.Y += COUNTDOWN_OFFSET_Y;
                    break;

                case CountdownStatus.COUNTDOWN_GO:
                    countdownTexture = _countdownTextures[0];
                    countDownColor.A = (byte)(_countdownGo.Value * 255);
                    // "Go" uses the inverse for its scale, growing from 0.75 to 1.0 while it fades
                    // out.
                    countdownScale = (1.0f - _countdownGo.Value) * 0.25f + 0.75f;
                    textLocation.Y += COUNTDOWN_OFFSET_Y;
                    break;
            }

            if (countdownTexture != null)
            {
                Blocks.SpriteBatch.Draw(countdownTexture, textLocation, null, countDownColor, 0.0f,
                    new Vector2(countdownTexture.Width / 2f, countdownTexture.Height / 2f), countdownScale * adjustScale, SpriteEffects.None, 0.0f);
            }
        }

        #endregion

        #region Level Management
        /// <summary>
        /// Both overloads resolve a LevelDefinition through AssetManager and delegate to the
        /// overload that takes one.
        /// </summary>
        public void LoadLevel(string levelName, ReplayMode replayMode)
        {
            LoadLevel(AssetManager.Instance.GetLevel(levelName), replayMode);
        }

        public void LoadLevel(int levelIndex, ReplayMode replayMode)
        {
            LoadLevel(AssetManager.Instance.GetLevel(levelIndex), replayMode);
        }

        /// <summary>
        /// Loads and then resets the level so it starts fresh, and restarts the replay banner
        /// tween. The countdown is not started here but by the next Activate.
        /// </summary>
        public void LoadLevel(LevelDefinition level, ReplayMode replayMode)
        {
            _level.LoadLevel(level, replayMode);
            _level.ResetLevel();
            _replayColorTween.Reset();
            _replayColorTween.Start();
        }

        public void ClearLevel()
        {
            _level.ClearLevel();
        }

        public void UpdateGhostBlock()
        {
            _level.UpdateGhostBlock();
        }

        /// <summary>
        /// Restart transition: deactivate (pausing physics) and fade to white. On fade-out, fade
        /// back in, reset the level and clear the overlay at once. On fade-in, Activate restarts
        /// the countdown and clears _resetting. The callbacks are registered in that order.
        /// </summary>
        public void ResetLevel()
        {
            _resetting = true;
            Deactivate();
            FadeOut(Color.White);
            SoundManager.Instance.PlayNextLevel();
            AddFadeOutCallback(new TransitionCallback(FadeIn));
            AddFadeOutCallback(new TransitionCallback(_level.ResetLevel));
            AddFadeOutCallback(new TransitionCallback(LightenImmediately));
            AddFadeInCallback(new TransitionCallback(Activate));
        }

        /// <summary>
        /// Same transition as ResetLevel, but the level moves on to its next definition and
        /// _advancing stays raised until Activate.
        /// </summary>
        public void NextLevel()
        {
            _advancing = true;
            Deactivate();
            FadeOut(Color.White);
            SoundManager.Instance.PlayNextLevel();
            AddFadeOutCallback(new TransitionCallback(FadeIn));
            AddFadeOutCallback(new TransitionCallback(_level.NextLevel));
            AddFadeOutCallback(new TransitionCallback(LightenImmediately));
            AddFadeInCallback(new TransitionCallback(Activate));
        }

        /// <summary>
        /// Leaves play for level select. It pauses, shows level select at once, turns thrusters and
        /// rumble off, darkens the scene and tweens the menu camera from the blocks camera's pose
        /// to the menu pose. The position tween's callbacks show and activate level select again
        /// when the flight ends.
        /// </summary>
        public void CameraToLevelMenu()
        {
            SoundManager.Instance.PlayMoveOut();
            Deactivate();
            StateManager.Instance.GetState("LevelSelect").Show();
            _winLosePanel.Hide();
            _level.AdjustThrusters( ThrusterAdjust.BOTH_OFF );

            CameraManager.Instance.SetCurrentCamera("Menu");
            MenuCamera mc = (MenuCamera)CameraManager.Instance.GetCamera("Menu");
            // BlocksCamera may either be centered on the start island, or centered on the tray
            BlocksCamera bc = (BlocksCamera)CameraManager.Instance.GetCamera("Blocks");

            // The menu camera becomes current at once and starts from the blocks camera's
            // position, so the view does not jump when cameras switch.
            TweenVector3 tv3 = mc.TweenPosition;
            tv3.StartValue = bc.Position;
            tv3.EndValue = mc.MenuPosition;
            tv3.AddCallback(new TransitionCallback(StateManager.Instance.GetState("LevelSelect").Show));
            tv3.AddCallback(new TransitionCallback(StateManager.Instance.GetState("LevelSelect").Activate));
            tv3.Start();

            Vector3 targetOffset;

            // if we're focusing on the island, we want to change the target offset to reflect that
            targetOffset = bc.TargetPosition + Vector3.Up * bc.YOffset;
            if (bc.FocusOnIsland)
            {
                targetOffset = bc.IslandFocusPosition;
            }

            tv3 = mc.TweenTargetOffset;
            // The start offset is the point the blocks camera looks at, relative to its position.
            // Example: a start offset of length 20 gives an end offset of MenuTargetOffset × 20.
            tv3.StartValue = targetOffset - bc.Position;
            // while Position is the same linear interp between the two Target Offsets, since the magnitude (not direction) of the targetOffset vector
            // differs greatly between the "Blocks" Camera and the Menu Camera, target offset will, after the start of the levelselect fade-in, be
            // radically different.
            // to remedy this, we scale the target offset by the magnitude of the new target offset (which we use as a t-value; we wouldn't mind
            // if the magnitude of the linear interpolation side effects were to change the camera's distance to its target)
            tv3.EndValue = mc.MenuTargetOffset * tv3.StartValue.Length();
            tv3.Start();

            Darken();

            _levelLockedPanel.Hide();
            InputManager.Instance.RumbleOff();
        }

        /// <summary>
        /// Reverse of CameraToLevelMenu: deactivates level select, tweens from the menu pose to the
        /// blocks camera and lightens the overlay. Callbacks at the end hide level select, activate
        /// the game state and hand the view to the blocks camera.
        /// </summary>
        public void CameraToGame()
        {
            SoundManager.Instance.PlayMoveIn();
            StateManager.Instance.GetState("LevelSelect").Deactivate();

            CameraManager.Instance.SetCurrentCamera("Menu");
            MenuCamera mc = (MenuCamera)CameraManager.Instance.GetCamera("Menu");
            // BlocksCamera may either be centered on the start island, or centered on the tray
            BlocksCamera bc = (BlocksCamera)CameraManager.Instance.GetCamera("Blocks");

            TweenVector3 tv3 = mc.TweenPosition;
            tv3.StartValue = mc.MenuPosition;
            tv3.EndValue = bc.Position;
            tv3.AddCallback(new TransitionCallback(StateManager.Instance.GetState("LevelSelect").Hide));
            tv3.AddCallback(new TransitionCallback(StateManager.Instance.GetState("Game").Activate));
            tv3.AddCallback(new TransitionCallback(((GameState)StateManager.Instance.GetState("Game")).SetBlocksCamera));
            tv3.Start();

            tv3 = mc.TweenTargetOffset;
            tv3.EndValue = bc.TargetPosition + Vector3.Up * bc.YOffset - bc.Position;
            // The start offset is derived from the end offset's length, mirroring the scaling in
            // CameraToLevelMenu. Unlike there, FocusOnIsland is not checked when forming the
            // target.
            tv3.StartValue = mc.MenuTargetOffset * tv3.EndValue.Length();
            tv3.Start();

            Lighten();
        }

        /// <summary>
        /// Called from a camera-tween callback. Full replays follow the crate and live play follows
        /// the platform. The blocks camera gets one update with the zero GameTime before it is made
        /// current.
        /// </summary>
        public void SetBlocksCamera()
        {
            BlocksCamera bc = (BlocksCamera)CameraManager.Instance.GetCamera("Blocks");
            if (_level.ReplayMode == ReplayMode.FULL)
            {
                bc.SetFocus(_level.Crate);
            }
            else
            {
                bc.SetFocus(_level.Platform);
            }

            bc.Update(_gtZero);
            CameraManager.Instance.SetCurrentCamera("Blocks");
        }

        #endregion

        /// <summary>
        /// Runs at the end of each reset, advance and return to the game. Full replay gets the
        /// short skip wait. Otherwise the sequence restarts only if the previous one reached OVER,
        /// so an unfinished countdown is left to continue. Both transition flags are cleared.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            if (_level.ReplayMode == ReplayMode.FULL)
            {
                SkipCountdown();
            }
            else if (_countdownStatus == CountdownStatus.COUNTDOWN_OVER)
            {
                PreCountdown();
            }

            _level.UpdateGhostBlock();
            _arrowVisible = false;

            _advancing = false;
            _resetting = false;
        }

        /// <summary>
        /// Each deactivation pauses physics; only CountdownGo and SkipCountdownOver resume it.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            BlocksPhysics.Instance.Paused = true;
        }

        public override void Show()
        {
            base.Show();
        }

        #region Other
        /// <summary>
        /// Default darkening keeps a black tint; Draw supplies the alpha.
        /// </summary>
        public void Darken()
        {
            Darken(Color.TransparentBlack);
        }

        public void Darken(Color darkenColor)
        {
            // Starting from the current value lets a darken interrupt a lighten without a jump.
            // Example: an overlay at 60 tweens from 60 to 127.5.
            _darkenColor = darkenColor;

            _darkenTween.StartValue = _darkenTween.Value;
            _darkenTween.EndValue = 255f * DARKEN_AMOUNT;
            _darkenTween.Start();
        }

        /// <summary>
        /// Retargets the tween the same way as Darken but calls Finish instead of Start.
        /// </summary>
        public void DarkenImmediately()
        {
            _darkenTween.StartValue = _darkenTween.Value;
            _darkenTween.EndValue = 255f * DARKEN_AMOUNT;
            _darkenTween.Finish();
        }

        public void Lighten()
        {
            _darkenTween.StartValue = _darkenTween.Value;
            _darkenTween.EndValue = 0.0f;
            _darkenTween.Start();
        }

        public void LightenImmediately()
        {
            _darkenTween.StartValue = _darkenTween.Value;
            _darkenTween.EndValue = 0.0f;
            _darkenTween.Finish();
        }

        public void SetTerrainMaterial(Material material)
        {
            _level.SetTerrainMaterial(material);
        }

        public void SetShadowsToIsland()
        {
            _level.SetShadowsToIsland();
        }

        /// <summary>
        /// Starts the chain; the callback added here moves to TUTORIAL when the short pre-tween
        /// completes. Each step below adds the next step as its own tween's callback.
        /// </summary>
        private void PreCountdown()
        {
            _countdownPre.Start();
            _countdownPre.AddCallback(new TransitionCallback(CountdownTutorial));
            _countdownStatus = CountdownStatus.COUNTDOWN_PRE;
        }

        private void CountdownTutorial()
        {
            _countdownStatus = CountdownStatus.COUNTDOWN_TUTORIAL;
        }

        /// <summary>
        /// The timer tween runs for the fade-in length, so the 3 appears as the title reaches full
        /// opacity. The title's fade-out keeps its 2.0 delay and overlaps the digits.
        /// </summary>
        private void CountdownLevelName()
        {
            _levelNameTweenIn.Start();

            _levelNameTween.Delay = LEVEL_NAME_DELAY;
            _levelNameTween.Start();
            _levelNameTimerTween.Start();
            _levelNameTimerTween.AddCallback(new TransitionCallback(Countdown3));
            _countdownStatus = CountdownStatus.COUNTDOWN_LEVELNAME;
        }

        private void Countdown3()
        {
            _countdown3.Start();
            _countdown3.AddCallback(new TransitionCallback(Countdown2));
            _countdownStatus = CountdownStatus.COUNTDOWN_3;
        }

        private void Countdown2()
        {
            _countdown2.Start();
            _countdown2.AddCallback(new TransitionCallback(Countdown1));
            _countdownStatus = CountdownStatus.COUNTDOWN_2;
        }

        private void Countdown1()
        {
            _countdown1.Start();
            _countdown1.AddCallback(new TransitionCallback(CountdownGo));
            _countdownStatus = CountdownStatus.COUNTDOWN_1;
        }

        /// <summary>
        /// Play begins at GO: physics is unpaused and thrusters are rechecked while the "Go"
        /// texture is still fading.
        /// </summary>
        private void CountdownGo()
        {
            _countdownGo.Start();
            _countdownGo.AddCallback(new TransitionCallback(CountdownOver));
            _countdownStatus = CountdownStatus.COUNTDOWN_GO;
            BlocksPhysics.Instance.Paused = false;
            _level.PostCountdownThrusterCheck();
        }

        private void CountdownOver()
        {
            _countdownStatus = CountdownStatus.COUNTDOWN_OVER;
        }

        /// <summary>
        /// Full replay path: the skip tween runs out with physics still paused, then
        /// SkipCountdownOver resumes physics the same way CountdownGo does.
        /// </summary>
        private void SkipCountdown()
        {
            _countdownSkip.Start();
            _countdownSkip.AddCallback(new TransitionCallback(SkipCountdownOver));
            _countdownStatus = CountdownStatus.COUNTDOWN_SKIP;
        }

        private void SkipCountdownOver()
        {
            _countdownStatus = CountdownStatus.COUNTDOWN_OVER;
            BlocksPhysics.Instance.Paused = false;
             _level.PostCountdownThrusterCheck();
        }

          public void OnGamePadDisconnect()
        {
            if(Active)
                    CameraToLevelMenu();
        }

        /// <summary>
        /// Handles a profile sign-out only while active and only for the player controlling the
        /// game. It drops the storage device and fades to white. On fade-out it deactivates, clears
        /// the level, hides the player, removes the overlay, and activates and shows the main menu,
        /// while the camera tweens to the menu pose.
        /// </summary>
        public void OnGamerSignedOut(object sender, SignedOutEventArgs args)
        {
            if (Active == false)
                return;

            if (args.Gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
            {
                SoundManager.Instance.PlayStateChange();
                Blocks.StorageDevice = null;
                GameState gameState = (GameState)StateManager.Instance.GetState("Game");

                FadeOut(Color.White);
                AddFadeOutCallback(new TransitionCallback(this.Deactivate));
                AddFadeOutCallback(new TransitionCallback(gameState.CurrentLevel.ClearLevel));
                AddFadeOutCallback(new TransitionCallback(gameState.CurrentLevel.HidePlayer));
                AddFadeOutCallback(new TransitionCallback(gameState.LightenImmediately));
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));

                // The same camera flight as CameraToLevelMenu, but it targets the main menu state
                // and does not call Darken.
                Deactivate();
                StateManager.Instance.GetState("Menu").Show();
                _winLosePanel.Hide();
                _level.AdjustThrusters(ThrusterAdjust.BOTH_OFF);

                CameraManager.Instance.SetCurrentCamera("Menu");
                MenuCamera mc = (MenuCamera)CameraManager.Instance.GetCamera("Menu");
                // BlocksCamera may either be centered on the start island, or centered on the tray
                BlocksCamera bc = (BlocksCamera)CameraManager.Instance.GetCamera("Blocks");

                TweenVector3 tv3 = mc.TweenPosition;
                tv3.StartValue = bc.Position;
                tv3.EndValue = mc.MenuPosition;
                tv3.AddCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));
                tv3.AddCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
                tv3.Start();

                Vector3 targetOffset;

                // if we're focusing on the island, we want to change the target offset to reflect that
                targetOffset = bc.TargetPosition + Vector3.Up * bc.YOffset;
                if (bc.FocusOnIsland)
                {
                    targetOffset = bc.IslandFocusPosition;
                }

                tv3 = mc.TweenTargetOffset;
                tv3.StartValue = targetOffset - bc.Position; ;
                // while Position is the same linear interp between the two Target Offsets, since the magnitude (not direction) of the targetOffset vector
                // differs greatly between the "Blocks" Camera and the Menu Camera, target offset will, after the start of the levelselect fade-in, be
                // radically different. 
                // to remedy this, we scale the target offset by the magnitude of the new target offset (which we use as a t-value; we wouldn't mind
                // if the magnitude of the linear interpolation side effects were to change the camera's distance to its target)
                tv3.EndValue = mc.MenuTargetOffset * tv3.StartValue.Length();
                tv3.Start();
            }
        }

        /// <summary>
        /// Same teardown as the sign-out path but unconditional. CancelFadeCallbacks runs first, so
        /// callbacks queued by an earlier fade, such as a reset or advance, are dropped before the
        /// menu ones are added.
        /// </summary>
        public void ReturnToMainMenu()
        {
            CancelFadeCallbacks();
            SoundManager.Instance.PlayStateChange();
            Blocks.StorageDevice = null;
            GameState gameState = (GameState)StateManager.Instance.GetState("Game");

            FadeOut(Color.White);
            AddFadeOutCallback(new TransitionCallback(this.Deactivate));
            AddFadeOutCallback(new TransitionCallback(gameState.CurrentLevel.ClearLevel));
            AddFadeOutCallback(new TransitionCallback(gameState.CurrentLevel.HidePlayer));
            AddFadeOutCallback(new TransitionCallback(gameState.LightenImmediately));
            AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
            AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));

            Deactivate();
            StateManager.Instance.GetState("Menu").Show();
            _winLosePanel.Hide();
            _level.AdjustThrusters(ThrusterAdjust.BOTH_OFF);

            CameraManager.Instance.SetCurrentCamera("Menu");
            MenuCamera mc = (MenuCamera)CameraManager.Instance.GetCamera("Menu");
            // BlocksCamera may either be centered on the start island, or centered on the tray
            BlocksCamera bc = (BlocksCamera)CameraManager.Instance.GetCamera("Blocks");

            // The position tween starts from the blocks camera, and its callbacks show and
            // activate the main menu when the flight ends.
            TweenVector3 tv3 = mc.TweenPosition;
            tv3.StartValue = bc.Position;
            tv3.EndValue = mc.MenuPosition;
            tv3.AddCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));
            tv3.AddCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
            tv3.Start();

            Vector3 targetOffset;

            // if we're focusing on the island, we want to change the target offset to reflect that
            targetOffset = bc.TargetPosition + Vector3.Up * bc.YOffset;
            if (bc.FocusOnIsland)
            {
                targetOffset = bc.IslandFocusPosition;
            }

            tv3 = mc.TweenTargetOffset;
            // The start offset uses the island focus point when the blocks camera is focused
            // there, and the end offset is rescaled to its length.
            tv3.StartValue = targetOffset - bc.Position;
            // while Position is the same linear interp between the two Target Offsets, since the magnitude (not direction) of the targetOffset vector
            // differs greatly between the "Blocks" Camera and the Menu Camera, target offset will, after the start of the levelselect fade-in, be
            // radically different. 
            // to remedy this, we scale the target offset by the magnitude of the new target offset (which we use as a t-value; we wouldn't mind
            // if the magnitude of the linear interpolation side effects were to change the camera's distance to its target)
            tv3.EndValue = mc.MenuTargetOffset * tv3.StartValue.Length();
            tv3.Start();
        }
        #endregion
    }
}
