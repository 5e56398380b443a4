/*
 * Plays each menu job through GameDriver with console lines and checks the result on Screen,
 * Guide, the save folder and the game's static settings. Most tests start at the main menu through
 * ToMainMenu. Tests that need saved files write them with WriteSave before the menu is reached, so
 * the game finds them when PLAY or Options is chosen. MenuReady is the shared wait for the menu to
 * be back and settled after a fade. The last test copies the game content, breaks its level list
 * so a load fails, catches the exception as the driver is disposed, and then runs ErrorGame with
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Blocks.States;
using Blocks.Utils;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Blocks.Tests
{
    /// <summary>The menu jobs (start-up, main menu, options, credits, clear data, exit, sign-out and
    /// storage, trial purchase entry, error screen), each played with console lines.</summary>
    public class MenuJobsTests
    {
        /// <summary>
        /// This is the wait condition for returning to the menu: both the Menu state being active
        /// and GameDriver reporting the screen settled must hold.
        /// </summary>
        static bool MenuReady()
        {
            return GameDriver.State("Menu").Active && GameDriver.Settled;
        }

        static void WriteSave(GameDriver driver, string file, byte[] bytes)
        {
            // The Blocks folder under SaveRoot is created first, since File.WriteAllBytes does not
            // create folders, and SavePath names files inside it.
            Directory.CreateDirectory(Path.Combine(driver.SaveRoot, "Blocks"));
            File.WriteAllBytes(driver.SavePath(file), bytes);
        }

        // user.bin records: float UID, float best time, byte perfection.
        static byte[] Records(params int[] uids)
        {
            // Every record gets the same 5 s time and a perfection byte of 0, in the order given.
            // Four UIDs therefore make 36 bytes.
            var bytes = new List<byte>();
            foreach (int uid in uids)
            {
                bytes.AddRange(BitConverter.GetBytes((float)uid));
                bytes.AddRange(BitConverter.GetBytes(5f));
                bytes.Add(0);
            }
            return bytes.ToArray();
        }

        [Fact]
        public void LogosEndByThemselvesAndLoadingReachesTheMenu()
        {
            using (GameDriver driver = new GameDriver())
            {
                // The first tick already draws the first logo.
                driver.Game.Tick();
                Assert.Contains("Textures/GUI/melrotomedia", Screen.Textures);
                // Splash follows on its own within 600 frames, and 40 frames later the intro image
                // is drawn. Load comes next, and the menu is given up to 1500 frames to settle.
                Assert.True(driver.Until(() => GameDriver.State("Splash").Active, 600));
                driver.Frames(40);
                Assert.Contains("Textures/GUI/BlocksIntro", Screen.Textures);
                Assert.True(driver.Until(() => GameDriver.State("Load").Active, 600));
                Assert.True(driver.Until(MenuReady, 1500));
                // With the default trial mode, the menu lists exactly these six entries in this
                // order.
                Assert.Equal(new[] { "PLAY", "OPTIONS", "CREDITS", "CLEAR DATA", "UNLOCK FULL VERSION", "EXIT" }, Screen.Texts);
            }
        }

        [Fact]
        public void PlaySignsInThenTakesTheStorageDeviceBeforeLevelSelect()
        {
            using (GameDriver driver = new GameDriver().ToMainMenu())
            {
                // Six entries in trial: six steps down wrap back to PLAY.
                driver.Input("DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                // The first A only signs a gamer in: no storage device is picked, the menu stays
                // and no pane is open.
                Assert.Single(Gamer.SignedInGamers);
                Assert.Null(Blocks.StorageDevice);
                Assert.True(GameDriver.State("Menu").Active);
                Assert.False(Guide.IsVisible);

                // The second A picks the storage device, and then level select, with level 1's
                // info, must show within 300 frames.
                driver.Input("A");
                Assert.NotNull(Blocks.StorageDevice);
                Assert.True(driver.Until(() => GameDriver.State("LevelSelect").Active && Screen.Contains("1: First Flight"), 300));
                Assert.False(GameDriver.State("Menu").Visible);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExitIsOneStepUpFromPlayAndEndsTheGame(bool fullVersion)
        {
            using (GameDriver driver = new GameDriver())
            {
                // The mode is set before the menu is reached, and the assertion after it checks
                // whether the unlock entry was built.
                Guide.SimulateFullVersion(fullVersion);
                driver.ToMainMenu();
                Assert.Equal(!fullVersion, Screen.Texts.Contains("UNLOCK FULL VERSION"));

                // Up from PLAY wraps to EXIT, the last entry in both modes, and A on it must make
                // the game exit within ten frames.
                driver.Input("DPadUp", "A");
                Assert.True(driver.Until(() => driver.Game.IsExiting, 10));
            }
        }

        [Fact]
        public void OptionsToggleAtOnceAndAreSavedAndReadBack()
        {
            using (GameDriver driver = new GameDriver())
            {
                // options.bin of an earlier session: ghost, bloom, music, sfx, reverse.
                WriteSave(driver, "options.bin", new byte[] { 0, 1, 0, 1, 1 });
                driver.ToMainMenu();
                // Down to OPTIONS: the first A signs in and the second opens Options.
                driver.Input("DPadDown", "A", "A");
                Assert.True(GameDriver.State("Option").Active);
                Assert.Contains("Textures/Options/ghost", Screen.Textures);
                // Each byte becomes one setting: 0 or 1 turns into false or true, or into volume 0
                // or 1. Bloom is read into PostProcessEnabled and reverse into InvertControls.
                Assert.False(Blocks.GhostBlock);
                Assert.True(Blocks.PostProcessEnabled);
                Assert.Equal(0f, Blocks.MusicVolume);
                Assert.Equal(1f, Blocks.SoundVolume);
                Assert.True(Blocks.InvertControls);

                // The cursor opens on ghost, and each A toggles the setting under it at once.
                driver.Input("A");
                Assert.True(Blocks.GhostBlock);
                // From reverse, down reaches bloom, right moves from bloom to sfx, and up moves
                // from sfx to music.
                driver.Input("DPadDown", "A");
                Assert.False(Blocks.InvertControls);
                driver.Input("DPadDown", "A");
                Assert.False(Blocks.PostProcessEnabled);
                driver.Input("DPadRight", "A");
                Assert.Equal(0f, Blocks.SoundVolume);
                driver.Input("DPadUp", "A");
                Assert.Equal(1f, Blocks.MusicVolume);

                // B closes Options and writes options.bin. Every byte is now the opposite of what
                // was read.
                driver.Input("B");
                Assert.False(GameDriver.State("Option").Visible);
                Assert.True(GameDriver.State("Menu").Active);
                Assert.Equal(new byte[] { 1, 0, 1, 0, 0 }, File.ReadAllBytes(driver.SavePath("options.bin")));

                // With options.bin held by another program, Options still opens and closes.
                using (File.Open(driver.SavePath("options.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // Because the file is opened with FileShare.None, the game cannot write it.
                    // Options must still open and close, and the bytes on disk must stay as
                    // before.
                    driver.Input("A");
                    Assert.True(GameDriver.State("Option").Active);
                    driver.Input("B");
                    Assert.True(GameDriver.State("Menu").Active);
                }
                Assert.Equal(new byte[] { 1, 0, 1, 0, 0 }, File.ReadAllBytes(driver.SavePath("options.bin")));
            }
        }

        [Fact]
        public void CreditsShowSevenScreensThenLogosThenTheMenuAndLeaveEarlyOnB()
        {
            // These are the seven credit headings in the order shown, and the logos screen must
            // follow them.
            string[] headings = { "Game Design", "Engine Programming", "Level Design", "Editor Programming", "User Interface", "Art", "Music" };
            using (GameDriver driver = new GameDriver().ToMainMenu())
            {
                driver.Input("DPadDown", "DPadDown", "A");
                State credits = GameDriver.State("Credits");
                Assert.True(credits.Active);

                var seen = new List<string>();
                Assert.True(driver.Until(() =>
                {
                    // On each frame the shown screen is noted: logos when its texture is drawn,
                    // otherwise the first heading found in the drawn texts. A screen is added only
                    // when it differs from the last one noted, so a screen held for many frames
                    // counts once.
                    string shown = Screen.Textures.Contains("Textures/GUI/logos") ? "logos" : headings.FirstOrDefault(Screen.Texts.Contains);
                    if (shown != null && (seen.Count == 0 || seen[seen.Count - 1] != shown))
                        seen.Add(shown);
                    // The credits must return to the menu on their own within 5000 frames.
                    return GameDriver.State("Menu").Active;
                }, 5000));
                // Every screen must appear once and in order, with none skipped.
                Assert.Equal(headings.Concat(new[] { "logos" }), seen);
                Assert.False(credits.Visible);

                // Again, leaving with B once the first screen has faded in.
                driver.Input("A");
                // The cursor still sits on CREDITS, so A opens them again. The 130 frames let the
                // first screen fade in before B.
                Assert.True(credits.Active);
                driver.Frames(130);
                Assert.Contains("Game Design", Screen.Texts);
                driver.Input("B");
                Assert.True(driver.Until(() => GameDriver.State("Menu").Active && !credits.Visible, 120));
            }
        }

        [Fact]
        public void ClearDataNeedsBothTriggersAndDeletesProgressAndReplays()
        {
            using (GameDriver driver = new GameDriver())
            {
                // Full version, so picking the storage device keeps the saved data.
                Guide.SimulateFullVersion(true);
                // The progress and two replays are written before the menu is reached, so PLAY
                // reads them.
                WriteSave(driver, "user.bin", Records(106, 107, 108, 109));
                WriteSave(driver, "101.replay", new byte[4]);
                WriteSave(driver, "120.replay", new byte[4]);
                driver.ToMainMenu();

                // PLAY loads user.bin: four records in the second row open the third row.
                driver.Input("A", "A");
                Assert.True(driver.Until(() => GameDriver.State("LevelSelect").Active, 300));
                // Index 10 is the first level of the third row, unlocked by the loaded records.
                Assert.True(UserData.Instance.IsLevelUnlocked(10));
                driver.Input("Back");
                Assert.True(driver.Until(MenuReady, 300));

                // Three steps down from PLAY reach CLEAR DATA.
                driver.Input("DPadDown", "DPadDown", "DPadDown", "A");
                Assert.True(GameDriver.State("ClearData").Active);
                Assert.Contains("Textures/GUI/ClearDataAsk", Screen.Textures);
                // A alone, or either trigger held with A, clears nothing, so user.bin is still
                // there.
                driver.Input("A", "LeftTrigger A", "RightTrigger A");
                Assert.True(File.Exists(driver.SavePath("user.bin")));

                // Only both triggers held together with A delete user.bin and every replay, and
                // reset the unlocked rows in memory.
                driver.Input("LeftTrigger RightTrigger A");
                Assert.False(File.Exists(driver.SavePath("user.bin")));
                Assert.False(File.Exists(driver.SavePath("101.replay")));
                Assert.False(File.Exists(driver.SavePath("120.replay")));
                Assert.False(UserData.Instance.IsLevelUnlocked(10));
                Assert.Contains("Textures/GUI/ClearDataDone", Screen.Textures);

                // B closes the screen and returns to the menu.
                driver.Input("B");
                Assert.False(GameDriver.State("ClearData").Visible);
                Assert.True(GameDriver.State("Menu").Active);
            }
        }

        [Fact]
        public void SignOutAndStorageRemovalGoBackToTheMainMenu()
        {
            using (GameDriver driver = new GameDriver().ToMainMenu())
            {
                // Level select: the sign-out fades back to the menu.
                driver.Input("A", "A");
                // SignOut drops the storage device at once, and the fade back to the menu follows.
                Assert.True(driver.Until(() => GameDriver.State("LevelSelect").Active, 300));
                driver.Input("SignOut");
                Assert.Null(Blocks.StorageDevice);
                Assert.True(driver.Until(MenuReady, 300));
                Assert.False(GameDriver.State("LevelSelect").Visible);

                // Options: closed at once.
                driver.Input("DPadDown", "A", "A");
                Assert.True(GameDriver.State("Option").Active);
                // From Options the sign-out closes the screen in the same step, with no fade to
                // wait for.
                driver.Input("SignOut");
                Assert.Null(Blocks.StorageDevice);
                Assert.False(GameDriver.State("Option").Visible);
                Assert.True(GameDriver.State("Menu").Active);
                // The menu's pending sign-in check (from the first A) now finds no profile.
                driver.Frames(1);
                Assert.Contains("You have not selected a profile", Guide.PaneText);
                // A closes the profile pane.
                driver.Input("A");

                // Clear data: removing the device warns and closes the screen.
                driver.Input("DPadDown", "DPadDown", "A", "A");
                // Two steps down from OPTIONS reach CLEAR DATA: the first A signs in again and the
                // second opens it.
                Assert.True(GameDriver.State("ClearData").Active);
                // RemoveStorage shows the warning, clears the device and closes Clear data, all in
                // one step.
                driver.Input("RemoveStorage");
                Assert.Contains("The storage device has been removed", Guide.PaneText);
                Assert.Null(Blocks.StorageDevice);
                Assert.False(GameDriver.State("ClearData").Visible);
                Assert.True(GameDriver.State("Menu").Active);
                // A dismisses the warning, leaving no pane open.
                driver.Input("A");
                Assert.False(Guide.IsVisible);
            }
        }

        [Fact]
        public void UnlockFullVersionOpensAMarketplaceThatBuysNothing()
        {
            using (GameDriver driver = new GameDriver().ToMainMenu())
            {
                // A signs in first. Two steps up from PLAY wrap past EXIT to UNLOCK FULL VERSION,
                // and A there opens the Marketplace pane.
                driver.Input("A", "DPadUp", "DPadUp", "A");
                Assert.Contains("Marketplace", Guide.PaneText);
                // Closing the pane buys nothing: the game stays in trial and the unlock entry
                // remains.
                driver.Input("A");
                Assert.False(Guide.IsVisible);
                Assert.True(Guide.IsTrialMode);
                Assert.Contains("UNLOCK FULL VERSION", Screen.Texts);

                // A profile that may not buy gets the game's own message instead.
                Gamer.SignedInGamers.First().Privileges.AllowPurchaseContent = false;
                // With AllowPurchaseContent off, the same entry shows the game's own pane instead,
                // which B closes with the game still in trial.
                driver.Input("A");
                Assert.Contains("Unable to Purchase", Guide.PaneText);
                driver.Input("B");
                Assert.False(Guide.IsVisible);
                Assert.True(Guide.IsTrialMode);
            }
        }

        [Fact]
        public void AStoragePickInTrialClearsSavedData()
        {
            using (GameDriver driver = new GameDriver())
            {
                // Progress and a replay exist before PLAY, and the game stays in the default trial
                // mode.
                WriteSave(driver, "user.bin", Records(106, 107, 108, 109));
                WriteSave(driver, "101.replay", new byte[4]);
                driver.ToMainMenu();
                driver.Input("A", "A");
                // Picking storage in trial deletes both files and leaves row three locked.
                Assert.True(driver.Until(() => GameDriver.State("LevelSelect").Active, 300));
                Assert.False(File.Exists(driver.SavePath("user.bin")));
                Assert.False(File.Exists(driver.SavePath("101.replay")));
                Assert.False(UserData.Instance.IsLevelUnlocked(10));
            }
        }

        [Fact]
        public void AnExceptionInTheGameOpensTheErrorScreen()
        {
            // A copy of the content whose level list names a file that is missing.
            string content = Path.Combine(Path.GetTempPath(), "blocks-content-" + Guid.NewGuid().ToString("N"));
            // Every file under the built Content folder is copied with its relative path kept,
            // into a temp folder named with a fresh GUID.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(content, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Content"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Only the copy's levels.txt changes, and the built content is left untouched.
            File.AppendAllText(Path.Combine(content, "Levels", "levels.txt"), "Level99.xml\n");
            try
            {
                // As Program.Main does: the failed game is disposed, then ErrorGame runs.
                Exception error = null;
                try
                {
                    using (GameDriver driver = new GameDriver())
                    {
                        // RootDirectory points at the copy before the first frame, so every
                        // content load reads the copy.
                        driver.Game.Content.RootDirectory = content;
                        // The inputs and 600 frames give the game time to reach the failing load.
                        // The exception leaves the using block, which disposes the driver, and is
                        // then caught below.
                        driver.Input("A", "60", "A");
                        driver.Frames(600);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                // IsType requires exactly a ContentLoadException, not a type derived from it.
                Assert.IsType<Microsoft.Xna.Framework.Content.ContentLoadException>(error);

                using (ErrorGame game = new ErrorGame(error))
                {
                    // The first tick opens the Error! pane. DPadDown and A then pick its second
                    // choice, after which the screen shows the exit hint and the missing level's
                    // name.
                    game.Tick();
                    Assert.Contains("Error!", Guide.PaneText);
                    ConsoleInput.Feed("DPadDown", "A");
                    for (int i = 0; i < 6; i++)
                        game.Tick();
                    Assert.True(Screen.Contains("Press BACK on Controller 1 to exit"));
                    Assert.True(Screen.Contains("Levels/Level99"));
                    // The error screen does not exit on its own, only after Back.
                    Assert.False(game.IsExiting);

                    ConsoleInput.Feed("Back");
                    game.Tick();
                    Assert.True(game.IsExiting);
                }
            }
            finally
            {
                // The finally resets the static Guide and deletes the temp copy even when an
                // assertion fails.
                Guide.Reset();
                Directory.Delete(content, true);
            }
        }
    }
}
