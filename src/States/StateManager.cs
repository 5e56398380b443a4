/*
 * Keeps one name-keyed set of game states and drives them each frame. Update runs the active
 * states, and the draw passes render the visible ones. A full-screen pixel overlay, with its alpha
 * set by two tweens, produces the fade-in and fade-out transitions. Initialize must run first,
 * since it creates the state dictionary and registers both tweens with TweenManager, and Pixel
 * must be set before any fade is drawn. Update copies the tween values into the overlay alphas
 * that Draw2D then uses.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Blocks.Utils;
using Blocks.Utils.Tweening;

namespace Blocks.States
{
    public class StateManager
    {
        #region Members
        /// <summary>
        /// These are the alpha bounds for the overlay: fading in tweens from opaque 255 down to 0,
        /// and fading out from 0 up to 255.
        /// </summary>
        private const float FADE_START = 255.0f;
        private const float FADE_END = 0.0f;

        private static readonly StateManager instance = new StateManager();

        private Dictionary<String, State> _states;

        private bool _fadingIn;
        private bool _fadingOut;

        private Texture2D _pixel;

        private TweenFloat _fadeInTween;
        private TweenFloat _fadeOutTween;

        private Color _currentFadeInColor;
        private Color _currentFadeOutColor;
        #endregion Members

        #region Accessors
        public bool FadingIn { get { return _fadingIn; } }
        public bool FadingOut { get { return _fadingOut; } }
        public Texture2D Pixel { set { _pixel = value; } }

        public static StateManager Instance
        {
            get { return instance; }
        }
        #endregion Accessors

        #region Construction and Initialization
        private StateManager()
        {
        }
        public void Initialize(float fadeDuration)
        {
            _states = new Dictionary<String, State>();

            // Both tweens share one duration and easing, so a fade-out and a fade-in take equal
            // time.
            _fadeInTween = new TweenFloat(FADE_START, FADE_END, fadeDuration, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
            _fadeOutTween = new TweenFloat(FADE_END, FADE_START, fadeDuration, 0.0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);

            TweenManager.Instance.AddTween(_fadeInTween);
            TweenManager.Instance.AddTween(_fadeOutTween);

            _currentFadeInColor = Color.White;
            _currentFadeOutColor = Color.White;
        }
        #endregion Construction and Initialization

        #region Update
        public void Update(GameTime gt)
        {
            // States run in dictionary enumeration order, which is not a documented ordering to
            // depend on.
            foreach (var state in _states.Values)
            {
                if (state.Active)
                    state.Update(gt);
            }

            // The tween value stays within 0 to 255, so it fits the byte cast, and it replaces
            // whatever alpha the color given to FadeIn or FadeOut had.
            _currentFadeInColor.A = (byte)_fadeInTween.Value;
            _currentFadeOutColor.A = (byte)_fadeOutTween.Value;
            // The flags are recomputed from the tweens every frame, so a finished fade stops
            // drawing its overlay.
            _fadingIn = _fadeInTween.State == TweenState.TWEENING;
            _fadingOut = _fadeOutTween.State == TweenState.TWEENING;
        }
        #endregion Update

        #region Draw
        public void PreDraw()
        {
            foreach (var state in _states.Values)
            {
                if (state.Visible)
                    state.PreDraw();
            }
        }
        public void Draw(bool drawPostProcess)
        {
            foreach (var state in _states.Values)
            {
                // Each visible state is drawn only in the pass whose flag matches its
                // AllowPostProcess, so it appears in exactly one of the true and false passes.
                if (state.Visible && drawPostProcess == state.AllowPostProcess)
                    state.Draw();
            }
        }
        public void Draw2D()
        {
            foreach (var state in _states.Values)
            {
                if (state.Visible)
                    state.Draw2D();
            }

            // The overlays are drawn after every state so that they cover the whole frame.
            if (_fadingIn)
                Blocks.SpriteBatch.Draw(_pixel, Blocks.ScreenRectangle, _currentFadeInColor);

            if (_fadingOut)
                Blocks.SpriteBatch.Draw(_pixel, Blocks.ScreenRectangle, _currentFadeOutColor);
        }
        #endregion Draw

        #region Asset Management
        public void GetAssets()
        {
            foreach (var state in _states.Values)
            {
                state.GetAssets();
            }
        }
        #endregion Asset Management

        #region List Managment
        public void AddState(State state, String name)
        {
            // Dictionary.Add throws ArgumentException if the name is already registered.
            _states.Add(name,state);
        }
        #endregion List Management

        #region Helper Functions
        public State GetState(String stateName)
        {
            // Unknown names yield null rather than throwing.
            if (_states.ContainsKey(stateName))
                return _states[stateName];
            return null;
        }
        #endregion Helper Functions

        #region Fading
        public void FadeIn(Color color)
        {
            _currentFadeInColor = color;
            _fadeInTween.Start();
            // The flag is set right away so the overlay draws even before the next Update
            // refreshes it from the tween.
            _fadingIn = true;
        }
        public void FadeOut(Color color)
        {
            _currentFadeOutColor = color;
            _fadeOutTween.Start();
            _fadingOut = true;
        }
        public void AddFadeInCallback(TransitionCallback callback)
        {
            _fadeInTween.AddCallback(callback);
        }
        public void AddFadeOutCallback(TransitionCallback callback)
        {
            _fadeOutTween.AddCallback(callback);
        }
        /// <summary>
        /// Removes the callbacks from both tweens at once.
        /// </summary>
        public void CancelFadeCallbacks()
        {
            _fadeInTween.ClearCallbacks();
            _fadeOutTween.ClearCallbacks();
        }
        #endregion Fading
    }
}
