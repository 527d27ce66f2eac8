/*
 * End-to-end tests of the level editor, each driving a real Game1 through GameDriver's virtual
 * pad: open the editor from the main menu, move the cursor, paint blocks, spikes and lava, place
 * spawn, start and goal, then use the editor menu to playtest, save, clear, load, delete and
 * leave. The assertions read the editor's fields, the level that level select builds and
 * levels.dat, which is deserialized as a LevelCollection. Each driver stores to its own temporary
 * folder; the first test starts a second driver on the same folder to check that the save survives
 * a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace HarderPlatformer.Tests
{
    public class EditorTests
    {
        // The right trigger (the pad's axis 5, released at its minimum), pulled for one frame.
        static void PullRightTrigger(GameDriver run)
        {
            run.Axis(5, 32767);
            run.Frames(1);
            run.Axis(5, -32768);
            run.Frames(1);
        }

        static void Repeat(GameDriver run, Buttons b, int n)
        {
            for (int i = 0; i < n; i++)
                run.Press(b);
        }

        /// <summary>
        /// A on the splash leads to the main menu, where one row down is the editor; the wait lasts
        /// until both fades have finished, so the next press reaches the editor and not the
        /// transition.
        /// </summary>
        static Editor OpenEditor(GameDriver run)
        {
            run.LeaveSplash();
            run.Press(Buttons.DPadDown);
            run.Press(Buttons.A);
            run.Until(() => run.Game.editing && !run.Game.fadeIn && !run.Game.fadeOut, 200, "the editor");
            return run.Game.editor;
        }

        /// <summary>
        /// Reads the editor's private cursor field by reflection.
        /// </summary>
        static Point Cursor(Editor ed)
        {
            return GameDriver.Field<Point>(ed, "cursor");
        }

        // Opens the editor menu and picks the item so many rows down (Load is skipped while none is saved).
        static void Menu(GameDriver run, int downs)
        {
            run.Press(Buttons.Start);
            Repeat(run, Buttons.DPadDown, downs);
            run.Press(Buttons.A);
        }

        // The levels in levels.dat, as the editor saved them.
        static List<LevelData> Saved(GameDriver run)
        {
            // Reads the file straight from the storage folder, so what is checked is what the
            // editor wrote to disk and not what it holds in memory.
            using (var stream = File.OpenRead(Path.Combine(run.StorageRoot, "HarderPlatformer", "levels.dat")))
                return ((LevelCollection)new XmlSerializer(typeof(LevelCollection)).Deserialize(stream)).levels;
        }

        [Fact]
        public void EditorPaintsPlaytestsSavesAndLoadsALevelThatLevelSelectPlaysAsAUserLevel()
        {
            string root;
            using (var run = new GameDriver())
            {
                root = run.StorageRoot;
                Editor ed = OpenEditor(run);
                // The cursor starts on cell (1,1), so 13 downs put it on row 14; the stick then
                // moves it one column, to (2,14).
                Repeat(run, Buttons.DPadDown, 13);
                run.Stick(1);
                run.Until(() => Cursor(ed).X == 2, 10, "the stick to move the cursor");
                run.Stick(0);
                Assert.Equal(new Point(2, 14), Cursor(ed));
                // Cells are 64 pixels: the trigger puts the spawn at (2,14), so (128,896);
                // LeftShoulder two cells right puts the start at (4*64,14*64) = (256,896);
                // RightShoulder four cells further puts the goal at (512,896).
                PullRightTrigger(run);
                Repeat(run, Buttons.DPadRight, 2);
                run.Press(Buttons.LeftShoulder);
                Repeat(run, Buttons.DPadRight, 4);
                run.Press(Buttons.RightShoulder);
                Assert.Equal(new Vector2(128, 896), ed.startPosition);
                Assert.Equal(new Vector2(256, 896), ed.start);
                Assert.Equal(new Vector2(512, 896), ed.end);
                // Four cells up is row 10: A paints a block at column 8, X a spike at 9, Y lava at
                // 10, and at column 11 A paints a block that B then erases.
                Repeat(run, Buttons.DPadUp, 4);
                run.Press(Buttons.A);
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.X);
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.Y);
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.A);
                run.Press(Buttons.B);
                Assert.True(ed.blocks[8][10] && ed.spikes[9][10] && ed.lava[10][10] && !ed.blocks[11][10]);

                // With nothing saved yet, row 1 is Save; once a level exists, Load takes row 1 and
                // the rows below it move down by one.
                Menu(run, 1);
                string file = Path.Combine(root, "HarderPlatformer", "levels.dat");
                Assert.True(File.Exists(file));

                Menu(run, 0);
                Assert.True(run.Game.playingEditor);
                run.Stick(1);
                run.Until(() => run.Game.player.started, 120, "the playtest to cross the start line");
                // The goal sends the player back to the spawn, so the player's position coming
                // back to startPosition shows the goal was reached.
                run.Until(() => run.Game.player.position == ed.startPosition, 120, "the goal to send the player back to the spawn");
                run.Stick(0);
                run.Press(Buttons.Back);
                Assert.True(run.Game.editing && !run.Game.playingEditor);

                // Column 12 gets a block before row 2 (Save) runs again; row 3 then clears the
                // grid, and the assertion checks that it is empty before the level is loaded back.
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.A);
                Menu(run, 2);
                Menu(run, 3);
                Assert.False(ed.blocks[8][10] || ed.spikes[9][10] || ed.lava[10][10] || ed.blocks[12][10]);
                Menu(run, 1);
                run.Press(Buttons.A);
                run.Press(Buttons.B);
                run.Hold(Buttons.B, true);
                run.Frames(5);
                run.Hold(Buttons.B, false);
                run.Frames(1);
                Assert.True(ed.blocks[8][10] && ed.spikes[9][10] && ed.lava[10][10] && ed.blocks[12][10]);
                Assert.Equal(new Vector2(256, 896), ed.start);

                // Row 4 leaves for the main menu. On level select, left from the first entry
                // reaches index 26, the single user level after the built-in levels, and its block
                // at column 12 lies at (768,640).
                Menu(run, 4);
                Assert.True(run.Game.inMainMenu && !run.Game.editing);
                run.Press(Buttons.A);
                run.Press(Buttons.DPadLeft);
                run.Press(Buttons.A);
                Assert.Equal(26, run.Game.currentLevel);
                Assert.Contains(new Vector3(768, 640, 0), GameDriver.Field<List<Vector3>>(run.Game.level, "blocks"));
                // Saving a second time wrote over the same entry, so the file still holds one
                // level.
                Assert.Single(Saved(run));
            }
            using (var run = new GameDriver(root))
            {
                run.Press(Buttons.A);
                // The editor keeps one texture per saved level, so a count of 1 shows the file
                // from the first driver has been read.
                run.Until(() => run.Game.editor.textures.Count == 1, 120, "the saved level to load");
                run.Press(Buttons.A);
                run.Press(Buttons.DPadLeft);
                run.Press(Buttons.A);
                Assert.Equal(26, run.Game.currentLevel);
                Level level = run.Game.level;
                Assert.Equal(new Vector2(256, 896), level.start);
                Assert.Equal(new Vector2(512, 896), level.end);
                // The player's start is one pixel right of and below the spawn cell (128,896).
                Assert.Equal(new Vector2(129, 897), run.Game.player.startPosition);
                var blocks = GameDriver.Field<List<Vector3>>(level, "blocks");
                Assert.Contains(new Vector3(512, 640, 0), blocks);
                // A 64-cell row along the top and the bottom, a 14-cell column down each side,
                // plus the two blocks painted at columns 8 and 12 and row 10.
                Assert.Equal(2 * 64 + 2 * 14 + 2, blocks.Count);
                Assert.Equal(new[] { new Vector2(576, 640) }, level.spikes);
                Assert.Equal(new[] { new Vector3(640, 640, 0) }, GameDriver.Field<List<Vector3>>(level, "lava"));
            }
        }

        [Fact]
        public void YOnTheLoadListDeletesTheSelectedLevelFromTheListTheFileAndLevelSelect()
        {
            using (var run = new GameDriver())
            {
                Editor ed = OpenEditor(run);
                Menu(run, 1);
                Menu(run, 3);
                Repeat(run, Buttons.DPadRight, 2);
                run.Press(Buttons.A);
                // The first save is left empty; after New, the second gets a block at (3,1), which
                // makes two entries. Y on the load list deletes the selected first entry, so the
                // survivor is the painted level, at (3*64,64) = (192,64) in level select.
                Menu(run, 2);
                Assert.Equal(2, Saved(run).Count);
                Menu(run, 1);
                run.Press(Buttons.Y);
                Assert.Single(ed.textures);
                Assert.Contains(new Point(3, 1), Assert.Single(Saved(run)).blocks);
                run.Press(Buttons.B);
                run.Press(Buttons.B);
                Menu(run, 4);
                run.Press(Buttons.A);
                run.Press(Buttons.DPadLeft);
                run.Press(Buttons.A);
                Assert.Equal(26, run.Game.currentLevel);
                Assert.Contains(new Vector3(192, 64, 0), GameDriver.Field<List<Vector3>>(run.Game.level, "blocks"));
            }
        }

        [Fact]
        public void DeletingTheLastLevelClosesTheListEmptiesTheFileAndTheNextSaveAppends()
        {
            using (var run = new GameDriver())
            {
                Editor ed = OpenEditor(run);
                Menu(run, 1);
                Menu(run, 1);
                // Deleting the only entry closes the list; one row down then picks Save, and the
                // assertion shows the new level is appended to the now empty file.
                run.Press(Buttons.Y);
                Assert.False(GameDriver.Field<bool>(ed, "loading"));
                Assert.Empty(Saved(run));
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.A);
                Assert.Single(Saved(run));
            }
        }

        [Fact]
        public void NothingIsPaintedOnTheStartOrGoalCell()
        {
            using (var run = new GameDriver())
            {
                Editor ed = OpenEditor(run);
                // The start (1,1) and the goal (3,1) are set on top of cells that are then
                // painted; only the cell between them, (2,1), takes a block.
                run.Press(Buttons.LeftShoulder);
                run.Press(Buttons.A);
                run.Press(Buttons.X);
                run.Press(Buttons.Y);
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.A);
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.RightShoulder);
                run.Press(Buttons.A);
                run.Press(Buttons.X);
                Assert.Equal(new Vector2(64, 64), ed.start);
                Assert.Equal(new Vector2(192, 64), ed.end);
                Assert.False(ed.blocks[1][1] || ed.spikes[1][1] || ed.lava[1][1] || ed.blocks[3][1] || ed.spikes[3][1]);
                Assert.True(ed.blocks[2][1]);
            }
        }

        [Fact]
        public void LevelSelectShowsAUserLevelPastTheBuiltInCount()
        {
            string root = Directory.CreateTempSubdirectory("hp-tests").FullName;
            var saved = new LevelCollection();
            // Twenty-seven user levels, one more than the 26 built-in ones: left from the first
            // entry on level select gives the last, user index 26, which is level 26 + 26.
            for (int i = 0; i < 27; i++)
                saved.levels.Add(new LevelData { width = 64, height = 16, spawn = new Point(1, 1), start = new Point(2, 1), end = new Point(3, 1) });
            using (var stream = File.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(root, "HarderPlatformer")).FullName, "levels.dat")))
                new XmlSerializer(typeof(LevelCollection)).Serialize(stream, saved);
            using (var run = new GameDriver(root))
            {
                run.Press(Buttons.A);
                run.Until(() => run.Game.editor.textures.Count == 27, 120, "the saved levels to load");
                run.Press(Buttons.A);
                run.Press(Buttons.DPadLeft);
                run.Press(Buttons.A);
                Assert.Equal(26 + 26, run.Game.currentLevel);
            }
        }
    }
}
