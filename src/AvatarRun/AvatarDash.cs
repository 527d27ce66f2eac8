/*
 * Runs an endless-runner game mode that is hosted by Game1 and never runs a loop of its own: the
 * host calls Initialize, LoadContent, Update and Draw, and drawing and content loading go through
 * Game1's graphics device and service provider. LoadContent loads every asset and ends with
 * setupNewDash, which resets the players and the difficulty and lays out five starting platforms
 * with createPlatform. Each gameplay frame, Update moves the players toward negative X, replaces
 * platforms that lie wholly behind the rearmost live player, spawns islands, and handles pickups,
 * falling obstacles, the shark, pausing and the time limit. Draw renders each player's view into
 * that player's own render target, made by LoadPlayer, and stacks the views top to bottom on the
 * screen. LoadPlayer reads platforms[0], so it needs LoadContent to have run first, and Draw needs
 * one render target for each player, which LoadPlayer and clearPlayers keep in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using AvatarRun;
using Highscores;
using HarderPlatformer;

namespace AvatarRun
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class AvatarDash : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Public static handle, assigned in the constructor, so it refers to the most recently
        /// constructed AvatarDash.
        /// </summary>
        public static AvatarDash game;
        /// <summary>
        /// Created in the constructor, but drawing goes to mainGame's device; its preferred width
        /// and height (1280×720) serve as the layout numbers that LoadPlayer and Draw use to size
        /// and place the split-screen views.
        /// </summary>
        public GraphicsDeviceManager graphics;

        #region Content
        Model waterPlane;
        Effect waterEffect;
        /// <summary>
        /// X where the next platform begins. It starts at 20 in setupNewDash and only decreases,
        /// because the run moves toward negative X.
        /// </summary>
        float nextPlatformStart;
        public SpriteFont hudFont, bigFont;
        public SpriteBatch spriteBatch;
        Model fog;
        Effect fogEffect;
        /// <summary>
        /// Created once by setupNewDash for the beach theme (selectedTheme 0) and reused on later
        /// runs; createPlatform moves it into gaps.
        /// </summary>
        public Shark shark;
        Effect skyEffect;
        MeshTexture beachSky;
        MeshTexture mountainSky;
        /// <summary>
        /// Kept in tenths of a unit: the reset values 150 and 300 give platform lengths from 15.0
        /// to 29.9. Each recycled platform lowers minLength by up to 0.9 while it is above 35.
        /// </summary>
        float minLength, maxLength; //for the platform generator

        public AudioEngine audioEngine;
        public SoundBank soundBank;
        public WaveBank waveBank;
        Clouds clouds;
        public Menus menus;
        //Input
        GamePadState currentGamePadState;
        GamePadState lastGamePadState;
        Effect blurEffect, singleEffect;
        Texture2D foam, waterNormal, skyPlane, waterTint, mountainRange;
        TextureCube skyCube;
        Song beachSong, mountainSong;
        /// <summary>
        /// Theme index whose song is playing. Its default of 0 matches the beach song that
        /// LoadContent starts, so setupNewDash switches songs only when the theme differs.
        /// </summary>
        int currentSong;
        Octopus octopusArms;
        Avalanche avalanche;
        /// <summary>
        /// Three fog layer textures, which Draw picks with layer % 3.
        /// </summary>
        List<Texture2D> fogTextures = new List<Texture2D>();

        /// <summary>
        /// Held in creation order; Update removes entries from any index and appends replacements.
        /// </summary>
        public List<Platform> platforms = new List<Platform>();
        public List<Player> players = new List<Player>();
        /// <summary>
        /// One render target per player at the same index; LoadPlayer rebuilds them all and
        /// clearPlayers disposes them.
        /// </summary>
        List<RenderTarget2D> renderTargets = new List<RenderTarget2D>();
        /// <summary>
        /// Each obstacle keeps a deletable flag per player slot and leaves the list only when both
        /// slots are set.
        /// </summary>
        List<FallingObstacle> fallingObstacles = new List<FallingObstacle>();
        /// <summary>
        /// Pickups, removed under the same rule of two flagged slots as falling obstacles.
        /// </summary>
        List<Powerup> deoderant = new List<Powerup>();
        Texture2D darken, pausedText;

        /// <summary>
        /// While true, Update only polls the pads for Start or Back and returns early, and Draw
        /// lays the paused overlay over each live player's view.
        /// </summary>
        public bool paused;
        #endregion Content

        /// <summary>
        /// Positive speed in units per second that createPlatform uses to size gaps. Update sets it
        /// each gameplay frame to 0.85 of the magnitude it derives from the players' speeds.
        /// </summary>
        float minSpeed = 6; //in ms-1
        public float musicVolume = 0.7f;
        public float sfxVolume = 1.0f;

        Texture2D gameOverText, timesUpText;

        #region Islands
        public Random random = new Random();

        MeshTexture island;
        /// <summary>
        /// Seconds left until the next island spawns in the beach theme.
        /// </summary>
        float islandSpawn = 0;
        /// <summary>
        /// X is the position along the run, Y the height (always 0), Z the depth and W the rotation
        /// in radians about the island's own axis.
        /// </summary>
        List<Vector4> islands = new List<Vector4>();
        Effect effect;
        Texture2D blackTexture;


        #endregion Islands


        /// <summary>
        /// Seconds the game-over text stays up once every player is out. Draw, not Update, counts
        /// it down from the 2 set by setupNewDash.
        /// </summary>
        float gameOverTimer;
        public AwardSystem awardSystem;
        /// <summary>
        /// Seconds left in the timed game type (selectedGametype 0). It starts at 60 and is clamped
        /// to 0 when it runs out.
        /// </summary>
        public float speedRunCounter = 0;

        public Game1 mainGame;
        /// <summary>
        /// Previous pad state for each of the four pads, so that Start acts once per press and not
        /// on every frame it is held.
        /// </summary>
        List<GamePadState> lastStates = new List<GamePadState>();
        // Game's constructor, which runs after these initializers, points MonoGame's keyboard at this
        // never-run game's own key list, which nothing fills: Game1's is kept to point it back.
        static readonly FieldInfo keyboardKeys = typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic);
        object mainGameKeys = keyboardKeys.GetValue(null);

        /// <summary>
        /// The statements run in this order: point the keyboard back at Game1's keys, stop the
        /// platform finalizer, create the device manager and content, add the highscore component,
        /// then clear the static state.
        /// </summary>
        public AvatarDash( Game1 main)
        {
            mainGame = main;
            keyboardKeys.SetValue(null, mainGameKeys);
            // Finalizing this game's SDL platform would shut SDL down (window, pads) under Game1.
            GC.SuppressFinalize(typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this));
            graphics = new GraphicsDeviceManager(this);
            // Shares Game1's service provider, so loaded assets are created through Game1's
            // graphics device service rather than this game's own.
            Content = new ContentManager(main.Content.ServiceProvider);
            Content.RootDirectory = "Content";
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = true;

            // The highscore table is built against mainGame under the name "AvatarDash"; adding it
            // to Components lets the loop at the end of Update drive it.
            HighscoreComponent highscore = new HighscoreComponent(mainGame, null, "AvatarDash");
            highscore.Initialize();
            this.Components.Add(highscore);

            game = this;
            IsFixedTimeStep = false;

            // Empties the platform list and runs clearStatics on these classes before LoadContent
            // creates any platform, popup, pickup or obstacle for this instance.
            platforms.Clear();
            Platform.clearStatics();
            ScorePopup.clearStatics();
            Deoderant.clearStatics();
            FallingObstacle.clearStatics();
        }

        public void Initialize()
        {
            // Game.Initialize needs this game's own graphics device, which a game that never runs
            // lacks; what it did for the components is done here.
            foreach (IGameComponent component in Components) component.Initialize();
        }


        /// <summary>
        /// Appends one platform that starts at nextPlatformStart and reaches toward negative X,
        /// then moves nextPlatformStart past the platform and a random gap. The same roll can also
        /// place the shark in that gap, a pickup above the platform or a falling obstacle over it.
        /// setupNewDash calls it with shrink false for the first five platforms, and Update calls
        /// it with true for each one it recycles.
        /// </summary>
        private void createPlatform(bool shrink)
        {
            // Random.Next excludes the upper bound: with the reset values 150 and 300 this gives
            // 150 to 299, so a length of 15.0 to 29.9 units.
            float length = random.Next((int)minLength, (int)maxLength) * 0.1f;

            //makes space between the next platform
            Vector3 start = Vector3.Zero;
            start.X = nextPlatformStart;


            bool sidePlatform = false;
            if (platforms.Count == 0)
            {
                // The first platform after a clear is a fixed 40-unit runway. From
                // nextPlatformStart 20 it reaches X = -20, past the players' start at X = 0.
                length = 40;
            }
            else
            {
                // True for 10 of the 100 values (1, 11, … 91), so roughly one platform in ten is a
                // side platform with a fixed length of 8.1.
                if (random.Next(100) % 10 == 1)
                {
                    sidePlatform = true;
                    length = 8.1f;
                }
            }

            //create the platform
            Platform p = new Platform(start, length, base.GraphicsDevice, sidePlatform);

            // minSpeed can drop below 1: Update sets it from the players' speeds, and a positive
            // speed gives a negative value. The gap bounds below scale with it.
            if (minSpeed < 1)
                minSpeed = 1;

            // Example: at the reset speed of 6.5, minSpace is max(60, 16.25) = 60 and maxSpace is
            // 65, so the gap is 6.0 to 6.4 units. At 20, the bounds are 60 and 200, so the gap is
            // 6.0 to 19.9.
            int minSpace = (int)Math.Max(60, (minSpeed * 2.5f));
            int maxSpace = (int)(minSpeed * 10);

            if (minSpace < 1)
                minSpace = 1;
            // Random.Next(min, max) throws ArgumentOutOfRangeException when max is below min. At
            // minSpeed 1, maxSpace would be 10 against a minSpace of 60, so it becomes 61 and the
            // gap is always 6.0.
            if (maxSpace <= minSpace)
                maxSpace = minSpace + 1;


            float space = random.Next(minSpace, maxSpace) * 0.1f;
            // nextPlatformStart now lies past the gap, which is why the shark below is placed at
            // nextPlatformStart + space/2, the middle of the gap.
            nextPlatformStart -= length + space;
            platforms.Add(p);

            // Only gaps wider than 7 units in the beach theme, and only while the shark is free.
            // Next(4) % 4 == 0 holds for one value in four, so one such gap in four gets the
            // shark.
            if (space > 7 && menus.selectedTheme == 0 && shark.offScreen)
            {
                if (random.Next(4) % 4 == 0)
                {
                    shark.setPosition(new Vector3(nextPlatformStart + space * 0.5f, 0, 0));
                }
            }

            // Shrinking stops once minLength is 35 or less, so it settles between 34.1 and 35, a
            // shortest platform of about 3.4 units.
            if (shrink && minLength > 35)
            {
                minLength -= random.Next(10) * 0.1f;
            }

            // Even values make this a 50% chance, and the first platform never gets one. The
            // pickup sits 3.0 to 5.9 units above the platform, 0% to 99% of the way along its
            // length from start.X.
            if ((random.Next(100) % 2) == 0 && platforms.Count > 1)
            {
                float height = p.height + 3 + random.Next(30) * 0.1f;
                float randomOffset = start.X - random.Next(100) * 0.01f * length;
                PowerupType type = PowerupType.ClearSweat;

                Powerup a = new Powerup(new Vector3(randomOffset, height, 0), type);

                deoderant.Add(a);
            }

            // Next(100) % 10 == 0 holds for ten values (0, 10, … 90), so about one normal platform
            // in ten, excluding the first, gets a rock. It is placed 35% to 74.6% of the way along
            // (0.35L plus 0 to 0.396L) and 15 units above the platform, with platform height + 0.2
            // as the third argument.
            if (!sidePlatform && random.Next(100) % 10 == 0 && platforms.Count > 1)
            {
                Vector3 pos = start;
                pos.X -= (length * 0.35f + random.Next(100) * 0.01f * length * 0.4f);
                pos.Y = p.height + 15;
                FallingObstacle o = new FallingObstacle(menus.selectedTheme, pos, p.height + 0.2f);
                fallingObstacles.Add(o);
            }

        }
        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        public void LoadContent()
        {
            // Menus come first because setupNewDash, at the end of this method, reads
            // selectedTheme and currentScreen.
            menus = new Menus();
            // Sprites draw through Game1's device, which is the one that presents the frame.
            this.spriteBatch = new SpriteBatch(mainGame.GraphicsDevice);
            // Create a new SpriteBatch, which can be used to draw textures.
            hudFont = Content.Load<SpriteFont>("AvatarDash/hudFont");
            bigFont = Content.Load<SpriteFont>("AvatarDash/bigFont");

            blurEffect = Content.Load<Effect>("AvatarDash/FullscreenBlur");
            singleEffect = Content.Load<Effect>("AvatarDash/DrawSingle");

            waterPlane = Content.Load<Model>("AvatarDash/waterPlane");
            waterEffect = Content.Load<Effect>("AvatarDash/Water");
            // The model's part effect is swapped for the water shader, whose parameters Draw sets
            // each frame. The fog plane below is treated the same way.
            waterPlane.Meshes[0].MeshParts[0].Effect = waterEffect;

            fogTextures.Add(Content.Load<Texture2D>("AvatarDash/fog1"));
            fogTextures.Add(Content.Load<Texture2D>("AvatarDash/fog2"));
            fogTextures.Add(Content.Load<Texture2D>("AvatarDash/fog3"));
            fog = Content.Load<Model>("AvatarDash/fogPlane");
            fogEffect = Content.Load<Effect>("AvatarDash/fogEffect");
            fog.Meshes[0].MeshParts[0].Effect = fogEffect;

            skyPlane = Content.Load<Texture2D>("AvatarDash/skyPlane");
            mountainRange = Content.Load<Texture2D>("AvatarDash/mountains");
            foam = Content.Load<Texture2D>("AvatarDash/foam");
            waterNormal = Content.Load<Texture2D>("AvatarDash/waterNorm2");
            waterTint = Content.Load<Texture2D>("AvatarDash/waterTint");

            beachSong = Content.Load<Song>("AvatarDash/Sound/Chee Zee Beach");
            mountainSong = Content.Load<Song>("AvatarDash/Sound/Chee Zee Cave");
            // currentSong keeps its default of 0, which matches this beach song.
            MediaPlayer.Play(beachSong);

            // The XACT engine and banks load from file paths relative to the working directory,
            // not through the content manager.
            audioEngine = new AudioEngine("Content/AvatarDash/Sound/AvatarDashSound.xgs");
            soundBank = new SoundBank(audioEngine, "Content/AvatarDash/Sound/Sound Bank.xsb");
            waveBank = new WaveBank(audioEngine, "Content/AvatarDash/Sound/Wave Bank.xwb");
            clouds = new Clouds(Content);

            gameOverText = Content.Load<Texture2D>("AvatarDash/UI/gameOverText");
            timesUpText = Content.Load<Texture2D>("AvatarDash/UI/timesUpText");
            pausedText = Content.Load<Texture2D>("AvatarDash/UI/paused");
            darken = Content.Load<Texture2D>("AvatarDash/UI/darken");
            blackTexture = Content.Load<Texture2D>("AvatarDash/black");
            paused = false;

            octopusArms = new Octopus();
            avalanche = new Avalanche();

            effect = Content.Load<Effect>("AvatarDash/RimEffect");
            Model islandMesh = Content.Load<Model>("AvatarDash/islandMesh");
            island = new MeshTexture();
            island.mesh = islandMesh.Meshes[0];
            // The island texture must be read from the model's BasicEffect before the next
            // statement replaces that effect; done the other way round, the cast would fail and
            // the texture would be lost.
            island.texture = ((BasicEffect)islandMesh.Meshes[0].MeshParts[0].Effect).Texture;

            island.mesh.MeshParts[0].Effect = effect;

            // Fills four entries so that Update can index lastStates for PlayerIndex.One to Four.
            for (int i = 0; i < 4; i++)
            {
                lastStates.Add(GamePad.GetState((PlayerIndex)i));
            }

            skyEffect = Content.Load<Effect>("AvatarDash/SimpleEffect");

            Model beach = Content.Load<Model>("AvatarDash/beachSky");
            beachSky = new MeshTexture();
            beachSky.mesh = beach.Meshes[0];
            beachSky.mesh.MeshParts[0].Effect = skyEffect;
            beachSky.texture = skyPlane;

            // Both sky meshes share skyEffect; Draw binds the matching texture to slot 0 before
            // drawing either one.
            Model mountain = Content.Load<Model>("AvatarDash/mountainSky");
            mountainSky = new MeshTexture();
            mountainSky.mesh = mountain.Meshes[0];
            mountainSky.mesh.MeshParts[0].Effect = skyEffect;
            mountainSky.texture = mountainRange;

            //Powerup stuff
            Model bottleMesh = Content.Load<Model>("AvatarDash/bottleMesh");
            Texture2D bottle = Content.Load<Texture2D>("AvatarDash/bottle");

            Model ghostMesh = Content.Load<Model>("AvatarDash/ghostMesh");
            Texture2D ghost = Content.Load<Texture2D>("AvatarDash/ghost");

            Model featherMesh = Content.Load<Model>("AvatarDash/featherMesh");
            Texture2D feather = Content.Load<Texture2D>("AvatarDash/feather");

            Model springMesh = Content.Load<Model>("AvatarDash/springMesh");
            Texture2D spring = Content.Load<Texture2D>("AvatarDash/spring");

            Model tripleSpringMesh = Content.Load<Model>("AvatarDash/tripleSpringMesh");
            Texture2D tripleSpring = Content.Load<Texture2D>("AvatarDash/spring");

            Model breakableCoconutMesh = Content.Load<Model>("AvatarDash/breakableCoconut");
            Texture2D coconut = Content.Load<Texture2D>("AvatarDash/coconut");

            Model breakableCheeseMesh = Content.Load<Model>("AvatarDash/breakableCheese");
            Texture2D breakableCheese = Content.Load<Texture2D>("AvatarDash/cheeseTex");

            // The award system is created before setupNewDash so that Update and Draw always find
            // it.
            awardSystem = new AwardSystem();

            // Runs last because it needs menus, avalanche, soundBank and the shark handling set up
            // above.
            setupNewDash();

            //setup volume
            audioEngine.GetCategory("Default").SetVolume(sfxVolume);
            MediaPlayer.Volume = musicVolume;

        }
        void loadPlayers()
        {
            for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
            {
                Player p = new Player(SignedInGamer.SignedInGamers[i].PlayerIndex);
                p.LoadContent(Content);
                players.Add(p);
            }
            if (players.Count == 0)
            {
                //add default player
                Player p = new Player(PlayerIndex.One);
                p.LoadContent(Content);
                players.Add(p);
            }

        }


        /// <summary>
        /// Sets up the game when we want to start playing in the state that needs to occur from 
        /// either here or starting after having viewed the stats.
        /// </summary>
        public void setupNewDash()
        {
            deoderant.Clear();
            fallingObstacles.Clear();
            avalanche.basePos = Vector3.Zero;
            islandSpawn = 0;
            islands.Clear();

            gameOverTimer = 2;
            for (int i = 0; i < players.Count; i++)
            {
                // The camera shakes only in the mountain theme.
                if (menus.selectedTheme == 0)
                    players[i].camera.shakeAmount = 0;
                else
                    players[i].camera.shakeAmount = 1;
                players[i].groundHeight = 3.5f;
                players[i].position.X = 0;
                // Starts the player 0.15 above the ground height of 3.5.
                players[i].position.Y = players[i].groundHeight + 0.15f;
                players[i].velocity = Vector3.Zero;

                players[i].score = 0;
                // A negative speed means running toward negative X, which is the direction the
                // platforms are laid out in.
                players[i].speed = -5;
                players[i].gameOver = false;
                players[i].particleEmitters.Clear();
                players[i].sharkBit = false;
                players[i].sweatAmount = 0.0f;
                players[i].sweatDecreaseAmount = 0;
                players[i].sweatBadAmount = 0;
                players[i].startRunning = true;
                players[i].jumpCount = 0;
                players[i].landings = 0;
                players[i].deoderant = 0;

                Vector3 camPos = players[i].position;
                camPos.X -= 4;
                camPos.Y += 1.5f;
                camPos.Z -= 5;
                players[i].camera.cameraSpeed = 0f;
                players[i].camera.Position = camPos;
                // The camera is placed 4 units back, 1.5 up and 5 out from the player, with its
                // move finished at once, so a new run does not open with the camera gliding in
                // from its last position.
                players[i].camera.forceFinishMove();

                players[i].animController.Play(players[i].animController.Animations[AvatarAnims.Run], 0);

            }
            speedRunCounter = 60;
            maxLength = 300;
            minLength = 150;
            minSpeed = 6.5f;
            nextPlatformStart = 20;



            // Clearing first makes the first createPlatform call see an empty list and build the
            // 40-unit runway.
            platforms.Clear();
            for (int i = 0; i < 5; i++)
            {
                createPlatform(false);
            }
            // In the beach theme the shark starts at X = 100, behind the players' start at 0.
            if (menus.selectedTheme == 0)
            {
                if (shark == null)
                {
                    //setup the shark
                    shark = new Shark(new Vector3(100, 0, 0));
                }
                else
                {
                    shark.setPosition(new Vector3(100, 0, 0));
                }
                // The cue plays only when a run begins from the Stats or PlayerJoin screen, not on
                // the first setup inside LoadContent.
                if (menus.currentScreen == Screens.Stats || menus.currentScreen == Screens.PlayerJoin)
                {
                    soundBank.PlayCue("octopus");
                }
            }
            else
            {
                //platform breaks
                if (menus.currentScreen == Screens.Stats || menus.currentScreen == Screens.PlayerJoin)
                    soundBank.PlayCue("crumble");
            }
            shark.offScreen = true;
            new ScorePopup(menus.selectedTheme, Vector3.Zero);

            // The song restarts only when the theme differs from the one playing, so runs in the
            // same theme keep the music going.
            if (currentSong != menus.selectedTheme)
            {
                if (menus.selectedTheme == 0)
                {
                    MediaPlayer.Play(beachSong);
                }
                else
                {
                    MediaPlayer.Play(mountainSong);
                }
                currentSong = menus.selectedTheme;
            }
        }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so a score of 12.5 is stored as 12 and
        /// 13.5 as 14.
        /// </summary>
        public void setScores()
        {
            for (int i = 0; i < players.Count; i++)
            {
                HighscoreComponent.Global.SetNewScore(players[i].index, (long)Math.Round(players[i].score), "");
            }
        }


        /// <summary>
        /// Index into players, not a PlayerIndex.
        /// </summary>
        public void gameOver(int id)
        {
            players[id].setGameOver();
        }


        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public void Update(GameTime gameTime)
        {
            // XACT lets finished cues go, and frees their voices, only here.
            audioEngine.Update();

            //loop back the song if necessary
            if (currentSong == 0)
            {
                // Songs are restarted by hand once the play position passes the song's duration.
                if (MediaPlayer.PlayPosition > beachSong.Duration)
                {
                    MediaPlayer.Play(beachSong);
                }
            }
            else
            {
                if (MediaPlayer.PlayPosition > mountainSong.Duration)
                {
                    MediaPlayer.Play(mountainSong);
                }
            }



            if (menus.targetScreen == Screens.Stats)
            {
                menus.Update(gameTime);
            }


            // Any of the four pads can resume with a fresh Start press, judged against lastStates.
            // Back is read as held, not as a new press, and jumps straight to the main menu.
            if (paused)
            {
                for (int i = 0; i < 4; i++)
                {
                    GamePadState state = GamePad.GetState((PlayerIndex)i);

                    if (state.IsButtonDown(Buttons.Start))
                    {
                        GamePadState last = lastStates[i];
                        if (last.IsButtonUp(Buttons.Start))
                        {
                            paused = false;
                        }
                    }
                    if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.Back))
                    {
                        menus.switchTo(Screens.MainMenu);
                        menus.currentScreen = Screens.MainMenu;
                        paused = false;

                    }

                    lastStates[i] = GamePad.GetState((PlayerIndex)i);
                }
                // Still paused: the rest of the frame, including the awards and components, is
                // skipped.
                if (paused)
                    return;
            }


            // Outside gameplay the players keep running at a fixed speed of -7.6 behind the menus.
            if (menus.currentScreen != Screens.Ingame)
            {
                //per game updates
                menus.Update(gameTime);
                for (int i = 0; i < players.Count; i++)
                {
                    players[i].speed = -7.6f;
                    players[i].Update(gameTime);
                }


            }
            else
            {
                // Gameplay freezes while the system guide overlay is open.
                if (!Guide.IsVisible)
                {
                    if (menus.selectedTheme == 0)
                    {
                        octopusArms.Update(gameTime);
                        islandSpawn -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (islandSpawn <= 0)
                        {
                            if (!players[0].gameOver)
                            {
                                // Islands spawn about every half second per unit of speed (speed
                                // is negative, so it is negated). They appear 180 to 189 units
                                // ahead of player 1, or of player 2 once player 1 is out. Z is a
                                // depth of 50 to 69, and W is a rotation of 0 to 6.27 radians.
                                islandSpawn = -players[0].speed * 0.5f;
                                islands.Add(new Vector4(-random.Next(10) + players[0].position.X - 180, 0, random.Next(20) + 50,
                                    random.Next(628) * 0.01f));
                            }
                            else if (players.Count > 1 && !players[1].gameOver)
                            {
                                islandSpawn = -players[1].speed * 0.5f;
                                islands.Add(new Vector4(-random.Next(10) + players[1].position.X - 180, 0, random.Next(20) + 50,
                                    random.Next(628) * 0.01f));
                            }
                        }
                    }
                    else
                    {

                        // The avalanche updates only while player 1 is within the first 40 units
                        // (X > -40). Draw uses the same test for the octopus and avalanche.
                        if (players[0].position.X > -40)
                            avalanche.Update(gameTime);
                    }


                    if (menus.selectedGametype == 0)
                    {
                        // The != 0 test stops the countdown once the expiry below has clamped it
                        // to 0, so the time-up cue and award fire only once.
                        if (speedRunCounter != 0)
                            speedRunCounter -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }

                    // When time runs out every player gets game over, and award 11 unlocks.
                    if (speedRunCounter < 0 && menus.currentScreen == Screens.Ingame)
                    {
                        soundBank.PlayCue("timesUp");
                        speedRunCounter = 0;
                        for (int i = 0; i < players.Count; i++)
                        {
                            gameOver(i);
                        }
                        awardSystem.UnlockAward(11);
                    }
                    clouds.Update(gameTime);

                    //two player speed checking
                    float fastest = -99999f;
                    for (int i = 0; i < players.Count; i++)
                    {
                        players[i].Update(gameTime);
                        if (!players[i].gameOver && players[i].speed > fastest)
                            fastest = players[i].speed;
                    }
                    minSpeed = -fastest * 0.85f;

                    if (menus.selectedTheme == 0 && shark != null)
                    {
                        shark.Update(gameTime);
                    }

                    float rearmostX = -10000000;
                    for (int i = 0; i < players.Count; i++)
                    {
                        // The test reduces to |player X − fin X| < |speed| / 2. At speed -10 the
                        // shark jumps when a player is within 5 units of the fin.
                        if (menus.selectedTheme == 0 && shark != null && (Math.Abs(players[i].position.X - shark.finPos.X) < (Math.Abs(5 * (-players[i].speed / 10)))))
                        {
                            shark.Jump(-players[i].speed);
                        }
                        // The live player furthest behind, since progress is toward negative X.
                        // Platforms wholly behind that player can be recycled.
                        if (players[i].position.X > rearmostX && !players[i].gameOver)
                            rearmostX = players[i].position.X;

                    }
                    //platforms update
                    for (int i = platforms.Count - 1; i >= 0; i--)
                    {
                        platforms[i].Update(gameTime);
                        float platMin = platforms[i].collision.Min.X;
                        if (platMin > rearmostX)
                        {
                            for (int pl = 0; pl < players.Count; pl++)
                            {
                                if (!players[pl].gameOver && players[pl].camera.Frustum.Contains(platforms[i].collision) == ContainmentType.Disjoint)
                                {
                                    platforms.RemoveAt(i);
                                    createPlatform(true);
                                    break;
                                }
                            }
                        }
                    }
                    // The shark bites only while it is on screen in the beach theme.
                    if (menus.selectedTheme == 0 && shark != null && !shark.offScreen)
                    {
                        for (int i = 0; i < players.Count; i++)
                        {
                            if (shark.collision.Contains(players[i].collision) != ContainmentType.Disjoint)
                            {
                                players[i].bitByShark();
                            }
                        }
                    }
                    // For each player: pickups and obstacles behind that player are flagged in the
                    // player's slot once they leave that player's view, and those still ahead are
                    // tested for a hit.
                    for (int i = 0; i < players.Count; i++)
                    { 
                        //powerups update
                        for (int i1 = deoderant.Count - 1; i1 >= 0; i1--)
                        {
                            if (deoderant[i1].position.X > players[i].position.X)
                            {
                                if (players[i].camera.Frustum.Contains(deoderant[i1].collision) == ContainmentType.Disjoint)
                                {
                                    deoderant[i1].deletable[i] = true;
                                }
                            }
                            else
                            {
                                // hit[i] stops the same player from collecting one pickup twice;
                                // each pickup shows a type-0 score popup in that player's view.
                                if (!deoderant[i1].hit[i] && deoderant[i1].collision.Contains(players[i].collision) != ContainmentType.Disjoint)
                                {
                                    deoderant[i1].Activate(i);
                                    players[i].scorePopups.Add(new ScorePopup(0, deoderant[i1].position));
                                }
                            }

                            // Once a frame, not once per player: it updates both players' state itself.
                            if (i == 0)
                                deoderant[i1].Update(gameTime);

                        }
                        //falling obstacles update

                        float speedMultiplier = 1.0f;
                        if (-players[i].speed > 20)
                        {
                            speedMultiplier += ((-players[i].speed - 20) / 5);
                        }

                        for (int i1 = fallingObstacles.Count - 1; i1 >= 0; i1--)
                        {
                            float dist = players[i].position.X - fallingObstacles[i1].position.X;
                            // dist is positive while the rock is still ahead. alreadyFell and
                            // falling keep the fall from being triggered again.
                            if (dist < (14) * speedMultiplier && !fallingObstacles[i1].falling && !fallingObstacles[i1].alreadyFell)
                            {
                                fallingObstacles[i1].falling = true;
                                fallingObstacles[i1].playFall();
                            }
                            // Rocks more than 15 units behind the player are only checked for
                            // leaving the view; closer ones can still hit.
                            if (fallingObstacles[i1].position.X > players[i].position.X + 15)
                            {
                                if (players[i].camera.Frustum.Contains(fallingObstacles[i1].collision) == ContainmentType.Disjoint)
                                {
                                    fallingObstacles[i1].deletable[i] = true;
                                }
                            }
                            else
                            {
                                if (fallingObstacles[i1].collision.Contains(players[i].collision) != ContainmentType.Disjoint)
                                {
                                    // collision with falling rock
                                    if (players[i].smashing)
                                        fallingObstacles[i1].Smash();
                                    else
                                    {
                                        players[i].velocity.X = 0;
                                        players[i].speed = 0;
                                        players[i].animController.Play(players[i].animController.Animations[AvatarAnims.FallDown],100);
                                        if (players[i].startRunning)
                                            soundBank.PlayCue("rockLand");
                                        gameOver(i);
                                    }
                                }
                            }
                        }
                    }

                    for (int i = deoderant.Count - 1; i >= 0; i--)
                    {
                        // Removal needs both slots flagged; in single-player nothing sets the second
                        // slot, so pickups stay in the list.
                        if (deoderant.Count > 0 && deoderant[i].deletable[0] && deoderant[i].deletable[1])
                        {
                            deoderant.RemoveAt(i);
                        }

                    }
                    // Obstacles are updated once per frame here, after all players are handled;
                    // removed ones are not updated.
                    for (int i = fallingObstacles.Count - 1; i >= 0; i--)
                    {
                        if (fallingObstacles[i].deletable[0] && fallingObstacles[i].deletable[1])
                        {
                            fallingObstacles.RemoveAt(i);
                        }
                        else
                        {
                            fallingObstacles[i].Update(gameTime);
                        }
                    }
                }
            }



            //Every frame updates
            for (int i = 0; i < 4; i++)
            {
                // Records this frame's pads so the next frame can spot a new Start press.
                lastStates[i] = GamePad.GetState((PlayerIndex)i);
            }
            awardSystem.Update(gameTime);
            // Game.Update updates the components only of a game that runs.
            foreach (IUpdateable component in Components.OfType<IUpdateable>()) if (component.Enabled) component.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public void Draw(GameTime gameTime)
        {
            if (menus.currentScreen != Screens.Ingame && menus.currentScreen != Screens.Stats && menus.currentScreen != Screens.Buy && menus.currentScreen != Screens.CantBuy)
            {
                mainGame.GraphicsDevice.Clear(Color.CornflowerBlue);
                menus.Draw();
            }
            else
            {
                mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                if (menus.selectedTheme == 0)
                {
                    // Both themes' shaders animate from total game time.
                    waterEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
                    waterEffect.Parameters["LightPos"].SetValue(new Vector3(0f, 1000, -100));
                }
                else
                {
                    fogEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
                }


                for (int p = 0; p < players.Count; p++)
                {
                    // A player who is out, fully faded and no longer moving vertically, or who has
                    // fallen below Y = -15, is not redrawn. That player's target uses
                    // PreserveContents, so the last frame is still shown in the composite below.
                    if (players[p].gameOver && players[p].gameoverFade >= 1 && (players[p].velocity.Y == 0 || players[p].position.Y < -15))
                    {
                        continue;
                    }
                    //Draw the skybox and the water
                    mainGame.GraphicsDevice.SetRenderTarget(renderTargets[p]);
                    mainGame.GraphicsDevice.Clear(Color.CornflowerBlue);




                    if (menus.selectedTheme == 0)
                    {
                        skyEffect.Parameters["Fade"].SetValue(1.0f);
                        // The sky is scaled by 3, moved to the camera's X and turned about -1.57
                        // radians about X, so it travels with the player and never runs out.
                        skyEffect.Parameters["World"].SetValue(Matrix.CreateScale(new Vector3(3, 3, 3)) * Matrix.CreateTranslation(new Vector3(players[p].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        skyEffect.Parameters["View"].SetValue(players[p].camera.View);
                        skyEffect.Parameters["Projection"].SetValue(players[p].camera.Projection);
                        mainGame.GraphicsDevice.Textures[0] = beachSky.texture;
                        beachSky.mesh.Draw();
                    }
                    else
                    {
                        skyEffect.Parameters["Fade"].SetValue(1.0f);
                        if (players.Count == 2)
                        {
                            // With two players each view is 1280×360, an aspect of about 3.56
                            // instead of 1.78, and the mountain sky is scaled 6 rather than 3 on X
                            // and Z.
                            skyEffect.Parameters["World"].SetValue(Matrix.CreateScale(new Vector3(6, 3, 6)) * Matrix.CreateTranslation(new Vector3(players[p].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        }
                        else
                        {
                            skyEffect.Parameters["World"].SetValue(Matrix.CreateScale(new Vector3(3, 3, 3)) * Matrix.CreateTranslation(new Vector3(players[p].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        }
                        skyEffect.Parameters["View"].SetValue(players[p].camera.View);
                        skyEffect.Parameters["Projection"].SetValue(players[p].camera.Projection);

                        mainGame.GraphicsDevice.Textures[0] = mountainSky.texture;


                        mountainSky.mesh.Draw();
                    }
                    // Depth testing is restored after the sky and again after the player, so the
                    // draws that follow depth-test.
                    mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;


                    players[p].Draw(renderTargets[p]);

                    mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                    //draw the islands - before the shark just to make the theming not hilarious
                    if (menus.selectedTheme == 0)
                    {
                        //makes sure the island stuff is set up correctly
                        effect.Parameters["View"].SetValue(players[p].camera.View);
                        effect.Parameters["Projection"].SetValue(players[p].camera.Projection);
                        effect.Parameters["WaterTint"].SetValue(0);
                        effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
                        effect.Parameters["EyePos"].SetValue(players[p].camera.Position);

                        mainGame.GraphicsDevice.Textures[0] = island.texture;
                        // Islands blend as non-premultiplied alpha; Opaque is restored before the
                        // shark draws.
                        mainGame.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                        for (int i = 0; i < islands.Count; i++)
                        {
                            // Each island is scaled, spun by its own W angle, laid flat and placed
                            // at its X, Y and Z.
                            effect.Parameters["World"].SetValue(Matrix.CreateScale(new Vector3(2, 2, 1)) * Matrix.CreateRotationZ(islands[i].W) * Matrix.CreateRotationX(-1.57f) * Matrix.CreateTranslation(new Vector3(islands[i].X, islands[i].Y, islands[i].Z)));
                            island.mesh.Draw();
                        }
                        mainGame.GraphicsDevice.BlendState = BlendState.Opaque;
                        if (shark != null)
                            shark.Draw(players[p].camera);
                    }




                    for (int i = deoderant.Count - 1; i >= 0; i--)
                    {
                        // The view index is passed so pickups and obstacles can use that player's
                        // slot when drawing.
                        deoderant[i].Draw(players[p].camera, p);
                    }
                    for (int i = 0; i < fallingObstacles.Count; i++)
                    {
                        fallingObstacles[i].Draw(players[p].camera, p);
                    }



                    if (menus.selectedTheme == 0)
                    {
                        // The water plane follows the camera's X, like the sky. Its three textures
                        // go to slots 0 to 2.
                        waterEffect.Parameters["World"].SetValue(Matrix.CreateScale(new Vector3(7, 3, 3)) * Matrix.CreateTranslation(new Vector3(players[p].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        waterEffect.Parameters["View"].SetValue(players[p].camera.View);
                        waterEffect.Parameters["Projection"].SetValue(players[p].camera.Projection);
                        waterEffect.Parameters["EyePos"].SetValue(players[p].camera.Position);

                        mainGame.GraphicsDevice.Textures[0] = foam;
                        mainGame.GraphicsDevice.Textures[1] = waterNormal;
                        mainGame.GraphicsDevice.Textures[2] = waterTint;

                        waterPlane.Meshes[0].Draw();
                        // Clouds are drawn only in single-player.
                        if (players.Count == 1)
                            clouds.Draw(players[p].camera);
                    }
                    else
                    {
                        mainGame.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                        fogEffect.Parameters["World"].SetValue(Matrix.CreateScale(new Vector3(7, 3, 3)) * Matrix.CreateTranslation(new Vector3(players[p].camera.Position.X, 0, 0)) * Matrix.CreateRotationX(-1.57f));
                        fogEffect.Parameters["View"].SetValue(players[p].camera.View);
                        fogEffect.Parameters["Projection"].SetValue(players[p].camera.Projection);
                        // Fog layers are drawn from highest to lowest index, cycling through the
                        // three textures. Split-screen draws 3 layers and single-player draws 6.
                        if (players.Count == 2)
                        {
                            for (int i = 2; i >= 0; i--)
                            {
                                fogEffect.Parameters["layer"].SetValue(i);
                                mainGame.GraphicsDevice.Textures[0] = fogTextures[i % 3];
                                fog.Meshes[0].Draw();
                            }
                        }
                        else
                        {
                            for (int i = 5; i >= 0; i--)
                            {
                                fogEffect.Parameters["layer"].SetValue(i);
                                mainGame.GraphicsDevice.Textures[0] = fogTextures[i % 3];
                                fog.Meshes[0].Draw();
                            }
                        }
                    }
                    // Uses player 1's position for every view, which matches the update condition
                    // in Update.
                    if (players[0].position.X > -40)
                    {
                        if (menus.selectedTheme == 0)
                        {
                            octopusArms.Draw(players[p].camera);
                        }
                        else
                        {
                            avalanche.Draw(players[p].camera);

                        }
                    }
                    //draw the score popups
                    for (int i = 0; i < players[p].scorePopups.Count; i++)
                    {
                        players[p].scorePopups[i].Draw(players[p].camera);
                    }


                    players[p].drawSmash();

                    players[p].drawHud(p);


                    // While the game-over timer runs, the view is darkened and shows "time's up"
                    // if the timed mode ran out, or "game over" otherwise, centred at X = 640 of
                    // the 1280-wide view.
                    if (players[p].gameOver && gameOverTimer > 0)
                    {
                        spriteBatch.Begin();

                        spriteBatch.Draw(darken, new Rectangle(0, 0, renderTargets[0].Width, renderTargets[0].Height), Color.White);

                        if (menus.selectedGametype == 0 && speedRunCounter <= 0)
                            spriteBatch.Draw(timesUpText, new Vector2(640, renderTargets[p].Height * 0.5f), null, Color.White, 0, new Vector2(timesUpText.Width, timesUpText.Height) * 0.5f, 1.0f, SpriteEffects.None, 0);
                        else
                            spriteBatch.Draw(gameOverText, new Vector2(640, renderTargets[p].Height * 0.5f), null, Color.White, 0, new Vector2(gameOverText.Width, gameOverText.Height) * 0.5f, 1.0f, SpriteEffects.None, 0);

                        spriteBatch.End();
                    }
                    // The paused overlay is drawn only over views of players who are still in.
                    if (paused && !players[p].gameOver)
                    {
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                        spriteBatch.Draw(darken, new Rectangle(0, 0, 1280, 720), Color.White);
                        spriteBatch.Draw(pausedText, new Vector2(640, renderTargets[p].Height * 0.5f), null, Color.White, 0, new Vector2(pausedText.Width, pausedText.Height) * 0.5f, 1.0f, SpriteEffects.None, 0);

                        spriteBatch.End();
                    }
                }

                // From here on drawing goes to the back buffer.
                mainGame.GraphicsDevice.SetRenderTarget(null);
                if (players.Count > 0)
                {

                    bool allDead = true;
                    for (int i = 0; i < players.Count; i++)
                    {
                        if (!players[i].gameOver)
                        {
                            allDead = false;
                        }
                    }
                    if (allDead)
                    {
                        // gameover records whether the timer was still running before this frame's
                        // decrement, so Stats is switched to only on the frame it crosses zero.
                        // Example: at 0.01 with a 0.016 s frame, it reaches -0.006 and switches;
                        // on later frames gameover is false.
                        bool gameover = gameOverTimer > 0;
                        gameOverTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (gameOverTimer > 0)
                        {
                            if (menus.currentScreen == Screens.Ingame && menus.targetScreen != Screens.Stats)
                            {
                                spriteBatch.Begin();
                                spriteBatch.Draw(gameOverText, new Vector2(640, renderTargets[0].Height * 0.5f), null, Color.White, 0, new Vector2(gameOverText.Width, gameOverText.Height) * 0.5f, 1.0f, SpriteEffects.None, 0);
                                spriteBatch.End();
                            }
                        }
                        else
                        {
                            if (gameover)
                                menus.switchTo(Screens.Stats);
                        }
                    }
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                    // Each view is 720 / player count rows tall: one player at y = 0, two players
                    // at y = 0 and 360. Opaque blending suits views that fully cover their area.
                    Vector2 offset = new Vector2(0, graphics.PreferredBackBufferHeight / players.Count);
                    for (int i = 0; i < players.Count; i++)
                    {
                        spriteBatch.Draw(renderTargets[i], offset * i, Color.White);
                    }
                    spriteBatch.End();
                }
                // These menus are drawn over the composited game views.
                if (menus.currentScreen == Screens.Stats || menus.currentScreen == Screens.Buy || menus.currentScreen == Screens.CantBuy)
                {
                    menus.Draw();
                }
            }


            // Awards are drawn on every screen, after everything else.
            awardSystem.Draw();

            //Everything else

            base.Draw(gameTime);
        }

        // Game.Dispose would also shut down SDL (window, pads) and OpenAL, which Game1 goes on using:
        // this game disposes only its components, its content and its own hidden window.
        protected override void Dispose(bool disposing)
        {
            // Components and content are disposed before the window.
            if (disposing)
            {
                foreach (IDisposable component in Components.OfType<IDisposable>()) component.Dispose();
                Content.Dispose();
                ((IDisposable)Window).Dispose();
            }
        }

        /// <summary>
        /// The render targets are disposed together with the players so the two lists stay the same
        /// length; the next LoadPlayer builds new ones.
        /// </summary>
        public void clearPlayers()
        {
            players.Clear();
            foreach (RenderTarget2D view in renderTargets) view.Dispose();
            renderTargets.Clear();
        }

        /// <summary>
        /// Adds a player and then rebuilds every render target, because the view height is 720
        /// divided by the number of players. With two players each target is 1280×360 and each
        /// camera gets an aspect ratio of about 3.56. platforms[0] must exist, so this runs after
        /// setupNewDash.
        /// </summary>
        public void LoadPlayer(PlayerIndex id, bool player1)
        {
            Player p = new Player(id);
            p.LoadContent(Content);
            // Player 1 goes to the front of the list because Update and Draw use players[0] for
            // islands, the octopus and the avalanche.
            if (player1)
                players.Insert(0, p);
            else
                players.Add(p);




            int playerCount = players.Count;
            Vector2 renderSize = new Vector2(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            renderSize.Y /= playerCount;
            float aspectRatio = renderSize.X / renderSize.Y;
            // The new player's ground height is the top of the first platform's collision box for
            // that player's index.
            p.groundHeight = platforms[0].getCollision(p.index).Max.Y;



            foreach (RenderTarget2D view in renderTargets) view.Dispose();
            renderTargets.Clear();
            for (int i = 0; i < players.Count; i++)
            {
                // Targets match Game1's multisample count and keep their contents, so a view that
                // is skipped in Draw still shows its last frame.
                RenderTarget2D rt = new RenderTarget2D(mainGame.GraphicsDevice, (int)renderSize.X, (int)renderSize.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, mainGame.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
                players[i].UpdateAspectRatio(aspectRatio);
                renderTargets.Add(rt);
            }

        }

        private void HandleAvatarInput(GameTime gameTime)
        {
            GamePadButtons buttons = currentGamePadState.Buttons;

            if (buttons.A == ButtonState.Pressed)
            {
                if (lastGamePadState.Buttons.A != ButtonState.Pressed) { Jump(); }
            }
        }

        private void Jump()
        {

        }
    }
}
