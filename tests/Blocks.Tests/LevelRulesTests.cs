/*
 * Checks the rules the level jobs rest on by calling the game's own classes inside a running game
 * reached through GameDriver. The rules are medal and rating choice on the win panel, how UserData
 * keeps a record, which level-select rows unlock, how long the crate must stay in the win box,
 * what a replay file holds, and the three ways a level is lost. Each test starts at the main menu,
 * and most reach level select or a playing level through the LevelPlay steps. They then read state
 * straight from Level and UserData, some private fields by reflection. UserData is one shared
 * instance, so tests that check records call ClearData first.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Blocks.Assets;
using Blocks.Entities;
using Blocks.GUI;
using Blocks.Levels;
using Blocks.Utils;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Blocks.Tests
{
    /// <summary>The rules the level jobs rest on, through the game's own classes in the running game.</summary>
    public class LevelRulesTests
    {
        [Fact]
        public void MedalIsGoldUpToGoldTimeSilverUpToSilverTimeElseBronzeWithPerfectionShown()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                Level level = LevelPlay.Level;
                // The first level is loaded straight into the Game state's Level without being
                // played, so the panel can be shown with any time.
                level.LoadLevel(AssetManager.Instance.GetLevel(0), ReplayMode.NONE);
                Assert.Equal(4f, level.LevelDefinition.GoldTime);
                Assert.Equal(8f, level.LevelDefinition.SilverTime);
                WinLosePanel panel = new WinLosePanel();

                // Each case is a time and perfection flag with the medal and rating it must give.
                // The pairs 4 and 4.01, and 8 and 8.01, sit either side of the gold and silver
                // limits, so a time equal to a limit still earns that medal, and perfection
                // switches to the Perf form of the medal.
                foreach (var (time, perfect, badge, rating) in new[] {
                    (4f, false, "MedalGold", "Win_Jawesome"), (4.01f, false, "MedalSilver", "Win_Good"),
                    (8f, true, "MedalSilverPerf", "Win_Good"), (8.01f, false, "MedalBronze", "Win_Decent"),
                    (8.01f, true, "MedalBronzePerf", "Win_Decent") })
                {
                    // The record is cleared and set to this case's time, so the panel's best-time
                    // line must show it.
                    UserData.Instance.ClearData();
                    UserData.Instance.UpdateData(101f, time, perfect);
                    panel.ShowWin(level, time, false, false, perfect, true);
                    // The panel is drawn directly, outside the game's own loop, and one frame is
                    // run before Screen is read.
                    panel.Draw();
                    d.Frames(1);
                    Assert.True(LevelPlay.Drawn("Textures/GUI/" + badge), badge);
                    // Exactly one medal and exactly one rating image may be drawn. Win_Perfection
                    // is counted apart because it shows alongside the rating.
                    Assert.Equal(1, Screen.Textures.Count(t => t.StartsWith("Textures/GUI/Medal")));
                    Assert.True(LevelPlay.Drawn("Textures/GUI/" + rating), rating);
                    Assert.Equal(1, Screen.Textures.Count(t => t.StartsWith("Textures/GUI/Win_") && t != "Textures/GUI/Win_Perfection"));
                    Assert.Equal(perfect, LevelPlay.Drawn("Textures/GUI/Win_Perfection"));
                    Assert.Contains("Best Time: " + LevelPlay.Clock(time), Screen.Texts);
                }
            }
        }

        [Fact]
        public void RecordKeepsTheLowerTimeAndPerfectionOnceEarned()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                UserData data = UserData.Instance;
                data.ClearData();
                // With no record, GetTime gives -1 and DataExists is false.
                Assert.Equal(-1f, data.GetTime(101f));
                Assert.False(data.DataExists(101f));

                data.UpdateData(101f, 5f, false);
                Assert.Equal(5f, data.GetTime(101f));
                Assert.False(data.GetPerfection(101f));

                // A slower run leaves the time at 5 but still sets perfection.
                data.UpdateData(101f, 7f, true);
                Assert.Equal(5f, data.GetTime(101f));
                Assert.True(data.GetPerfection(101f));

                // A faster run lowers the time to 3 and keeps the perfection earned before, though
                // this run had none.
                data.UpdateData(101f, 3f, false);
                Assert.Equal(3f, data.GetTime(101f));
                Assert.True(data.GetPerfection(101f));
                Assert.False(data.DataExists(102f));
            }
        }

        [Fact]
        public void FourRecordsOfABucketOpenOneMoreRowAndTheLastFiveLevelsNeverCount()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                UserData data = UserData.Instance;
                data.ClearData();
                // With nothing recorded, two rows of five are open: IsLevelUnlocked takes a
                // 0-based index, so 9 is open and 10 is not. Complete takes 1-based level numbers.
                Assert.Equal(2, data.UnlockedRows);
                Assert.True(data.IsLevelUnlocked(9));
                Assert.False(data.IsLevelUnlocked(10));

                LevelPlay.Complete(6, 7, 8);
                Assert.Equal(2, data.UnlockedRows);
                // Index 8 is level 9, the fourth of levels 6 to 9, and its record opens row three:
                // index 14 unlocks and 15 stays locked.
                Assert.True(data.UpdateData(AssetManager.Instance.GetLevel(8).UID, 60f, false));
                Assert.Equal(3, data.UnlockedRows);
                Assert.True(data.IsLevelUnlocked(14));
                Assert.False(data.IsLevelUnlocked(15));

                // Records for the last five levels leave the row count unchanged.
                LevelPlay.Complete(16, 17, 18, 19, 20);
                Assert.Equal(3, data.UnlockedRows);

                // Buckets count on their own: bucket 2 alone opens a row too.
                data.ClearData();
                // After clearing, levels 11 to 14 alone open a third row. Adding four of levels 6
                // to 10 then opens a fourth row, reaching index 19.
                LevelPlay.Complete(11, 12, 13, 14);
                Assert.Equal(3, data.UnlockedRows);
                LevelPlay.Complete(6, 7, 8, 10);
                Assert.Equal(4, data.UnlockedRows);
                Assert.True(data.IsLevelUnlocked(19));
            }
        }

        [Fact]
        public void WinComesWhenTheCrateHasStayedInTheWinBoxForOneAndAHalfSeconds()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                LevelPlay.Start(d);
                Level level = LevelPlay.Level;
                // WinTime is the 1.5 s the crate must stay in the win box. Counting starts on the
                // first frame that CurrentWinTime is above zero.
                Assert.Equal(1.5f, level.WinTime);
                Assert.True(d.Until(() => level.CurrentWinTime > 0f));
                float entered = level.LevelTime;
                int frames = 0;
                // Frames are counted until Win, and CurrentWinTime must stay below 1.5 on every
                // frame before it.
                while (!level.Win)
                {
                    Assert.True(level.CurrentWinTime < 1.5f);
                    d.Frames(1);
                    frames++;
                }
                // The bounds of 89 to 91 frames and 1.47 to 1.52 s fit a frame of about 1/60 s,
                // since 90 frames make 1.5 s. One frame either way allows for where within a frame
                // the crate entered.
                Assert.InRange(frames, 89, 91);
                // CurrentWinTime ends at exactly 1.5 rather than one frame past it.
                Assert.Equal(1.5f, level.CurrentWinTime);
                Assert.InRange(level.LevelTime - entered, 1.47f, 1.52f);
                // The save that the win starts is waited for before the driver is disposed.
                LevelPlay.WaitForSave(d);
            }
        }

        [Fact]
        public void ReplayFileReadsBackWhatTheWinningRunRecorded()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                LevelPlay.Start(d);
                // This line gives the run its LEFT thruster entries, the only state besides NONE
                // that the recording may hold.
                d.Input("Left 10");
                Level level = LevelPlay.Level;
                Assert.True(d.Until(() => level.Win, 600));
                LevelPlay.WaitForSave(d);

                Assert.True(UserData.Instance.LoadReplay(101f, out UserData.Replay replay));
                // Transforms are recorded about 12 times a second. For example, a 5 s run must
                // hold 59 to 61 entries.
                Assert.InRange(replay.TransformData.Count, (int)(level.LevelTime * 12) - 1, (int)(level.LevelTime * 12) + 1);
                UserData.ReplayTransformData first = replay.TransformData[0];
                // The first entry is the start pose: platform at (0, 40) and crate at height 45.4,
                // each within 0.5.
                Assert.Equal(0f, first.PlatformX, 0.5f);
                Assert.Equal(40f, first.PlatformY, 0.5f);
                Assert.Equal(45.4f, first.CrateY, 0.5f);
                Assert.Equal(new[] { UserData.ReplayThrusterState.NONE, UserData.ReplayThrusterState.LEFT },
                    replay.ThrusterData.Select(t => t.State).Distinct().ToArray());
                // The file size is rebuilt from the record counts: 24 bytes for six 4-byte values,
                // 24 per transform, 5 per thruster entry, and 8 for each camera, sound and
                // explosion entry.
                long length = 6 * 4 + 24 * replay.TransformData.Count + 5 * replay.ThrusterData.Count
                    + 8 * (replay.CameraData.Count + replay.PlatformSoundData.Count + replay.CrateSoundData.Count + replay.ExplosionData.Count);
                Assert.Equal(length, new FileInfo(d.SavePath("101.replay")).Length);

                // No replay exists for UID 102, so LoadReplay returns false.
                Assert.False(UserData.Instance.LoadReplay(102f, out replay));
            }
        }

        [Fact]
        public void LevelIsLostOnTheTerrainInATntBlastAndWhenTheCrateStaysStillFiveSeconds()
        {
            using (GameDriver d = new GameDriver().ToMainMenu())
            {
                LevelPlay.ToLevelSelect(d);
                Level level = LevelPlay.Level;
                // Each case is a level and the console line that loses it: level 2 driven onto the
                // terrain, level 10 into a TNT blast, and level 9 given one idle frame so the
                // crate stays still.
                foreach (var (number, line) in new[] { (2, "Left 15"), (10, "Left 60"), (9, "1") })
                {
                    LevelPlay.Select(d, number);
                    LevelPlay.Start(d);
                    d.Input(line);
                    Assert.True(d.Until(() => level.Fail, 900));
                    LevelPlay.WaitForPanel(d, "FailScreen_Failed");
                    // The private TNT array is read by reflection. Any block that is no longer
                    // Active counts as exploded, and level 9 must have no array at all.
                    ExplosionBlock[] tnt = (ExplosionBlock[])typeof(Level).GetField("_explosionBlocks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
                    bool exploded = tnt != null && tnt.Any(b => !b.Active);
                    // A terrain loss comes before 5 s with the crate low, a blast loss comes
                    // before 5 s with the crate still high, and the still-crate loss comes only
                    // after 5 s.
                    if (number == 2)
                        Assert.True(level.LevelTime < 5f && level.Crate.Position.Y < 10f);
                    else if (number == 10)
                        Assert.True(level.LevelTime < 5f && exploded && level.Crate.Position.Y > 20f);
                    else
                        Assert.True(level.LevelTime > 5f && tnt == null);
                    // B returns to level select and the loop waits for it to settle, so the next
                    // case can select its level.
                    d.Input("B");
                    Assert.True(d.Until(() => LevelPlay.Active("LevelSelect") && LevelPlay.Settled));
                }
            }
        }
    }
}
