using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Blocks.Assets;

namespace Blocks.PostProcessing
{
    /// <summary>
    /// One-directional gaussian blur post process.
    /// </summary>
    public class GaussianBlur : PostProcess
    {
        /// <summary>
        /// Chooses both the axis the offsets run along and whether they are divided by viewport
        /// width or height.
        /// </summary>
        private BlurDirection _blurDirection;

        /// <summary>
        /// Use an odd number for blurSampleCount, 5 works well.
        /// Doesn't actually say anywhere that it has to bell an odd number.. but the effect seems a bit skewed when it is not odd (1, 3, 5, 7)
        /// </summary>
        private int _blurSampleCount;

        private float _blurAmount;

        private float[] _weights;
        private Vector2[] _offsets;


        public float BlurAmount
        {
            get
            {
                return _blurAmount;
            }

            set
            {
                _blurAmount = value;
                // The weights follow the amount, so an initialized pass is set up again from its
                // effect asset, which works them out and pushes them.
                if (_effect != null)
                    Initialize(AssetManager.Instance.GetEffect(_effectName));
            }
        }
 

        public GaussianBlur(string name, string effectName, BlurDirection blurDir, float blurAmount)
            : base(name, effectName)
        {
            _blurDirection = blurDir;
            _blurAmount = blurAmount;
            _blurSampleCount = 5;

            // The blur's render target is sized at a quarter of the screen scale, which widens the
            // blur for the same sample offsets.
            _renderTargetScale = 0.25f;
        }

        public override void Initialize(Effect effect)
        {
            if (effect == null) { return; }

            base.Initialize(effect);

            // Get the amount of blur samples passed in via the effect file =DD
            _blurSampleCount = effect.Parameters["offsets"].Elements.Count;

            // Create our arrays i guess? lol
            _weights = new float[_blurSampleCount];
            // The sample count comes from the shader's "offsets" array, so weights and offsets
            // always match its length. With 5 samples that is the centre tap plus two mirrored
            // pairs.
            _offsets = new Vector2[_blurSampleCount];

            // First value is just our normal values.. the original render has no weight changes
            // and does not change our offsets to blur at all so we just set these things to zero and..
            _weights[0] = CalculateGaussianValue(0);
            _offsets[0] = Vector2.Zero;

            // Running sum of every weight. Each pair adds its weight twice, once for each side.
            float total = _weights[0];


            float blurInc, tempo;
            // Each pair fills two slots after the centre, so with an even count the final weight
            // and offset stay zero and the taps are lopsided.
            for (int i = 0; i < (_blurSampleCount - 1) / 2; i++ )
            {
                // Calculated on an incrementating integer value (+1 each time)

                // This is used to set the weight of the blur sample
                blurInc = CalculateGaussianValue(i + 1);
                // Slap it on total..
                total += (blurInc * 2.0f);


                // Set our weights to the appropriate values, could just have taken the results
                // from blurInc up in the above call but this seemed cooler lol
                _weights[(i * 2) + 1] = blurInc;
                // Pair i fills slots 2i+1 and 2i+2 with the same weight, so the taps stay
                // symmetric around the centre.
                _weights[(i * 2) + 2] = blurInc;


                // Now setup our offsets, this is how much the ViewScale should be inc/dec by and placed
                // based on our Blur Direction.
                // We can take the center of the screen, times by the iteration we are on and +1 (no real reason
                // for using 1.5f other than I kind of liked it so it stayed).  Then that.. divide it the total
                // width or height (depends on immediate blur direction) to get how much we should inc/dec the 
                // Screen View Block
                tempo = ((i * 2) + 1.5f) /  (_blurDirection == BlurDirection.X ? 
                    Blocks.Device.Viewport.Width : 
                    Blocks.Device.Viewport.Height);


                // Finally, we set our Offsets accordingly to these calculations above
                _offsets[(i * 2) + 1] = (_blurDirection == BlurDirection.X ? Vector2.UnitX : Vector2.UnitY) * tempo;
                // The offset is measured in texture coordinates. On a 1280-wide horizontal pass,
                // i=0 gives 1.5/1280 and i=1 gives 3.5/1280, each placed on both sides.
                _offsets[(i * 2) + 2] = (_blurDirection == BlurDirection.X ? Vector2.UnitX : Vector2.UnitY) * -tempo;
            }

            // Now just ensure the sampling weights are normalised (from 0-1)
            for (int i = 0; i < _weights.Length; i++)
            {
                // After dividing by the total the weights sum to 1, so the blurred image keeps the
                // brightness of its source.
                _weights[i] /= total;
            }

            // Rip in the values to our Effect shader file
            SetEffectParams();
        }

        /// <summary>
        /// Called whenever the values change!
        /// </summary>
        private void SetEffectParams()
        {
            if (_effect == null) { return; }

            _effect.Parameters["weights"].SetValue(_weights);
            _effect.Parameters["offsets"].SetValue(_offsets);
        }

        private float CalculateGaussianValue(float number)
        {
            //equation for a one-dimensional gaussian curve, where sigma is _blurAmount
            float coefficient = 1.0f / (float)Math.Sqrt(2 * Math.PI * _blurAmount);
            // The exponent treats _blurAmount as sigma, but the coefficient takes the root of 2π
            // times it rather than times its square. Normalisation later cancels the coefficient
            // anyway.
            float exponent = (float)Math.Exp(-((number * number) / (2 * _blurAmount * _blurAmount)));
            return coefficient * exponent;
        }
    }
}
