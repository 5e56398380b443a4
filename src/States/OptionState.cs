/*
 * Runs the options screen: five on/off settings in two columns, a highlight moved by arrow keys,
 * D-pad or left stick, and Enter or A to flip the highlighted one. Activate copies the global
 * values from Blocks into local flags, and every toggle writes all five back and refreshes the
 * game's ghost block. Escape or B calls Close, which saves the options, hides this state and calls
 * the delegate given to SetReturnStateMethod. A sign-out of the tracked player either closes the
 * screen that way or, when level select is showing, fades back to the main menu.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Blocks;
using Blocks.Assets;
using Blocks.Input;
using Blocks.Sound;
using Blocks.Utils;

namespace Blocks.States
{
    class OptionState : State
    {
        public delegate void ActivationDelegate();

        const float BACKGROUND_SCALE = 0.5f;
        const float CLOSE_SCALE = 0.6f;
        const float HEADER_SCALE = 0.6f;
        const float OPTION_SCALE = 0.75f;

        /// <summary>
        /// The left column holds GHOST, REVERSE and BLOOM from top to bottom, and the right column
        /// MUSIC and SFX. Navigation follows that grid, not the enum order.
        /// </summary>
        private enum Option { BLOOM = 0, GHOST, MUSIC, SFX, REVERSE }

        /// <summary>
        /// True for exactly one Update after Activate, which then returns without reading input.
        /// </summary>
        bool _skipFrame;
        Option _selected;
        /// <summary>
        /// Close invokes this without a null check, so it must be set through SetReturnStateMethod
        /// before Close or a sign-out close can run.
        /// </summary>
        ActivationDelegate _returnStateDelegate;

        Rectangle _bgRect;
        Texture2D _bg, _close;
        Texture2D _audioHeader, _graphicsHeader, _gameHeader;
        Texture2D _checked, _unchecked;
        Texture2D _bloom, _ghost, _music, _sfx, _reverse;

        /// <summary>
        /// Places each checkbox left of and slightly above its label: (-55,-10) scaled by 0.75
        /// gives (-41.25,-7.5) pixels.
        /// </summary>
        Vector2 CHECKBOX_OFFSET = new Vector2(-55, -10) * OPTION_SCALE;
        Vector2 _closePos;
        Vector2 _audioHeaderPos;
        Vector2 _graphicsHeaderPos;
        Vector2 _gameHeaderPos;
        Vector2 _bloomPos, _ghostPos, _musicPos, _sfxPos, _reversePos;

        bool _optionGhost, _optionBloom, _optionMusic, _optionSFX, _optionReverse;

        Color SELECTED_COLOR = new Color(249, 215, 134);

        public OptionState() 
        {
            _skipFrame = false;
            _returnStateDelegate = null;
            _optionGhost = false; _optionBloom = false; _optionMusic = false; _optionSFX = false;
            // Ghost, the top-left entry, is the first highlight. The flags set here are
            // overwritten from Blocks by UpdateStateOptions on each Activate.
            _selected = Option.GHOST;


            // The sign-out event is static and fires whatever state is showing, so
            // OnGamerSignedOut filters by Active and player index.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(OnGamerSignedOut);
        }

        public override void GetAssets()
        {
            // Get textures.
            _bg = AssetManager.Instance.GetTexture("GUIBackground");
            // The background is drawn at half its texture size: a 1024x768 texture gives a 512x384
            // rectangle centred on ScreenCenter.
            int width = (int)(_bg.Width * BACKGROUND_SCALE);
            int height = (int)(_bg.Height * BACKGROUND_SCALE);

            _close = AssetManager.Instance.GetTexture("OptionClose");
            _audioHeader = AssetManager.Instance.GetTexture("AudioHeader");
            _graphicsHeader = AssetManager.Instance.GetTexture("GraphicsHeader");
            _gameHeader = AssetManager.Instance.GetTexture("GameHeader");
            _checked = AssetManager.Instance.GetTexture("Checked");
            _unchecked = AssetManager.Instance.GetTexture("Unchecked");
            _ghost = AssetManager.Instance.GetTexture("OptionGhost");
            _bloom = AssetManager.Instance.GetTexture("OptionBloom");
            _music = AssetManager.Instance.GetTexture("OptionMusic");
            _sfx = AssetManager.Instance.GetTexture("OptionSFX");
            _reverse = AssetManager.Instance.GetTexture("OptionsReverse");

            // Calculate background rectangle.
            _bgRect = new Rectangle((int)(Blocks.ScreenCenter.X - width / 2.0f),
                (int)(Blocks.ScreenCenter.Y - height / 2.0f), width, height);

            // Every position is a fixed pixel offset from ScreenCenter computed only here, so
            // GetAssets must run before Draw2D.
            _closePos = Blocks.ScreenCenter + new Vector2(100, 170);
            _graphicsHeaderPos = Blocks.ScreenCenter + new Vector2(-350, 0);
            _audioHeaderPos = Blocks.ScreenCenter + new Vector2(100, -200);
            _gameHeaderPos = Blocks.ScreenCenter + new Vector2(-350, -200);
            // Rows line up across columns: ghost and music at -125, reverse and sfx at -75, and
            // bloom alone at +75 under the graphics header at 0.
            _ghostPos = Blocks.ScreenCenter + new Vector2(-290, -125);
            _reversePos = Blocks.ScreenCenter + new Vector2(-290, -75);
            _bloomPos = Blocks.ScreenCenter + new Vector2(-290, 75);
            _musicPos = Blocks.ScreenCenter + new Vector2(160, -125);
            _sfxPos = Blocks.ScreenCenter + new Vector2(160, -75);
        }

        public override void Update(GameTime gameTime)
        {
            if (_skipFrame)
            {
                _skipFrame = false;
                return;
            }

            ProcessInput();
        }

        /// <summary>
        /// The four directions are tested independently in the order down, up, left, right, so
        /// presses in the same frame compound: from GHOST, Down plus Right lands on SFX by way of
        /// REVERSE.
        /// </summary>
        private void ProcessInput()
        {
            #region Input Navigation
            // Move the button selection down.
            if (InputManager.Instance.SinglePress(Keys.Down) || InputManager.Instance.SinglePress(Buttons.LeftThumbstickDown) || InputManager.Instance.SinglePress(Buttons.DPadDown))
            {
                // Down moves within a column only; SFX and BLOOM are column bottoms and stay put.
                if (_selected == Option.MUSIC)
                {
                    _selected = Option.SFX;
                }
                else if(_selected == Option.GHOST)
                {
                    _selected = Option.REVERSE;
                }
                else if (_selected == Option.REVERSE)
                {
                    _selected = Option.BLOOM;
                }
            }

            // Move the button selection up.
            if (InputManager.Instance.SinglePress(Keys.Up) || InputManager.Instance.SinglePress(Buttons.LeftThumbstickUp) || InputManager.Instance.SinglePress(Buttons.DPadUp))
            {
                // Up mirrors Down; MUSIC and GHOST are column tops and stay put.
                if (_selected == Option.SFX)
                {
                    _selected  = Option.MUSIC;
                }
                else if (_selected == Option.BLOOM)
                {
                    _selected = Option.REVERSE;
                }
                else if (_selected == Option.REVERSE)
                {
                    _selected = Option.GHOST;
                }
            }

            // Move the button selection to the left.
            if (InputManager.Instance.SinglePress(Keys.Left) || InputManager.Instance.SinglePress(Buttons.LeftThumbstickLeft) || InputManager.Instance.SinglePress(Buttons.DPadLeft))
            {
                // Left jumps to the same row in the left column; left-column entries ignore it.
                if (_selected == Option.MUSIC)
                {
                    _selected = Option.GHOST;
                }
                else if (_selected == Option.SFX)
                {
                    _selected = Option.REVERSE;
                }
            }

            // Move the button selection to the right.
            if (InputManager.Instance.SinglePress(Keys.Right) || InputManager.Instance.SinglePress(Buttons.LeftThumbstickRight) || InputManager.Instance.SinglePress(Buttons.DPadRight))
            {
                // Right jumps to the same row in the right column. BLOOM has no right-hand
                // neighbour at its height, so it goes to SFX, the lowest right entry.
                if (_selected == Option.GHOST)
                {
                    _selected = Option.MUSIC;
                }
                else if (_selected == Option.REVERSE)
                {
                    _selected = Option.SFX;
                }
                else if (_selected == Option.BLOOM)
                {
                    _selected = Option.SFX;
                }
            }

            // Check the currently selected option box.
            if (InputManager.Instance.SinglePress(Keys.Enter) || InputManager.Instance.SinglePress(Buttons.A))
            {
                SoundManager.Instance.PlayOptionChange();
                if (_selected == Option.BLOOM)
                {
                    _optionBloom = !_optionBloom;
                }
                else if (_selected == Option.GHOST)
                {
                    _optionGhost = !_optionGhost;
                }
                else if (_selected == Option.MUSIC)
                {
                    _optionMusic = !_optionMusic;
                }
                else if (_selected == Option.SFX)
                {
                    _optionSFX = !_optionSFX;
                }
                else if (_selected == Option.REVERSE)
                {
                    _optionReverse = !_optionReverse;
                }

                // Every toggle pushes all five flags, not just the changed one, so the globals
                // match the checkboxes while the screen is open.
                UpdateBlocksOptions();
            }

            // Close the menu.
            if (InputManager.Instance.SinglePress(Keys.Escape) || InputManager.Instance.SinglePress(Buttons.B))
            {
                Close();
            }
            #endregion
        }

        /// <summary>
        /// Draws in painter's order: background, close label and headers, the five labels with the
        /// selected one tinted SELECTED_COLOR, then checkboxes chosen from the current flags.
        /// </summary>
        public override void Draw2D()
        {
            // Draw the background.
            Blocks.SpriteBatch.Draw(_bg, _bgRect, Color.White);

            // Draw option headers.
            Blocks.SpriteBatch.Draw(_close, _closePos, null, Color.White, 0.0f, Vector2.Zero, CLOSE_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_graphicsHeader, _graphicsHeaderPos, null, Color.White, 0.0f, Vector2.Zero,    HEADER_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_audioHeader, _audioHeaderPos, null, Color.White, 0.0f, Vector2.Zero,      HEADER_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_gameHeader, _gameHeaderPos, null, Color.White, 0.0f, Vector2.Zero,      HEADER_SCALE, SpriteEffects.None, 0f);

            // Draw options.
            Blocks.SpriteBatch.Draw(_ghost, _ghostPos, null, _selected == Option.GHOST ? SELECTED_COLOR : Color.White, 0.0f, Vector2.Zero,    OPTION_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_reverse, _reversePos, null, _selected == Option.REVERSE ? SELECTED_COLOR : Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_bloom, _bloomPos, null, _selected == Option.BLOOM ? SELECTED_COLOR : Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_music, _musicPos, null, _selected == Option.MUSIC ? SELECTED_COLOR : Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_sfx, _sfxPos, null, _selected == Option.SFX ? SELECTED_COLOR : Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);

            // Draw checkboxes.
            Blocks.SpriteBatch.Draw(_optionGhost ? _checked : _unchecked, _ghostPos + CHECKBOX_OFFSET, null, Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_optionReverse ? _checked : _unchecked, _reversePos + CHECKBOX_OFFSET, null, Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_optionBloom ? _checked : _unchecked, _bloomPos + CHECKBOX_OFFSET, null, Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_optionMusic ? _checked : _unchecked, _musicPos + CHECKBOX_OFFSET, null, Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);
            Blocks.SpriteBatch.Draw(_optionSFX ? _checked : _unchecked, _sfxPos + CHECKBOX_OFFSET, null, Color.White, 0.0f, Vector2.Zero, OPTION_SCALE, SpriteEffects.None, 0f);
        }

        public override void Activate()
        {
            // Skip first update, or input gets processed twice (once by the menu, then immediately by
            // the options).
            _skipFrame = true;
            // Reloading from Blocks on each activation makes the checkboxes show the current
            // global values, not those left from the last visit.
            UpdateStateOptions();
            base.Activate();
        }

        public void UpdateBlocksOptions()
        {
            Blocks.PostProcessEnabled = this._optionBloom;
            // Music and sound are stored as volumes, so a checked box means MAX_MUSIC_VOLUME or
            // MAX_SFX_VOLUME and an unchecked one means 0.
            Blocks.MusicVolume = this._optionMusic ? Blocks.MAX_MUSIC_VOLUME : 0.0f ;
            Blocks.SoundVolume = this._optionSFX ? Blocks.MAX_SFX_VOLUME : 0.0f;
            Blocks.GhostBlock = this._optionGhost;
            Blocks.InvertControls = this._optionReverse;

            // Update ghost block so that it adheres to the latest options.
            GameState gameState = StateManager.Instance.GetState("Game") as GameState;
            // Relies on the state registered as "Game" being a GameState; the as-cast gives null
            // for any other type, and this call would then throw.
            gameState.UpdateGhostBlock();
        }

        public void UpdateStateOptions()
        {
            _optionBloom = Blocks.PostProcessEnabled;
            // Any volume other than exactly 0 counts as on. A partial volume therefore shows as
            // checked and is raised to the maximum on the next toggle of any option.
            _optionMusic = Blocks.MusicVolume == 0.0f ? false : true;
            _optionSFX = Blocks.SoundVolume == 0.0f ? false : true;
            _optionGhost = Blocks.GhostBlock;
            _optionReverse = Blocks.InvertControls;
        }

        public void SetReturnStateMethod(ActivationDelegate method)
        {
            _returnStateDelegate = method;
        }

        /// <summary>
        /// Options are saved while still current; the state is then deactivated and hidden and
        /// input unlocked before control passes to the return delegate.
        /// </summary>
        public void Close()
        {
            // Save options to the XML file before closing the state.
            UserData.Instance.SaveOptions();

            Deactivate();
            Hide();
            // Clears the shared InputManager lock before control is handed back.
            InputManager.Instance.LockInput = false;
            _returnStateDelegate();
        }

        /// <summary>
        /// Acts only while this state is active and only for the player whose index InputManager
        /// tracks.
        /// </summary>
        public void OnGamerSignedOut(object sender, SignedOutEventArgs args)
        {
            if(!Active)
                return;
            if (args.Gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
            {
                // Do action.
                SoundManager.Instance.PlayStateChange();
                // The storage device is cleared before SaveOptions runs in either branch below.
                Blocks.StorageDevice = null;
                // If the level select is active, return the player to the menu.
                if (StateManager.Instance.GetState("LevelSelect").Visible)
                {
                    
                    // From level select the player is sent back to the main menu. Level select and
                    // this screen are hidden at once, then a white fade-out starts with callbacks
                    // that deactivate and hide this state, clear the level, hide the player,
                    // lighten the game, and activate and show the Menu state.
                    StateManager.Instance.GetState("LevelSelect").Hide();

                    // Save options to the XML file before closing the state.
                    UserData.Instance.SaveOptions();

                    Deactivate();
                    Hide();
                    InputManager.Instance.LockInput = false;

                    // Grab current GameState.
                    GameState gameState = StateManager.Instance.GetState("Game") as GameState;

                    // Fade out and start stuff.
                    FadeOut(Color.White);
                    // The callbacks are bound here, so gameState, its CurrentLevel and the Menu
                    // state are looked up once, before the fade.
                    AddFadeOutCallback(new TransitionCallback(Deactivate));
                    AddFadeOutCallback(new TransitionCallback(Hide));
                    AddFadeOutCallback(new TransitionCallback(gameState.CurrentLevel.ClearLevel));
                    AddFadeOutCallback(new TransitionCallback(gameState.CurrentLevel.HidePlayer));
                    AddFadeOutCallback(new TransitionCallback(gameState.LightenImmediately));
                    AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
                    AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));
                }
                else
                {
                    // Otherwise, just close normally.
                    Close();
                }
            }
        }

        /// <summary>
        /// Runs the same sequence as the sign-out handler's body but without the Active and
        /// player-index checks, so it can be called directly.
        /// </summary>
        public void ReturnToMainMenu()
        {
            // Do action.
            SoundManager.Instance.PlayStateChange();
            // As in the sign-out path, the storage device is cleared before SaveOptions runs in
            // either branch.
            Blocks.StorageDevice = null;
            // If the level select is active, return the player to the menu.
            if (StateManager.Instance.GetState("LevelSelect").Visible)
            {
                StateManager.Instance.GetState("LevelSelect").Hide();

                // Save options to the XML file before closing the state.
                UserData.Instance.SaveOptions();

                Deactivate();
                Hide();
                InputManager.Instance.LockInput = false;

                // Grab current GameState.
                GameState gameState = StateManager.Instance.GetState("Game") as GameState;

                // Fade out and start stuff.
                FadeOut(Color.White);
                AddFadeOutCallback(new TransitionCallback(Deactivate));
                AddFadeOutCallback(new TransitionCallback(Hide));
                AddFadeOutCallback(new TransitionCallback(gameState.CurrentLevel.ClearLevel));
                AddFadeOutCallback(new TransitionCallback(gameState.CurrentLevel.HidePlayer));
                AddFadeOutCallback(new TransitionCallback(gameState.LightenImmediately));
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Activate));
                AddFadeOutCallback(new TransitionCallback(StateManager.Instance.GetState("Menu").Show));
            }
            else
            {
                // Otherwise, just close normally.
                Close();
            }
        }
    }
}
