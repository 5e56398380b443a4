/*
 * Shows a splash texture scaled by a tween, and four seconds after starting, or as soon as a skip
 * input arrives, fades to black and hands over to the state registered as Load. Activate starts
 * and registers the tween and fades in, while Deactivate pauses and unregisters it. The fade-out
 * callbacks run Deactivate, Hide, then Load's Activate and Show.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Blocks.Input;
using Blocks.Utils;
using Blocks.Utils.Tweening;
#endregion

namespace Blocks.States
{
  class SplashState : State
  {
    #region Instance Variables
    private InputManager _inputManager = InputManager.Instance;
    #endregion

    #region Instance Variables
    private Texture2D _splashTexture;
    private const float ANIMATION_TIME = 6.0f;
    private const float FADE_START_TIME = 4.0f;
    private const float LOGO_START_SCALE = 0.7f;
    private const float LOGO_END_SCALE = 0.85f;
    private Vector2 _splashCenter;
    private float _currentTime;
    private TweenManager _tweenManager = TweenManager.Instance;
    private TweenFloat _tween;
    #endregion
    /// <summary>
    /// Guards the handover so the fade and its callbacks are queued once.
    /// </summary>
    private bool _fading = false;

    public SplashState(Texture2D texture)
    {
      _splashTexture = texture;
      _splashCenter = new Vector2(_splashTexture.Width / 2f, _splashTexture.Height / 2f);
      _currentTime = 0.0f;
      // Set up to run linearly from 0.7 to 0.85 over six seconds, while the fade begins at four.
      _tween = new TweenFloat(LOGO_START_SCALE, LOGO_END_SCALE, ANIMATION_TIME, 0.0f, false, TweenType.LINEAR, EaseType.NONE);
    }

    public override void Update(GameTime gt)
    {
      _currentTime += (float) gt.ElapsedGameTime.TotalSeconds;

      // Input is read before the time check, so a skip press moves the clock to the fade time and
      // the fade is queued in this same Update.
      ProcessInput();

      if (!_fading && _currentTime >= FADE_START_TIME)
      {
        FadeOut(Color.Black);
        AddFadeOutCallback(Deactivate);
        AddFadeOutCallback(Hide);
        AddFadeOutCallback(StateManager.Instance.GetState("Load").Activate);
        AddFadeOutCallback(StateManager.Instance.GetState("Load").Show);
        _fading = true;
      }
    }

    private void ProcessInput()
    {
      if (!_fading)
      {
        if (_inputManager.SinglePress(Keys.Enter) || _inputManager.SinglePress(Keys.Escape) || _inputManager.SinglePress(Keys.Space) || _inputManager.SinglePress(MouseButtons.LEFT) ||
            _inputManager.SinglePress(Buttons.A) || _inputManager.SinglePress(Buttons.Start))
        {
          _currentTime = FADE_START_TIME;
        }
      }
    }

    public override void Draw2D()
    {
      // The texture's centre is the origin, so it stays centred on the screen while scaled; for
      // example, a tween value of 0.8 at resolution scale 1.5 draws it at 1.2 times its size.
      Blocks.SpriteBatch.Draw(_splashTexture, Blocks.ScreenCenter, null, Color.White, 0.0f, _splashCenter, _tween.Value * Blocks.ResolutionScale, SpriteEffects.None, 0.0f);
    }

    public override void Activate()
    {
      _tween.Start();
      _tweenManager.AddTween(_tween);
      FadeIn(Color.Black);
      Utilities.SetPresenceStartingGame();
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
