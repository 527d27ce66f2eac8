using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace HarderPlatformer.Tests
{
    /// <summary>Driving steps the menu and save tests share.</summary>
    static class Drive
    {
        /// <summary>A new game (on the given storage), past the splash with its save loaded.</summary>
        public static GameDriver ToMenu(string storageRoot = null)
        {
            var run = new GameDriver(storageRoot);
            run.LeaveSplash();
            return run;
        }

        /// <summary>Left stick, both axes in -1..1, up positive as the game reads it.</summary>
        public static void Stick(GameDriver run, float x, float y)
        {
            run.Stick(x);
            run.Axis(1, (short)(-y * 32767));
        }

        /// <summary>From the main menu on Play: level select, level 0, intro away, run right and jump the block.</summary>
        public static void BeatLevel0(GameDriver run)
        {
            run.Press(Buttons.A);
            run.Press(Buttons.A);
            run.Until(() => !run.Game.inMainMenu, 30, "level 0");
            run.Press(Buttons.B);
            run.Press(Buttons.B);
            run.Stick(1);
            run.Until(() =>
            {
                run.Hold(Buttons.A, run.Game.player.position.X > 300 && run.Game.player.position.X < 500);
                return GameDriver.Field<bool>(run.Game, "beatLevel");
            }, 600, "level 0 beaten");
            run.Stick(0);
        }

        public static Color Pixel(GameDriver run, int x, int y)
        {
            return run.Screen()[y * 1280 + x];
        }

        public static bool Exited(GameDriver run)
        {
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Game);
            return GameDriver.Field<int>(platform, "_isExiting") > 0;
        }
    }

    public class MenuTests
    {
        static readonly Color BuyGrey = new Color(200, 200, 200);

        [Fact]
        public void CharacterHopsToTheItemPickedByDPadOrStickAndBuyIsThereOnlyInTrial()
        {
            using (var run = Drive.ToMenu())
            {
                var m = run.Game.mainMenu;
                Func<int, bool> standsOn = item => GameDriver.Field<int>(m, "playerButton") == item && !GameDriver.Field<bool>(m, "jumped");
                Assert.Equal(BuyGrey, Drive.Pixel(run, 700, 290));
                run.Press(Buttons.DPadDown);
                run.Until(() => standsOn(1), 120, "the hop onto Level Editor");
                Drive.Stick(run, 0, -1);
                run.Until(() => m.currentItem == 2, 30, "the stick to pick Buy");
                Drive.Stick(run, 0, 0);
                run.Frames(2);
                Assert.Equal(new Color(200, 0, 0), Drive.Pixel(run, 700, 290));

                Guide.SimulateTrialMode = false;
                run.Press(Buttons.DPadDown);
                run.Until(() => standsOn(3), 120, "the hop onto Options");
                Assert.Equal(Color.White, Drive.Pixel(run, 700, 290));
                Drive.Stick(run, 0, 1);
                run.Until(() => m.currentItem != 3, 30, "the stick to move up");
                Drive.Stick(run, 0, 0);
                Assert.Equal(1, m.currentItem);
                run.Until(() => standsOn(1), 120, "the hop back onto Level Editor");
            }
        }

        [Fact]
        public void MenuLavaKillsTheCharacterAndDropsItBackOnPlay()
        {
            using (var run = Drive.ToMenu())
            {
                var m = run.Game.mainMenu;
                GameDriver.SetField(m, "playerPos", new Vector2(900, 540));
                GameDriver.SetField(m, "jumped", true);
                run.Until(() => run.Game.totalDeaths == 1, 30, "the character to fall into the lava");
                run.Until(() => !GameDriver.Field<bool>(m, "jumped"), 120, "the character to land");
                Assert.Equal(0f, GameDriver.Field<Vector2>(m, "playerPos").Y, 1);
            }
        }

        [Fact]
        public void LevelSelectOffersReachedAndUserLevelsAndUnlockedThemes()
        {
            using (var run = Drive.ToMenu())
            {
                var g = run.Game;
                g.gameData.highestLevel = 1;
                g.gameData.themeLocked[2] = false;
                g.editor.textures.Add(g.Content.Load<Texture2D>("Levels/level0"));
                run.Press(Buttons.A);
                Assert.True(g.mainMenu.levelSelect);
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.DPadRight);
                Assert.Equal(ArtTheme.Grid, g.theme);
                run.Press(Buttons.DPadUp);
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.A);
                Assert.True(g.inMainMenu);
                run.Press(Buttons.B);
                Assert.False(g.mainMenu.levelSelect);

                run.Press(Buttons.A);
                run.Press(Buttons.DPadLeft);
                run.Press(Buttons.A);
                Assert.False(g.inMainMenu);
                Assert.Equal(26, g.currentLevel);
                run.Press(Buttons.Start);
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.A);
                Assert.True(g.inMainMenu);
                run.Press(Buttons.A);
                run.Press(Buttons.DPadRight);
                run.Press(Buttons.A);
                Assert.False(g.inMainMenu);
                Assert.Equal(1, g.currentLevel);
            }
        }

        [Fact]
        public void OptionsSwitchMusicAndSfxAndBCancelsTheSfxChange()
        {
            using (var run = Drive.ToMenu())
            {
                var g = run.Game;
                for (int i = 0; i < 3; i++)
                    run.Press(Buttons.DPadDown);
                run.Press(Buttons.A);
                Assert.True(GameDriver.Field<bool>(g.mainMenu, "inOptions"));
                run.Press(Buttons.A);
                Assert.False(g.musicOn);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.A);
                Assert.False(g.soundsOn);
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.A);
                Assert.False(GameDriver.Field<bool>(g.mainMenu, "inOptions"));

                for (int i = 0; i < 3; i++)
                    run.Press(Buttons.DPadDown);
                run.Press(Buttons.A);
                run.Press(Buttons.A);
                Assert.True(g.musicOn);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.A);
                Assert.True(g.soundsOn);
                run.Press(Buttons.B);
                Assert.False(GameDriver.Field<bool>(g.mainMenu, "inOptions"));
                Assert.False(g.soundsOn);
                Assert.True(g.musicOn);
            }
        }

        [Fact]
        public void BuyInTrialShowsTheCantBuyBoxThatAOrBCloses()
        {
            using (var run = Drive.ToMenu())
            {
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.DPadDown);
                foreach (Buttons close in new[] { Buttons.A, Buttons.B })
                {
                    run.Press(Buttons.A);
                    Assert.Equal(Color.Black, Drive.Pixel(run, 290, 440));
                    run.Press(close);
                    Assert.Equal(Color.White, Drive.Pixel(run, 290, 440));
                }
            }
        }

        [Fact]
        public void ExitQuitsOnceTheSaveIsDone()
        {
            using (var run = Drive.ToMenu())
            {
                run.Press(Buttons.DPadUp);
                run.Game.storageManager.saving = true;
                run.Press(Buttons.A);
                run.Until(() => !run.Game.fadeIn && !run.Game.fadeOut, 200, "the fade");
                run.Frames(10);
                Assert.False(Drive.Exited(run));
                run.Game.storageManager.saving = false;
                run.Until(() => Drive.Exited(run), 5, "the exit");
            }
        }

        [Fact]
        public void UnlockCodeAsksAndOnlyAUnlocksEverything()
        {
            using (var run = Drive.ToMenu())
            {
                var g = run.Game;
                foreach (Buttons b in new[] { Buttons.DPadUp, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.DPadLeft, Buttons.DPadRight, Buttons.B, Buttons.A })
                    run.Press(b);
                Assert.Equal(Color.Black, Drive.Pixel(run, 140, 440));
                run.Press(Buttons.B);
                Assert.Equal(0, g.gameData.highestLevel);
                Assert.Contains(true, g.gameData.themeLocked);

                foreach (Vector2 s in new[] { Vector2.UnitY, Vector2.UnitY, -Vector2.UnitY, -Vector2.UnitY, -Vector2.UnitX, Vector2.UnitX, -Vector2.UnitX, Vector2.UnitX })
                {
                    Drive.Stick(run, s.X, s.Y);
                    run.Frames(1);
                    Drive.Stick(run, 0, 0);
                    run.Frames(1);
                }
                run.Press(Buttons.B);
                run.Press(Buttons.A);
                Assert.Equal(Color.Black, Drive.Pixel(run, 140, 440));
                run.Press(Buttons.A);
                Assert.Equal(g.maxLevels, g.gameData.highestLevel);
                Assert.DoesNotContain(true, g.gameData.themeLocked);
                Assert.False(g.mainMenu.levelSelect);
            }
        }
    }
}
