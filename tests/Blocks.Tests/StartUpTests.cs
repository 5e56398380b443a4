using Blocks.Assets;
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
                Assert.Equal(20, AssetManager.Instance.NumLevels);
                Assert.True(Blocks.LoadComplete);
                foreach (string entry in new[] { "PLAY", "OPTIONS", "CREDITS", "CLEAR DATA", "UNLOCK FULL VERSION", "EXIT" })
                    Assert.Contains(entry, Screen.Texts);
            }
        }
    }
}
