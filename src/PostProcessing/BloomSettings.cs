using Blocks.Assets;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Blocks.PostProcessing
{
  /// <summary>
  /// Used to set bloom shader parameters, passed to the Bloom shaders.
  /// Contains values which control many levels of the post-processing.
  /// </summary>
  public class BloomSettings
  {
    /// <summary>
    /// Brightness threshold for bloom.
    /// Lower values give a more intense bloom.
    /// </summary>
    public float ExtractionThreshold;

    /// <summary>
    /// i.e. how blurry that bloom ought to be
    /// </summary>
    public float BlurAmount;

    /// <summary>
    /// How much the bloom should affect the scene?
    /// </summary>
    public float BloomCombineAmount;

    /// <summary>
    /// How Much of the scene should we include into the final scene?
    /// </summary>
    public float SceneCombineAmount;

    /// <summary>
    /// How much ought the bloom to be saturated?
    /// </summary>
    public float BloomSaturation;

    /// <summary>
    /// How much ought the scene to be saturated?
    /// </summary>
    public float SceneSaturation;

    /// <summary>
    /// Default constructor for BloomSettings.
    /// </summary>
    public BloomSettings()
    {
      // Default: pixels above half brightness feed the bloom, blur amount 5, and bloom and scene
      // mixed at full strength and saturation.
      ExtractionThreshold = 0.50f;

      BlurAmount = 5;

      BloomCombineAmount = 1;

      SceneCombineAmount = 1;

      BloomSaturation = 1;

      SceneSaturation = 1;
    }

    /// <summary>
    /// Full constructor for BloomSettings to be used to create a complex BloomSettings immediately
    /// </summary>
    public BloomSettings(float extractionThreshold, float blurAmount, float bloomCombine, float sceneCombine, float bloomSaturation, float sceneSaturation)
    {
      ExtractionThreshold = extractionThreshold;

      BlurAmount = blurAmount;

      BloomCombineAmount = bloomCombine;

      SceneCombineAmount = sceneCombine;

      BloomSaturation = bloomSaturation;

      SceneSaturation = sceneSaturation;
    }

    /// <summary>
    /// Function to actually apply the settings to the post-processing classes without setting them manually.
    /// </summary>
    public void ApplySettings()
    {
      BloomExtract bright = AssetManager.Instance.GetPostProcess("BloomExtract") as BloomExtract;
      if (bright != null)
        bright.ExtractionThreshold = ExtractionThreshold;

      GaussianBlur blurX = AssetManager.Instance.GetPostProcess("GaussianBlurX") as GaussianBlur;
      GaussianBlur blurY = AssetManager.Instance.GetPostProcess("GaussianBlurY") as GaussianBlur;

      // The same amount goes to both passes so the blur stays even horizontally and vertically.
      if (blurX != null)
        blurX.BlurAmount = BlurAmount;
      if (blurY != null)
        blurY.BlurAmount = BlurAmount;

      BloomCombine combine = AssetManager.Instance.GetPostProcess("BloomCombine") as BloomCombine;
      if (combine != null)
      {
        combine.BloomAmount = BloomCombineAmount;
        combine.SceneAmount = SceneCombineAmount;
        combine.BloomSaturation = BloomSaturation;
        combine.SceneSaturation = SceneSaturation;
      }
    }
  }
}
