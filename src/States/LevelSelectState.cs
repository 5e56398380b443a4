/*
 * Runs the level-select screen. It handles input to start a level, start a replay, open options,
 * go back to a running game or return to the main menu. It also renders the level list and level
 * info into off-screen targets. Update records the selected level and, unless a fade is under way,
 * handles input and updates the menu. Leaving starts a white fade whose queued callbacks run in
 * order: this state deactivates and hides, then the Game or Menu state activates. The chosen level
 * is loaded inside Deactivate, and _fading blocks input until Activate clears it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BlocksExternalLibrary.Level;
using Blocks.GUI;
using Blocks.Input;
using Blocks.Cameras;
using Blocks.Sound;
using Blocks.Assets;
using Blocks.Utils;
using Blocks.Levels;

namespace Blocks.States
{
    class LevelSelectState : State
    {
        private const float GUI_2D_SCALE = 0.65f;
        private const float ARROW_SCALE = 0.25f;

        private bool _fading;
        /// <summary>
        /// -1 means nothing is queued; Deactivate loads a level only when this is above -1 and then
        /// sets it back to -1.
        /// </summary>
        private int _levelToLoad;
        private ReplayMode _replayModeToLoad;
        /// <summary>
        /// PreDraw sets this to true at its start, so the level info target is redrawn on every
        /// PreDraw whatever the selection.
        /// </summary>
        private bool _drawLevelInfo;

        /// <summary>
        /// Selection as it was before this frame's input and menu update, which PreDraw compares
        /// against the current selection.
        /// </summary>
        private int _prevSelectedLevel;

        private LevelMenu _menu;
        private RenderTarget2D _levelInfoRT;
        private RenderTarget2D _menuPanelRT;
        private DepthStencilBuffer _levelInfoDepth;
        private DepthStencilBuffer _menuPanelDepth;
        /// <summary>
        /// There is only one saved slot, so BeginRenderTarget and EndRenderTarget must be called in
        /// pairs and never nested.
        /// </summary>
        private DepthStencilBuffer _prevDepth;

        private Texture2D _mainMenuTexture;
        private Texture2D _optionsTexture;
        private Texture2D _returnTexture;
        private Texture2D _replayTexture;
        private Texture2D _arrowTexture;
        private Rectangle _mainMenuRect;
        private Rectangle _optionsRect;
        private Rectangle _returnRect;
        private Rectangle _replayRect;
        private Rectangle _arrowUpRect;
        private Rectangle _arrowDownRect;
        private Vector2 _arrowCenter;

        public LevelMenu LevelMenu { get { return _menu; } }

        public LevelSelectState() : base()
        {
            _fading = false;
            _levelToLoad = -1;
            _replayModeToLoad = ReplayMode.NONE;
            _drawLevelInfo = true;

            _menu = new LevelMenu();
            _levelInfoRT = AssetManager.Instance.GetRenderTarget("LevelInfo");
            // Each off-screen target gets its own depth buffer of the same width and height, using
            // the format of the device's current depth buffer.
            _levelInfoDepth = new DepthStencilBuffer(Blocks.Device, _levelInfoRT.Width, _levelInfoRT.Height, Blocks.Device.DepthStencilBuffer.Format);
            _menuPanelRT = AssetManager.Instance.GetRenderTarget("MenuPanel");
            _menuPanelDepth = new DepthStencilBuffer(Blocks.Device, _menuPanelRT.Width, _menuPanelRT.Height, Blocks.Device.DepthStencilBuffer.Format);

            // Subscribed once for the life of this object; the handler itself ignores sign-outs
            // while the state is inactive.
            SignedInGamer.SignedOut += OnGamerSignedOut;
        }

        public override void GetAssets()
        {
            _mainMenuTexture = AssetManager.Instance.GetTexture("LevelSelectMainMenu");
            _optionsTexture = AssetManager.Instance.GetTexture("LevelSelectOptions");
            _returnTexture = AssetManager.Instance.GetTexture("ReturnToGame");
            _replayTexture = AssetManager.Instance.GetTexture("ReplayAvailable");
            _arrowTexture = AssetManager.Instance.GetTexture("ArrowHead");

            // Placed at the bottom-left corner before MakeTitleSafe adjusts it. Size is texture
            // size × 0.65 × resolution scale; for example, a 200-pixel-wide texture at scale 1
            // gives 130.
            _mainMenuRect = new Rectangle(0, Blocks.ScreenRectangle.Height, (int)(_mainMenuTexture.Width * GUI_2D_SCALE * Blocks.ResolutionScale), (int)(_mainMenuTexture.Height * GUI_2D_SCALE * Blocks.ResolutionScale));
            _mainMenuRect = Utilities.MakeTitleSafe(_mainMenuRect, true);
            _optionsRect = _mainMenuRect;
            // Options copies the adjusted main-menu rectangle, so it shares its row, and sits 32
            // pixels to its right with its own texture size.
            _optionsRect.X += _mainMenuRect.Width + 32;
            _optionsRect.Width = (int)(_optionsTexture.Width * GUI_2D_SCALE * Blocks.ResolutionScale);
            _optionsRect.Height = (int)(_optionsTexture.Height * GUI_2D_SCALE * Blocks.ResolutionScale);

            _returnRect = new Rectangle(Blocks.ScreenRectangle.Width, Blocks.ScreenRectangle.Height, (int)(_returnTexture.Width * GUI_2D_SCALE * Blocks.ResolutionScale), (int)(_returnTexture.Height * GUI_2D_SCALE * Blocks.ResolutionScale));
            _returnRect = Utilities.MakeTitleSafe(_returnRect, true);
            // Replay sits 32 pixels left of the return button's adjusted X and is then adjusted
            // itself.
            _replayRect = new Rectangle(_returnRect.X - (int)(_replayTexture.Width * GUI_2D_SCALE * Blocks.ResolutionScale) - 32, Blocks.ScreenRectangle.Height, (int)(_replayTexture.Width * GUI_2D_SCALE * Blocks.ResolutionScale), (int)(_replayTexture.Height * GUI_2D_SCALE * Blocks.ResolutionScale));
            _replayRect = Utilities.MakeTitleSafe(_replayRect, true);

            _arrowUpRect = new Rectangle(0, 0, (int)(_arrowTexture.Width * ARROW_SCALE * Blocks.ResolutionScale), (int)(_arrowTexture.Height * ARROW_SCALE * Blocks.ResolutionScale));
            _arrowDownRect = new Rectangle(0, 0, (int)(_arrowTexture.Width * ARROW_SCALE * Blocks.ResolutionScale), (int)(_arrowTexture.Height * ARROW_SCALE * Blocks.ResolutionScale));
            // Both arrows share an X of centre + width/2.7, which is 474 pixels right of centre on
            // a 1280-wide screen. Up sits height/3 above centre and down sits the same distance
            // below, 240 pixels each on a 720-high screen.
            _arrowUpRect.X = (int)Blocks.ScreenCenter.X + (int)(Blocks.ScreenRectangle.Width / 2.7f);
            _arrowUpRect.Y = (int)Blocks.ScreenCenter.Y - (int)(Blocks.ScreenRectangle.Height / 3f);
            _arrowDownRect.X = (int)Blocks.ScreenCenter.X + (int)(Blocks.ScreenRectangle.Width / 2.7f);
            _arrowDownRect.Y = (int)Blocks.ScreenCenter.Y + (int)(Blocks.ScreenRectangle.Height / 3f);

            // Rotation origin in texture pixels, so the arrows turn about their middle.
            _arrowCenter = new Vector2(_arrowTexture.Width / 2f, _arrowTexture.Height / 2f);
        }

        public override void Update(GameTime gt)
        {
            // Recorded before the menu updates, so PreDraw can tell whether the selection changed
            // this frame.
            _prevSelectedLevel = _menu.SelectedLevel;

            if (!_fading)
            {
                ProcessInput();
                _menu.Update(gt);
            }
        }

        private void ProcessInput()
        {
            // start level
            if (InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Keys.Enter) || InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Buttons.A))
            {
                // check if unlocked
                if (UserData.Instance.IsLevelUnlocked(_menu.SelectedLevel))
                {
                    // In trial mode, level indices 15 and above show a message box and return
                    // without fading or queuing anything.
                    if (Guide.IsTrialMode && _menu.SelectedLevel >= 15)
                    {
                        Guide.BeginShowMessageBox("Upgrade Required", "This level is only available in the full version.  You may purchase the full game from the main menu.", new string[] { "Return to game" }, 0, MessageBoxIcon.Warning, null, null);
                        return;
                    }

                    _levelToLoad = _menu.SelectedLevel;
                    // Normal play loads with GHOST replay mode; the replay branch below uses FULL.
                    _replayModeToLoad = ReplayMode.GHOST;
                }
                else
                {
                    return;
                }

                // fade
                FadeOut(Color.White);
                // Callbacks run in the order queued. The level loads inside Deactivate, before the
                // Game state is activated and its camera is switched.
                AddFadeOutCallback(new TransitionCallback(Deactivate));
                AddFadeOutCallback(new TransitionCallback(Hide));

                // activate game and change camera
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Game").Activate));
                AddFadeOutCallback(new TransitionCallback((StateManager.Instance.GetState("Game") as GameState).SetBlocksCamera));
                AddFadeOutCallback(new TransitionCallback((StateManager.Instance.GetState("Game") as GameState).CameraToGame));

                _fading = true;
            }

            // start replay
            if (InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Keys.Space) || InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Buttons.X))
            {
                // The level definition is fetched for the selection even when that level is
                // locked.
                LevelDefinition ld = AssetManager.Instance.GetLevel(_menu.SelectedLevel);
                if (UserData.Instance.IsLevelUnlocked(_menu.SelectedLevel) && ld.ReplayExists)
                {
                    if (Guide.IsTrialMode)
                    {
                        Guide.BeginShowMessageBox("Upgrade Required", "Replays are not available in trial mode.  You may purchase the full game from the main menu.", new string[] { "Return to game" }, 0, MessageBoxIcon.Warning, null, null);
                        return;
                    }

                    _levelToLoad = _menu.SelectedLevel;
                    _replayModeToLoad = ReplayMode.FULL;
                }
                else
                {
                    return;
                }

                // fade
                FadeOut(Color.White);
                AddFadeOutCallback(new TransitionCallback(Deactivate));
                AddFadeOutCallback(new TransitionCallback(Hide));

                // activate game and change camera
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Game").Activate));
                AddFadeOutCallback(new TransitionCallback((StateManager.Instance.GetState("Game") as GameState).SetBlocksCamera));
                AddFadeOutCallback(new TransitionCallback((StateManager.Instance.GetState("Game") as GameState).CameraToGame));

                _fading = true;
            }

            // return to game
            if (InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Keys.Escape) || InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Buttons.Start) || InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Buttons.B))
            {
                GameState game = StateManager.Instance.GetState("Game") as GameState;

                // Returns only when a level is loaded and neither won nor failed. No fade is
                // started and _fading stays false, so this state keeps reading input.
                if (game.LevelLoaded && !game.CurrentLevel.Win && !game.CurrentLevel.Fail)
                {
                    game.CameraToGame();
                }
            }

            // return to main menu
            if (InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Keys.Back) || InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Buttons.Back))
            {
                // Each callback below is bound to the CurrentLevel object at the moment the key is
                // pressed, not when the fade ends.
                SoundManager.Instance.PlayStateChange();

                // fade
                GameState game = StateManager.Instance.GetState("Game") as GameState;
                FadeOut(Color.White);
                AddFadeOutCallback(new TransitionCallback(Deactivate));
                AddFadeOutCallback(new TransitionCallback(Hide));

                // clear level and turn off lighting
                AddFadeOutCallback(new TransitionCallback(game.CurrentLevel.ClearLevel));
                AddFadeOutCallback(new TransitionCallback(game.CurrentLevel.HidePlayer));
                AddFadeOutCallback(new TransitionCallback(game.LightenImmediately));
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));

                // unlock input
                InputManager.Instance.LockInput = false;

                _fading = true;
            }

            if (InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Keys.O) || InputManager.Instance.SinglePress(Microsoft.Xna.Framework.Input.Buttons.Y))
            {
                OptionState option = (OptionState)StateManager.Instance.GetState("Option");
                // Options opens without a fade. This state hands over its own Activate so options
                // can come back here, and it deactivates without hiding, so its screen stays
                // shown.
                option.SetReturnStateMethod(new OptionState.ActivationDelegate(Activate));
                Deactivate();
                option.Show();
                option.Activate();
            }
        }

        public override void PreDraw()
        {
            _drawLevelInfo = true;

            // Level info is re-rendered only when flagged or when the selection changed since the
            // start of Update. The number panel is rendered on every PreDraw.
            if (_drawLevelInfo || _prevSelectedLevel != _menu.SelectedLevel)
            {
                BeginRenderTarget(ref _levelInfoRT, ref _levelInfoDepth);
                _menu.DrawLevelInfo();
                EndRenderTarget();

                _drawLevelInfo = false;
            }

            // draw menu
            BeginRenderTarget(ref _menuPanelRT, ref _menuPanelDepth);
            _menu.DrawLevelNumbers();
            EndRenderTarget();
        }

        /// <summary>
        /// Keeps the current depth buffer and swaps in the one matching the target, then clears to
        /// transparent black. The sprite batch uses SaveState so device states are put back when it
        /// ends.
        /// </summary>
        private void BeginRenderTarget(ref RenderTarget2D rt, ref DepthStencilBuffer depth)
        {
            _prevDepth = Blocks.Device.DepthStencilBuffer;
            Blocks.Device.DepthStencilBuffer = depth;
            Blocks.Device.SetRenderTarget(0, rt);
            Blocks.Device.Clear(Color.TransparentBlack);
            Blocks.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
        }
        private void EndRenderTarget()
        {
            // The batch is ended while the target is still set, so deferred sprites are drawn into
            // it before it is detached.
            Blocks.SpriteBatch.End();
            Blocks.Device.SetRenderTarget(0, null);
            Blocks.Device.DepthStencilBuffer = _prevDepth;
        }

        public override void Draw()
        {
            _menu.Draw();
        }

        public override void Draw2D()
        {
            if (Active)
            {
                Blocks.SpriteBatch.Draw(_mainMenuTexture, _mainMenuRect, Color.White);    // GUI main menu text
                Blocks.SpriteBatch.Draw(_optionsTexture, _optionsRect, Color.White);

                // Arrows appear only when the list can scroll further that way. They are rotated
                // by about a quarter turn, in opposite directions, around the texture centre.
                if (_menu.CurrentScroll > 0)
                    Blocks.SpriteBatch.Draw(_arrowTexture, _arrowUpRect, null, Color.White, -1.57075f, _arrowCenter, SpriteEffects.None, 1f);
                if (_menu.CurrentScroll < _menu.MaxScroll)
                    Blocks.SpriteBatch.Draw(_arrowTexture, _arrowDownRect, null, Color.White, 1.57075f, _arrowCenter, SpriteEffects.None, 1f);

                Level current = (StateManager.Instance.GetState("Game") as GameState).CurrentLevel;

                // Mirrors the check used by the return-to-game input, so the prompt shows only
                // when that input would act.
                if (current.LevelLoaded && !current.Win && !current.Fail)
                {
                    Blocks.SpriteBatch.Draw(_returnTexture, _returnRect, Color.White);    // GUI return to game text
                }

                if (AssetManager.Instance.GetLevel(_menu.SelectedLevel).ReplayExists)
                {
                    Blocks.SpriteBatch.Draw(_replayTexture, _replayRect, Color.White);    // GUI replay available text
                }
            }
        }

        public void CreateMenu()
        {
            _menu.Initialize();
        }

        public override void Activate()
        {
            // Input stays locked while this state is active; the main-menu paths unlock it.
            InputManager.Instance.LockInput = true;
            
            _levelToLoad = -1;
            _fading = false;
            _drawLevelInfo = true;

            // set menu camera to level select
            MenuCamera cam = CameraManager.Instance.GetCamera("Menu") as MenuCamera;
            cam.MainMenu = false;

            Utilities.SetPresenceMenu();
            
            // Row unlocks are rechecked on every activation, before the base class activates the
            // state.
            UserData.Instance.CheckUnlockedRows();

            base.Activate();
        }

        public override void Show()
        {
            // Badges are refreshed on each show, before the base class makes the state visible.
            _menu.UpdateBadges();
            base.Show();
        }

        // loading level should be done here
        public override void Deactivate()
        {
            // Base deactivation runs first, then any queued level is loaded. Resetting to -1 keeps
            // a later Deactivate, such as opening options, from loading it again.
            base.Deactivate();

            if (_levelToLoad > -1)
            {
                SoundManager.Instance.PlayNextLevel();
                (StateManager.Instance.GetState("Game") as GameState).LoadLevel(_levelToLoad, _replayModeToLoad);
                _levelToLoad = -1;
            }
        }

        // back to main menu
        public void OnGamerSignedOut(object sender, SignedOutEventArgs args)
        {
            // Sign-outs are ignored while inactive, and only the player whose index drives input
            // triggers the return to the main menu.
            if (!Active)
                return;

            if (args.Gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
            {
                SoundManager.Instance.PlayStateChange();

                // clear storage device
                Blocks.StorageDevice = null;

                // fade
                GameState game = StateManager.Instance.GetState("Game") as GameState;
                FadeOut(Color.White);
                AddFadeOutCallback(new TransitionCallback(Deactivate));
                AddFadeOutCallback(new TransitionCallback(Hide));

                // clear level and turn off lighting
                AddFadeOutCallback(new TransitionCallback(game.CurrentLevel.ClearLevel));
                AddFadeOutCallback(new TransitionCallback(game.CurrentLevel.HidePlayer));
                AddFadeOutCallback(new TransitionCallback(game.LightenImmediately));
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));

                // unlock input
                InputManager.Instance.LockInput = false;

                _fading = true;
            }
        }

        public void ReturnToMainMenu()
        {
            // Clears callbacks already queued by an earlier fade, so only this hand-off runs.
            // Unlike the sign-out handler, it does not check Active or the player.
            CancelFadeCallbacks();
            SoundManager.Instance.PlayStateChange();

            // clear storage device
            Blocks.StorageDevice = null;

            // fade
            GameState game = StateManager.Instance.GetState("Game") as GameState;
            FadeOut(Color.White);
            AddFadeOutCallback(new TransitionCallback(Deactivate));
            AddFadeOutCallback(new TransitionCallback(Hide));

            // clear level and turn off lighting
            AddFadeOutCallback(new TransitionCallback(game.CurrentLevel.ClearLevel));
            AddFadeOutCallback(new TransitionCallback(game.CurrentLevel.HidePlayer));
            AddFadeOutCallback(new TransitionCallback(game.LightenImmediately));
            AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
            AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));

            // unlock input
            InputManager.Instance.LockInput = false;

            _fading = true;
        }
    }
}
