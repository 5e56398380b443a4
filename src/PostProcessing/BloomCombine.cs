using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using Oops.Xna.Framework.Graphics;
using Oops.Xna.Framework.Physics;
using Oops.Xna.Framework.Renderer;


namespace Blocks.PostProcessing
{
    /// <summary>
    /// Combines the original scene and the blurred image containing the extracted bright regions.
    /// </summary>
    public class BloomCombine : PostProcess
    {
        private float _bloomAmount;
        private float _sceneAmount;
        private float _bloomSaturation;
        private float _sceneSaturation;

        /// <summary>
        /// Gets and sets the intensity of the blurred bright regions for blending.
        /// </summary>
        public float BloomAmount
        {
            get { return _bloomAmount; }
            set { _bloomAmount = value; SetEffectParams(); }
        }

        /// <summary>
        /// Gets and sets the intensity of the original scene for blending.
        /// </summary>
        public float SceneAmount
        {
            get { return _sceneAmount; }
            set { _sceneAmount = value; SetEffectParams(); }
        }

        /// <summary>
        /// Gets and sets the saturation of the blurred bright regions.
        /// </summary>
        public float BloomSaturation
        {
            get { return _bloomSaturation; }
            set { _bloomSaturation = value; SetEffectParams(); }
        }

        /// <summary>
        /// Gets and sets the saturation of the original scene.
        /// </summary>
        public float SceneSaturation
        {
            get { return _sceneSaturation; }
            set { _sceneSaturation = value; SetEffectParams(); }
        }


        /// <summary>
        /// Creates a new bloom combine process.
        /// </summary>
        /// <param name="name">Name of the PostProcess for lookup.</param>
        /// <param name="effectName">Name of the effect in the cache.</param>
        public BloomCombine(string name, string effectName, float bloomAmount, float sceneAmount, float bloomSat, float sceneSat)
            : base(name, effectName)
        {
            _bloomAmount = bloomAmount;
            _sceneAmount = sceneAmount;
            _bloomSaturation = bloomSat;
            _sceneSaturation = sceneSat;

            // This pass blends with the original scene, so it asks the post-process chain to keep
            // the scene render.
            _requiresOriginalRender = true;
        }


        public override void Initialize(Effect effect)
        {
            // A null effect leaves the process uninitialized and its parameters are never written.
            if (effect == null) return;
            base.Initialize(effect);
            // Sends the amounts and saturations passed to the constructor, which could not be
            // applied before an effect existed.
            SetEffectParams();
        }

        /// <summary>
        /// Runs every time any property changes. All four names must exist in the effect or the
        /// lookup fails.
        /// </summary>
        private void SetEffectParams()
        {
            // Values set before Initialize are only stored here and are applied when an effect is
            // supplied.
            if (_effect == null) return;

            _effect.Parameters["bloomAmount"].SetValue(_bloomAmount);
            _effect.Parameters["sceneAmount"].SetValue(_sceneAmount);

            _effect.Parameters["bloomSaturation"].SetValue(_bloomSaturation);
            _effect.Parameters["sceneSaturation"].SetValue(_sceneSaturation);
        }
    }
}
