/*
 * Shows a looping loading animation on a black screen while the asset manager loads one step per
 * frame, then moves on to the menu. Activate fades in from black and sets up physics once, paused.
 * Loading begins only after the fade-in ends. When Load reports completion, LoadingComplete builds
 * sound assets, the game level and state assets, and sets a global done flag. The next Update
 * builds the level-select menu and fades out to white, with callbacks that hide this state and
 * show the menu and game states.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.States
{
    public class LoadState : State
    {
        // Total time for each frame of loading animation
        private const float LOADING_ANIMATION_TIME_PER_FRAME = .75f;

        private Texture2D _pixel;
        private Texture2D[] _textures;

        private int _textureIndex;

        private float _time;

        /// <summary>
        /// Set once by LoadingComplete; it starts the fade-out in Update.
        /// </summary>
        private bool _loadingComplete;
        private bool _loadOnceStuff;
        /// <summary>
        /// Makes sure the menu is built and the fade-out callbacks are queued only once, even
        /// though Update keeps running during the fade.
        /// </summary>
        private bool _fadingOut;

        public LoadState(Texture2D[] textures)
        {
            _textures = textures;

            _textureIndex = 0;
            _time = 0;

            _loadingComplete = false;
            _loadOnceStuff = false;
            _fadingOut = false;

            _pixel = Assets.AssetManager.Instance.GetTexture("Pixel");
        }

        public override void Update(GameTime gt)
        {
            _time += (float)gt.ElapsedGameTime.TotalSeconds;

            // Subtracting the frame time keeps the remainder, e.g. 0.8 s elapsed advances one
            // frame and carries 0.05 s; at most one frame advances per Update.
            if (_time >= LOADING_ANIMATION_TIME_PER_FRAME)
            {
                _time -= LOADING_ANIMATION_TIME_PER_FRAME;

                _textureIndex++;

                if (_textureIndex >= _textures.Length)
                    _textureIndex = 0;
            }

            // Loading waits until the fade-in started in Activate has finished.
            if (!StateManager.Instance.FadingIn)
            {
                // Called on every Update until it returns true; LoadingComplete guards itself
                // against repeated calls.
                if (Assets.AssetManager.Instance.Load())
                {
                    LoadingComplete();
                }
            }

            if (!_fadingOut && _loadingComplete)
            {
                (StateManager.Instance.GetState("LevelSelect") as LevelSelectState).CreateMenu();

                _fadingOut = true;

                FadeOut(Color.White);
                AddFadeOutCallback(Deactivate);
                AddFadeOutCallback(Hide);
                AddFadeOutCallback(StateManager.Instance.GetState("Menu").Activate);
                AddFadeOutCallback(StateManager.Instance.GetState("Menu").Show);
                AddFadeOutCallback(StateManager.Instance.GetState("Game").Show);
            }
        }

        public override void Draw2D()
        {
            Blocks.SpriteBatch.Draw(_pixel, Blocks.ScreenRectangle, Color.Black);

            // Origin will be in the middle of the texture.  we are working with two textures here,
            // but the center should be about the same between them.
            Vector2 origin = new Vector2(_textures[0].Width / 2f, _textures[0].Height / 2f);
            // Drawn at the screen centre, scaled by ResolutionScale around the origin computed
            // above.
            Vector2 position = Blocks.ScreenCenter;

            Blocks.SpriteBatch.Draw(_textures[_textureIndex], position, null, Color.White, 0, origin, Blocks.ResolutionScale, SpriteEffects.None, 1);
        }

        private void LoadingComplete()
        {
            // Makes completion run once even if Load returns true on later frames.
            if (_loadingComplete)
                return;

            Sound.SoundManager.Instance.GetAssets();

            GameState state = (GameState)StateManager.Instance.GetState("Game");
            state.CreateLevel();

            StateManager.Instance.GetAssets();

            _loadingComplete = true;

            Blocks.LoadComplete = true;
        }

        private void LoadOnce()
        {
            if (_loadOnceStuff)
                return;

            // Setup physics
            Physics.BlocksPhysics.Instance.Initialize(Physics.PhysicsFramework.JIGLIBX, new Vector3(0, PhysicsSettings.GRAVITY, 0));
            Physics.BlocksPhysics.Instance.Paused = true;

            _loadOnceStuff = true;
        }

        public override void Activate()
        {
            FadeIn(Color.Black);

            // LoadOnce also checks this flag, so physics is initialized on the first activation
            // only.
            if (!_loadOnceStuff)
                LoadOnce();

            Utils.Utilities.SetPresenceStartingGame();

            base.Activate();
        }

        public override void Deactivate()
        {
            // Clears the asset manager's pending load list when leaving this state.
            Assets.AssetManager.Instance.ClearAssetsToLoad();

            base.Deactivate();
        }
    }
}
