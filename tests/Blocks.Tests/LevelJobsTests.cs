using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Blocks.Assets;
using Blocks.Entities;
using Blocks.Levels;
using Blocks.States;
using Blocks.Utils;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Blocks.Tests
{
    /// <summary>Steps of a player's way through level select and the levels, shared by the level tests.</summary>
    static class LevelPlay
    {
        public static bool Settled => GameDriver.Settled;
        public static bool Active(string state) => GameDriver.State(state).Active;
        public static bool Drawn(string item) => Screen.Drawn.Contains(item);

        /// <summary>Seconds as the game writes them, MM:SS:CC.</summary>
        public static string Clock(float seconds) => Utilities.SecondsToString(new StringBuilder("00:00:00"), seconds).ToString();

        /// <summary>The level that the Game state plays (GameState is internal to the game).</summary>
        public static Level Level
        {
            get
            {
                State game = GameDriver.State("Game");
                return (Level)game.GetType().GetProperty("CurrentLevel").GetValue(game);
            }
        }

        /// <summary>PLAY from the main menu: the first A signs in, the second picks storage and fades to level select.</summary>
        public static void ToLevelSelect(GameDriver d)
        {
            d.Input("A", "A");
            Assert.True(d.Until(() => Active("LevelSelect") && Settled));
        }

        /// <summary>The level that the level-select info panel shows (1-based), read from its "N: Title" line.</summary>
        public static int Selected => Screen.Texts.Select(t => t.Split(':')[0]).Where(n => n.Length > 0 && n.All(char.IsDigit)).Select(int.Parse).First();

        /// <summary>Moves the level-select cursor with the DPad to the given level (1-based).</summary>
        public static void Select(GameDriver d, int level)
        {
            int from = Selected - 1, to = level - 1;
            for (int i = from / 5; i < to / 5; i++)
                d.Input("DPadDown");
            for (int i = to / 5; i < from / 5; i++)
                d.Input("DPadUp");
            for (int i = 0; i < (to % 5 - from % 5 + 5) % 5; i++)
                d.Input("DPadRight");
            Assert.Equal(level, Selected);
        }

        /// <summary>A on level select, then <see cref="Play"/>.</summary>
        public static void Start(GameDriver d)
        {
            d.Input("A");
            Play(d);
        }

        /// <summary>Waits for the level to be (re)started, turns the tutorial pages with A, and waits until the level clock runs.</summary>
        public static void Play(GameDriver d)
        {
            Assert.True(d.Until(() => Active("Game") && Level.LevelTime == 0f && !Level.Win && !Level.Fail));
            Assert.True(d.Until(() => Level.TutorialFinished || Level.CurrentTutorial != null && Drawn(Level.CurrentTutorial.Name)));
            while (!Level.TutorialFinished)
                d.Input("A");
            Assert.True(d.Until(() => Level.LevelTime > 0));
        }

        /// <summary>Waits until the win or lose panel shows the image and has faded in (presses are ignored while it fades).</summary>
        public static void WaitForPanel(GameDriver d, string image)
        {
            Assert.True(d.Until(() => Drawn("Textures/GUI/" + image), 900));
            d.Input("40");
        }

        /// <summary>Waits until the background save after a win with a new record has written user.bin and the replay.</summary>
        public static void WaitForSave(GameDriver d)
        {
            FieldInfo saving = typeof(UserData).GetField("_addDataLock", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.True(d.Until(() => Level.LevelDefinition.ReplayExists && !(bool)saving.GetValue(null)));
        }

        /// <summary>Records a one-minute finish of each given level (1-based) through the game's UserData, as a won level does.</summary>
        public static void Complete(params int[] levels)
        {
            foreach (int n in levels)
                UserData.Instance.UpdateData(AssetManager.Instance.LevelsInOrder[n - 1].UID, 60f, false);
        }
    }

    /// <summary>The level jobs, each run as a player runs it: console lines into the real game, frame by frame.</summary>
    public class LevelJobsTests
    {
        [Fact]
        public void LevelSelectShowsTheGridAndInfoMovesWithinRowsAndLeadsToOptionsAndMenu()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                for (int i = 1; i <= 20; i++)
                    Assert.Contains(i.ToString(), Screen.Texts);
                foreach (string text in new[] { "1: First Flight", "No Record Set", "Gold Time: 00:04:00", "Silver Time: 00:08:00" })
                    Assert.Contains(text, Screen.Texts);
                Assert.False(LevelPlay.Drawn("Textures/GUI/Locked"));

                d.Input("DPadLeft");
                Assert.Contains("5: Corners", Screen.Texts);
                d.Input("DPadRight", "DPadDown");
                Assert.Contains("6: Handle With Care", Screen.Texts);
                d.Input("DPadDown");
                Assert.Contains("11: Pendulum", Screen.Texts);
                Assert.True(LevelPlay.Drawn("Textures/GUI/Locked"));
                d.Input("A", "30");
                Assert.True(LevelPlay.Active("LevelSelect"));
                Assert.False(LevelPlay.Active("Game"));

                d.Input("Y");
                Assert.True(d.Until(() => LevelPlay.Active("Option")));
                d.Input("B");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect")));
                d.Input("Back");
                Assert.True(d.Until(() => LevelPlay.Active("Menu") && LevelPlay.Settled));
                Assert.Contains("PLAY", Screen.Texts);
            }
        }

        [Fact]
        public void PlayingShowsTutorialAndCountdownFiresThrustersRestartsAndResumes()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                d.Input("A");
                // The night music of the menus fades out, and the day music of level 1 fades in.
                Assert.True(d.Until(() => MediaPlayer.Volume < 0.5f));
                Assert.True(d.Until(() => MediaPlayer.Song.Name == "Audio/Music/Sunny Skies" && MediaPlayer.Volume == 1f));
                Assert.True(d.Until(() => LevelPlay.Active("Game")));
                for (int page = 1; page <= 5; page++)
                {
                    Assert.True(d.Until(() => LevelPlay.Drawn("Textures/Tutorials/1_" + page)));
                    d.Input("A");
                }
                foreach (string step in new[] { "Countdown_3", "Countdown_2", "Countdown_1", "Countdown_Go" })
                    Assert.True(d.Until(() => LevelPlay.Drawn("Textures/GUI/" + step)));

                // Alone the platform falls; the left thrusters (on a trigger) lift it and tilt it to the right.
                d.Input("LeftTrigger 20");
                Level level = LevelPlay.Level;
                Assert.True(level.Platform.Position.Y > 40f);
                Assert.True(level.Platform.Orientation.Up.X > 0.05f);
                Assert.True(level.LevelTime > 0.3f);
                Assert.Contains(Screen.Texts, t => t.StartsWith("00:00:") && t != "00:00:00");
                // The right thrusters (on a shoulder button) turn it back the other way.
                d.Input("RightShoulder 60");
                Assert.True(level.Platform.Orientation.Up.X < -0.05f);

                d.Input("B");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect")));
                Assert.True(LevelPlay.Drawn("Textures/GUI/ReturnToGame"));
                float paused = level.LevelTime;
                d.Input("B");
                Assert.True(d.Until(() => LevelPlay.Drawn("Textures/GUI/Countdown_3")));
                Assert.Equal(paused, level.LevelTime);
                Assert.True(d.Until(() => level.LevelTime > paused));

                // Restarting starts the level over, tutorial pages first.
                d.Input("Y");
                Assert.True(d.Until(() => LevelPlay.Drawn("Textures/Tutorials/1_1")));
                Assert.Equal(0f, level.LevelTime);
                Assert.Equal(40f, level.Platform.Position.Y, 0.1f);
            }
        }

        [Fact]
        public void WinAndLosePanelsRetryGoOnReturnAndShowTheLockedPanel()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                LevelPlay.Start(d);
                Level level = LevelPlay.Level;
                LevelPlay.WaitForPanel(d, "WinScreen_BtnNext");
                Assert.Contains("Time:  " + LevelPlay.Clock(level.LevelTime), Screen.Texts);
                foreach (string image in new[] { "WinScreen_Success", "WinScreen_NewRecord", "Win_Jawesome", "Win_Perfection", "WinScreen_BtnReplay", "WinScreen_BtnMenu" })
                    Assert.True(LevelPlay.Drawn("Textures/GUI/" + image), image);

                // Y plays the level again; the same time is no new record.
                d.Input("Y");
                LevelPlay.Play(d);
                LevelPlay.WaitForPanel(d, "WinScreen_BtnNext");
                Assert.False(LevelPlay.Drawn("Textures/GUI/WinScreen_NewRecord"));

                // A goes on to level 2, lost on the terrain; B returns to level select.
                d.Input("A");
                LevelPlay.Play(d);
                Assert.Equal("Over The Wall", level.LevelDefinition.Title);
                d.Input("Left 15");
                LevelPlay.WaitForPanel(d, "FailScreen_Failed");
                Assert.True(level.LevelTime < 5f);
                d.Input("B");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect")));
                Assert.False(LevelPlay.Drawn("Textures/GUI/ReturnToGame"));

                // Level 15 won while row 4 is locked: A shows the level-locked panel, and A closes it.
                LevelPlay.Complete(6, 7, 8, 9);
                LevelPlay.Select(d, 15);
                LevelPlay.Start(d);
                LevelPlay.WaitForPanel(d, "WinScreen_BtnNext");
                LevelPlay.WaitForSave(d);
                d.Input("A");
                Assert.True(LevelPlay.Drawn("Textures/GUI/Message_LevelLocked"));
                d.Input("A");
                Assert.False(LevelPlay.Drawn("Textures/GUI/Message_LevelLocked"));
                Assert.True(LevelPlay.Drawn("Textures/GUI/WinScreen_BtnNext"));
                Assert.Equal("Ravine", level.LevelDefinition.Title);
            }
        }

        [Fact]
        public void ANewRecordWritesTheReplayThatShowsAsGhostAndPlaysInFullOnlyInTheFullVersion()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                LevelPlay.Start(d);
                Level level = LevelPlay.Level;
                LevelPlay.WaitForPanel(d, "WinScreen_BtnNext");
                LevelPlay.WaitForSave(d);
                Assert.True(File.Exists(d.SavePath("101.replay")));

                d.Input("B");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect")));
                Assert.True(LevelPlay.Drawn("Textures/GUI/ReplayAvailable"));
                d.Input("X");
                Assert.Contains("Upgrade Required", Guide.PaneText);
                Assert.Contains("Replays are not available in trial mode", Guide.PaneText);
                d.Input("A", "30");
                Assert.False(Guide.IsVisible);
                Assert.False(LevelPlay.Active("Game"));

                // Started again, the level races the ghost of the best run (ghost option on).
                Assert.True(Blocks.GhostBlock);
                LevelPlay.Start(d);
                Assert.Equal(ReplayMode.GHOST, level.ReplayMode);
                Entity ghost = (Entity)typeof(Level).GetField("_ghostCrate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
                Assert.True(ghost.Visible);
                d.Input("B");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect")));

                // A replay file held by another program gives no ghost.
                using (File.Open(d.SavePath("101.replay"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    LevelPlay.Start(d);
                    Assert.Equal(ReplayMode.NONE, level.ReplayMode);
                }
                d.Input("B");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect")));

                // In the full version X plays the whole replay, which returns to level select by itself.
                Guide.SimulateFullVersion(true);
                d.Input("X");
                Assert.True(d.Until(() => LevelPlay.Active("Game")));
                Assert.Equal(ReplayMode.FULL, level.ReplayMode);
                Assert.True(d.Until(() => LevelPlay.Drawn("Textures/GUI/replay")));
                Assert.True(d.Until(() => level.Win));
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect"), 600));
            }
        }

        [Fact]
        public void ProgressIsSavedToUserBinAndReadBackWhenPlayIsChosenAgain()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                LevelPlay.Complete(6, 7, 8, 9);
                LevelPlay.Start(d);
                Level level = LevelPlay.Level;
                LevelPlay.WaitForPanel(d, "WinScreen_BtnNext");
                LevelPlay.WaitForSave(d);

                // Five 9-byte records (UID, best time, perfection), level 1's last.
                using (BinaryReader reader = new BinaryReader(File.OpenRead(d.SavePath("user.bin"))))
                {
                    Assert.Equal(45, reader.BaseStream.Length);
                    reader.BaseStream.Position = 36;
                    Assert.Equal(101f, reader.ReadSingle());
                    Assert.Equal(level.LevelTime, reader.ReadSingle());
                    Assert.True(reader.ReadBoolean());
                }

                d.Input("B");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect") && LevelPlay.Settled));
                d.Input("Back");
                Assert.True(d.Until(() => LevelPlay.Active("Menu") && LevelPlay.Settled));
                d.Input("A");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect") && LevelPlay.Settled));
                LevelPlay.Select(d, 1);
                Assert.Contains("Best Time: " + LevelPlay.Clock(level.LevelTime), Screen.Texts);
                Assert.True(LevelPlay.Drawn("Textures/GUI/MedalGoldPerf"));
                LevelPlay.Select(d, 11);
                Assert.False(LevelPlay.Drawn("Textures/GUI/Locked"));
                LevelPlay.Select(d, 16);
                Assert.True(LevelPlay.Drawn("Textures/GUI/Locked"));

                // With user.bin held by another program, PLAY still reaches level select.
                d.Input("Back");
                Assert.True(d.Until(() => LevelPlay.Active("Menu") && LevelPlay.Settled));
                using (File.Open(d.SavePath("user.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    d.Input("A");
                    Assert.True(d.Until(() => LevelPlay.Active("LevelSelect") && LevelPlay.Settled));
                }
            }
        }

        [Fact]
        public void TrialRefusesTheSixteenthLevelFromLevelSelectAndWinPanelAndTheFullVersionStartsIt()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                LevelPlay.Complete(6, 7, 8, 9, 11, 12, 13, 14);
                LevelPlay.Select(d, 16);
                d.Input("A");
                Assert.Contains("Upgrade Required", Guide.PaneText);
                Assert.Contains("only available in the full version", Guide.PaneText);
                d.Input("A", "30");
                Assert.False(LevelPlay.Active("Game"));

                LevelPlay.Select(d, 15);
                LevelPlay.Start(d);
                Level level = LevelPlay.Level;
                LevelPlay.WaitForPanel(d, "WinScreen_BtnNext");
                LevelPlay.WaitForSave(d);
                d.Input("A");
                Assert.Contains("Upgrade Required", Guide.PaneText);
                d.Input("A");
                Assert.True(d.Until(() => LevelPlay.Active("LevelSelect") && LevelPlay.Settled));
                Assert.Equal("Ravine", level.LevelDefinition.Title);

                Guide.SimulateFullVersion(true);
                LevelPlay.Select(d, 16);
                LevelPlay.Start(d);
                Assert.Equal("High Rise", level.LevelDefinition.Title);
            }
        }
    }
}
