using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using System.Xml.Serialization;
using System.IO;

using static AvatarRun.Utility;

namespace HarderPlatformer
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;
        public static Game1 game;
        public Level level;
        public Player player;

        public Editor editor;
        public bool editing = false;
        public bool playingEditor = false;

        public BloodParticles bloodParticles;
        public SpriteFont hudFont;
        public Vector3 camPos = Vector3.Zero;

        public GamePadState lastState;
        public int currentLevel = 0;

        SoundEffect startSfx;
        SoundEffect endSfx;
                
        public bool soundsOn = true;
        public List<SoundEffect> explosions = new List<SoundEffect>();
        public List<SoundEffect> jumps = new List<SoundEffect>();

        public int maxLevels = 26;
                        
        BloomPostprocess.BloomComponent bloom;
        Texture2D stars1;
        Texture2D stars2;
        public System.Random random = new System.Random();
        public string containerName = "HarderPlatformer";
        public int totalDeaths = 0;

        public ArtTheme theme = ArtTheme.Rainbow;
        public List<GlowBit> glowBits = new List<GlowBit>();

        SpriteFont wallFont;
        string deathText = "Died 0 Times";

        bool taunted = false;
        //                                  12345678901234567890123456789012
        List<string> taunts = new List<string>();
        List<string> passTaunts = new List<string>();
        public PlayerIndex playerIndex = PlayerIndex.One;

        public bool inMainMenu = true;
        public MainMenu mainMenu;

        public bool dataLoaded = false;

        public StorageDeviceManager storageManager;
        public GameData gameData;

        public Texture2D white;

        //fade in/out stuff
        public bool fadeOut = false;
        public bool fadeIn = false;
        float fadeRate = 2.0f;
        float fadeAmount;

        #region Avatar Dash
        AvatarRun.AvatarDash avatarDash;

        public bool runningAvatarDash;

        bool drawLoadingADText = false;

        public void startAvatarDash()
        {
            drawLoadingADText = true;
        }

        public void finishStartAvatarDash()
        {
            runningAvatarDash = true;
            drawLoadingADText = false;
            avatarDash = new AvatarRun.AvatarDash(this);
            avatarDash.Initialize();
            avatarDash.LoadContent();

            spriteBatch.Begin();
            spriteBatch.DrawString(wallFont, "Loading Avatar Dash", new Vector2(1280 * 0.5f, 720 * 0.5f) - wallFont.MeasureString("Loading Avatar Dash") * 0.5f, Color.Red);
            spriteBatch.End();
        }
        #endregion

        RenderTarget2D backbuffer;
        Effect polarEffect;
        bool drawPolar = false;

        Texture2D background;
        Texture2D hudBG;
        SpriteFont smallFont;

        public List<float> goldTimes = new List<float>();
        List<string> levelText = new List<string>();

        int selectedPassTaunt;
        bool beatLevel;
        int beatSaveTimer;
        float levelTime;
        public bool paused;
        public int pauseItem;
        public float currentLevelTime;

        int typingNextIdx;
        bool textDone;
        bool typingText = true;
        public bool showLevelText;

        bool preSave;
        int currentSong;
        bool showCantBuy;
        bool showUpsell;
        public bool promptToRetryLoad;
        bool leaveMenus;
        Vector2 endLevelOffset = Vector2.Zero;
        static RasterizerState scissorTest = new RasterizerState { ScissorTestEnable = true };

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            game = this;

            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferMultiSampling = true;
            // MonoGame asks for 32 samples, which the device may refuse; XNA chose a count the device had.
            graphics.PreparingDeviceSettings += (s, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;
            graphics.ApplyChanges();

            // Create a new instance of GamerServicesComponent.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            storageManager = new StorageDeviceManager(this);
            Components.Add(storageManager);

            goldTimes.Add(7.5f);
            goldTimes.Add(11.8f);
            goldTimes.Add(13.75f);
            goldTimes.Add(6.1f);
            goldTimes.Add(1.92f);//Level 5
            goldTimes.Add(11.0f);
            goldTimes.Add(14.25f);
            goldTimes.Add(14.15f);
            goldTimes.Add(16.0f);
            goldTimes.Add(25.5f);//Level 10
            goldTimes.Add(16.2f);
            goldTimes.Add(10.8f);
            goldTimes.Add(12.4f);
            goldTimes.Add(11.0f);
            goldTimes.Add(18.45f);//Level 15
            goldTimes.Add(22.0f);
            goldTimes.Add(10.0f);
            goldTimes.Add(9.0f);
            goldTimes.Add(18.5f);
            goldTimes.Add(17.5f);//Level 20
            goldTimes.Add(11.75f);
            goldTimes.Add(23.0f);
            goldTimes.Add(18.9f);
            goldTimes.Add(15.75f);
            goldTimes.Add(15.5f);//Level 25
            goldTimes.Add(10.25f);

            //See, we do tell people what do to...
            levelText.Add("Hello Test...Thing...  Please proceed to\nthe right.  Recommend avoid touching\nlava and spikes, unless you wish\nto die.");
            levelText.Add("Please be aware, we just cleaned the Lava\npits, and do not wish for you to\n dirty them with your death.  Please\ndie on the spikes, they get cleaned tomorrow.");
            levelText.Add("Noted: You lack will to live. And\nstubbornness. Analyzing death efficiency...");
            levelText.Add("You seem to be good at dieing.  Please\ncontinue to do so. It amuses me.");
            levelText.Add("I am bored. You have not died as much as\nI thought.  Increasing difficulty level...");
            levelText.Add("Those spikes are magic.  Yes, that is it.\nThey transport you somewhere. Go Die.");
            levelText.Add("You are getting good at death. I am most\nimpressed by your resurrection ability.\n Continue.");
            levelText.Add("I have added extra spikes to the stairs.\nJust for you. Because you like them. Die.");
            levelText.Add("This one is easy. You may only die a few\ndozen times.");
            levelText.Add("Cleaning bots will be here soon.  Please\ndie quickly.");

            levelText.Add("Death from above. Or below. I do not care.\nDie now.");
            levelText.Add("Leap to your death. Or step gingerly to it.\nIt does not matter.");
            levelText.Add("Congratulations. You have made it halfway.\nYour\nresistance to Death is noted.\nPlease go die now.");
            levelText.Add("Initial Data Collection Complete.\nTuning levels for more deaths...");
            levelText.Add("Spikes are Red. Lava is Orange. If you\njump right, are are Dead.");
            levelText.Add("goes up, must come down. Or what goes\ndown, must come up. Either way\nI await your death.");
            levelText.Add("You're death count is above the\nstatistical mean.  Well done.");
            levelText.Add("Astonishing. 3/4 through and you\nare still dieing constantly.");
            levelText.Add("This is getting repetitive. Can\nyou do anything but die?");
            levelText.Add("I have detected an anomaly.\nYou should be dead by now.\nAgain.");

            levelText.Add("You are a few deaths short of your\nupdated quota.  Please correct this. And die.");
            levelText.Add("Around and around you go. Death\nawaits you down below.");
            levelText.Add("You might as well give up.\nYou cannot succeed.\nAll those other levels must\nhave been luck. You will die.");
            levelText.Add("You might as well give up.  You cannot\nsucceed.  All those other levels\n must have been luck. You will die.");
            levelText.Add("You are still here? I thought you would have\ngone home by now.  Go away.  Die now.");
            levelText.Add("You are not allowed here.  You must die Die\nDIE DI...Have a nice day.");
            levelText.Add("You Wi...You Wo...You Win.  There, I said it.\n Are you happy?  You didn't do as\nwell as I thought you should have.\n That's still a Failure, right?");
        }

        protected override void Initialize()
        {
            //I run people down, until they die.
            taunts.Add("You aren't too good...");
            taunts.Add("Thats the best\nyou can do?");
            taunts.Add("Weakling");
            taunts.Add("ha. ha. ha.");
            taunts.Add("My transistors are\nbetter than you!");
            taunts.Add("Lamer McLamerson!");

            taunts.Add("bored now...");
            taunts.Add("you died? again?");
            taunts.Add("You're dead. again.");
            taunts.Add("When do you get better?");
            taunts.Add("death becomes you");
            taunts.Add("you'll never beat me!");
            taunts.Add("I'll power down\nYou keep trying");
            taunts.Add("You cant win");
            taunts.Add("Can't handle\nthe pressure?");

            taunts.Add("I see you...DIE!");
            taunts.Add("Ho hum...");
            taunts.Add("Ready for another round of DEATH!?");
            taunts.Add("Any day now");
            taunts.Add("I eat people like you for breakfest");
            taunts.Add("I'm sorry Dave, I'm\n afraid you cant beat that");
            taunts.Add("la die da");
            taunts.Add("Thats the way, uh huh\nuh huh you die-ie!");
            taunts.Add("You are very mortal");

            passTaunts.Add("Bah, you'll die next time!");
            passTaunts.Add("So, you finally beat one level?");
            passTaunts.Add("That was...almost adequate");
            passTaunts.Add("I'll get you next time!");
            passTaunts.Add("DIE DIE DI...Wait...you lived?!?!");
            passTaunts.Add("Just luck, it had to be...");
            passTaunts.Add("*grumble*");
            passTaunts.Add("So what, now you think you're awesome?");
            passTaunts.Add("One minor success doesnt make you as cool as me");
            passTaunts.Add("I look forward to your death next time!");
            passTaunts.Add("...did you cheat? you must have...");
            
            base.Initialize();
        }

        public bool blockSecondStorageAttempt = true;
        #region saving

        public void loadBestTimes()
        {
            //this is a full reset
            gameData = new GameData();

            // The time list is pre-filled with -1 for every level, so lookups by level index are
            // valid even if the load never finishes.
            for (int i = 0; i < maxLevels; i++)
            {
                gameData.times.Add(-1);
            }

            storageManager.loading = true;
            // No usable device: the load is deferred to the selector's callback. Otherwise it
            // finishes synchronously with a null result.
            if (storageManager.Device == null || !storageManager.Device.IsConnected)
            {
                storageManager.SpecificCallback = new AsyncCallback(FinishLoadBestTimes);
                storageManager.PromptForDevice();
            }
            else
            {
                FinishLoadBestTimes(null);
            }
        }

        public void storageCancelCallback(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);
            // Choice 0 retries the whole load. Any other button or a dismissed box continues
            // without storage.
            if (choice == 0 && choice != null)
            {
                loadBestTimes();
            }
            //else we proceed anyway.  The player obviously wants this
        }

        public void FinishLoadBestTimes(IAsyncResult result)
        {
            storageManager.showDeviceSelector = false;
            storageManager.SpecificCallback = null;

            // A second check after the selector callback: the callback may attach a device, and
            // only if there is still none is a retry prompt raised.
            if (storageManager.Device == null || !storageManager.Device.IsConnected)
            {
                //window here is still up somehow
                storageManager.deviceSelectorCallback(result);
            }

            if (storageManager.Device == null || !storageManager.Device.IsConnected)
            {
                promptToRetryLoad = true;
            }
            else if (result == null || result.IsCompleted)
            {
                bool failLoad = false;
                StorageContainer container = storageManager.Device.OpenContainer(containerName);

                string filepath = Path.Combine(container.Path, "times.dat");

                if (File.Exists(filepath))
                {
                    FileStream file = null;
                    try
                    {
                        file = File.Open(filepath, FileMode.Open);

                        XmlSerializer serializer = new XmlSerializer(typeof(GameData));

                        gameData = (GameData)serializer.Deserialize(file);
                        // XmlSerializer adds the saved entries after the defaults the GameData
                        // constructor put in the lists (6 theme locks, 26 level flags), so only the
                        // last 6 and 26 are kept: the saved ones, or the defaults if none were saved.
                        gameData.themeLocked.RemoveRange(0, gameData.themeLocked.Count - 6);
                        gameData.levelBeat.RemoveRange(0, gameData.levelBeat.Count - 26);

                        // Clamps a saved highestLevel that exceeds the current level count.
                        if (gameData.highestLevel > maxLevels)
                        {
                            gameData.highestLevel = maxLevels;
                        }
                    }
                    catch (Exception)
                    {
                        failLoad = true;
                    }
                    if (file != null)
                    {
                        file.Close();
                    }
                }
                else
                {
                    failLoad = true;
                }

                container.Dispose();

                //already defined default levels.. Grab that time data
                if (failLoad || gameData.times.Count < maxLevels)
                {
                    gameData = new GameData();

                    for (int i = 0; i < maxLevels; i++)
                    {
                        gameData.times.Add(-1);
                    }
                }

                //If this didn't work we are out of luck
                editor.FinishLoadLevels(null);
            }

            storageManager.loading = false;

            // Runs even when no device was found, so unlocks reflect the current gameData.
            checkUnlocks();
        }

        public void saveBestTimes()
        {
            if (gameData == null)
                return;

            storageManager.saving = true;
            if (storageManager.Device == null || !storageManager.Device.IsConnected)
            {
                // The callback is set after the prompt is opened. It must be in place before the
                // selector completes, or the save is never finished.
                storageManager.PromptForDevice();
                storageManager.SpecificCallback = new AsyncCallback(FinishSaveBestTimes);
            }
            else
            {
                FinishSaveBestTimes(null);
            }
        }

        public void FinishSaveBestTimes(IAsyncResult result)
        {
            storageManager.showDeviceSelector = false;
            storageManager.SpecificCallback = null;

            if (storageManager.Device == null || !storageManager.Device.IsConnected)
            {
                //window here is still up somehow
                storageManager.deviceSelectorCallback(result);
            }

            if (storageManager.Device == null || !storageManager.Device.IsConnected)
            {
                promptToRetryLoad = true;
                return;
            }

            if (result == null || result.IsCompleted)
            {
                FileStream file = null;
                StorageContainer container = null;
                try
                {
                    //XML Serialize gamedata to the save file.
                    
                    int fileSize = gameData.Size();

                    // Nothing is written when space is short; the old file is left as it was.
                    if (storageManager.CheckSpace(fileSize))
                    {
                        container = storageManager.Device.OpenContainer(containerName);

                        string filepath = Path.Combine(container.Path, "times.dat");

                        // Written beside the old file and moved over it once complete, so a
                        // failure leaves the previous save as it was.
                        string newPath = filepath + ".new";
                        if (File.Exists(newPath))
                        {
                            File.Delete(newPath);
                        }

                        file = File.Create(newPath);

                        XmlSerializer serializer = new XmlSerializer(typeof(GameData));

                        serializer.Serialize(file, gameData);
                        file.Close();
                        File.Move(newPath, filepath, true);
                    }
                }
                catch(Exception)
                {
                }

                if (file != null)
                {
                    file.Close();
                }

                if (container != null)
                {
                    container.Dispose();
                }

                // Cleared only on a completed or synchronous result. Exit waits for both saving
                // and loading to be false.
                storageManager.saving = false;
                preSave = false;
            }
        }

        #endregion

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            hudFont = Content.Load<SpriteFont>("font");
            smallFont = Content.Load<SpriteFont>("smallFont");

            //blood particles!
            bloodParticles = new BloodParticles();

            //create the player
            player = new Player();
            level = new Level(0);

            //Load all sounds
            for (int i = 1; i < 6; i++)
            {
                explosions.Add(Content.Load<SoundEffect>("Audio/explode" + i));
            }

            for (int i = 1; i < 3; i++)
            {
                jumps.Add(Content.Load<SoundEffect>("Audio/jump" + i));
            }

            //Start sound when you touch it
            startSfx = Content.Load<SoundEffect>("Audio/start");
            endSfx = Content.Load<SoundEffect>("Audio/end");

            stars1 = Content.Load<Texture2D>("stars1");
            stars2 = Content.Load<Texture2D>("stars2");

            wallFont = Content.Load<SpriteFont>("WallFont");

            bloom = new BloomPostprocess.BloomComponent(this);
            bloom.Initialize();

            Camera.Position = new Vector3(0, 0, 850);
            Camera.Target = Vector3.Zero;
            Camera.Up = -Vector3.UnitY;
            Camera.FieldOfView = MathHelper.ToRadians(75);

            white = Content.Load<Texture2D>("white");

            mainMenu = new MainMenu();

            editor = new Editor();

            backbuffer = new RenderTarget2D(GraphicsDevice, 1280, 720, true, SurfaceFormat.Color, game.GraphicsDevice.PresentationParameters.DepthStencilFormat, game.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            polarEffect = Content.Load<Effect>("PolarEffect");

            background = Content.Load<Texture2D>("color_background");
            hudBG = Content.Load<Texture2D>("color_hud");

            // Starts on song 0 or 1 at random.
            currentSong = random.Next(100) % 2;

            dnfSong.Add(Content.Load<Song>("dnf_epic"));
            dnfSong.Add(Content.Load<Song>("dnf_breakneck"));
            dnfSong.Add(Content.Load<Song>("dnf"));
            dnfSong.Add(Content.Load<Song>("dnf_01"));

            MediaPlayer.Play(dnfSong[currentSong]);
            MediaPlayer.IsRepeating = false;

            
            //  Register an event handler to listen for media player state changes. 
            MediaPlayer.MediaStateChanged += new System.EventHandler<EventArgs>(updateMusic);
        }

        List<Song> dnfSong = new List<Song>();
        public bool musicOn = true;
        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        public bool buttonJustPressed(Buttons b)
        {
            return GamePad.GetState(playerIndex).IsButtonDown(b) && lastState.IsButtonUp(b);
        }

        bool exiting = false;
        public void preExit()
        {
            exiting = true;
        }
        
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // While the system Guide is shown, only components update; game input and timers are
            // frozen.
            if (Guide.IsVisible)
            {
                base.Update(gameTime);
                return;
            }

            //this is baaaaaad!
            if (mainMenu.onSplash)
            {
                blockSecondStorageAttempt = true;
            }

            // The loading text is drawn for one frame first, and the heavy Avatar Dash setup runs
            // on the following Update.
            if (drawLoadingADText)
            {
                finishStartAvatarDash();
            }

            if (runningAvatarDash)
            {
                avatarDash.Update(gameTime);
                return;
            }
            else if (avatarDash != null)
            {
                this.avatarDash.Content.Unload();
                this.avatarDash.Dispose();
                mainMenu.currentItem = 0;
                inMainMenu = true;
                leaveMenus = false;
                avatarDash = null;
            }
            
            float CamX = 610;
            float CamY = 330;
            Camera.FieldOfView = MathHelper.ToRadians(35);
            if (theme == ArtTheme.Color)
            {
                Camera.Position = new Vector3(camPos.X + CamX, camPos.Y + CamY - 250, -1270);    
            }
            else
            {
                Camera.Position = new Vector3(camPos.X + CamX, camPos.Y + CamY - 128, -1270);
            }
            
            Camera.Target = new Vector3(camPos.X + CamX, camPos.Y + CamY, 0);
            Camera.Update(gameTime);
            Camera.forceFinishMove();

            //update our fade in/out timers
            if (fadeOut)
            {
                // Fade-in brings the overlay alpha up from 0 to 1.5. The menu is left at full
                // cover, 1.0, and the extra half holds full white briefly before fading out.
                fadeAmount -= (float)gameTime.ElapsedGameTime.TotalSeconds * fadeRate;
                if (fadeAmount <= 0)
                {
                    fadeOut = false;
                    fadeRate = 1.5f; 
                }
            }
            else if (fadeIn)
            {
                fadeAmount += (float)gameTime.ElapsedGameTime.TotalSeconds * fadeRate;
                if (fadeAmount >= 1.0f && leaveMenus)
                {
                    inMainMenu = false;
                }
                if (fadeAmount >= 1.5f)
                {
                    fadeOut = true;
                    fadeIn = false;
                    fadeRate = 1.5f;
                }
            }

            // Storage prompts and fades block all normal input. lastState is still updated so a
            // held button does not count as a new press afterwards.
            if (storageManager.promptForDisconnect || storageManager.promptForDisconnectForced || storageManager.promptToForceReselect || storageManager.promptToReSelectDevice || fadeOut || fadeIn)
            {
                lastState = GamePad.GetState(playerIndex);

                // Once an exit is requested and the fades are over, the saving flag is cleared so
                // the exit check below is not held up.
                if (exiting && !fadeIn && !fadeOut)
                {
                    storageManager.saving = false;
                }

                if (editing && !fadeIn)
                {
                    editor.Update(gameTime);
                }
                
                base.Update(gameTime);
                return;
            }

            //if were at the end of the game, we can only go back to the main menu
            if (endOfGame)
            {
                if (GamePad.GetState(playerIndex).IsButtonDown(Buttons.A))
                {
                    skippedLevel = false;
                    beatLevel = false;
                    endOfGame = false;
                    inMainMenu = true;

                    mainMenu.targetPos = Vector3.Zero;
                    mainMenu.levelSelect = false;
                    camPos = Vector3.Zero;
                    mainMenu.camPos = Vector3.Zero;
                    mainMenu.currentItem = 0;
                }
            }

            bool wasEditing = editing;
            if (editing || playingEditor)
            {
                editor.Update(gameTime);
                if (wasEditing)
                {
                    mainMenu.lastState = GamePad.GetState(playerIndex);
                    lastState = GamePad.GetState(playerIndex);
                    base.Update(gameTime);
                    return;
                }
            }

            if (exiting)
            {
                base.Update(gameTime);

                // Exit waits until storage I/O is finished so a save in progress is not cut off.
                if (!storageManager.saving && !storageManager.loading)
                {
                    Exit();
                }
            }

                if (inMainMenu && !wasEditing)
                {
                    mainMenu.Update(gameTime);
                    firstTimeOnLevel = true;
                    base.Update(gameTime);
                    lastState = GamePad.GetState(playerIndex);
                }
                else
                {

                    if (showCantBuy && !beatLevel)
                    {
                        if (buttonJustPressed(Buttons.B) || buttonJustPressed(Buttons.A))
                        {
                            if (showUpsell)
                            {
                                showUpsell = false;
                                inMainMenu = true;

                                mainMenu.targetPos = Vector3.Zero;
                                mainMenu.levelSelect = false;
                                mainMenu.camPos = Vector3.Zero;
                                camPos = Vector3.Zero;
                            }

                            showCantBuy = false;
                        }
                    }


                    //Game is here and beat.  Do victory screen
                    if (beatLevel)
                    {
                        beatSaveTimer++;

                        // Frame 2 only raises the "Saving..." flag, and the actual save runs on
                        // frame 3. This lets at least one frame draw the message before the save
                        // blocks on storage I/O.
                        if (beatSaveTimer == 2 && storageManager.Device != null && storageManager.Device.IsConnected)
                        {
                            preSave = true;
                        }
                        if (beatSaveTimer == 3 && storageManager.Device != null && storageManager.Device.IsConnected)
                        {
                            saveBestTimes();
                        }

                        if (buttonJustPressed(Buttons.B))
                        {
                            if (showCantBuy)
                            {
                                showCantBuy = false;
                            }
                            else
                            {
                                beatLevel = false;
                                replayLevel();
                                skippedLevel = false;
                            }
                        }
                        if (buttonJustPressed(Buttons.A))
                        {
                            if (showCantBuy)
                            {
                                showCantBuy = false;
                            }
                            else
                            {
                                skippedLevel = false;
                                beatLevel = false;
                            }
                        }
                        if (buttonJustPressed(Buttons.X))
                        {
                            try
                            {
                                Guide.ShowMarketplace(game.playerIndex);
                            }
                            catch (Exception)
                            {
                                showCantBuy = true;
                            }
                        }

                        base.Update(gameTime);
                        lastState = GamePad.GetState(playerIndex);
                        firstTimeOnLevel = true;
                    }
                    else if (paused)
                    {
                        if (buttonJustPressed(Buttons.A))
                        {
                            // Resume is checked with a separate if, while Reset, Quit and Skip
                            // form one if-else chain. All paths still unpause at the end.
                            if (pauseItem == 0) //Resume
                            {
                                paused = false;
                            }
                            if (pauseItem == 1) //Reset Level
                            {
                                player.reset();
                            }
                            else if (pauseItem == 2) //Quit
                            {
                                if (playingEditor)
                                {
                                    playingEditor = false;
                                    editing = true;
                                }
                                else
                                {
                                    inMainMenu = true;
                                    mainMenu.targetPos = Vector3.Zero;
                                    mainMenu.levelSelect = false;
                                    mainMenu.camPos = Vector3.Zero;
                                    camPos = Vector3.Zero;
                                }
                            }
                            else if (pauseItem == 3 && currentLevel < maxLevels - 1)
                            {
                                wantSkip = true;
                                NextLevel();
                            }

                            paused = false;
                        } 
                        if(buttonJustPressed(Buttons.B) || buttonJustPressed(Buttons.Start))
                        {
                            paused = false;
                        }

                        //decided to only allow skipping after 25 deaths.
                        //which is much less than the total number of deaths

                        if (buttonJustPressed(Buttons.DPadDown) || buttonJustPressed(Buttons.LeftThumbstickDown))
                        {
                            pauseItem++;
                        }
                        else if (buttonJustPressed(Buttons.DPadUp) || buttonJustPressed(Buttons.LeftThumbstickUp))
                        {
                            pauseItem--;
                        }
                        int maxItem = 2;
                        if (player.deaths >= skipDeathCount && currentLevel < maxLevels - 1)
                        {
                            maxItem = 3;
                        }
                        // The selection wraps: moving past the last item goes to 0, and moving
                        // above 0 goes to the last item.
                        if (pauseItem > maxItem)
                        {
                            pauseItem = 0;
                        }
                        else if (pauseItem < 0)
                        {
                            pauseItem = maxItem;
                        }

                        lastState = GamePad.GetState(playerIndex);
                        base.Update(gameTime);
                    }
                    else if (wantSkip)
                    {
                        if (buttonJustPressed(Buttons.A))
                        {
                            NextLevel();
                        }
                        else if (buttonJustPressed(Buttons.B))
                        {
                            wantSkip = false;
                        }

                        lastState = GamePad.GetState(playerIndex);
                        base.Update(gameTime);
                    }
                    else
                    {
                        float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (player.dead == false)
                        {
                            if (!showUpsell)
                            {
                                currentLevelTime += elapsedTime;
                            }

                            if (Guide.IsTrialMode && inMainMenu == false)
                            {
                                // In trial mode, play on level index 2 is cut off after 10 seconds
                                // of level time by the purchase prompt.
                                if (currentLevel == 2 && currentLevelTime > 10)
                                {
                                    showUpsell = true;
                                }
                            }
                        }

                        if (showUpsell)
                        {
                            if (buttonJustPressed(Buttons.A))
                            {
                                try
                                {
                                    Guide.ShowMarketplace(game.playerIndex);
                                }
                                catch (Exception)
                                {
                                    showCantBuy = true;
                                }
                            }
                            else if (buttonJustPressed(Buttons.B))
                            {
                                inMainMenu = true;
                                mainMenu.targetPos = Vector3.Zero;
                                mainMenu.levelSelect = false;
                                mainMenu.camPos = Vector3.Zero;
                                camPos = Vector3.Zero;
                                showUpsell = false;
                            }
                        }
                        else
                        {
                            player.Update(gameTime);
                            checkCollision(gameTime);
                        }
                        

                        if (showLevelText)
                        {
                            if (buttonJustPressed(Buttons.A) || buttonJustPressed(Buttons.B))
                            {
                                if (!textDone)
                                {
                                    textDone = true;
                                    typingText = false;
                                }
                                else
                                {
                                    showLevelText = false;
                                    firstTimeOnLevel = false;
                                }
                            }
                        }

                        // Exponential smoothing: each frame the camera moves 10% of the way toward
                        // a view centred on the player. For example, 0 toward 1000 gives 100, then
                        // 190, then 271.
                        camPos = (camPos * 9 + new Vector3(game.player.position.X - 1280 * 0.5f, game.player.position.Y - 720 * 0.5f, 0f)) * 0.1f;

                        Vector2 camDiff = player.position - new Vector2(camPos.X, camPos.Y);
                        float camDiffLen = camDiff.Length();
                        // Hard limit: if smoothing lags by more than 400 units, the camera is
                        // pulled onto the 400-unit circle around the player so the player cannot
                        // leave the view.
                        if (camDiffLen > 400)
                        {
                            camDiff.Normalize();
                            camPos.X = player.position.X - camDiff.X * 400;
                            camPos.Y = player.position.Y - camDiff.Y * 400;
                        }

                        bloodParticles.Update(elapsedTime);

                        if (theme == ArtTheme.Grid)
                        {
                            if(glowBits.Count == 0)
                            {
                                GlowBit bit1 = new GlowBit();
                                GlowBit bit2 = new GlowBit();
                                GlowBit bit3 = new GlowBit();
                                GlowBit bit4 = new GlowBit();

                                // Positions are kept at least 256 units inside the level on every
                                // side. The range is empty if the level is 8 cells or fewer
                                // across; in that case Random.Next throws.
                                bit1.position = new Vector2(random.Next(256, level.width * 64 - 256), random.Next(256, level.height * 64 - 256));
                                bit2.position = new Vector2(random.Next(256, level.width * 64 - 256), random.Next(256, level.height * 64 - 256));
                                bit3.position = new Vector2(random.Next(256, level.width * 64 - 256), random.Next(256, level.height * 64 - 256));
                                bit4.position = new Vector2(random.Next(256, level.width * 64 - 256), random.Next(256, level.height * 64 - 256));


                                // Each velocity component is a random value from -20 to 19.9, in
                                // 0.1 steps.
                                bit1.velocity = new Vector2(random.Next(40 * 10) * 0.1f - 20, random.Next(40 * 10) * 0.1f - 20);
                                bit2.velocity = new Vector2(random.Next(40 * 10) * 0.1f - 20, random.Next(40 * 10) * 0.1f - 20);
                                bit3.velocity = new Vector2(random.Next(40 * 10) * 0.1f - 20, random.Next(40 * 10) * 0.1f - 20);
                                bit4.velocity = new Vector2(random.Next(40 * 10) * 0.1f - 20, random.Next(40 * 10) * 0.1f - 20);

                                bit1.texture = Content.Load<Texture2D>("grid_blueGlow");
                                bit2.texture = Content.Load<Texture2D>("grid_purpleGlow");
                                bit3.texture = Content.Load<Texture2D>("grid_orangeGlow");
                                bit4.texture = Content.Load<Texture2D>("grid_greenGlow");

                                glowBits.Add(bit1);
                                glowBits.Add(bit2);
                                glowBits.Add(bit3);
                                glowBits.Add(bit4);
                            }

                            for (int i = 0; i < glowBits.Count; i++)
                            {
                                glowBits[i].position += glowBits[i].velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

                                // A bit that leaves the 256-unit margin is pulled back onto its
                                // edge and that velocity component is reversed, so it bounces.
                                if (glowBits[i].position.X < 256)
                                {
                                    glowBits[i].position.X = 256;
                                    glowBits[i].velocity.X = -glowBits[i].velocity.X;
                                }
                                else if (glowBits[i].position.X > level.width * 64 - 256)
                                {
                                    glowBits[i].position.X = level.width * 64 - 256;
                                    glowBits[i].velocity.X = -glowBits[i].velocity.X;
                                }

                                if (glowBits[i].position.Y < 256)
                                {
                                    glowBits[i].position.Y = 256;
                                    glowBits[i].velocity.Y = -glowBits[i].velocity.Y;
                                }
                                else if (glowBits[i].position.Y > level.height * 64 - 256)
                                {
                                    glowBits[i].position.Y = level.height * 64 - 256;
                                    glowBits[i].velocity.Y = -glowBits[i].velocity.Y;
                                }
                            }

                            bloom.Update(gameTime);
                        }

                        lastState = GamePad.GetState(playerIndex);
                        base.Update(gameTime);
                    }
                }
        }

        public void updateMusic(object sender, EventArgs e)
        {
            if (runningAvatarDash)
            {
                return;
            }

            // Called when the media state changes. Playback is not set to repeat, so the end of a
            // song arrives here and the next song in the list plays, wrapping to the first.
            if (!musicOn && MediaPlayer.State != MediaState.Stopped)
            {
                //turn music off
                MediaPlayer.Stop();
            }
            else if (musicOn && MediaPlayer.State != MediaState.Playing)
            {
                currentSong++;
                if (currentSong >= dnfSong.Count)
                {
                    currentSong = 0;
                }
                MediaPlayer.Play(dnfSong[currentSong]);
            }
        }

        //prepare some stuff and get ready to play
        public void startGame(int l)
        {
            showLevelText = true;
            textDone = false;
            typingNextIdx = 0;
            typingText = true;

            leaveMenus = true;

            currentLevel = l;
            level = new Level(currentLevel);
            player.loadArt();
            level.loadArt();

            inMainMenu = false;
        }

        public void startEditor()
        {
            editing = true;
            editor.LoadLevels();

            leaveMenus = true;
        }

        bool endOfGame = false;
        public bool wantSkip = false;
        bool skippedLevel = false;
        public bool firstTimeOnLevel = true;

        public int skipDeathCount = 25;

        public void NextLevel()
        {
            showLevelText = true;
            textDone = false;
            typingNextIdx = 0;
            typingText = true;

            player.deaths = 0;
            currentLevelTime = 0;
            if (wantSkip)
            {
                skippedLevel = true;
            }
            wantSkip = false;
            
            // A negative span happens when the end was never recorded after the start. It is
            // normalised to -1, the same "no time" marker the save data uses.
            levelTime = level.endTime - level.startTime;
            if (levelTime < 0)
            {
                levelTime = -1;
            }

            // Pads times with -1 up to currentLevel. For example, with 26 entries and currentLevel
            // 27, this adds 2 entries so the index below is valid.
            if (currentLevel >= gameData.times.Count)
            {
                for (int i = currentLevel - gameData.times.Count + 1, j = 0; j < i; j++)
                {
                    gameData.times.Add(-1);
                }
            }

            // A negative stored time means the level was never finished, so any result replaces
            // it. Otherwise only a faster, non-negative time does, which keeps the -1 produced by
            // a bad start/end pair from overwriting a real best.
            if (gameData.times[currentLevel] < 0 || (levelTime < gameData.times[currentLevel] && levelTime >= 0))
            {
                gameData.times[currentLevel] = levelTime;
            }
                        
            // After this increment, currentLevel points at the next level. The victory screen
            // therefore reads currentLevel - 1 for the level just finished.
            currentLevel++;
            // highestLevel stays below maxLevels, so it never points past the last playable level.
            if (currentLevel > gameData.highestLevel && currentLevel < maxLevels)
            {
                gameData.highestLevel = currentLevel;
            }
            
            #region WIN THE GAME
            // Completing the final level wraps currentLevel to 1 rather than 0. Because the beat
            // screen still shows currentLevel - 1, this keeps its indexes at 0 and in range.
            if (currentLevel == maxLevels)
            {
                endOfGame = true;
                currentLevel = 1;
                endLevelOffset = Vector2.Zero;
            }
            #endregion

            // Indexes past the built-in levels are editor levels. The clamp stops currentLevel
            // from running beyond the last texture the editor holds.
            if (currentLevel >= editor.textures.Count + maxLevels)
            {
                currentLevel = maxLevels;
            }

            level = new Level(currentLevel);
            player.positions.Clear();

            // Starts the victory screen. beatSaveTimer counts frames from here, so the save is
            // triggered a fixed number of frames later in Update.
            beatLevel = true;
            beatSaveTimer = 0;
            selectedPassTaunt = game.random.Next(passTaunts.Count);
        }

        public void replayLevel()
        {
            player.deaths = 0;
            currentLevelTime = 0;
            wantSkip = false;
            // Undoes the increment made by NextLevel so the level just beaten is rebuilt.
            currentLevel--;
            level = new Level(currentLevel);
            player.positions.Clear();

            beatLevel = false;
            skippedLevel = false;
            selectedPassTaunt = game.random.Next(passTaunts.Count);
        }

        public void checkCollision(GameTime gameTime)
        {
            if (player.dead)
                return;

            #region Start / End Collision
            if (!player.started)
            {
                float? collDist = player.rayRight.Intersects(level.startCollision);
                // A lifted comparison with a null distance is false, so the null check only
                // restates that. A hit must be strictly within the ray length.
                if (collDist < player.rayLength && collDist != null)
                {
                    level.startTime = (float)gameTime.TotalGameTime.TotalSeconds;
                    player.started = true;
                    currentLevelTime = 0;
                    if (soundsOn)
                    {
                        startSfx.Play();
                    }
                }
            }
            else if (!player.ended)
            {
                float? collR = player.rayRight.Intersects(level.endCollision);
                float? collD = player.rayDown.Intersects(level.endCollision);
                float? collL = player.rayLeft.Intersects(level.endCollision);
                float? collU = player.rayUp.Intersects(level.endCollision);

                // The end is detected from any of the four directions, but the start only through
                // the right-facing ray.
                if ((collR < player.rayLength && collR != null) || (collD < player.rayLength && collD != null) || (collL < player.rayLength && collL != null) || (collU < player.rayLength && collU != null))
                {
                    if (playingEditor)
                    {
                        // In the editor test run, reaching the end only sends the player back to
                        // the start, so no time is recorded.
                        player.position = editor.startPosition;
                        if (soundsOn)
                        {
                            endSfx.Play();
                        }
                    }
                    else
                    {
                        // The end time is taken as start plus accumulated play time, not
                        // wall-clock time, so time spent paused or in the Guide is excluded.
                        level.endTime = level.startTime + currentLevelTime;

                        player.ended = true;
                        if (soundsOn)
                        {
                            endSfx.Play();
                        }
                    }
                }
            }
            #endregion

            // Stops at the first spike that kills, so each death adds one blood decal. Iterating
            // downward keeps i aligned with level.spikes for the decal position.
            for (int i = level.spikeCollision.Count - 1; i >= 0; i--)
            {
                float? dist = player.rayDown.Intersects(level.spikeCollision[i]);
                float rayLen = player.rayLength;
                if (dist < rayLen && dist != null)
                {
                    player.kill();

                    //make blood
                    level.spikeBlood.Add(new Blood("spikeBlood" + random.Next(1, 8), level.spikes[i]));

                    break;
                }
                
                dist = player.rayRight.Intersects(level.spikeCollision[i]);
                rayLen = player.rayLength * 0.7f;
                if (dist < rayLen && dist != null)
                {
                    player.kill();

                    //make blood
                    level.spikeBlood.Add(new Blood("spikeBlood" + random.Next(1, 8), level.spikes[i]));

                    break;
                }

                dist = player.rayLeft.Intersects(level.spikeCollision[i]);
                rayLen = player.rayLength * 0.7f;
                if (dist < rayLen && dist != null)
                {
                    player.kill();

                    //make blood
                    level.spikeBlood.Add(new Blood("spikeBlood" + random.Next(1, 8), level.spikes[i]));

                    break;
                }
            }
            for (int i = level.lavaCollision.Count - 1; i >= 0; i--)
            {
                float? dist = player.rayDown.Intersects(level.lavaCollision[i]);
                // Lava uses <= where spikes use <, so touching lava at exactly ray length kills.
                if (dist <= player.rayLength && dist != null)
                {
                    player.kill();
                    break;
                }
            }

            for (int i = level.blockCollision.Count - 1; i >= 0; i--)
            {
                // Blocks whose corner is more than two grid cells from the player are skipped,
                // which avoids four ray tests per block across the whole level.
                if((player.position - new Vector2(level.blockCollision[i].Min.X, level.blockCollision[i].Min.Y)).Length() > level.gridSize * 2)
                {
                    continue;
                }

                float? distD = player.rayDown.Intersects(level.blockCollision[i]);
                float? distR = player.rayRight.Intersects(level.blockCollision[i]);
                float? distL = player.rayLeft.Intersects(level.blockCollision[i]);
                float? distU = player.rayUp.Intersects(level.blockCollision[i]);

                // Vertical and horizontal responses are independent, so one block can stop a fall
                // and a sideways move in the same frame. The push-out moves the player back by
                // however much the ray overlaps.
                if (distD < player.rayLength && distD != null)//stop falling
                {
                    player.position.Y += (float)distD - player.rayLength;
                    player.onGround = true;
                    player.jumpLength = player.totalJump;
                    player.velocity.Y = 0;
                }//we don't need else, the position stays the same and we are in the air. GOOD
                else if (distU < player.rayLength && distU != null)
                {
                    player.position.Y -= (float)distU - player.rayLength;
                    // Hitting a ceiling halves the vertical speed rather than zeroing it.
                    player.velocity.Y = player.velocity.Y * 0.5f;
                }

                if (distR < player.rayLength && distR != null)//stop moving right or left
                {
                    player.position.X += (float)distR - player.rayLength;
                    player.velocity.X = 0;
                }
                else if (distL < player.rayLength && distL != null)
                {
                    player.position.X -= (float)distL - player.rayLength;
                    player.velocity.X = 0;
                }
            }
        }

        public void addDeath()
        {
            totalDeaths++;
            
            gameData.deathCount++;

            deathText = "Died " + totalDeaths + " Times";

            // After 10 deaths there is a 10% chance per death that the wall text becomes a taunt.
            // Once one is shown, taunted stays true, so later deaths only show the count.
            if (this.totalDeaths > 10 && !taunted)
            {
                int chance = random.Next(100);
                if (chance < 10)
                {
                    deathText = taunts[random.Next(taunts.Count)];
                    taunted = true;
                }
                else
                {
                    taunted = false;
                }
            }
        }

        public void loadInitialData()
        {
            //we need to load the stored value for the best time

            //lets just load the file...
            loadBestTimes();
        }

        protected override void Draw(GameTime gameTime)
        {
            // Polar mode draws the scene into an offscreen target and then draws it to the screen
            // through the effect.
            if (drawPolar)
            {
                GraphicsDevice.SetRenderTarget(backbuffer);
            }

            if (runningAvatarDash)
            {
                avatarDash.Draw(gameTime);
                return;
            }

            if (inMainMenu)
            {
                mainMenu.Draw();
            }
            else
            {
                if (editing)
                {
                    GraphicsDevice.Clear(Color.White);

                    editor.Draw();
                    if (fadeIn || fadeOut)
                    {
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                        spriteBatch.Draw(white, new Rectangle(0, 0, 1280, 720), Color.FromNonPremultiplied(255, 255, 255, (byte)Math.Min(255f * fadeAmount, 255f)));
                        spriteBatch.End();
                    }

                    return;
                }

                if (theme == ArtTheme.Inverted)
                {
                    GraphicsDevice.Clear(Color.Black);
                }
                else
                {
                    GraphicsDevice.Clear(Color.White);
                }

                if (theme == ArtTheme.Grid)
                {
                    drawGridStart();
                }

                if (theme == ArtTheme.Color)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(background, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }

                if (theme == ArtTheme.Rainbow)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(level.background, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }

                game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Matrix.CreateTranslation(-new Vector3(camPos.X, camPos.Y, 0)));

                if (theme == ArtTheme.Inverted)
                {
                    // The origin is measured from the count string rather than deathText, so a
                    // taunt is centred by the width of the count text.
                    spriteBatch.DrawString(wallFont, deathText, new Vector2(level.width * 64, level.height * 64) * 0.5f, Color.FromNonPremultiplied(255, 255, 255, 50), 0f, wallFont.MeasureString("Died " + (totalDeaths) + " times") * 0.5f, 1.0f, SpriteEffects.None, 0f);
                }
                else if (theme == ArtTheme.Grid)
                {
                    spriteBatch.DrawString(wallFont, deathText, new Vector2(level.width * 64, level.height * 64) * 0.5f, Color.FromNonPremultiplied(255, 255, 255, 50), 0f, wallFont.MeasureString("Died " + (totalDeaths) + " times") * 0.5f, 1.0f, SpriteEffects.None, 0f);
                }
                else
                {
                    spriteBatch.DrawString(wallFont, deathText, new Vector2(level.width * 64, level.height * 64) * 0.5f, Color.FromNonPremultiplied(0, 0, 0, 50), 0f, wallFont.MeasureString("Died " + (totalDeaths) + " times") * 0.5f, 1.0f, SpriteEffects.None, 0f);
                }
                spriteBatch.End();

                level.Draw();

                player.Draw(Vector3.Zero);

                bloodParticles.Draw(Vector3.Zero);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                Color textColor = Color.Red;
                if (theme == ArtTheme.Color)
                {
                    textColor = Color.White;
                    spriteBatch.Draw(hudBG, new Vector2(900, 70), Color.White);
                }
                else if (theme == ArtTheme.Grid)
                {
                    textColor = new Color(0, 162, 255); // 00A2FF
                }
                else if (theme == ArtTheme.Rainbow)
                {
                    textColor = new Color(231, 168, 3); //E7A803
                }
                float Xstart = 915;

                if (player.ended)
                {
                    spriteBatch.DrawString(hudFont, "Time: " + (level.endTime - level.startTime).ToString("#.000"), new Vector2(Xstart, 75), textColor);
                }
                else if (player.started)
                {
                    spriteBatch.DrawString(hudFont, "Time: " + currentLevelTime.ToString("#.000"), new Vector2(Xstart, 75), textColor);
                }
                else
                {
                    spriteBatch.DrawString(hudFont, "Time: 0.000", new Vector2(Xstart, 75), textColor);
                }
                // Editor levels, at or beyond maxLevels, have no gold or best entries, so those
                // HUD lines are skipped.
                if (currentLevel < maxLevels)
                {
                    if (gameData.times[currentLevel] < 0)
                    {
                        spriteBatch.DrawString(hudFont, "Best: ---", new Vector2(Xstart, 75 + 35), textColor);
                    }
                    else
                    {
                        spriteBatch.DrawString(hudFont, "Best: " + gameData.times[currentLevel].ToString("#.000"), new Vector2(Xstart, 75 + 35), textColor);
                    }

                    spriteBatch.DrawString(hudFont, "Gold: " + goldTimes[currentLevel].ToString("0.000"), new Vector2(Xstart, 75 + 35 + 35), textColor);
                }
                spriteBatch.DrawString(hudFont, "Deaths: " + player.deaths, new Vector2(Xstart, 75 + 35 + 35 + 35), textColor);

                if (showLevelText && currentLevel < maxLevels)
                {
                    string text;
                    // Typing reveals one character per drawn frame. Because this runs in Draw, the
                    // typing speed follows the frame rate.
                    if (typingNextIdx < levelText[currentLevel].Length)
                    {
                        typingNextIdx++;
                    }
                    else
                    {
                        typingText = false;
                        textDone = true;
                    }
                    if (!textDone)
                    {
                        text = levelText[currentLevel].Substring(0, typingNextIdx);
                    }
                    else
                    {
                        text = levelText[currentLevel];
                    }

                    int width = (int)smallFont.MeasureString(levelText[currentLevel]).X;
                    int height = (int)smallFont.MeasureString(levelText[currentLevel]).Y;

                    // The box is sized from the full text, so it does not grow as the typing
                    // proceeds.
                    spriteBatch.Draw(white, new Rectangle(130, 400, width + 20, height + 20), Color.Black);
                     spriteBatch.DrawString(smallFont, text, new Vector2(140,410), Color.White); 
                }
                spriteBatch.End();

                if (theme == ArtTheme.Grid)
                {
                    drawGridEnd(gameTime);
                }
            }
            if (drawPolar)
            {
                GraphicsDevice.SetRenderTarget(null);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                polarEffect.CurrentTechnique.Passes[0].Apply();
                spriteBatch.Draw(backbuffer, Vector2.Zero, Color.White);
                spriteBatch.End();
                
            }

            if (beatLevel)
            {
                float beatYOffset = 0.0f;
                string timeText = "Time: " + levelTime.ToString("0.000");
                if (skippedLevel)
                {
                    timeText = "Time: You skipped it, wimp.";
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                    spriteBatch.Draw(game.white, new Rectangle(0, 0, 1280, 720), Color.White);
                    spriteBatch.DrawString(hudFont, "Level: " + (currentLevel - 1), new Vector2(640 - hudFont.MeasureString("Level: " + (currentLevel - 1)).X * 0.5f, 200), Color.Black);
                    spriteBatch.DrawString(hudFont, timeText, new Vector2(640 - hudFont.MeasureString(timeText).X * 0.5f, 250), Color.Black);
                    spriteBatch.DrawString(hudFont, "Gold Time to Beat: " + goldTimes[currentLevel - 1].ToString("0.000"), new Vector2(640 - hudFont.MeasureString("Gold Time to Beat: " + goldTimes[currentLevel - 1].ToString("0.000")).X * 0.5f, 300 + beatYOffset), Color.Goldenrod);
                }
                else
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                    spriteBatch.Draw(game.white, new Rectangle(0, 0, 1280, 720), Color.White);
                    spriteBatch.DrawString(hudFont, "Level: " + (currentLevel - 1), new Vector2(640 - hudFont.MeasureString("Level: " + (currentLevel - 1)).X * 0.5f, 200), Color.Black);
                    spriteBatch.DrawString(hudFont, timeText, new Vector2(640 - hudFont.MeasureString(timeText).X * 0.5f, 250), Color.Black);

                    beatYOffset = 0;
                    if (gameData.times[currentLevel - 1] != -1f)
                    {
                        beatYOffset += 50;

                        // The best time was already updated in NextLevel, so it can only be less
                        // than or equal to this run. Equality counts as a new best.
                        if (gameData.times[currentLevel - 1] < levelTime)
                        {
                            spriteBatch.DrawString(hudFont, "Best Time: " + gameData.times[currentLevel - 1], new Vector2(640 - hudFont.MeasureString("Best Time: " + gameData.times[currentLevel - 1]).X * 0.5f, 300), Color.Black);
                        }
                        else
                        {
                            spriteBatch.DrawString(hudFont, "New Best Time!!", new Vector2(640 - hudFont.MeasureString("New Best Time!!").X * 0.5f, 300), Color.Black);
                        }
                    }
                    if (currentLevel < maxLevels)
                    {
                        if (gameData.times[currentLevel - 1] <= goldTimes[currentLevel - 1])
                        {
                            spriteBatch.DrawString(hudFont, "You Beat the Gold Time by " + (goldTimes[currentLevel - 1] - gameData.times[currentLevel - 1]).ToString("0.000") + "Seconds!", new Vector2(640 - hudFont.MeasureString("You Beat the Gold Time by " + (goldTimes[currentLevel - 1] - gameData.times[currentLevel - 1]).ToString("0.000") + "Seconds!").X * 0.5f, 300 + beatYOffset), Color.Goldenrod);
                        }
                        else
                        {
                            spriteBatch.DrawString(hudFont, "Gold Time to Beat: " + goldTimes[currentLevel - 1].ToString("0.000"), new Vector2(640 - hudFont.MeasureString("Gold Time to Beat: " + goldTimes[currentLevel - 1].ToString("0.000")).X * 0.5f, 300 + beatYOffset), Color.Goldenrod);
                        }
                    }
                }

                if (Guide.IsTrialMode)
                {
                    spriteBatch.DrawString(hudFont, "Press X to BUY ME!", new Vector2(640 - hudFont.MeasureString("Press X to BUY ME!").X * 0.5f, 100), Color.Red);
                }

                spriteBatch.DrawString(hudFont, "You've died " + gameData.deathCount + " times", new Vector2(640 - hudFont.MeasureString("You've died " + gameData.deathCount + " times").X * 0.5f, 350 + beatYOffset), Color.Black);
                spriteBatch.DrawString(hudFont, passTaunts[selectedPassTaunt], new Vector2(640 - hudFont.MeasureString(passTaunts[selectedPassTaunt]).X * 0.5f, 450 + beatYOffset), Color.Red);
                spriteBatch.DrawString(hudFont, "B - Replay          A - Continue", new Vector2(640 - hudFont.MeasureString("B - Replay          A - Continue").X * 0.5f, 550 + beatYOffset), Color.Black);



                spriteBatch.End();
            }

            if (paused)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                spriteBatch.Draw(game.white, new Rectangle(0, 0, 1280, 720), Color.FromNonPremultiplied(255, 255, 255, 128));

                float pauseY = 0;
                if (player.deaths >= skipDeathCount  && currentLevel < maxLevels - 1)
                {
                    pauseY = -30;
                    spriteBatch.Draw(game.white, new Rectangle(400, 210, 480, 240), Color.Black);
                }
                else
                {
                    spriteBatch.Draw(game.white, new Rectangle(400, 240, 480, 180), Color.Black);
                }

                if (pauseItem == 0)
                {
                    spriteBatch.DrawString(hudFont, "Back to Game", new Vector2(640 - hudFont.MeasureString("Back to Game").X * 0.5f, 250 + pauseY), Color.Red);
                }
                else
                {
                    spriteBatch.DrawString(hudFont, "Back to Game", new Vector2(640 - hudFont.MeasureString("Back to Game").X * 0.5f, 250 + pauseY), Color.White);
                }
                if (pauseItem == 1)
                {
                    spriteBatch.DrawString(hudFont, "Restart Level", new Vector2(640 - hudFont.MeasureString("Restart Level").X * 0.5f, 300 + pauseY), Color.Red);
                }
                else
                {
                    spriteBatch.DrawString(hudFont, "Restart Level", new Vector2(640 - hudFont.MeasureString("Restart Level").X * 0.5f, 300 + pauseY), Color.White);
                }
                if (playingEditor)
                {
                    if (pauseItem == 2)
                    {
                        spriteBatch.DrawString(hudFont, "Return to Editor", new Vector2(640 - hudFont.MeasureString("Return to Editor").X * 0.5f, 350 + pauseY), Color.Red);
                    }
                    else
                    {
                        spriteBatch.DrawString(hudFont, "Return to Editor", new Vector2(640 - hudFont.MeasureString("Return to Editor").X * 0.5f, 350 + pauseY), Color.White);
                    }
                }
                else
                {
                    if (pauseItem == 2)
                    {
                        spriteBatch.DrawString(hudFont, "Return to Main Menu", new Vector2(640 - hudFont.MeasureString("Return to Main Menu").X * 0.5f, 350 + pauseY), Color.Red);
                    }
                    else
                    {
                        spriteBatch.DrawString(hudFont, "Return to Main Menu", new Vector2(640 - hudFont.MeasureString("Return to Main Menu").X * 0.5f, 350 + pauseY), Color.White);
                    }
                }
                if (player.deaths >= skipDeathCount && currentLevel < maxLevels - 1)
                {
                    if (pauseItem == 3)
                    {
                        spriteBatch.DrawString(hudFont, "Skip to Next Level", new Vector2(640 - hudFont.MeasureString("Skip to Next Level").X * 0.5f, 400 + pauseY), Color.Red);
                    }
                    else
                    {
                        spriteBatch.DrawString(hudFont, "Skip to Next Level", new Vector2(640 - hudFont.MeasureString("Skip to Next Level").X * 0.5f, 400 + pauseY), Color.White);
                    }
                }
                
                spriteBatch.End();
            }


            if (showUpsell && !showCantBuy)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                game.spriteBatch.Draw(mainMenu.block, new Rectangle(230, 150, 800, 500), Color.Black);
                string upsellText = "You will not win.\nYou are not good enough...\n\nBuy this game now to continue\nproving your inferiority.\n\nPress A to Buy.\nPress B to return to Main Menu.";
                game.spriteBatch.DrawString(mainMenu.font, upsellText, new Vector2(240, 160), Color.White);

                spriteBatch.End();
            }

            if (showCantBuy)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                game.spriteBatch.Draw(mainMenu.block, new Rectangle(270, 260, 740, 200), Color.Black);
                string upsellText = "Your Xbox account is not permitted\n to purchase.  Please try with a\n different account.";
                game.spriteBatch.DrawString(mainMenu.font, upsellText, new Vector2(280, 270), Color.White);

                spriteBatch.End();
            }


            if (wantSkip)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                spriteBatch.Draw(game.white, new Rectangle(0, 0, 1280, 720), Color.FromNonPremultiplied(255, 255, 255, 128));
                spriteBatch.Draw(game.white, new Rectangle(190, 250, 900, 190), Color.Black);

                spriteBatch.DrawString(hudFont, "You're dieing a lot...", new Vector2(640 - hudFont.MeasureString("You're dieing a lot...").X * 0.5f, 260), Color.White);
                spriteBatch.DrawString(hudFont, "Want to skip ahead? *cough*wimp*cough*", new Vector2(640 - hudFont.MeasureString("Want to skip ahead? *cough*wimp*cough*").X * 0.5f, 310), Color.White);
                spriteBatch.DrawString(hudFont, "A Skip    B Continue", new Vector2(640 - hudFont.MeasureString("A Skip    B Continue").X * 0.5f, 370), Color.Red);


                spriteBatch.End();
            }

            //FINISHED THE GAME!
            if (endOfGame)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                spriteBatch.Draw(game.white, new Rectangle(0, 0, 1280, 720), Color.White);
                string text1 = "You Wi...You Wo...You Win.  There, I said it.";
                string text2 = "Are you happy?  You didn't do as well";
                string text3 = "as I thought you should have.";
                string text4 = "That's still a Failure, right?";
                spriteBatch.DrawString(hudFont, text1, new Vector2(640 - hudFont.MeasureString(text1).X * 0.5f, 80), Color.Black);
                spriteBatch.DrawString(hudFont, text2, new Vector2(640 - hudFont.MeasureString(text2).X * 0.5f, 130), Color.Black);
                spriteBatch.DrawString(hudFont, text3, new Vector2(640 - hudFont.MeasureString(text3).X * 0.5f, 180), Color.Black);
                spriteBatch.DrawString(hudFont, text4, new Vector2(640 - hudFont.MeasureString(text4).X * 0.5f, 230), Color.Black);
                spriteBatch.End();


                //draw the rest of the stuff with a mask
                game.GraphicsDevice.ScissorRectangle = new Rectangle(0, 290, 1280, 290);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, scissorTest);
                if (gameData != null)
                {
                    for (int i = 0; i < maxLevels; i++)
                    {
                        Color c = Color.Black;
                        if (gameData.times[i] > 0 && gameData.times[i] <= goldTimes[i])
                        {
                            c = Color.Goldenrod;
                        }
                        spriteBatch.DrawString(hudFont, "Level " + (i + 1) + ": " + gameData.times[i].ToString("0.000"), new Vector2(640 - hudFont.MeasureString("Level " + (i + 1) + ": " + gameData.times[i].ToString("0.000")).X * 0.5f, 292 + 60 * i) + endLevelOffset, c);
                    }

                    endLevelOffset.Y -= 30 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                spriteBatch.End();

                //draw the Press A after
                spriteBatch.Begin();
                spriteBatch.DrawString(hudFont, "A - Return to Main Menu", new Vector2(640 - hudFont.MeasureString("A - Return to Main Menu").X * 0.5f, 600), Color.Black);
                spriteBatch.End();
            }

            //Do you fade or fade in?  When you both fade in and out, you merely make things darker and darker.
            if (fadeIn || fadeOut)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                spriteBatch.Draw(white, new Rectangle(0, 0, 1280, 720), Color.FromNonPremultiplied(255, 255, 255, (byte)Math.Min(255f * fadeAmount, 255f)));
                spriteBatch.End();
            }

            if (storageManager.saving || preSave)
            {
                spriteBatch.Begin();
                spriteBatch.DrawString(hudFont, "Saving...", new Vector2(1000, 600), Color.Red);
                spriteBatch.End();
            }
            else if (storageManager.loading)
            {
                spriteBatch.Begin();
                spriteBatch.DrawString(hudFont, "Loading...", new Vector2(1000, 600), Color.Red);
                spriteBatch.End();
            }

            if (drawLoadingADText)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(mainMenu.block, new Rectangle((int)(640 - hudFont.MeasureString("Loading Avatar Dash").X * 0.5f - 20), (int)(360 - hudFont.MeasureString("Loading Avatar Dash").Y * 0.5f - 20), (int)(hudFont.MeasureString("Loading Avatar Dash").X + 40), (int)(hudFont.MeasureString("Loading Avatar Dash").Y + 40)), Color.Black);
                spriteBatch.DrawString(hudFont, "Loading Avatar Dash", new Vector2(1280 * 0.5f, 720 * 0.5f) - hudFont.MeasureString("Loading Avatar Dash") * 0.5f, Color.Red);
                spriteBatch.End();
            }

            base.Draw(gameTime);
        }

        public void drawGridStart()
        {
            GraphicsDevice.Clear(Color.Black);
            game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null, null, Matrix.CreateTranslation(-new Vector3(camPos.X, camPos.Y, 0)));
            int i;

            for (i = 0; i < glowBits.Count; i++)
            {
                // Glow textures are drawn at 2x scale, offset by 512 so that a 512-pixel texture
                // is centred on the bit's position.
                spriteBatch.Draw(glowBits[i].texture, glowBits[i].position - new Vector2(512f, 512f), null, Color.White, 0, Vector2.Zero, 2.0f, SpriteEffects.None, 0f);
            }
            // Wrap addressing (LinearWrap, set in Begin) lets the star rectangle, three level sizes
            // across, tile the star textures. The 0.1 and 0.05 factors give two parallax layers.
            Rectangle starRect = new Rectangle(-level.width * 64, -level.height * 64, level.width * 64 * 3, level.height * 64 * 3);

            spriteBatch.Draw(stars1, new Vector2(-camPos.X * 0.1f - level.width * 64, -camPos.Y * 0.1f - level.height * 64), starRect, Color.White);
            spriteBatch.Draw(stars2, new Vector2(-camPos.X * 0.05f - level.width * 64, -camPos.Y * 0.05f - level.height * 64), starRect, Color.White);

            spriteBatch.End();
        }

        public void drawGridEnd(GameTime gameTime)
        {
            bloom.Draw(gameTime);
        }

        public void checkUnlocks()
        {
            int total_beats = 0;
            int i;
            for (i = 0; i < gameData.levelBeat.Count; i++)
            {
                if (gameData.levelBeat[i])
                {
                    total_beats++;
                }
            }

            // Counts every true entry in levelBeat whatever its length. The themeLocked indexes 1
            // to 5 must exist in the saved list or these writes throw.
            if (total_beats > 2)
            {
                gameData.themeLocked[1] = false;
            }
            // Comparison against a float half: with maxLevels at 26 this needs 14 beaten levels,
            // since 13 is not greater than 13.0.
            if (total_beats > maxLevels / 2.0f)
            {
                gameData.themeLocked[4] = false;
            }
            if (total_beats >= maxLevels)
            {
                gameData.themeLocked[5] = false;
            }

            int count_gold = 0;
            int j;
            // Bounded by both the saved list and maxLevels, so a short times list cannot index
            // past its end and extra saved entries are ignored. A time must be above zero to
            // count, so the -1 "never finished" marker never passes as a gold time.
            for (i = 0, j = Math.Min(gameData.times.Count, maxLevels); i < j; i++)
            {
                if (gameData.times[i] > 0 && gameData.times[i] <= goldTimes[i])
                {
                    count_gold++;
                }
            }

            if (count_gold >= 1)
            {
                gameData.themeLocked[2] = false;
            }
            if (count_gold >= 5)
            {
                gameData.themeLocked[3] = false;
            }

            // Applied last so the flag overrides every per-theme rule above.
            if (gameData.unlockAllThemes)
            {
                for (int i2 = 0; i2 < gameData.themeLocked.Count; i2++)
                {
                    gameData.themeLocked[i2] = false;
                }
            }
        }
    }
}
