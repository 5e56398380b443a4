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
    /// Extracts all pixels above a certain brightness.
    /// </summary>
    public class BloomExtract : PostProcess
    {
        private float _threshold;
        /// <summary>
        /// Gets and sets the extraction threshold.
        /// </summary>
        public float ExtractionThreshold 
        {
            get { return _threshold; }
            // Pushes the new threshold into the effect straight away; before Initialize has
            // supplied an effect it is only stored and applied later.
            set { _threshold = value; SetEffectParams(); }
        }


        /// <summary>
        /// Creates a new bloom extractor.
        /// </summary>
        /// <param name="name">Name of the PostProcess for lookup.</param>
        /// <param name="effectName">Name of the effect in the cache.</param>
        /// <param name="extractionThreshold">Threshold value for bloom extraction.</param>
        public BloomExtract(string name, string effectName, float extractionThreshold)
            : base(name, effectName)
        {
            _threshold = extractionThreshold;
            // The extract pass renders at a quarter of the render-target scale, so the bloom
            // buffers cost far less fill than the full scene.
            _renderTargetScale = 0.25f;
        }

        public override void Initialize(Effect effect)
        {
            // A null effect leaves the process uninitialized and its parameters are never written.
            if (effect == null) return;
            base.Initialize(effect);
            // Applies any threshold set before an effect existed, since the setter skipped the
            // upload while _effect was null.
            SetEffectParams();
        }

        private void SetEffectParams()
        {
            if (_effect != null)
            {
                // The effect must expose a parameter named "threshold"; a missing name fails here
                // rather than being ignored.
                _effect.Parameters["threshold"].SetValue(_threshold);
            }
        }
    }
}
