/*
 * Runs a confirm-then-erase screen that wipes saved user data through UserData. The wipe happens
 * only on a deliberate two-handed input, and a done message then shows until the screen is closed.
 * Activate must run before use so that the first Update is skipped. Update drives ProcessInput,
 * and Draw2D chooses the ask or done images from the shared _ask flag. Close, the sign-out handler
 * and ReturnToMainMenu each hand control back to the Menu state and unlock input.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

using Blocks.Utils;
using Blocks.Input;
using Blocks.Assets;
using Blocks.Sound;

namespace Blocks.States
{
    internal class ClearDataState : State
    {
        private const float BACKGROUND_SCALE = 0.5f;
        private const float ASK_SCALE = 0.55f;
        private const float DONE_SCALE = 0.55f;
        private const float CLOSE_SCALE = 0.5f;
        private const float CLEAR_SCALE = 0.5f;

        /// <summary>
        /// True while waiting for confirmation. It goes false once the data is cleared, so the done
        /// image is drawn and a second confirm does nothing until Activate resets it.
        /// </summary>
        private bool _ask;
        private bool _skipFrame;     // This is to prevent the user from being able to exit the options screen and enter a menu option on the same frame.

        #region Assets
        private Texture2D _bg;
        private Texture2D _clearData;
        private Texture2D _clearDataAsk;
        private Texture2D _clearDataDone;
        private Texture2D _closeTexture;
        #endregion Assets

        #region Positioning
        private Rectangle _bgRect;
        private Vector2 _askCenter;
        private Vector2 _doneCenter;
        private Vector2 _clearDataPos;
        private Vector2 _askPos;
        private Vector2 _donePos;
        private Vector2 _closePos;
        #endregion Positioning

        #region Construction
        public ClearDataState()
            :base()
        {
            _skipFrame = false;
            _ask = true;
            // The subscription lasts for the object's lifetime, so the handler itself ignores
            // sign-outs while the state is inactive.
            SignedInGamer.SignedOut += OnGamerSignedOut;
        }
        #endregion Construction

        #region Initialization
        public override void GetAssets()
        {
            _bg = AssetManager.Instance.GetTexture("GUIBackground");

            // The background is drawn at half its texture size. For example, a 1024x768 texture
            // gives a 512x384 rectangle whose top-left is ScreenCenter minus (256, 192), which
            // centers it on screen.
            Int32 bgW = (Int32)(_bg.Width * BACKGROUND_SCALE);
            Int32 bgH = (Int32)(_bg.Height * BACKGROUND_SCALE);

            _clearDataAsk = AssetManager.Instance.GetTexture("ClearDataAsk");
            _clearDataDone = AssetManager.Instance.GetTexture("ClearDataDone");
            _clearData = AssetManager.Instance.GetTexture("ClearData");
            _closeTexture = AssetManager.Instance.GetTexture("OptionClose");

            _bgRect = new Rectangle((Int32)(Blocks.ScreenCenter.X - bgW / 2.0f), (Int32)(Blocks.ScreenCenter.Y - bgH / 2.0f), bgW, bgH);

            // These are offsets from ScreenCenter, added in Draw2D. The ask and done images use
            // their own midpoints as origin, so they are centered on the offset, while the close
            // and clear-data images are placed by their top-left corner.
            _askPos = new Vector2(0, -150);
            _donePos = new Vector2(0, -150);
            _closePos = new Vector2(150, 175);
            _clearDataPos = new Vector2(-350, 170);

            _askCenter = new Vector2(_clearDataAsk.Width / 2.0f, _clearDataAsk.Height / 2.0f);
            _doneCenter = new Vector2(_clearDataDone.Width / 2.0f, _clearDataDone.Height / 2.0f);
        }
        #endregion Initialization

        #region Update & Input
        public override void Update(GameTime gt)
        {
            //If we want to skip this frame, unset the flag then skip.
            if (_skipFrame)
            {
                _skipFrame = false;
                return;
            }
            ProcessInput();
        }

        private void ProcessInput()
        {
            // Closing does not return early, so the confirm check below still runs in the same
            // frame.
            if( InputManager.Instance.SinglePress(Keys.Escape) || InputManager.Instance.SinglePress(Buttons.B))
                Close();

            if (_ask)
            {
                // Confirmation needs A pressed this frame while both triggers are held, or Enter
                // pressed while both Shift keys are held.
                if( ( InputManager.Instance.SinglePress(Buttons.A) && 
                        (InputManager.Instance.GamePadState.IsButtonDown(Buttons.LeftTrigger) && 
                        InputManager.Instance.GamePadState.IsButtonDown(Buttons.RightTrigger) ) )  ||
                    ( InputManager.Instance.SinglePress(Keys.Enter) &&
                        (InputManager.Instance.KeyboardState.IsKeyDown(Keys.LeftShift) && InputManager.Instance.KeyboardState.IsKeyDown(Keys.RightShift) )) )
                {
                    ClearData();
                    _ask = false;
                }
            }
        }
        #endregion Update & Input

        #region Drawing
        public override void Draw2D()
        {
            Blocks.SpriteBatch.Draw(_bg, _bgRect, Color.White);
            Blocks.SpriteBatch.Draw(_closeTexture, Blocks.ScreenCenter + _closePos, null, Color.White, 0.0f, Vector2.Zero, CLOSE_SCALE, SpriteEffects.None, 0.0f);

            if (_ask)
            {
                Blocks.SpriteBatch.Draw(_clearDataAsk, Blocks.ScreenCenter + _askPos, null, Color.White, 0.0f, _askCenter, ASK_SCALE, SpriteEffects.None, 0.0f);
                Blocks.SpriteBatch.Draw(_clearData, Blocks.ScreenCenter + _clearDataPos, null, Color.White, 0.0f, Vector2.Zero, CLEAR_SCALE, SpriteEffects.None, 0.0f);
            }
            else
                Blocks.SpriteBatch.Draw(_clearDataDone, Blocks.ScreenCenter + _donePos, null, Color.White, 0.0f, _doneCenter, DONE_SCALE, SpriteEffects.None, 0.0f);

        }
        #endregion Drawing

        #region Position/State Specific good ole boys
        public override void Activate()
        {
            // Skips input on the first Update after activation and resets to the ask prompt, so an
            // earlier done message is not shown again.
            _skipFrame = true;
            _ask = true;
            base.Activate();
        }
        public void Close()
        {
            // Returns control to the Menu state without a fade and releases the input lock.
            Deactivate();
            Hide();
            MenuState s = StateManager.Instance.GetState("Menu") as MenuState;
            s.ActivateNoFade();
            InputManager.Instance.LockInput = false;
        }
        private void ClearData()
        {
            UserData.Instance.ClearData();
        }
        #endregion

        #region Gamer Signout
        public void OnGamerSignedOut(Object sender, SignedOutEventArgs args)
        {
            if (!Active)
                return;
            // Only a sign-out by the player whose index InputManager reads input from closes the
            // screen, and the shared storage device is cleared before returning.
            if (args.Gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
            {
                SoundManager.Instance.PlayStateChange();
                Blocks.StorageDevice  = null;
                Close();
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// The same exit as Close, preceded by the state-change sound.
        /// </summary>
        public void ReturnToMainMenu()
        {
            SoundManager.Instance.PlayStateChange();
            Close();
        }
        #endregion Callbacks
    }
}
