/*
 * Runs one full-screen post-processing pass. Initialize clones the given effect and creates a
 * render target sized from the screen rectangle times _renderTargetScale. Draw renders a texture
 * through the first pass of the effect's current technique, stretched over a rectangle of that
 * size. Draw does nothing until Initialize has received a non-null effect, or while Enabled is
 * false. The two-texture overload binds an extra texture to sampler slot 1 before drawing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Blocks.PostProcessing
{
    public class PostProcess
    {
        protected string _name;
        protected Effect _effect;
        protected string _effectName;
        protected bool _enabled;
        protected bool _requiresOriginalRender;
        protected RenderTarget2D _rt;
        /// <summary>
        /// Both render target dimensions are the screen size times this factor, truncated: a
        /// 1280x720 screen at 0.5 gives 640x360.
        /// </summary>
        protected float _renderTargetScale = 1.0f;
        protected Rectangle _renderTargetRect;

        public string Name
        {
            get { return _name; }
        }
        public Effect Effect
        {
            get { return _effect; }
        }
        public string EffectName
        {
            get { return _effectName; }
        }
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        public RenderTarget2D RenderTarget
        {
            get { return _rt; }
        }
        public bool RequiresOriginalRender
        {
            get { return _requiresOriginalRender; }
            set { _requiresOriginalRender = value; }
        }

        public PostProcess(string name, string effectName)
        {
            _name = name;
            _effectName = effectName;
            _effect = null;
            _enabled = true;
        }

        /// <summary>
        /// A null effect leaves the pass inert, and Draw skips it. The effect is cloned so per-pass
        /// parameters are not shared. A previous clone and render target are released on
        /// reinitialisation.
        /// </summary>
        public virtual void Initialize(Effect effect)
        {
            if (effect == null)
                return;

            if (_effect != null)
                _effect.Dispose();

            _effect = effect.Clone(Blocks.Device);

            if (_rt != null)
                _rt.Dispose();
            _rt = new RenderTarget2D(Blocks.Device, (int)(Blocks.ScreenRectangle.Width * _renderTargetScale), (int)(Blocks.ScreenRectangle.Height * _renderTargetScale), 1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
            _renderTargetRect = new Rectangle(0, 0, _rt.Width, _rt.Height);
        }

        public virtual void Draw(Texture2D texture)
        {
            if (!_enabled || _effect == null)
                return;

            // SaveState makes SpriteBatch restore the device states it changes when End is called,
            // so later passes are not left with its settings.
            Blocks.SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            _effect.Begin();
            _effect.CurrentTechnique.Passes[0].Begin();

            Blocks.SpriteBatch.Draw(texture, _renderTargetRect, Color.White);

            // In Deferred mode SpriteBatch only submits the queued sprite at End, so End must come
            // while the effect pass is still begun for the draw to go through the shader.
            Blocks.SpriteBatch.End();
            _effect.CurrentTechnique.Passes[0].End();
            _effect.End();
        }

        public virtual void Draw(Texture2D texture, Texture2D originalRender)
        {
            // SpriteBatch fills slot 0 with the drawn texture, so the original render goes into
            // slot 1 for the shader to sample alongside it.
            Blocks.Device.Textures[1] = originalRender;
            Draw(texture);
        }
    }

}
