/*
 * Checks rendering by sampling the 1280-pixel-wide captured frame around the player's screen
 * position. At averages a 24x24 square into 0–255 channels, and Diff compares two such averages.
 * The first test picks each of the six themes in level select, starts level 0 and checks that the
 * player, the floor block and the green start line are drawn, plus the bloom effect for Grid. The
 * second launches Avatar Dash, walks through its menus to exit, and checks that the host game's
 * menus and level 0 still work.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace HarderPlatformer.Tests
{
    public class ThemeTests
    {
        // Mean colour of a 24x24 square of the frame at the player's screen position plus (dx, dy).
        static Vector3 At(Color[] frame, Vector2 player, int dx, int dy)
        {
            // Pixels are read row-major with a row width of 1280; the sum is divided by 576, which
            // is 24 × 24.
            Vector3 sum = Vector3.Zero;
            for (int y = 0; y < 24; y++)
                for (int x = 0; x < 24; x++)
                    sum += frame[((int)player.X + dx + x) + ((int)player.Y + dy + y) * 1280].ToVector3() * 255;
            return sum / 576;
        }

        /// <summary>
        /// Sum of per-channel absolute differences, so it ranges from 0 to 765 on the 0–255 scale.
        /// </summary>
        static float Diff(Vector3 a, Vector3 b)
        {
            return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y) + Math.Abs(a.Z - b.Z);
        }

        [Fact]
        public void EachThemeChosenInLevelSelectDrawsTheLevelAndThePlayer()
        {
            using (var run = new GameDriver())
            {
                run.LeaveSplash();
                // Unlocks every theme so each of the six can be chosen.
                run.Game.gameData.unlockAllThemes = true;
                for (int t = 0; t < 6; t++)
                {
                    run.Press(Buttons.A);
                    run.Until(() => run.Game.mainMenu.levelSelect, 10, "level select");
                    run.Press(Buttons.DPadDown);
                    // The chosen theme carries over between iterations, so one step right moves
                    // from theme t-1 to theme t.
                    if (t > 0)
                        run.Press(Buttons.DPadRight);
                    run.Press(Buttons.DPadUp);
                    Assert.Equal((ArtTheme)t, run.Game.theme);
                    run.Press(Buttons.A);
                    run.Until(() => !run.Game.inMainMenu, 10, "level 0");
                    // 40 frames pass before the capture so the level is fully drawn.
                    run.Frames(40);
                    Color[] frame = run.Screen();
                    // Screen position is the world position minus the camera position.
                    Vector2 p = run.Game.player.position - new Vector2(run.Game.camPos.X, run.Game.camPos.Y);
                    // The square 84 px right of the player is background and serves as the
                    // reference; the square 148 px right is where the start line is expected.
                    Vector3 empty = At(frame, p, 84, 28), start = At(frame, p, 148, 28);
                    Assert.True(Diff(At(frame, p, 20, 28), empty) > 60, run.Game.theme + ": the player is drawn");
                    Assert.True(Diff(At(frame, p, 20, 92), empty) > 60, run.Game.theme + ": the floor block is drawn");
                    // The start line must be mostly green: G over 150, with R and B under 80.
                    Assert.True(start.Y > 150 && start.X < 80 && start.Z < 80, run.Game.theme + ": the start line is drawn");
                    if (run.Game.theme == ArtTheme.Grid)
                    {
                        // The bloom pass copies the frame, then spreads the bright floor into the dark cell above it.
                        Color[] before = GameDriver.Field<Color[]>(GameDriver.Field<object>(run.Game, "bloom"), "frameData");
                        Vector3 spread = At(frame, p, 84, 40) - At(before, p, 84, 40);
                        Assert.True(At(before, p, 148, 28).Y > 150 && spread.X + spread.Y + spread.Z > 30, "bloom spreads the bright parts");
                    }
                    // These inputs leave the level for the main menu, ready for the next theme.
                    run.Press(Buttons.Start);
                    run.Press(Buttons.DPadUp);
                    run.Press(Buttons.A);
                    run.Until(() => run.Game.inMainMenu, 10, "main menu");
                }
            }
        }

        [Fact]
        public void AvatarDashLoadsRunsAndReturnsToAWorkingMainMenu()
        {
            using (var run = new GameDriver())
            {
                run.LeaveSplash();
                // Two steps up from the first entry reach the item that launches Avatar Dash.
                run.Press(Buttons.DPadUp);
                run.Press(Buttons.DPadUp);
                run.Hold(Buttons.A, true);
                // Holding A while rendering one frame after ResetElapsedTime captures the loading
                // screen before the launch completes.
                run.Game.ResetElapsedTime();
                run.Frames(1);
                Color[] frame = run.Screen();
                int red = 0, black = 0;
                // In this 280x30 strip of 8400 pixels, more than 200 must be bright red and more
                // than 3000 near black.
                for (int y = 345; y < 375; y++)
                    for (int x = 500; x < 780; x++)
                    {
                        Color c = frame[x + y * 1280];
                        red += c.R > 200 && c.G < 60 && c.B < 60 ? 1 : 0;
                        black += c.R < 30 && c.G < 30 && c.B < 30 ? 1 : 0;
                    }
                Assert.True(red > 200 && black > 3000, "Loading Avatar Dash is shown");
                run.Hold(Buttons.A, false);
                run.Until(() => run.Game.runningAvatarDash, 10, "Avatar Dash to start");
                AvatarRun.Menus menus = AvatarRun.AvatarDash.game.menus;
                // A screen counts as open only once it is current and its window has grown to full
                // size, so inputs are pressed on a fully opened screen.
                Func<AvatarRun.Screens, bool> open = screen => menus.currentScreen == screen && GameDriver.Field<float>(menus, "currentWindowSize") >= 1;
                run.Until(() => open(AvatarRun.Screens.Splash), 60, "Avatar Dash's splash");
                run.Press(Buttons.A);
                run.Until(() => open(AvatarRun.Screens.MainMenu), 60, "Avatar Dash's main menu");
                run.Press(Buttons.DPadUp);
                run.Press(Buttons.A);
                run.Until(() => open(AvatarRun.Screens.Exit), 60, "Avatar Dash's exit screen");
                run.Press(Buttons.A);
                run.Until(() => !run.Game.runningAvatarDash && run.Game.inMainMenu, 10, "Return to Dash");
                // Waits up to 150 frames for both fades to finish before driving the menu.
                run.Until(() => !run.Game.fadeIn && !run.Game.fadeOut, 150, "the fade back to the main menu");
                run.Press(Buttons.A);
                run.Until(() => run.Game.mainMenu.levelSelect, 10, "level select");
                run.Press(Buttons.A);
                run.Until(() => !run.Game.inMainMenu, 10, "level 0");
                run.Frames(10);
                Vector2 p = run.Game.player.position - new Vector2(run.Game.camPos.X, run.Game.camPos.Y);
                // Same player-versus-background check as the theme test, showing that drawing
                // still works after returning from Avatar Dash.
                Assert.True(Diff(At(run.Screen(), p, 20, 28), At(run.Screen(), p, 84, 28)) > 60, "the player is drawn");
            }
        }
    }
}
