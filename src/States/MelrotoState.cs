/*
 * Shows a logo splash: the logo sits centred while a mask texture sweeps across it from left to
 * right, with black bars on either side so the logo is seen only near the mask. After five
 * seconds, or sooner on a key, mouse or pad press, the state fades to black and hands over to the
 * state registered as Splash. Activate starts the sweep and the music; Deactivate stops the sweep.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Blocks;
using Blocks.Assets;
using Blocks.Input;
using Blocks.Sound;
using Blocks.Utils.Tweening;


namespace Blocks.States
{
    /// <summary>
    /// State that shows the studio logo.
    /// </summary>
    class MelrotoState : State
    {
        private const float ANIMATION_TIME = 5F;  //In seconds
        /// <summary>
        /// Fading begins at the same moment the sweep finishes, since both times are five seconds.
        /// </summary>
        private const float FADE_START_TIME = 5F;

        #region Member Variables
        /// <summary>
        /// Moves the mask over ANIMATION_TIME, at the mask's Y, from one mask-width left of the
        /// logo to the logo's right edge.
        /// </summary>
        private TweenVector2 _tween;

        //Textures
        private Texture2D _logoTexture;
        private Texture2D _maskTexture;
        private Texture2D _pixel;

        //Positions
        private Vector2 _logoPos;
        private Vector2 _maskPos;
        private Rectangle _maskLeftRect;
        private Rectangle _maskRightRect;

        //Timing
        private float _currentTime;
        private bool _fading;

        //Delegates
        private TransitionCallback _delegateHide;
        private TransitionCallback _delegateDeactivate;
        private TransitionCallback _delegateSplashShow;
        private TransitionCallback _delegateSplashActivate;
        
        //Singletons
        private TweenManager _tweenManager = TweenManager.Instance;
        private StateManager _stateManager = StateManager.Instance;
        private InputManager _inputManager = InputManager.Instance;
        #endregion


        public MelrotoState(Texture2D logoTexture, Texture2D maskTexture)
        {
            _logoTexture = logoTexture;
            _maskTexture = maskTexture;
            _pixel = AssetManager.Instance.GetTexture("Pixel");

            // Centres the logo on screen; the mask is centred the same way below.
            _logoPos.X = Blocks.ScreenRectangle.Width / 2f - _logoTexture.Width / 2f;
            _logoPos.Y = Blocks.ScreenRectangle.Height / 2f - _logoTexture.Height / 2f;

            _maskPos.X = Blocks.ScreenRectangle.Width / 2f - _maskTexture.Width / 2f;
            _maskPos.Y = Blocks.ScreenRectangle.Height / 2f - _maskTexture.Height / 2f;

            // Only the Y, width and height matter here; the X of both bars is recomputed every
            // frame in Draw2D.
            _maskLeftRect = new Rectangle(0, (int)_maskPos.Y, _maskTexture.Width, _maskTexture.Height);
            _maskRightRect = new Rectangle(0, (int)_maskPos.Y, _maskTexture.Width, _maskTexture.Height);

            _currentTime = 0f;
            _fading = false;

            //Tweening and easing for playing effects, determines start and end points
            _tween = new TweenVector2(
                new Vector2(_logoPos.X - _maskTexture.Width, _maskPos.Y),
                new Vector2(_logoPos.X + _logoTexture.Width, _maskPos.Y),
                ANIMATION_TIME,                     //Duration
                0.0F,                               //Start time
                false,                              //Looping
                TweenType.LINEAR,               //Tween type
                EaseType.NONE                   //Ease type
            );
        }

        public override void Initialize()
        {
            // Looks up the Splash state by name, so a state with that name must already be
            // registered when Initialize runs.
            _delegateHide = new TransitionCallback(Hide);
            _delegateDeactivate = new TransitionCallback(Deactivate);
            _delegateSplashShow = new TransitionCallback(_stateManager.GetState("Splash").Show);
            _delegateSplashActivate = new TransitionCallback(_stateManager.GetState("Splash").Activate);
        }

        public override void Update(GameTime gt)
        {
            _currentTime += (float)gt.ElapsedGameTime.TotalSeconds;
            
            ProcessInput();

            //Play fade out of the logo if we're still showing the logo
            if (!_fading && _currentTime >= FADE_START_TIME)
            {
                // Queues four callbacks for the end of the fade-out: deactivate and hide this
                // state, then activate and show Splash.
                FadeOut(Color.Black);
                AddFadeOutCallback(_delegateDeactivate);
                AddFadeOutCallback(_delegateHide);
                AddFadeOutCallback(_delegateSplashActivate);
                AddFadeOutCallback(_delegateSplashShow);
                // Set so that the fade is queued only once, instead of on every later frame.
                _fading = true;
            }
        }

        private void ProcessInput()
        {
            //We don't want players to toggle this, we want them to wait it out
            if (!_fading)
            {
                if (_inputManager.SinglePress(Keys.Enter) ||
                    _inputManager.SinglePress(Keys.Escape) ||
                    _inputManager.SinglePress(Keys.Space) ||
                    _inputManager.SinglePress(MouseButtons.LEFT) ||
                    _inputManager.SinglePress(Buttons.Start) ||
                    _inputManager.SinglePress(Buttons.A))
                {
                    // Jumping the clock to FADE_START_TIME makes the check in Update, which runs
                    // right after this, start the fade on the same frame.
                    _currentTime = FADE_START_TIME;
                }
            }
        }

        public override void Draw2D()
        {
            // Example: a tween X of 300 and a mask width of 100 put the left bar at 202 to 302 and
            // the right bar at 398 to 498, so each bar overlaps the mask by 2 pixels.
            _maskLeftRect.X = (int)_tween.Value.X - _maskLeftRect.Width + 2;     //Minus 2 avoids gaps due to bitmap spacing
            _maskRightRect.X = (int)_tween.Value.X + _maskTexture.Width - 2;     //Plus 2 avoids gaps due to bitmap spacing
            Blocks.SpriteBatch.Draw(_logoTexture, _logoPos, Color.White);
            Blocks.SpriteBatch.Draw(_maskTexture, _tween.Value, Color.White);
            Blocks.SpriteBatch.Draw(_pixel, _maskLeftRect, Color.Black);
            Blocks.SpriteBatch.Draw(_pixel, _maskRightRect, Color.Black);
        }

        public override void Activate()
        {
            // Starts the sweep and registers it with the tween manager; Deactivate undoes both.
            _tween.Start();
            _tweenManager.AddTween(_tween);

            FadeIn(Color.Black);

            //Play the music
            SoundManager.Instance.PlayStartupMusic();

            //Set presence
            Utils.Utilities.SetPresenceStartingGame();

            base.Activate();
        }

        public override void Deactivate()
        {
            _tween.Pause();
            _tweenManager.RemoveTween(_tween);

            base.Deactivate();
        }
    }
}
