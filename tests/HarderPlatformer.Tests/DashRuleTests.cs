/*
 * Tests game rules that can be checked apart from the menus: the high-score table's ordering and
 * persistence, sampling of avatar animation clips, blending between clips in
 * AvatarAnimationController, and the camera, pickups, landings and collapsing platforms during a
 * run. The clip tests build synthetic clips in which a bone's translation X equals a base offset
 * plus the frame index. A sampled X therefore tells both which clip and which fractional frame was
 * used. The run tests reach a live run through the DashTests helpers, then move the player
 * directly and wait for the rule to show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AvatarRun;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace HarderPlatformer.Tests
{
    public class DashRuleTests
    {
        /// <summary>
        /// Sets the load request flag and runs two updates so the component has read the table
        /// saved under the current storage root before it is used.
        /// </summary>
        static HighscoreComponent LoadedScores()
        {
            var scores = new HighscoreComponent(null, null, "AvatarDash");
            scores.userWantsToLoad_ = true;
            scores.Update(new GameTime());
            scores.Update(new GameTime());
            return scores;
        }

        /// <summary>
        /// Fills a ten-entry buffer; GetHighscores returns how many entries it filled, and scores
        /// and gamer names come back as parallel arrays of that length.
        /// </summary>
        static long[] Table(HighscoreComponent scores, out string[] gamers)
        {
            var shown = new Highscore[10];
            int n = scores.GetHighscores(shown);
            gamers = shown.Take(n).Select(h => h.Gamer).ToArray();
            return shown.Take(n).Select(h => h.Score).ToArray();
        }

        [Fact]
        public void HighscoresKeepTheTenBestFirstTiesInOrderAndPersistTheirClearing()
        {
            // A fresh temporary root makes the table start empty and keeps what this test saves
            // apart from other tests.
            StorageDevice.RootPath = Directory.CreateTempSubdirectory("hp-tests").FullName;
            HighscoreComponent scores = LoadedScores();
            foreach (long s in new long[] { 50, 10, 90, 20, 80, 30, 70, 40, 60, 100, 5 })
                scores.SetNewScore(PlayerIndex.One, s, "");
            scores.SetNewScore(PlayerIndex.Two, 50, "");
            string[] gamers;
            // Eleven scores from player one and a 50 from player two leave the ten best; 10 and 5
            // fall off, and the two 50s sit at places five and six with the earlier entry first.
            Assert.Equal(new long[] { 100, 90, 80, 70, 60, 50, 50, 40, 30, 20 }, Table(scores, out gamers));
            Assert.Equal(new[] { "Player1", "Player2" }, gamers.Skip(5).Take(2));
            // A second component loading from the same root must see the same table, which shows
            // SetNewScore saved it.
            Assert.Equal(Table(scores, out gamers), Table(LoadedScores(), out gamers));
            scores.ClearHighscores();
            // Clearing must also reach storage: a new load afterwards finds nothing.
            Assert.Empty(Table(LoadedScores(), out gamers));
        }

        /// <summary>
        /// Every bone gets the same keys: frame f turns by 0.1f * f radians about Up and sits at X
        /// = x + f, so Clip(4, 0, ...) has X 0, 1, 2, 3.
        /// </summary>
        static AvatarAnimationEx Clip(int frames, float x, AvatarAnims type, bool loop, int fps)
        {
            var bones = new AvatarAnimationEx.SFrame[AvatarAnimationEx.BoneCount];
            for (int b = 0; b < bones.Length; b++)
            {
                bones[b] = new AvatarAnimationEx.SFrame { rotation = new Quaternion[frames], translation = new Vector3[frames] };
                for (int f = 0; f < frames; f++)
                {
                    bones[b].rotation[f] = Quaternion.CreateFromAxisAngle(Vector3.Up, f * 0.1f);
                    bones[b].translation[f] = new Vector3(x + f, 0, 0);
                }
            }
            return new AvatarAnimationEx(bones, frames) { type = type, Loop = loop, FramesPerSecond = fps };
        }

        [Fact]
        public void ClipSamplingInterpolatesWrapsWhenLoopingAndHoldsTheLastFrame()
        {
            AvatarAnimationEx clip = Clip(4, 0, AvatarAnims.Roll, false, 30);
            // At 30 fps, 1.5/30 s is frame 1.5, halfway between X 1 and X 2 and between rotations
            // 0.1 and 0.2 about Y.
            Matrix between = clip.GetBoneTransformsForTime(1.5f / 30)[7];
            Assert.Equal(1.5f, between.Translation.X, 4);
            Assert.Equal(Matrix.CreateRotationY(0.15f).M13, between.M13, 4);
            // Past the end of a non-looping clip the last frame holds: frame 10 reads as frame 3.
            Assert.Equal(3f, clip.GetBoneTransformsForTime(10f / 30)[0].Translation.X, 4);
            clip.Loop = true;
            // Looping wraps over the four frames: frame 4.5 reads as 0.5 and frame 9.5 as 1.5.
            Assert.Equal(0.5f, clip.GetBoneTransformsForTime(4.5f / 30)[0].Translation.X, 4);
            Assert.Equal(1.5f, clip.GetBoneTransformsForTime(9.5f / 30)[0].Translation.X, 4);
        }

        [Fact]
        public void ControllerBlendsClipsInPlayAndRollGoesBackToRun()
        {
            using (var run = new GameDriver())
            {
                AvatarDash dash = DashTests.EnterDash(run);
                dash.menus.currentScreen = Screens.Ingame;
                // The screen is set to Ingame before the controller is driven.
                var c = new AvatarAnimationController(dash.Content, new AvatarRun.Player(PlayerIndex.One), AvatarAnims.Run);
                AvatarAnimationEx running = Clip(40, 0, AvatarAnims.Run, true, 40), jump = Clip(40, 100, AvatarAnims.Jump, true, 40), roll = Clip(20, 200, AvatarAnims.Roll, false, 40);
                c.Animations[AvatarAnims.Run] = running;
                // Starting from the synthetic run clip makes every sampled X come from these
                // clips; the jump sits 100 above it and the roll 200.
                GameDriver.SetField(c, "currentAnimation", running);
                c.Play(jump, 0);
                c.Update(TimeSpan.FromMilliseconds(125));
                // After 125 ms at 40 fps both clips are at frame 5, X 5 and X 105, and the bone
                // reads their midpoint, 55.
                Assert.Equal(55f, c.BoneTransforms[0].Translation.X, 3);
                c.Update(TimeSpan.FromMilliseconds(125));
                Assert.Same(jump, c.CurrentAnimation);
                // By 250 ms the blend is over and only the jump is sampled, at frame 10.
                Assert.Equal(110f, c.BoneTransforms[0].Translation.X, 3);
                c.Play(roll, 100);
                c.Update(TimeSpan.FromMilliseconds(100));
                Assert.Same(roll, c.CurrentAnimation);
                // 100 ms after Play(roll, 100) the roll is current and reads its first frame, X
                // 200.
                Assert.Equal(200f, c.BoneTransforms[0].Translation.X, 3);
                for (int i = 0; i < 7; i++)
                    c.Update(TimeSpan.FromMilliseconds(50));
                Assert.Same(roll, c.CurrentAnimation);
                Assert.Null(c.targetAnimation);
                // After 350 ms more the roll reads frame 18, X 218, with no other clip queued yet.
                Assert.Equal(218f, c.BoneTransforms[0].Translation.X, 3);
                c.Update(TimeSpan.FromMilliseconds(100));
                // Another 100 ms takes the 20-frame non-looping roll past its end, and the run
                // clip becomes the target again.
                Assert.Same(running, c.targetAnimation);
            }
        }

        [Theory, InlineData(0), InlineData(1)]
        public void CameraFollowsThePlayerShakesOnTheMountainAndPlatformsOutOfViewAreRecycled(int theme)
        {
            using (var run = new GameDriver())
            {
                // The second theme can be picked only outside trial mode, so trial is on just for
                // theme 0.
                Guide.SimulateTrialMode = theme == 0;
                AvatarDash dash = DashTests.StartRun(run, 0, theme);
                AvatarRun.Player p = dash.players[0];
                Platform first = dash.platforms[0], solid = DashTests.Solid(dash);
                // The run goes toward -X, so placing the player just past the near edge of a later
                // platform leaves the first platform behind the view.
                p.position = new Vector3(solid.collision.Max.X - 1, solid.getHeight(p.index) + 0.1f, 0);
                run.Until(() => !dash.platforms.Contains(first), 120, "the first platform's recycling");
                // The platform left behind is dropped from the list, and the list stays at five.
                Assert.Equal(5, dash.platforms.Count);
                Assert.Equal(ContainmentType.Disjoint, p.camera.Frustum.Contains(first.collision));
                // The camera settles about 13 units ahead of the player along -X, within 2.
                run.Until(() => Math.Abs(p.camera.Position.X - p.position.X + 13) < 2, 120, "the camera to catch up");
                // For theme 1 the view is shaken away from the plain look-at matrix; for theme 0
                // it equals that matrix.
                Assert.Equal(theme == 1, p.camera.View != Matrix.CreateLookAt(p.camera.Position, p.camera.Target, p.camera.Up));
            }
        }

        [Fact]
        public void PickupsEdgeLandingsAndCollapsingPlatforms()
        {
            using (var run = new GameDriver())
            {
                AvatarDash dash = DashTests.StartRun(run);
                AvatarRun.Player p = dash.players[0];
                Platform solid = DashTests.Solid(dash);
                // Score runs at half the distance toward -X; what is left over is bonus.
                Func<float> bonus = () => p.score + 0.5f * p.position.X;
                // Places the player 0.3 above the platform, fromEdge in from its near edge, with
                // no vertical speed, so a landing comes next.
                Action<Platform, float> dropOn = (pl, fromEdge) =>
                {
                    p.position = new Vector3(pl.collision.Max.X - fromEdge, pl.getHeight(p.index) + 0.3f, 0);
                    p.velocity.Y = 0;
                };

                p.sweatAmount = 0.5f;
                float before = bonus();
                GameDriver.Field<List<Powerup>>(dash, "deoderant").Add(new Powerup(p.position + new Vector3(-3, 1, 0), PowerupType.ClearSweat));
                run.Until(() => p.sweatDecreaseAmount > 0, 60, "the pickup");
                // A sweat bottle adds 25 to the score beyond the distance part.
                Assert.Equal(25f, bonus() - before, 0);
                float sweat = p.sweatAmount;
                run.Until(() => p.sweatAmount < sweat - 0.005f, 60, "the bottle to cool the sweat");

                // A feather's low gravity ends once, and does not cancel a later feather's.
                Powerup feather = new Powerup(p.position + new Vector3(-3, 1, 0), PowerupType.LowGravity);
                GameDriver.Field<List<Powerup>>(dash, "deoderant").Add(feather);
                // A feather halves gravity from -62 to -31; updating the feather at 10 s of total
                // time ends it.
                run.Until(() => p.gravity.Y == -31f, 60, "the feather");
                feather.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(10)));
                Assert.Equal(-62f, p.gravity.Y);
                feather = new Powerup(p.position + new Vector3(-3, 1, 0), PowerupType.LowGravity);
                GameDriver.Field<List<Powerup>>(dash, "deoderant").Add(feather);
                run.Until(() => p.gravity.Y == -31f, 60, "the second feather");
                feather.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(10)));

                dropOn(solid, 0.2f);
                before = bonus();
                run.Until(() => p.position.Y == solid.getHeight(p.index), 30, "the edge landing");
                // Landing 0.2 from the edge earns a 50 bonus and counts as a landing; landing 6 in
                // earns nothing and adds no count.
                Assert.Equal(50f, bonus() - before, 0);
                Assert.Equal(1, p.landings);
                dropOn(solid, 6);
                before = bonus();
                run.Until(() => p.position.Y == solid.getHeight(p.index), 30, "the landing");
                Assert.Equal(0f, bonus() - before, 0);

                // A collapsing platform placed 200 ahead along -X.
                var bridge = new Platform(new Vector3(p.position.X - 200, 0, 0), 8.1f, null, true);
                dash.platforms.Add(bridge);
                dropOn(bridge, 0.2f);
                run.Until(() => bridge.collapseState[PlayerIndex.One].collapsing, 30, "the landing on the bridge");
                float height = bridge.getHeight(PlayerIndex.One), clock = dash.speedRunCounter;
                run.Frames(5);
                // Once the bridge is collapsing, player one's copy drops 0.5 in height for each
                // unit speedRunCounter drops, while player two's copy keeps its height of 5.
                Assert.Equal(0.5f, (height - bridge.getHeight(PlayerIndex.One)) / (clock - dash.speedRunCounter), 2);
                Assert.Equal(5f, bridge.getHeight(PlayerIndex.Two));
                // The edge landing on the bridge adds no landing to the count.
                Assert.Equal(1, p.landings);
            }
        }
    }
}
