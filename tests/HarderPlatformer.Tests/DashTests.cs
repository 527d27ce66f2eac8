/*
 * Drives the whole game through its menus with a simulated pad and checks what each Avatar Dash
 * screen and run does. Screen, Go, EnterDash and StartRun turn button presses into waits until a
 * menu screen is fully open; later tests here and in DashRuleTests use them to reach a run. Heard
 * keeps a static set of cue names sampled from the audio engine after frames, because finished
 * cues leave the engine's list on the next update. The tests then move players, add powerups or
 * read pixels from the rendered frame to check scores, views, badges, volumes and saved high
 * scores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AvatarRun;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace HarderPlatformer.Tests
{
    public class DashTests
    {
        /// <summary>Waits for the screen with its window fully open: Avatar Dash's menus take input only then.</summary>
        internal static void Screen(GameDriver run, Screens s)
        {
            Menus menus = AvatarDash.game.menus;
            run.Until(() => menus.currentScreen == s && GameDriver.Field<float>(menus, "currentWindowSize") >= 1, 90, s.ToString());
        }

        /// <summary>
        /// Presses, then waits: Go returns only once s is fully open, so the next press reaches
        /// that screen.
        /// </summary>
        internal static void Go(GameDriver run, Buttons b, Screens s)
        {
            run.Press(b);
            Screen(run, s);
        }

        /// <summary>Game1's splash, its main menu's Avatar Dash (two up from Play, in trial and paid alike), Avatar Dash's splash.</summary>
        internal static AvatarDash EnterDash(GameDriver run)
        {
            // heard is static and shared by all tests, so cues from an earlier game are dropped
            // first.
            heard.Clear();
            run.LeaveSplash();
            run.Press(Buttons.DPadUp);
            run.Press(Buttons.DPadUp);
            run.Press(Buttons.A);
            // Waits up to 30 frames for Game1 to hand over to Avatar Dash.
            run.Until(() => run.Game.runningAvatarDash, 30, "Avatar Dash");
            Screen(run, Screens.Splash);
            return AvatarDash.game;
        }

        /// <summary>From Game1's splash, or Avatar Dash's splash or main menu, to a run: the main menu item (0 Speed Run, 1 Survival), the theme, every pad joined.</summary>
        internal static AvatarDash StartRun(GameDriver run, int item = 0, int theme = 0, VirtualPad pad2 = null)
        {
            // Reuses a running Avatar Dash instead of entering it again, so StartRun works after
            // EnterDash or from its main menu.
            AvatarDash dash = run.Game.runningAvatarDash ? AvatarDash.game : EnterDash(run);
            if (dash.menus.currentScreen == Screens.Splash)
                Go(run, Buttons.A, Screens.MainMenu);
            for (int i = 0; i < item; i++)
                run.Press(Buttons.DPadDown);
            Go(run, Buttons.A, Screens.ThemeSelect);
            // Theme 1 is one step right; in trial that press leaves theme 0 picked.
            if (theme == 1)
                run.Press(Buttons.DPadRight);
            Go(run, Buttons.A, Screens.PlayerJoin);
            // Pad one joins, and a second pad also joins if one is given.
            run.Press(Buttons.A);
            if (pad2 != null)
                pad2.Press(Buttons.A);
            int pads = pad2 == null ? 1 : 2;
            // The run is started only after every joined player has an avatar renderer.
            run.Until(() => dash.players.Count == pads && dash.players.All(p => p.avatarRenderer != null), 300, "the avatars");
            // A is held for one frame and the cue list is sampled right away, because the begin
            // cue can leave the engine's list a frame later; sampling goes on each frame until the
            // screen is Ingame.
            run.Hold(Buttons.A, true);
            run.Frames(1);
            Heard(dash, "begin");
            run.Hold(Buttons.A, false);
            run.Until(() => { Heard(dash, "begin"); return dash.menus.currentScreen == Screens.Ingame; }, 60, "the run");
            return dash;
        }

        internal static IList Cues(AvatarDash dash)
        {
            // Reads AudioEngine's non-public ActiveCues list by reflection.
            return (IList)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dash.audioEngine);
        }

        /// <summary>Cues still playing are listed until the next frame's update lets them go: sampled after each frame, they tell what played.</summary>
        static readonly HashSet<string> heard = new HashSet<string>();

        static bool Heard(AvatarDash dash, string cue)
        {
            // Adds to the set, so a cue heard once stays heard after it leaves the engine's list.
            heard.UnionWith(Cues(dash).Cast<Cue>().Select(c => c.Name));
            return heard.Contains(cue);
        }

        /// <summary>A later platform to set a player on: one that does not collapse, without its arch, and no falling obstacles.</summary>
        internal static Platform Solid(AvatarDash dash)
        {
            GameDriver.Field<List<FallingObstacle>>(dash, "fallingObstacles").Clear();
            // Skip(1) passes over the first platform; First throws if no later platform is solid.
            Platform solid = dash.platforms.Skip(1).First(p => !p.collapsable);
            solid.hasArch = false;
            return solid;
        }

        /// <summary>The colour of the placeholder texts and badges (game over, winner, tied).</summary>
        static readonly Color Badge = new Color(220, 220, 230);

        static Color At(GameDriver run, int x, int y)
        {
            // The frame is row-major and 1280 pixels wide, so pixel (x, y) is at y * 1280 + x.
            return run.Screen()[y * 1280 + x];
        }

        [Fact]
        public void SplashAndMainMenuLeadToTheirScreensAndBack()
        {
            using (var run = new GameDriver())
            {
                EnterDash(run);
                Go(run, Buttons.A, Screens.MainMenu);
                // B on the main menu goes back to the splash.
                Go(run, Buttons.B, Screens.Splash);
                Go(run, Buttons.A, Screens.MainMenu);
                // Two steps down is Highscores; from the main menu as Highscores leaves it, one
                // step up reaches Exit.
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.DPadDown);
                Go(run, Buttons.A, Screens.Highscores);
                Go(run, Buttons.B, Screens.MainMenu);
                run.Press(Buttons.DPadUp);
                Go(run, Buttons.A, Screens.Exit);
                Go(run, Buttons.B, Screens.MainMenu);
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void ThemeSelectSpinsThePickedPreview(bool trial)
        {
            using (var run = new GameDriver())
            {
                Guide.SimulateTrialMode = trial;
                AvatarDash dash = EnterDash(run);
                Go(run, Buttons.A, Screens.MainMenu);
                Go(run, Buttons.A, Screens.ThemeSelect);
                // Right moves to theme 1 only outside trial; in trial the pick stays at theme 0,
                // and that is the preview expected to spin.
                run.Press(Buttons.DPadRight);
                // One rotation per theme preview, read live as frames run.
                List<float> spin = GameDriver.Field<List<float>>(dash.menus, "themeSelectRotation");
                int picked = trial ? 0 : 1;
                float before = spin[picked];
                run.Frames(5);
                Assert.True(spin[picked] > before, "the focused preview spins");
                Go(run, Buttons.A, Screens.PlayerJoin);
                // Confirming stores the focused theme in selectedTheme.
                Assert.Equal(picked, dash.menus.selectedTheme);
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void PlayerJoinTakesTheFirstPadAsPlayerOneAndASecondPad(bool trial)
        {
            using (var run = new GameDriver())
            using (var pad2 = new VirtualPad(run))
            {
                Guide.SimulateTrialMode = trial;
                AvatarDash dash = EnterDash(run);
                Go(run, Buttons.A, Screens.MainMenu);
                Go(run, Buttons.A, Screens.ThemeSelect);
                Go(run, Buttons.A, Screens.PlayerJoin);
                // The second pad joins first, so it becomes the first player in the list while
                // keeping PlayerIndex.Two.
                pad2.Press(Buttons.A);
                run.Until(() => dash.players.Count == 1 && dash.players[0].avatarRenderer != null, 300, "player one's avatar");
                Assert.Equal(PlayerIndex.Two, dash.players[0].index);
                run.Press(Buttons.A);
                run.Frames(3);
                // In trial only one player may join, so the first pad's A leaves the count at one;
                // outside trial it joins as a second player.
                Assert.Equal(trial ? 1 : 2, dash.players.Count);
                if (!trial)
                {
                    // B takes the first pad back out; pressing A again rejoins it once its avatar
                    // loads.
                    run.Press(Buttons.B);
                    Assert.Single(dash.players);
                    run.Press(Buttons.A);
                    run.Until(() => dash.players.Count == 2 && dash.players[1].avatarRenderer != null, 300, "player two's avatar");
                }
                // A from the pad that joined first starts the run.
                pad2.Press(Buttons.A);
                run.Until(() => dash.menus.currentScreen == Screens.Ingame, 60, "the run");
            }
        }

        [Fact]
        public void RunGoesOnItsOwnAJumpsAndAFallEndsIt()
        {
            using (var run = new GameDriver())
            {
                AvatarDash dash = StartRun(run);
                AvatarRun.Player p = dash.players[0];
                List<Vector3> clouds = GameDriver.Field<List<Vector3>>(GameDriver.Field<Clouds>(dash, "clouds"), "positions");
                Vector3[] sky = clouds.ToArray();
                float x = p.position.X;
                int jumps = p.jumpCount;
                run.Until(() => p.position.X < x - 1, 60, "the run toward -X");
                // Clouds drift toward +X while the run goes toward -X, and their heights stay the
                // same.
                Assert.All(clouds.Zip(sky), c => Assert.True(c.First.X > c.Second.X && c.First.Y == c.Second.Y, "clouds drift"));
                run.Hold(Buttons.A, true);
                run.Until(() => p.position.Y > p.groundHeight + 2, 30, "a jump");
                run.Hold(Buttons.A, false);
                Assert.Equal(jumps + 1, p.jumpCount);
                // One unit short of the first platform's far end, the player soon runs off it and
                // falls until game over at or below 0.
                p.position.X = dash.platforms[0].collision.Min.X + 1;
                run.Until(() => p.gameOver, 120, "the fall");
                Assert.True(p.position.Y <= 0);
            }
        }

        [Theory, InlineData(0), InlineData(1)]
        public void SpeedRunEndsWhenTimeIsUpSurvivalWhenAllAreOut(int mode)
        {
            using (var run = new GameDriver())
            {
                // Survival is locked in trial, so trial is on only for the speed run.
                Guide.SimulateTrialMode = mode == 0;
                AvatarDash dash = StartRun(run, mode);
                AvatarRun.Player p = dash.players[0];
                // With 0.3 on the counter and six units of platform left, a speed run ends on time
                // while the player is still up, and survival, whose counter does not move, ends in
                // the fall.
                dash.speedRunCounter = 0.3f;
                p.position.X = dash.platforms[0].collision.Min.X + 6;
                run.Until(() => p.gameOver, 120, "the end of the run");
                Assert.Equal(mode == 0 ? 0 : 0.3f, dash.speedRunCounter);
                Assert.Equal(mode == 0, p.position.Y > 0);
                run.Until(() => dash.menus.currentScreen == Screens.Stats, 200, "the stats");
                Screen(run, Screens.Stats);
                // From stats, B leads to the Buy screen in trial and to the main menu otherwise.
                Go(run, Buttons.B, mode == 0 ? Screens.Buy : Screens.MainMenu);
            }
        }

        [Fact]
        public void TwoPlayersGetAViewEach()
        {
            using (var run = new GameDriver())
            using (var pad2 = new VirtualPad(run))
            {
                Guide.SimulateTrialMode = false;
                AvatarDash dash = StartRun(run, 0, 0, pad2);
                var views = GameDriver.Field<List<Microsoft.Xna.Framework.Graphics.RenderTarget2D>>(dash, "renderTargets");
                // Each player's view renders to its own 1280 by 360 target, so the frame is split
                // into top and bottom.
                Assert.All(views, v => Assert.Equal(new Point(1280, 360), new Point(v.Width, v.Height)));
                AvatarRun.Player one = dash.players[0], two = dash.players[1];
                // Player one set at the end of the first platform, player two on the second.
                Platform next = Solid(dash);
                // Player one starts one unit short of the first platform's far end, so falls soon;
                // player two starts on a later solid platform.
                one.position.X = dash.platforms[0].collision.Min.X + 1;
                two.position = new Vector3(next.collision.Max.X - 1, next.getHeight(two.index) + 0.1f, 0);
                // The bottle is placed well off player one's path and is added only to measure its
                // spin.
                Powerup bottle = new Powerup(one.position + new Vector3(-50, 30, 0), PowerupType.ClearSweat);
                GameDriver.Field<List<Powerup>>(dash, "deoderant").Add(bottle);
                float spin = GameDriver.Field<float>(bottle, "rotation"), clock = dash.speedRunCounter;
                run.Until(() => one.gameOver, 300, "player one's fall");
                Assert.False(two.gameOver);
                // The bottle turns about 3 radians for each unit the run counter goes down.
                Assert.Equal(3f, (GameDriver.Field<float>(bottle, "rotation") - spin) / (clock - dash.speedRunCounter), 1);
                run.Frames(2);
                // Two frames after player one's fall, the badge colour shows at the centre of the
                // top view (640, 180) and not at the centre of the bottom view (640, 540).
                Assert.Equal(Badge, At(run, 640, 180));
                Assert.NotEqual(Badge, At(run, 640, 540));
                // Player two's camera keeps going toward -X after player one's has stopped.
                run.Until(() => two.camera.Position.X < one.camera.Position.X - 10, 60, "player two's view to run on");
                two.position.X = next.collision.Min.X + 1;
                run.Until(() => dash.menus.currentScreen == Screens.Stats, 300, "the stats");
                Screen(run, Screens.Stats);
                // Player two ran longer and so scores more; the badge shows at (790, 380) and not
                // at (490, 380).
                Assert.True(two.score > one.score + 1);
                Assert.Equal(Badge, At(run, 790, 380));
                Assert.NotEqual(Badge, At(run, 490, 380));
            }
        }

        [Fact]
        public void PauseStartStopsAndResumesBackQuits()
        {
            using (var run = new GameDriver())
            {
                AvatarDash dash = StartRun(run);
                AvatarRun.Player p = dash.players[0];
                run.Press(Buttons.Start);
                // Start toggles pause, and while paused the player does not move.
                Assert.True(dash.paused);
                float x = p.position.X;
                run.Frames(5);
                Assert.Equal(x, p.position.X);
                run.Press(Buttons.Start);
                Assert.False(dash.paused);
                run.Frames(3);
                Assert.True(p.position.X < x);
                run.Press(Buttons.Start);
                Assert.True(dash.paused);
                // Back held for one frame while paused quits to the main menu and clears the
                // pause.
                run.Hold(Buttons.Back, true);
                run.Frames(1);
                run.Hold(Buttons.Back, false);
                Assert.False(dash.paused);
                Assert.Equal(Screens.MainMenu, dash.menus.currentScreen);
            }
        }

        [Fact]
        public void StatsCountTheRunAPlaysAgainAndScoresGoToHighScores()
        {
            using (var run = new GameDriver())
            {
                Guide.SimulateTrialMode = false;
                AvatarDash dash = StartRun(run);
                AvatarRun.Player p = dash.players[0];
                // Set just above the near edge of a later platform, with a bottle on the way; then near its far end.
                Platform next = Solid(dash);
                // 0.2 in from the near edge and 0.3 up with no vertical speed, so the landing is
                // an edge landing; the bottle lies 4 further along the run.
                p.position = new Vector3(next.collision.Max.X - 0.2f, next.getHeight(p.index) + 0.3f, 0);
                p.velocity.Y = 0;
                GameDriver.Field<List<Powerup>>(dash, "deoderant").Add(new Powerup(p.position + new Vector3(-4, 0.7f, 0), PowerupType.ClearSweat));
                run.Until(() => p.deoderant == 1, 120, "the bottle");
                p.position.X = next.collision.Min.X + 1;
                run.Until(() => dash.menus.currentScreen == Screens.Stats, 300, "the stats");
                Screen(run, Screens.Stats);
                Assert.Equal(1, p.landings);
                Assert.Equal(1, p.deoderant);
                long score = (long)Math.Round(p.score);
                // The bottle's 25 and the edge landing's 50 give at least 75, with the distance
                // score on top.
                Assert.True(score >= 75);
                // A on stats starts the next run, with score and counts reset.
                run.Press(Buttons.A);
                run.Until(() => dash.menus.currentScreen == Screens.Ingame, 60, "the next run");
                Assert.True(p.score < 10);
                Assert.Equal(new[] { 0, 0 }, new[] { p.landings, p.deoderant });
                var shown = new Highscores.Highscore[10];
                // The finished run's score, rounded, is the only entry in the global table.
                Assert.Equal(1, Highscores.HighscoreComponent.Global.GetHighscores(shown));
                Assert.Equal(score, shown[0].Score);
            }
        }

        [Fact]
        public void HighScoresListToggleClearAndKeepAcrossRestarts()
        {
            string root;
            using (var run = new GameDriver())
            {
                // The first game's StorageRoot is handed to the second, so the second reads the
                // same saved scores.
                root = run.StorageRoot;
                AvatarDash dash = EnterDash(run);
                Go(run, Buttons.A, Screens.MainMenu);
                // Waits for the global table to finish loading before adding scores to it.
                run.Until(() => GameDriver.Field<bool>(Highscores.HighscoreComponent.Global, "loaded"), 30, "the scores");
                Highscores.HighscoreComponent.Global.SetNewScore(PlayerIndex.One, 120, "");
                Highscores.HighscoreComponent.Global.SetNewScore(PlayerIndex.One, 300, "");
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.DPadDown);
                Go(run, Buttons.A, Screens.Highscores);
                Assert.Equal(2, GameDriver.Field<int>(dash.menus, "numberScores"));
                // X switches the list to online scores, and the count shown stays at two.
                run.Press(Buttons.X);
                Assert.True(GameDriver.Field<bool>(dash.menus, "getOnlineScores"));
                Assert.Equal(2, GameDriver.Field<int>(dash.menus, "numberScores"));
            }
            using (var run = new GameDriver(root))
            {
                AvatarDash dash = EnterDash(run);
                Go(run, Buttons.A, Screens.MainMenu);
                run.Until(() => GameDriver.Field<bool>(Highscores.HighscoreComponent.Global, "loaded"), 30, "the scores");
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.DPadDown);
                Go(run, Buttons.A, Screens.Highscores);
                var shown = GameDriver.Field<Highscores.Highscore[]>(dash.menus, "scores");
                Assert.Equal(2, GameDriver.Field<int>(dash.menus, "numberScores"));
                // After the restart both scores are back, best first.
                Assert.Equal(new[] { 300L, 120L }, new[] { shown[0].Score, shown[1].Score });
                // Y asks to clear, and A confirms and returns to an empty list.
                Go(run, Buttons.Y, Screens.ClearScores);
                Go(run, Buttons.A, Screens.Highscores);
                Assert.Equal(0, GameDriver.Field<int>(dash.menus, "numberScores"));
            }
        }

        [Fact]
        public void HelpOptionsSetTheVolumesAndOpenTheHelpPage()
        {
            using (var run = new GameDriver())
            {
                AvatarDash dash = EnterDash(run);
                Go(run, Buttons.A, Screens.MainMenu);
                // Three steps down is Help and Options.
                for (int i = 0; i < 3; i++)
                    run.Press(Buttons.DPadDown);
                Go(run, Buttons.A, Screens.HelpOptions);
                // On the second entry, one step right sets the music volume to 0.8.
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.DPadRight);
                Assert.Equal(0.8f, MediaPlayer.Volume, 3);
                // On the third entry, two steps left set the effects volume to 0.8, and the same
                // value reaches the audio engine's Default category.
                run.Press(Buttons.DPadDown);
                run.Press(Buttons.DPadLeft);
                run.Press(Buttons.DPadLeft);
                Assert.Equal(0.8f, dash.sfxVolume, 3);
                Assert.Equal(0.8f, GameDriver.Field<float[]>(dash.audioEngine.GetCategory("Default"), "_volume")[0], 3);
                // The fourth entry opens the help page, and B twice goes back to the main menu.
                run.Press(Buttons.DPadDown);
                Go(run, Buttons.A, Screens.Help);
                Go(run, Buttons.B, Screens.HelpOptions);
                Go(run, Buttons.B, Screens.MainMenu);
            }
        }

        [Fact]
        public void BuyScreensInTrialAndCantBuyWhereTheMarketplaceFails()
        {
            using (var run = new GameDriver())
            {
                EnterDash(run);
                Go(run, Buttons.A, Screens.MainMenu);
                // One step down opens Buy; A there, where the purchase cannot go through, shows
                // CantBuy, and A from CantBuy returns to the main menu.
                run.Press(Buttons.DPadDown);
                Go(run, Buttons.A, Screens.Buy);
                Go(run, Buttons.A, Screens.CantBuy);
                Go(run, Buttons.A, Screens.MainMenu);
                // Four steps down from there reaches Buy again, and B backs out.
                for (int i = 0; i < 4; i++)
                    run.Press(Buttons.DPadDown);
                Go(run, Buttons.A, Screens.Buy);
                Go(run, Buttons.B, Screens.MainMenu);
            }
        }

        [Fact]
        public void SoundPlaysCuesForMenusAndPlayAndASongPerTheme()
        {
            using (var run = new GameDriver())
            {
                Guide.SimulateTrialMode = false;
                AvatarDash dash = EnterDash(run);
                // Avatar Dash starts its own song on entry.
                Assert.Equal("Chee Zee Beach", MediaPlayer.Queue.ActiveSong.Name);
                // A pressed on the splash plays click4, sampled in the frame it is held.
                run.Hold(Buttons.A, true);
                run.Frames(1);
                run.Hold(Buttons.A, false);
                Assert.True(Heard(dash, "click4"));
                Screen(run, Screens.MainMenu);
                // StartRun with theme 1 plays begin and switches to that theme's song.
                StartRun(run, 0, 1);
                Assert.True(Heard(dash, "begin"));
                Assert.Equal("Chee Zee Cave", MediaPlayer.Queue.ActiveSong.Name);
                // Running plays step, and holding A to jump plays spring.
                run.Until(() => Heard(dash, "step"), 60, "a step");
                run.Hold(Buttons.A, true);
                run.Until(() => Heard(dash, "spring"), 30, "a jump");
                run.Frames(30);
                // After 30 more frames, finished cues have left the engine's list, so it holds
                // fewer than five.
                Assert.True(Cues(dash).Count < 5, "finished cues are let go");
            }
        }
    }
}
