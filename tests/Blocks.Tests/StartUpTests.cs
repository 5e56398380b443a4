/*
 * Each test drives a GameDriver through the logos and loading to the main menu inside a using
 * block, then inspects global state. The tests cover the loaded level count, the menu texts, the
 * render state left after post processing, the GaussianBlurX weights, and an atlas built without
 * any level manifest.
 */
using Blocks.Assets;
using Blocks.PostProcessing;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Blocks.Tests
{
    public class StartUpTests
    {
        [Fact]
        public void LogosAndLoadingLeadToTheMainMenu()
        {
            using (GameDriver driver = new GameDriver().ToMainMenu())
            {
                // The normal start-up load is expected to produce 20 levels.
                Assert.Equal(20, AssetManager.Instance.NumLevels);
                Assert.True(Blocks.LoadComplete);
                foreach (string entry in new[] { "PLAY", "OPTIONS", "CREDITS", "CLEAR DATA", "UNLOCK FULL VERSION", "EXIT" })
                    Assert.Contains(entry, Screen.Texts);

                // The bloom passes leave depth testing on for the next frame's scene.
                Assert.True(Blocks.PostProcessEnabled);
                Assert.True(Blocks.Device.RenderState.DepthBufferEnable);
                Assert.True(Blocks.Device.RenderState.DepthBufferWriteEnable);
            }
        }

        [Fact]
        public void ANewBlurAmountChangesTheBlurWeights()
        {
            using (GameDriver driver = new GameDriver().ToMainMenu())
            {
                GaussianBlur blur = (GaussianBlur)AssetManager.Instance.GetPostProcess("GaussianBlurX");
                // Only the first five weights are read, before and after the change.
                float[] before = blur.Effect.Parameters["weights"].GetValueSingleArray(5);
                blur.BlurAmount = 1;
                float[] after = blur.Effect.Parameters["weights"].GetValueSingleArray(5);
                // A narrower blur puts more weight on the centre tap.
                Assert.True(after[0] > before[0]);
                // The centre weight plus twice the weights at indices 1 and 3 must sum to 1 to
                // three decimals.
                Assert.Equal(1f, after[0] + 2 * after[1] + 2 * after[3], 3);
            }
        }

        [Fact]
        public void LoadingRunsWithoutALevelManifestAndAnAtlasKeepsEveryTexture()
        {
            using (GameDriver driver = new GameDriver().ToMainMenu())
            {
                AssetManager assets = AssetManager.Instance;
                // Re-initialising before queuing only atlas entries means Load runs without a
                // level manifest, so NumLevels is expected to be 0 afterwards.
                assets.Initialize();
                // 200 placeholder textures, 64 to a 4096-wide row, need four rows.
                for (int i = 0; i < 200; i++)
                    assets.AddAssetToLoad("Textures/Atlas/" + i, "Atlas", AssetType.TEXTURE_ATLAS);
                // Load is polled until it reports completion.
                while (!assets.Load())
                {
                }
                Assert.Equal(0, assets.NumLevels);
                Texture2D atlas = assets.GetTexture("Atlas");
                TextureAtlasInfo info = (TextureAtlasInfo)atlas.Tag;
                // Four rows of placeholder-sized textures give the atlas height.
                Assert.Equal(4 * Texture2D.PlaceholderSize, atlas.Height);
                // The last texture, index 199, falls in row 199 / 64 = 3 of 4, so its V offset is
                // about 3/4 = 0.75.
                Assert.InRange(info.GetUVOffset(info.TextureCount - 1).Y, 0.7f, 0.8f);
            }
        }
    }
}
