/*
 * Runs the game one frame at a time through GameDriver and ErrorGame, feeding pad presses as
 * console lines. The first test checks that the first controller to press becomes the player's pad
 * and that a held button counts as one single press. The second checks that a message box answered
 * on the pad closes and reaches the game's callback.
 */
using System;
using Blocks.Input;
using Blocks.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Blocks.Tests
{
    public class InputTests
    {
        [Fact]
        public void ControllerOneBecomesThePlayersPadAndEachPressIsOneSinglePress()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.Game.Tick();
                // Before any press no pad is bound, shown as -1 cast to PlayerIndex.
                Assert.Equal((PlayerIndex)(-1), InputManager.Instance.PlayerIndex);

                // One press held for ten frames, then two short presses.
                ConsoleInput.Feed("X 10", "X", "X");
                int presses = 0;
                for (int i = 0; i < 30; i++)
                {
                    driver.Game.Tick();
                    // SinglePress is polled once per tick, so the ten-frame hold must add only one
                    // to the count of three.
                    if (InputManager.Instance.SinglePress(Buttons.X))
                        presses++;
                }
                Assert.Equal(PlayerIndex.One, InputManager.Instance.PlayerIndex);
                Assert.Equal(3, presses);
            }
        }

        [Fact]
        public void AMessageBoxAnsweredOnThePadReachesTheGamesCallback()
        {
            // Guide and Screen are static and shared by every game, so they are reset before
            // ErrorGame starts.
            Guide.Reset();
            Screen.Reset();
            Screen.Print = false;
            using (ErrorGame game = new ErrorGame(new InvalidOperationException("test fault")))
            {
                game.Tick();
                Assert.Contains("> 1. Return to Dashboard", Guide.PaneText);
                game.Tick();
                Assert.False(game.IsExiting);

                // A picks the focused "Return to Dashboard"; ErrorGame's callback exits.
                ConsoleInput.Feed("A");
                for (int i = 0; i < 3; i++)
                    game.Tick();
                Assert.False(Guide.IsVisible);
                Assert.True(game.IsExiting);
            }
            // The pane state is reset again so it does not reach the next test.
            Guide.Reset();
        }
    }
}
