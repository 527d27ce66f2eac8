/*
 * Runs one player of an endless runner, who moves along negative X: per-frame movement, jumping
 * and landing on the shared platform list, score, a sweat meter that ends the run, a follow camera
 * and the avatar, shadow and HUD drawing. LoadContent must run before Update or Draw, because it
 * creates the camera and animation controller that avatar loading and every frame rely on. Each
 * frame Update lazily loads an avatar, then UpdateAvatarMovement reads the pad and calls
 * findRunSurface, which sets gravityOn, groundHeight, shadowHeight and inAir from the platform
 * under the player. Movement then integrates velocity, and HandleCameraInput places the camera and
 * refreshes the collision box. Draw uses the shadow height found there, renders the mugshot into a
 * 64x64 target once, and drawSmash and drawHud add overlays afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace AvatarRun
{
    /// <summary>
    /// Holds one gamepad's runner and reads the shared game state (platforms, shark, menus,
    /// players) through AvatarDash.game on every call.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Camera tilt about X of π/20; it and the rotation below are baked into arcMat and rotMat
        /// once, in the constructor.
        /// </summary>
        private const float CameraDefaultArc = (float)Math.PI / 20.0f;
        private const float CameraDefaultRotation = (float)Math.PI;
        /// <summary>
        /// Camera distance before split-screen scaling; UpdateAspectRatio divides it by the aspect
        /// when the aspect is above 2.
        /// </summary>
        private const float CameraDefaultDistance = 12.0f;

        /// <summary>
        /// Which player is this?
        /// </summary>
        public PlayerIndex index;
        /// <summary>
        /// Camera which is assinged to this character
        /// </summary>
        public Camera camera;

        /// <summary>
        /// Player's position
        /// </summary>
        public Vector3 position = new Vector3(0.0f, 12.0f, 0.0f);
        /// <summary>
        /// Player's acceleration
        /// </summary>
        private Vector3 acceleration;
        /// <summary>
        /// Player's velocity
        /// </summary>
        public Vector3 velocity;
        /// <summary>
        /// What does the gravity normal look like?
        /// </summary>
        public Vector3 gravity = new Vector3(0.0f, -62.0f, 0.0f);
        /// <summary>
        /// Is gravity on for this player?
        /// </summary>
        public bool gravityOn = true;
        /// <summary>
        /// For how long should gravity effect become slower?
        /// </summary>
        private float jumpPower = 0.5f;
        /// <summary>
        /// At what height is the ground at right now?
        /// </summary>
        public float groundHeight;
        /// <summary>
        /// At what speed does this player move?
        /// </summary>
        public float speed = -5.0f;
        /// <summary>
        /// Has the player pressed start to start the run?
        /// </summary>
        public bool startRunning;
        /// <summary>
        /// Player matrix
        /// </summary>
        private Matrix world;
        /// <summary>
        /// Player score
        /// </summary>
        public float score;

        /// <summary>
        /// Incremented once per jump, on the frame it starts, when vertical velocity is still
        /// exactly zero.
        /// </summary>
        public int jumpCount;
        /// <summary>
        /// Counts edge landings only, the ones that earn the 50-point bonus in findRunSurface.
        /// </summary>
        public int landings;
        public int deoderant;
        public bool sharkBit;

        /// <summary>
        /// Rebuilt from position by updateCollision every time HandleCameraInput runs.
        /// </summary>
        public BoundingBox collision;

        //footstep timing.
        private float footstepTime;

        //fade effect when game over.
        public float gameoverFade;

        /// <summary>
        /// any edge jumps
        /// </summary>
        public List<ScorePopup> scorePopups = new List<ScorePopup>();

        //number of edge landings in a row.
        public int consecutiveLandingsCount;

        //the shadow that follows you around
        MeshTexture shadow;
        /// <summary>
        /// Shared by the shadow mesh and the smash mesh; Draw and drawSmash each set its World,
        /// View, Projection and Fade parameters before drawing.
        /// </summary>
        Effect shadowEffect;
        Vector3 shadowPos = new Vector3();
        /// <summary>
        /// Shadow opacity from 0 to 1, computed in Draw from the height above groundHeight.
        /// </summary>
        float shadowFade;
        /// <summary>
        /// Top of the platform the player is over, set by findRunSurface; -100 when no platform
        /// spans the player's X.
        /// </summary>
        float shadowHeight;

        //avatar-specific stuff
        public AvatarRenderer avatarRenderer;
        /// <summary>
        /// Kept so updateCollision, renderMugshot and drawSmash can read the avatar's height.
        /// </summary>
        AvatarDescription avatarDescription;
        public AvatarAnimationController animController;
        public AvatarExpression customExpression = new AvatarExpression();
        /// <summary>
        /// Forward and back tilt about X, in radians, applied to the world matrix while jumping.
        /// </summary>
        float jumpRotation;
        /// <summary>
        /// Becomes true once the tilt reaches -0.26 and is cleared when a jump starts, so each
        /// takeoff first leans forward and then eases back.
        /// </summary>
        bool leanedForward;

        /// <summary>
        /// the hud
        /// </summary>
        Texture2D hudBackdrop;
        /// <summary>
        /// the player's head, as seen from behind
        /// </summary>
        RenderTarget2D playerHead;

        /// <summary>
        /// effects for the player.
        /// </summary>
        public List<ParticleEmitter> particleEmitters = new List<ParticleEmitter>();

        /// <summary>
        /// amount of sweat!
        /// </summary>
        public float sweatAmount = 0;
        /// <summary>
        /// Sweat per second, so a meter starting at 0 passes 1, and ends the run, after 50 seconds
        /// without deodorant.
        /// </summary>
        float sweatRate = 0.02f;

        /// <summary>
        /// Horizontal scale of the sweat bar sprite at a full meter; the bar is drawn at
        /// sweatAmount times this value.
        /// </summary>
        public float sweatMax = 191.0f;
        Vector2 sweatOffset = new Vector2(64, 75);
        public Texture2D sweatBar;

        /// <summary>
        /// Sweat is decreased over time (because they deoderanted).
        /// </summary>
        public float sweatDecreaseAmount = 0;
        /// <summary>
        /// Pending reduction drained per second; for example 0.12 pending lowers sweat over 2
        /// seconds, and the normal rise stays paused meanwhile.
        /// </summary>
        float sweatDecreaseRate = 0.06f;

        Color sweatGood = new Color(55 , 176, 255);
        Color sweatBad = Color.Red;
        /// <summary>
        /// 0 to 1 blend from the good color to red for the sweat bar; it pulses once sweat reaches
        /// 0.80.
        /// </summary>
        public float sweatBadAmount = 0;
        /// <summary>
        /// Phase of the sine pulse; reset to 0 while sweat is below 0.80.
        /// </summary>
        float sweatBadTime = 0;

        //Smash skills
        List<Texture2D> smashTextures = new List<Texture2D>();

        /// <summary>
        /// Scratch position rebuilt from scratch on each HandleCameraInput call.
        /// </summary>
        Vector3 cameraPos;
        /// <summary>
        /// Built once from the default arc and rotation, so changing cameraArc or cameraRotation
        /// has no effect unless these matrices are rebuilt.
        /// </summary>
        Matrix arcMat;
        Matrix rotMat;

        public bool jumpingGap;
        public Powerup powerup;
        /// <summary>
        /// Cleared every in-game Update; drawSmash draws only while it is true.
        /// </summary>
        public bool smashing;
        Model smashModel;
        /// <summary>
        /// Counts drawSmash calls that draw, to pick the smash texture.
        /// </summary>
        int smashCounter;

        /// <summary>
        /// Custom floats for the image.
        /// </summary>
        public bool mugshotDrawn;
        /// <summary>
        /// Y rotation of the avatar when it is posed for the 64x64 head render.
        /// </summary>
        float mugshotRot = 3.39f;
        /// <summary>
        /// Avatar offset in the mugshot's view, where the camera sits at +Z looking at the origin.
        /// </summary>
        Vector3 mugPos = new Vector3(-0.0199f, -1.1896f, 0.2789f);
        Vector2 hudPos = new Vector2(128.0f, 72.0f);
        /// <summary>
        /// Mugshot, score and time offsets are the HUD origin (128, 72) plus fixed insets; drawHud
        /// adds the split-screen offset on top.
        /// </summary>
        Vector2 mugshotPos = new Vector2(128 + 3, 72 + 3);
        Vector2 scorePos = new Vector2(128 + 164, 72 + 35);
        Vector2 timePos = new Vector2(128 + 89, 72 + 3);
        /// <summary>
        /// Counts down in Update; renderMugshot does nothing while it is positive and sets it to 1
        /// after each render.
        /// </summary>
        public float mugshotTimer;

        //temporary variables.
        float cameraLeft;
        /// <summary>
        /// Extra camera height above the ground; UpdateAspectRatio sets it and camera.MoveTo also
        /// receives it.
        /// </summary>
        float cameraUp;
        float cameraArc = CameraDefaultArc;
        float cameraRotation = CameraDefaultRotation;
        float cameraDistance = CameraDefaultDistance;

        //gamePad last state
        public GamePadState lastState;

        /// <summary>
        /// Set only through setGameOver; once gameoverFade reaches 1, Update returns early.
        /// </summary>
        public bool gameOver;
        /// <summary>
        /// Whether the player was airborne after the previous findRunSurface call; it is used to
        /// spot the landing frame.
        /// </summary>
        bool inAir = false;
        /// <summary>
        /// Platform last landed on, so that staying on one platform does not reset the landing
        /// combo.
        /// </summary>
        Platform lastPlatform;

        /// <summary>
        /// Loads HUD and shadow assets and creates the mugshot target; camera and animations are
        /// made later, in LoadContent.
        /// </summary>
        public Player(PlayerIndex id)
        {
            index = id;

            collision = new BoundingBox();

            hudBackdrop = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/hud");
            // PreserveContents keeps the head image after the target is unbound, because it is
            // drawn once and then reused by the HUD every frame.
            playerHead = new RenderTarget2D(AvatarDash.game.mainGame.GraphicsDevice, 64, 64, false,
                SurfaceFormat.Color,
                DepthFormat.Depth24,
                AvatarDash.game.mainGame.GraphicsDevice.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.PreserveContents);

            sweatBar = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/sweatBar");

            /* SHADOW! */
            shadow = new MeshTexture();
            Model shadowModel = AvatarDash.game.Content.Load<Model>("AvatarDash/shadowMesh");
            shadow.mesh = shadowModel.Meshes[0];
            shadow.texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/shadow");
            shadowEffect = AvatarDash.game.Content.Load<Effect>("AvatarDash/SimpleEffect");
            // Replaces the mesh's own effect so the shadow is drawn with the shared effect and its
            // Fade parameter.
            shadow.mesh.MeshParts[0].Effect = shadowEffect;

            arcMat = Matrix.CreateRotationX(cameraArc);
            rotMat = Matrix.CreateRotationY(cameraRotation);
        }

        /// <summary>
        /// Builds a box 1 unit wide in X and Z, centered on the feet, that rises by the avatar's
        /// height, or by 1.5 when no valid avatar is loaded.
        /// </summary>
        public void updateCollision()
        {
            //kinda not totally accurate i suppose.
            collision.Min = position;
            collision.Max = position;

            collision.Min.X -= 0.5f;
            collision.Min.Z -= 0.5f;
            collision.Max.X += 0.5f;
            //if we have an avatar, use its height.
            if (avatarDescription != null && avatarDescription.IsValid)
            {
                collision.Max.Y += avatarDescription.Height;
            }
            else
            {
                collision.Max.Y += 1.5f;
            }

            collision.Max.Z += 0.5f;
        }

        /// <summary>
        /// Sets the camera aspect and picks framing offsets: for example an aspect of 2.5 gives
        /// distance 12 / 2.5 = 4.8 with left 11 and up 4, while 2 or less gives left 13 and up 5.
        /// </summary>
        public void UpdateAspectRatio(float aspect)
        {
            camera.AspectRatio = aspect;

            if (aspect > 2)
            {
                cameraDistance = CameraDefaultDistance / aspect;
                cameraLeft = 11;
                cameraUp = 4;
            }
            else
            {
                cameraUp = 5;
                cameraLeft = 13;
            }
        }

        /// <summary>
        /// Called each Update until a renderer exists; without a signed-in gamer it waits until 3
        /// seconds of game time have passed, then falls back to a random avatar.
        /// </summary>
        private void LoadAvatar(GameTime gameTime)
        {
            bool foundAvatar = TryToLoadUserAvatar();
            if (!foundAvatar)
            {
                // If the user does not have a valid avatar selected, then after
                // a delay we will load a random one instead.
                if (gameTime.TotalGameTime.TotalSeconds > 3)
                {
                    LoadRandomAvatar();
                }
            }
        }

        public void LoadContent(ContentManager Content)
        {
            camera = new Camera();
            camera.FarPlane = 100;
            camera.NearPlane = 1;
            camera.Position = new Vector3(0.0f, 0.0f, 4.0f);
            camera.Target = new Vector3(0.0f, 0.0f, 0.0f);
            world = Matrix.Identity;
            animController = new AvatarAnimationController(AvatarDash.game.Content, this, AvatarAnims.Run);
            animController.Play(animController.Animations[AvatarAnims.Run], 0);

            smashTextures.Add(AvatarDash.game.Content.Load<Texture2D>("AvatarDash/smash1"));
            smashTextures.Add(AvatarDash.game.Content.Load<Texture2D>("AvatarDash/smash2"));
            smashModel = AvatarDash.game.Content.Load<Model>("AvatarDash/smashMesh");
            smashModel.Meshes[0].MeshParts[0].Effect = shadowEffect;
        }

        /// <summary>
        /// Loads the current user's avatar description.
        /// </summary>
        /// <returns>Returns true if a valid avatar is found.</returns>
        private bool TryToLoadUserAvatar()
        {
            // Disposes any current renderer first, so repeated calls do not leak renderers.
            UnloadAvatar();

            // A signed-in gamer counts as found even with an invalid avatar; in that case a random
            // one is used and true is still returned.
            if (Gamer.SignedInGamers[index] != null)
            {
                avatarDescription = Gamer.SignedInGamers[index].Avatar;

                if(avatarDescription.IsValid)
                {
                    avatarRenderer = new AvatarRenderer(avatarDescription);
                    // Needs the camera from LoadContent, since the projection comes from it.
                    avatarRenderer.Projection = camera.Projection;
                }
                else
                {
                    LoadRandomAvatar();
                }

                avatarRenderer.LightDirection = new Vector3(0.0f, 0.0f, 1.0f);

                return true;
            }

            return false;
        }


        /// <summary>
        /// Creates a random avatar.
        /// </summary>
        private void LoadRandomAvatar()
        {
            // Disposes the previous renderer before creating one from a fresh random description.
            UnloadAvatar();

            avatarDescription = AvatarDescription.CreateRandom();

            avatarRenderer = new AvatarRenderer(avatarDescription);

            avatarRenderer.Projection = camera.Projection;
        }

        /// <summary>
        /// Tidies up the currently loaded avatar description and model.
        /// </summary>
        private void UnloadAvatar()
        {
            // Only the renderer is released; avatarDescription keeps its last value.
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }

        /// <summary>
        /// Render mugshot by drawing plaer from an angle to the render target.
        /// </summary>
        public void renderMugshot()
        {
            // Returns early while the cooldown runs, while no renderer exists, or while the
            // renderer is still loading; Draw keeps calling it until mugshotDrawn is set.
            if (mugshotTimer > 0)
            {
                return;
            }
            if (avatarRenderer == null)
            {
                return;
            }
            if (!avatarRenderer.IsLoaded)
            {
                return;
            }

            // Poses the avatar with the mugshot animation and advances it 100 ms, so the bone
            // transforms hold that pose for this single draw.
            animController.Play(animController.Animations[AvatarAnims.Mugshot], 0);
            animController.Update(new TimeSpan(0, 0, 0, 0, 100));

            AvatarDash.game.mainGame.GraphicsDevice.SetRenderTarget(playerHead);
            // A transparent clear lets the HUD backdrop show around the head.
            AvatarDash.game.mainGame.GraphicsDevice.Clear(Color.Transparent);

            Matrix mugShotView = Matrix.CreateLookAt(Vector3.UnitZ, Vector3.Zero, Vector3.UnitY);
            // Field of view of 1 radian and aspect 1 match the square 64x64 target.
            Matrix mugShotProjection = Matrix.CreatePerspectiveFieldOfView(1, 1, 0.1f, 100);

            avatarRenderer.Projection = mugShotProjection;
            avatarRenderer.View = mugShotView;
            mugPos.Y -= (avatarDescription.Height - 1.43f);
            avatarRenderer.World = Matrix.CreateRotationY(mugshotRot) * Matrix.CreateTranslation(mugPos);
            avatarRenderer.Draw(animController.BoneTransforms, customExpression);
            // Leaves the back buffer bound; Draw rebinds its own target right after calling this.
            AvatarDash.game.mainGame.GraphicsDevice.SetRenderTarget(null);
            mugshotDrawn = true;

            // Restores the gameplay camera and the run animation, so the mugshot pose is not seen
            // in play.
            avatarRenderer.View = camera.View;
            avatarRenderer.Projection = camera.Projection;
            animController.Play(animController.Animations[AvatarAnims.Run], 0);

            mugshotTimer = 1;
        }

        /// <summary>
        /// Per-frame update: avatar loading, the game-over fade, and then either a menu path
        /// (animation and camera only) or the full in-game path with movement, sound, pause,
        /// effects and sweat.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (avatarRenderer == null)
            {
                LoadAvatar(gameTime);
            }
            // A bitten player follows the shark's height and still moves, even after game over:
            // moved here only where the in-game update below does not move him.
            if (sharkBit)
            {
                position.Y = AvatarDash.game.shark.sharkPos.Y;
                if ((gameOver && gameoverFade >= 1) || AvatarDash.game.menus.currentScreen != Screens.Ingame)
                    UpdateAvatarMovement(gameTime);
            }
            if (gameOver)
            {
                // Fades in over 40 calls (0.025 each); after that, Update returns before anything
                // below runs.
                gameoverFade += 0.025f;
                if (gameoverFade >= 1)
                {
                    gameoverFade = 1;
                    return;
                }
            }
            mugshotTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (AvatarDash.game.menus.currentScreen != Screens.Ingame)
            {
                animController.Update(gameTime.ElapsedGameTime);
                HandleCameraInput();
                camera.Update(gameTime);
            }
            else
            {
                //increase run speed to get faster and faster
                if (speed > -25)
                {
                    speed -= 0.005f;
                    animController.setRunSpeed(-speed);
                }
                //handle animation.
                if ((animController.targetAnimation == null && animController.CurrentAnimation.type == AvatarAnims.Run) ||
                    (animController.targetAnimation!=null&&animController.targetAnimation.type==AvatarAnims.Run))
                {
                    footstepTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (footstepTime <= 0)
                    {
                        AvatarDash.game.soundBank.PlayCue("step");
                        // The interval is 15 divided by the run animation's frames per second; for
                        // example 30 fps gives a step every 0.5 s.
                        footstepTime = (1 / (animController.Animations[AvatarAnims.Run].FramesPerSecond /15f));
                    }
                }
                else
                {
                    footstepTime = 0;
                }
                // Upward velocity while Run is still current means a jump just started, so this
                // switches to the jump animation.
                if (velocity.Y > 0 && animController.CurrentAnimation.type == AvatarAnims.Run)
                {
                    animController.Play(animController.Animations[AvatarAnims.Jump], 0);
                }
                animController.Update(gameTime.ElapsedGameTime);
                UpdateAvatarMovement(gameTime);
                HandleCameraInput();
                camera.Update(gameTime);

                //update score popups
                for (int i = scorePopups.Count - 1; i >= 0; i--)
                {
                    scorePopups[i].Update(gameTime);
                    if (scorePopups[i].fade <= 0)
                    {
                        scorePopups.RemoveAt(i);
                    }
                }

                GamePadState gs = GamePad.GetState(index);
                // Pauses on a fresh Start press, compared with lastState from the previous in-game
                // frame, or when the pad is disconnected.
                if ((gs.IsButtonDown(Buttons.Start) && lastState.IsButtonUp(Buttons.Start)) || GamePad.GetState(index).IsConnected == false)
                {
                    AvatarDash.game.paused = true;
                }

                for (int i = particleEmitters.Count - 1; i >= 0; i--)
                {
                    particleEmitters[i].Update(gameTime);
                    // Emitters are dropped once they are more than 20 units behind the player,
                    // that is, at larger X, since the run goes toward -X.
                    if (particleEmitters[i].position.X > position.X + 20)
                    {
                        particleEmitters.RemoveAt(i);
                    }
                }

                // Deodorant queues a reduction in sweatDecreaseAmount, which is paid out at
                // sweatDecreaseRate; the last partial step uses the exact remainder, and the meter
                // is clamped at 0.
                if (sweatDecreaseAmount > 0)
                {
                    float amount = sweatDecreaseRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (sweatDecreaseAmount - amount > 0)
                    {
                        sweatDecreaseAmount -= amount;
                        sweatAmount -= amount;
                    }
                    else
                    {
                        sweatAmount -= sweatDecreaseAmount;
                        sweatDecreaseAmount = 0;
                    }
                    if (sweatAmount < 0)
                    {
                        sweatAmount = 0;
                        sweatDecreaseAmount = 0;
                    }
                }
                else
                {
                    sweatAmount += sweatRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                // smashing is reset here on every in-game frame, so drawSmash shows only what is
                // set after this point.
                smashing = false;
                if (sweatAmount < 0.80)
                {
                    // Below 0.80 the red tint fades out at 5 per second, so a full tint is gone in
                    // 0.2 s.
                    sweatBadAmount -= (float)gameTime.ElapsedGameTime.TotalSeconds * 5.0f;
                    sweatBadTime = 0;
                }
                else
                {
                    sweatBadTime += (float)gameTime.ElapsedGameTime.TotalSeconds * 4.5f;
                    // At 0.80 or more the tint follows (sin + 1) / 2, swinging between 0 and 1
                    // with a period of about 1.4 s (2π / 4.5).
                    sweatBadAmount = ((float)Math.Sin(sweatBadTime) + 1) * 0.5f;
                }
                if (sweatBadAmount < 0)
                {
                    sweatBadAmount = 0;
                }
                else if (sweatBadAmount > 1)
                {
                    sweatBadAmount = 1;
                }

                // Going over 1 ends the run; setGameOver returns early on later calls, but the
                // FallDown animation is requested again each frame until the early return at full
                // fade.
                if (sweatAmount > 1)
                {
                    this.setGameOver();
                    animController.Play(animController.Animations[AvatarAnims.FallDown], 100);
                }
                if (AvatarDash.game.shark.jumping)
                {
                    if (AvatarDash.game.shark.sharkPos.X > position.X)
                    {
                        AvatarDash.game.awardSystem.UnlockAward(10);//pool of blood
                    }
                }

                // Saved only on the in-game path, so Start edge detection compares in-game frames
                // only.
                lastState = GamePad.GetState(index);
            }
        }


        /// <summary>
        /// Places the follow camera and refreshes the collision box, which is why it runs each
        /// frame on both the menu path and the in-game path.
        /// </summary>
        void HandleCameraInput()
        {
            //3rd PERSON CAMERA CONTROLS.
            cameraPos = new Vector3(0, cameraDistance * 0.3f, cameraDistance);
            Vector3.Transform(ref cameraPos, ref arcMat, out cameraPos);
            Vector3.Transform(ref cameraPos, ref rotMat, out cameraPos);

            cameraPos.X += world.Translation.X - cameraLeft;
            float heightScale = 0.3f;
            if (AvatarDash.game.players.Count > 1)
            {
                heightScale = 0.6f;
            }
            // Tracks the ground height plus part of the jump height above it: 0.3 alone and 0.6 in
            // split screen; the Max keeps the camera from dropping below the ground when the
            // player falls under it.
            cameraPos.Y += groundHeight + cameraUp + Math.Max((position.Y - groundHeight) * heightScale, 0.0f);
            cameraPos.Z -= 7f;

            camera.MoveTo(cameraPos, cameraUp);

            if (avatarRenderer != null)
            {
                avatarRenderer.View = camera.View;
            }
            updateCollision();
        }

        /// <summary>
        /// Stops the runner and starts the fade; repeated calls return at once, so the sound plays
        /// at most once per run.
        /// </summary>
        public void setGameOver()
        {
            if (gameOver == true)
            {
                return;
            }
            speed = 0;
            velocity.X = 0;
            startRunning = false;
            gameOver = true;
            gameoverFade = 0;
            //play game over sound if we've just hit a gap or been attacked by sharks
            if (AvatarDash.game.players.Count == 1 || (AvatarDash.game.players[0].gameOver == true && AvatarDash.game.players[1].gameOver == true &&
                        AvatarDash.game.menus.currentScreen == Screens.Ingame))
            {
                if (position.X < -4 && AvatarDash.game.speedRunCounter >= 0)
                {
                    AvatarDash.game.soundBank.PlayCue("gameOver");
                }
            }
        }

        /// <summary>
        /// One movement step: read the pad, resolve platforms, choose between jump, gravity or
        /// grounded, integrate, detect falling into a gap, then tilt and rebuild the world matrix.
        /// </summary>
        private void UpdateAvatarMovement(GameTime gameTime)
        {
            GamePadState gs = GamePad.GetState(index);

            if (gs.IsButtonDown(Buttons.Start))
            {
                startRunning = true;
                
            }

            if (startRunning)
            {
                velocity.X = speed;
            }

            //Check player collision with the ground
            findRunSurface((float)gameTime.ElapsedGameTime.TotalSeconds);

            //start jump with A
            if (GamePad.GetState(index).IsButtonDown(Buttons.A) && jumpPower > 0 && startRunning)
            {
                // Vertical velocity is exactly zero only on the ground, so the sound and jump
                // count happen once per jump.
                if (velocity.Y == 0f)
                {
                    AvatarDash.game.soundBank.PlayCue("spring");
                    leanedForward = false;
                    jumpCount++;
                }
                jump(gameTime);
            }
            //player is heading towards the ground using gravity
            else if (gravityOn)
            {
                if (velocity.Y > 0)
                {
                    // Damping upward speed by 5% each frame on top of gravity shortens the rise
                    // after A is released.
                    velocity.Y *= 0.95f;
                }
                jumpPower = 0.0f;
                acceleration.Y = gravity.Y;
            }
            else //on the ground no acceleration and no vertical speed.
            {
                // Landing restores full jump power for the next jump.
                jumpPower = 0.5f;
                acceleration.Y = 0;
                velocity.Y = 0;
            }

            //update velocity with acceleration.
            velocity += acceleration * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Read before moving, so crossing to Y of 0 or lower ends the run only on the frame it
            // happens.
            bool wasInAir = (position.Y > 0);
            //move the player
            position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Only movement toward -X scores: for example -5 units per second over 0.5 s moves
            // -2.5 and adds 1.25 points.
            score -= Math.Min(velocity.X * (float)gameTime.ElapsedGameTime.TotalSeconds, 0) * 0.5f;

            if (position.Y <= 0.0)
            {
                if (wasInAir)
                {
                    if (AvatarDash.game.menus.selectedTheme == 0)
                    {
                        AvatarDash.game.soundBank.PlayCue("splash");
                    }
                    else
                    {
                        if (position.X < -4)
                        {
                            AvatarDash.game.soundBank.PlayCue("falling");
                        }
                    }
                    setGameOver();
                }
            }

            //lean the avatar while jumping.
            if (leanedForward == false && jumpRotation > -0.26)
            {
                jumpRotation -= 0.05f;
            }
            else if (velocity.Y > 0 && jumpRotation < 0.18)
            {
                jumpRotation += 0.007f;
            }
            else if (velocity.Y < 0 && jumpRotation < 0.18)
            {
                jumpRotation += 0.015f;
            }
            else if (velocity.Y == 0 && jumpRotation != 0)
            {
                jumpRotation = 0;
            }
            if (jumpRotation <= -0.26)
            {
                leanedForward = true;
            }


            // Tilt, then a quarter turn about Y (1.57 rad) so the avatar faces along the run, then
            // the move to position.
            world = Matrix.CreateRotationX(jumpRotation) * Matrix.CreateRotationY(1.57f) * Matrix.CreateTranslation(position);
            if (avatarRenderer != null)
            {
                avatarRenderer.View = camera.View;
                avatarRenderer.Projection = camera.Projection;
                avatarRenderer.World = world;
            }
        }

        /// <summary>
        /// Sets the upward speed directly instead of accelerating, and spends jumpPower by the
        /// frame time.
        /// </summary>
        public void jump(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            //reduce gravity and increase normal.
            jumpPower -= elapsed;
            acceleration.Y = 0;
            // With jumpPower starting at 0.5, the first frame sets velocity.Y to
            // 12 * (0.25 + 0.75) = 12. Holding A drains jumpPower by elapsed time,
            // so once it reaches 0 the lift is 12 * 0.75 = 9. Below 0 it keeps shrinking, but
            // UpdateAvatarMovement stops calling jump once jumpPower is no longer positive.
            velocity.Y = 12.0f * (jumpPower * 0.5f + 0.75f);
        }

        /// <summary>
        /// Checks the player's position against every platform. The platform the player
        /// is above gives the height of the shadow.
        /// 
        /// If the player is falling and has crossed the intended groundheight of a platform
        /// then we'll place the player at the top of that platform and cancel gravity.
        /// </summary>
        private void findRunSurface(float time)
        {
            // Reset every call; a platform found below overwrites them, otherwise the player falls
            // and the shadow sits far below.
            shadowHeight = -100;
            gravityOn = true;

            for (int i = 0; i < AvatarDash.game.platforms.Count; i++)
            {

                //find what platform the player is above, render a shadow to show where they're going to land.
                if (position.X < AvatarDash.game.platforms[i].collision.Max.X &&
                    position.X > AvatarDash.game.platforms[i].collision.Min.X)
                {
                    shadowHeight = AvatarDash.game.platforms[i].getCollision(index).Max.Y;
                }

                if (AvatarDash.game.platforms[i].getCollision(index).Contains(position) != ContainmentType.Disjoint)
                {
                    //check to see if the player's trying to jump on to the platform.
                    if (AvatarDash.game.platforms[i].getHeight(index) <= position.Y + ((-velocity.Y) * time * 1.5f))
                    {
                        if (inAir && !AvatarDash.game.platforms[i].collapsable)
                        {
                            // Max.X is the edge a runner moving toward -X reaches first, so
                            // landing within 1.25 of it is a near miss that pays 50 points and
                            // grows the combo.
                            float distanceToEdge = Math.Abs(position.X - AvatarDash.game.platforms[i].getCollision(index).Max.X);
                            if (distanceToEdge < 1.25f)
                            {
                                score += 50;
                                ScorePopup newPopup = new ScorePopup(1, position);
                                scorePopups.Add(newPopup);
                                AvatarDash.game.soundBank.PlayCue("edge1");
                                consecutiveLandingsCount++;
                                landings++;
                            }
                            else
                            {
                                // A normal landing resets the combo only when it is on a different
                                // platform from the last landing.
                                if (lastPlatform != AvatarDash.game.platforms[i])
                                {
                                    consecutiveLandingsCount = 0;//reset combos.
                                }
                            }
                            if (AvatarDash.game.menus.selectedTheme == 0)
                            {
                                particleEmitters.Add(new ParticleEmitter(position - Vector3.UnitX, "AvatarDash/particle_sand", 2f, 10, 0.75f, true, false, 1.5f, true));
                            }
                            else
                            {
                                particleEmitters.Add(new ParticleEmitter(position - Vector3.UnitX, "AvatarDash/particle_snow", 2f, 10, 0.75f, true, false, 1.5f, true));
                            }
                        }
                        // Snaps onto the top and turns gravity off, so UpdateAvatarMovement takes
                        // the grounded branch and zeroes vertical speed.
                        position.Y = AvatarDash.game.platforms[i].getHeight(index);
                        groundHeight = AvatarDash.game.platforms[i].getHeight(index);
                        gravityOn = false;
                        if (AvatarDash.game.platforms[i].collapsable == true)
                        {
                            AvatarDash.game.platforms[i].Collapse(index);
                        }
                        if (inAir)
                        {
                            // Landing faster than 30 units per second downward rolls; otherwise
                            // run resumes, unless a roll is already playing.
                            if (velocity.Y < -30)
                            {
                                animController.Play(animController.Animations[AvatarAnims.Roll], 125);
                            }
                            else
                            {
                                if (animController.CurrentAnimation.type != AvatarAnims.Roll)
                                {
                                    animController.Play(animController.Animations[AvatarAnims.Run], 125);
                                }
                            }
                            inAir = false;
                        }

                        lastPlatform = AvatarDash.game.platforms[i];
                    }
                    else
                    {
                        // Hitting a platform's side stops the run and plays the freefall
                        // animation; gravity stays on, so the player drops.
                        startRunning = false;
                        velocity.X = 0;
                        animController.Play(animController.Animations[AvatarAnims.Freefall], 150);
                    }
                    break;
                }

                //fall off arch if hit.
                if (AvatarDash.game.platforms[i].hasArch == true)
                {
                    if (AvatarDash.game.platforms[i].archCol.Contains(position) != ContainmentType.Disjoint)
                    {
                        startRunning = false;
                        // A positive X velocity pushes the player backwards, against the run,
                        // after hitting an arch.
                        velocity.X = 1;
                        animController.Play(animController.Animations[AvatarAnims.Freefall], 150);
                    }
                }
            }
            // Records whether this frame ended without ground contact, which the next call uses to
            // detect a landing.
            inAir = gravityOn;
        }

        /// <summary>
        /// Called if player is ate b da shark.
        /// </summary>
        public void bitByShark()
        {
            sharkBit = true;
            velocity.X = 0;
            speed = 0;
        }

        /// <summary>
        /// Draws the avatar, as well as the platforms visible at the time.
        /// </summary>
        public void Draw(RenderTarget2D rt)
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.AmbientLightColor = new Vector3(0.55f, 0.55f, 0.55f);
                avatarRenderer.LightColor = new Vector3(0.4f, 0.4f, 0.4f);

                if (!mugshotDrawn)
                {
                    renderMugshot();
                    AvatarDash.game.mainGame.GraphicsDevice.SetRenderTarget(rt);
                }
                avatarRenderer.Draw(animController.BoneTransforms, customExpression);
            }

            //draw all platforms.
            for (int i = 0; i < AvatarDash.game.platforms.Count; i++)
            {
                AvatarDash.game.platforms[i].Draw(camera, index);
            }

            //render shadow.
            shadowPos.X = position.X - 0.25f;
            shadowPos.Y = shadowHeight;

            // Fades with height above the ground: 0 gives 1, 1 gives 0.5, and 2 or more gives 0;
            // below the ground, for example -0.5 gives 1.25, and anything over 1.1 hides the
            // shadow, while -0.1 gives 1.05 and is clamped to 1.
            shadowFade = 1.0f - (float)Math.Min(position.Y - groundHeight, 2.0) / 2.0f;
            if (shadowFade > 1.1f)
            {
                shadowFade = 0;
            }
            else if (shadowFade > 1.0f)
            {
                shadowFade = 1.0f;
            }

            // Shadow mesh at twice its size, turned half round Y, and placed at the height of the
            // platform under the player.
            shadowEffect.Parameters["World"].SetValue(Matrix.CreateScale(2) * Matrix.CreateRotationY(3.14f)  * Matrix.CreateTranslation(shadowPos));
            shadowEffect.Parameters["View"].SetValue(camera.View);
            shadowEffect.Parameters["Projection"].SetValue(camera.Projection);
            shadowEffect.Parameters["Fade"].SetValue(shadowFade * 0.75f);
            AvatarDash.game.mainGame.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            // Depth test without depth writes, so the translucent shadow does not hide what is
            // drawn after it; the default is restored right after.
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = shadow.texture;
            shadow.mesh.Draw();
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        }

        /// <summary>
        /// Draws the smash billboard five times its size, 0.5 ahead in -X at half the avatar's
        /// height; it reads avatarDescription, so it needs a loaded avatar whenever smashing is
        /// true.
        /// </summary>
        public void drawSmash()
        {
            if (smashing)
            {
                shadowEffect.Parameters["View"].SetValue(camera.View);
                shadowEffect.Parameters["Projection"].SetValue(camera.Projection);
                shadowEffect.Parameters["World"].SetValue(Matrix.CreateScale(5) * Matrix.CreateRotationX(1.57f) * Matrix.CreateRotationY(3.14f) * Matrix.CreateTranslation(position + new Vector3(-0.5f,avatarDescription.Height * 0.5f,0f)));
                shadowEffect.Parameters["Fade"].SetValue(1f);
                // The smash texture alternates every 3 calls.
                smashCounter++;
                // Counter values 0 to 2 of every 6 use the first texture, and 3 to 5 use the
                // second.
                if (smashCounter % 6 < 3)
                {
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = smashTextures[0];
                }
                else
                {
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = smashTextures[1];
                }
                smashModel.Meshes[0].Draw();
            }
        }

        /// <summary>
        /// hud is drawn after, to ensure it's on top of the avatar in third person.
        /// </summary>
        public void drawHud(int idx)
        {
            AvatarDash.game.mainGame.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            for (int i = 0; i < particleEmitters.Count; i++)
            {
                particleEmitters[i].Draw(camera);
            }

            //each player gets their own hud when running split screen
            Vector2 offset = Vector2.Zero;
            // In split screen the first HUD moves down 200 pixels and the other moves up 60.
            if (AvatarDash.game.players.Count > 1)
            {
                if (idx == 0)
                {
                    offset.Y = 200;
                }
                else
                {
                    offset.Y = -60;
                }
            }
            AvatarDash.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            AvatarDash.game.spriteBatch.Draw(hudBackdrop, hudPos + offset, Color.White);
            if (mugshotDrawn)
            {
                AvatarDash.game.spriteBatch.Draw(playerHead, mugshotPos + offset, Color.White);
            }

            // The "0." format rounds the score to a whole number.
            AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.hudFont, score.ToString("0."), scorePos + offset, Color.White);
            //speedrun time (in seconds)
            if (AvatarDash.game.menus.selectedGametype == (int)GameTypes.SpeedRun)
            {
                // The "0.##" format shows up to two decimals.
                string timeText = "Time: " + AvatarDash.game.speedRunCounter.ToString("0.##");
                AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.hudFont, timeText, timePos + offset, Color.White);
            }

            // Only the X scale grows with sweat, so the bar lengthens from its left edge; the tint
            // moves from blue to red with sweatBadAmount.
            AvatarDash.game.spriteBatch.Draw(sweatBar, hudPos + sweatOffset + offset, null, Color.Lerp(sweatGood, sweatBad, sweatBadAmount), 0.0f, Vector2.Zero, new Vector2(sweatAmount * sweatMax, 1), SpriteEffects.None, 0.0f);

            AvatarDash.game.spriteBatch.End();
        }



    }
}
