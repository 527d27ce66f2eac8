/*
 * Drives the real game through GameDriver and Drive to check how progress is saved to and loaded
 * from times.dat. The tests cover times, beaten levels and the death count, and how checkUnlocks
 * turns that progress into theme locks. They also check that a missing or unreadable times.dat
 * starts fresh and that saving with no storage device chosen first gets one. Each test owns a
 * driver that its using block disposes. The restart test passes one run's StorageRoot to a second
 * run, so the second run loads what the first one wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace HarderPlatformer.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// One character per theme, "L" for locked and "-" for open, so "-L-LLL" means themes 0 and
        /// 2 are open.
        /// </summary>
        static string Locks(GameData d)
        {
            return string.Concat(d.themeLocked.Select(l => l ? "L" : "-"));
        }

        [Fact]
        public void ProgressSavedByTheBeatScreenIsThereAfterARestart()
        {
            GameData saved;
            string root;
            using (var run = Drive.ToMenu())
            {
                var g = run.Game;
                // A beat-screen save counts as finished once beatSaveTimer has passed 3 and the
                // storage manager is no longer saving; both beats of level 0 wait on this.
                Func<bool> savedByBeatScreen = () => GameDriver.Field<int>(g, "beatSaveTimer") > 3 && !g.storageManager.saving;
                Drive.BeatLevel0(run);
                run.Until(savedByBeatScreen, 10, "the beat screen's save");
                // From the beat screen these inputs lead into level 1, and holding the stick at 1
                // runs the player onto its spike, giving exactly one death.
                run.Press(Buttons.A);
                run.Press(Buttons.B);
                run.Press(Buttons.B);
                run.Stick(1);
                run.Until(() => g.player.dead, 300, "a death on the spike of level 1");
                run.Stick(0);
                run.Until(() => !g.player.dead, 120, "the respawn");
                // The pause-menu inputs return to where Drive.BeatLevel0 can run again; the save
                // from this second beat, which already counts the death, is the one compared after
                // the restart.
                foreach (Buttons b in new[] { Buttons.Start, Buttons.DPadDown, Buttons.DPadDown, Buttons.A })
                    run.Press(b);
                Drive.BeatLevel0(run);
                run.Until(savedByBeatScreen, 10, "the beat screen's save");
                saved = g.gameData;
                root = run.StorageRoot;
            }
            // One spike death gives deathCount 1, and finishing level 0 leaves a positive time in
            // times[0].
            Assert.Equal(1, saved.deathCount);
            Assert.True(saved.times[0] > 0);
            // A new driver on the same storage root stands in for a restart and loads times.dat
            // from that root.
            using (var run = Drive.ToMenu(root))
            {
                GameData loaded = run.Game.gameData;
                Assert.Equal(saved.times, loaded.times);
                Assert.Equal(saved.deathCount, loaded.deathCount);
                Assert.Equal(1, loaded.highestLevel);
                Assert.Equal(saved.levelBeat, loaded.levelBeat);
                // As with locks(0, 1, false) below, theme 2 is open only because the saved level 0
                // time met its gold time.
                Assert.Equal("-L-LLL", Locks(loaded));
            }
        }

        [Fact]
        public void BeatingLevelsAndGoldTimesOpenThemes()
        {
            using (var run = Drive.ToMenu())
            {
                var d = run.Game.gameData;
                // Together with level 0 this makes 3 beaten levels, enough to open theme 1, and
                // the gold time on level 0 opens theme 2, giving "---LLL".
                d.levelBeat[10] = d.levelBeat[11] = true;
                Drive.BeatLevel0(run);
                Assert.True(d.levelBeat[0]);
                Assert.Equal("---LLL", Locks(d));
            }
        }

        [Fact]
        public void CheckUnlocksOpensEachThemeAtItsThreshold()
        {
            using (var run = new GameDriver())
            {
                var g = run.Game;
                // Builds fresh data in which the first gold levels have exactly their gold time,
                // level gold has -1 and later levels are one over gold, and the first beaten
                // levels are marked beaten; e.g. locks(0, 5, false) gives times equal to gold for
                // levels 0–4 and -1 for level 5.
                Func<int, int, bool, string> locks = (beaten, gold, all) =>
                {
                    g.gameData = new GameData();
                    for (int i = 0; i < g.maxLevels; i++)
                    {
                        g.gameData.times.Add(i < gold ? g.goldTimes[i] : i == gold ? -1 : g.goldTimes[i] + 1);
                        g.gameData.levelBeat[i] = i < beaten;
                    }
                    g.gameData.unlockAllThemes = all;
                    g.checkUnlocks();
                    return Locks(g.gameData);
                };
                // These cases place the thresholds: theme 1 opens at 3 beaten levels, theme 4 at
                // 14 and theme 5 at 26; theme 2 opens at 1 gold time and theme 3 at 5;
                // unlockAllThemes opens all six.
                Assert.Equal("-LLLLL", locks(2, 0, false));
                Assert.Equal("--LLLL", locks(3, 0, false));
                Assert.Equal("--LLLL", locks(13, 0, false));
                Assert.Equal("--LL-L", locks(14, 0, false));
                Assert.Equal("--LL-L", locks(25, 0, false));
                Assert.Equal("--LL--", locks(26, 0, false));
                Assert.Equal("-L-LLL", locks(0, 1, false));
                Assert.Equal("-L-LLL", locks(0, 4, false));
                Assert.Equal("-L--LL", locks(0, 5, false));
                Assert.Equal("------", locks(0, 0, true));
            }
        }

        /// <summary>
        /// The three cases are no file, text that is not XML, and XML with a single time; the last
        /// is discarded entirely, since its deathCount of 7 does not survive.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("not a save")]
        [InlineData("<GameData><times><float>1.5</float></times><deathCount>7</deathCount></GameData>")]
        public void MissingOrUnusableTimesDatStartsFresh(string times)
        {
            using (var run = new GameDriver())
            {
                if (times != null)
                {
                    // The file is written before leaving the splash, because the save is loaded
                    // after the splash is passed.
                    Directory.CreateDirectory(Path.Combine(run.StorageRoot, "HarderPlatformer"));
                    File.WriteAllText(Path.Combine(run.StorageRoot, "HarderPlatformer", "times.dat"), times);
                }
                run.LeaveSplash();
                GameData d = run.Game.gameData;
                Assert.Equal(Enumerable.Repeat(-1f, 26), d.times);
                Assert.Equal(0, d.deathCount + d.highestLevel);
                Assert.Equal("-LLLLL", Locks(d));
                Assert.Equal(Enumerable.Repeat(false, 26), d.levelBeat);
            }
        }

        [Fact]
        public void SaveWithNoDeviceChosenAsksForOneThenWritesTimesDat()
        {
            using (var run = Drive.ToMenu())
            {
                var sm = run.Game.storageManager;
                // Sets Device to null through its auto-property backing field, so saveBestTimes
                // starts with no storage device chosen.
                typeof(StorageDeviceManager).GetField("<Device>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sm, null);
                run.Game.saveBestTimes();
                run.Until(() => !sm.saving, 5, "the save");
                // The save must have picked a device itself before writing times.dat under the
                // HarderPlatformer folder.
                Assert.NotNull(sm.Device);
                Assert.True(File.Exists(Path.Combine(run.StorageRoot, "HarderPlatformer", "times.dat")));
            }
        }
    }
}
