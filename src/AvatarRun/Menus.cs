/*
 * Runs the game's menu front end. The constructor loads every menu texture and font, plus the two
 * theme preview models. Each frame, Update reads gamepad presses from all four pads, acting only
 * on presses that are new this frame, and moves between Screens values, while Draw renders the
 * current screen. Update requests screen changes through switchTo, which records targetScreen and
 * starts the menu box shrinking; Update swaps currentScreen when the box scale reaches 0 and then
 * grows it back. No screen input or content runs until the scale is back at 1. Players, volumes,
 * fonts and the sprite batch are shared through the static AvatarDash.game.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarRun
{
    /// <summary>
    /// Building an instance needs AvatarDash.game to exist with its Content manager ready, because
    /// the constructor loads assets and resetMenus calls clearPlayers on it.
    /// </summary>
    public class Menus
    {
        /// <summary>
        /// Filled by updateScores from the high score component; only the first numberScores
        /// entries are valid, and Draw lists them as rows 30 pixels apart starting at y 170, so ten
        /// rows end at y 440.
        /// </summary>
        Highscores.Highscore[] scores = new Highscores.Highscore[10];
        int numberScores;

        Texture2D background;
        Texture2D foreground;
        Texture2D burst;
        /// <summary>
        /// Rotation in radians of the burst graphic behind the menus; Update adds 0.1 radians per
        /// second of game time, so a full turn takes about 63 seconds.
        /// </summary>
        float burstRot;

        /// <summary>
        /// The two lists hold matching images in the same order: the N list is drawn for rows not
        /// selected and the H list for the selected row. Update and Draw refer to entries by index,
        /// so the order and the alignment of both lists must be kept.
        /// </summary>
        List<Texture2D> mainMenuButtonsN = new List<Texture2D>();
        List<Texture2D> mainMenuButtonsH = new List<Texture2D>();
        /// <summary>
        /// Per-slot flags for the PlayerJoin screen: Joined is set when a pad claims the slot,
        /// Loaded once LoadPlayer has been called for it, so each join triggers one load.
        /// </summary>
        bool player1Joined, player2Joined, player1Loaded, player2Loaded;
        /// <summary>
        /// Pads that claimed the two slots; player1ID starts at PlayerIndex.One by enum default.
        /// Each is only compared while the matching Joined flag is set.
        /// </summary>
        PlayerIndex player1ID, player2ID = PlayerIndex.Two;

        List<Texture2D> themeSelectButtonsN = new List<Texture2D>();
        List<Texture2D> themeSelectButtonsH = new List<Texture2D>();
        /// <summary>
        /// One list per theme, island at 0 and mountain at 1, pairing each mesh with the texture it
        /// had before the constructor swapped its effect for the shared rim effect.
        /// </summary>
        List<List<MeshTexture>> themeSelectModels = new List<List<MeshTexture>>();
        /// <summary>
        /// Coasting spin speed, in radians per second, of the theme model that is not selected; set
        /// to 1 while that model is selected and lowered by 0.05 each update after selection moves
        /// away.
        /// </summary>
        float islandSpeed, mountainSpeed;

        List<Texture2D> helpOptionsButtons = new List<Texture2D>();
        List<Texture2D> sliderBar = new List<Texture2D>();
        List<Texture2D> slider = new List<Texture2D>();

        Texture2D menuWindow;
        Texture2D helpOptionsBG;
        /// <summary>
        /// Accumulated Y rotation in radians for each theme model, in the same order as
        /// themeSelectModels; switchTo resets both to zero on its way to MainMenu.
        /// </summary>
        List<float> themeSelectRotation = new List<float>();
        /// <summary>
        /// View and Projection are also handed to the avatar renderers on the PlayerJoin screen, so
        /// avatars and theme models are seen through one camera.
        /// </summary>
        Matrix mountainWorld, islandWorld, View, Projection;
        Effect effect;

        /// <summary>
        /// windowCenter is the pixel point where the menu box and the Stats, Buy, help, options and
        /// high score images are centred.
        /// </summary>
        Vector2 windowSize = new Vector2(600, 439), windowCenter = new Vector2(640, 300);
        /// <summary>
        /// Scale of the menu box from 0 to 1; it also gates input and screen content, which only
        /// run once it is exactly 1.
        /// </summary>
        float currentWindowSize;
        /// <summary>
        /// At most one of these is true: shrinking counts down toward the swap to targetScreen,
        /// increasing counts back up to full size, and both false means the box is settled.
        /// </summary>
        bool windowShrinking, windowIncreasing;
        /// <summary>
        /// currentScreen is what Update and Draw act on; targetScreen is where switchTo is heading,
        /// and Update copies it into currentScreen when the box closes.
        /// </summary>
        public Screens currentScreen, targetScreen;
        /// <summary>
        /// Selected row or column on the current screen; updateButtonSelection moves it one step
        /// per new press, Update wraps it on MainMenu and ThemeSelect, and switchTo resets it to 0
        /// on each change.
        /// </summary>
        int currentButton;

        /// <summary>
        /// Public results of the menus: selectedGametype is the main menu row chosen (0 or 1) and
        /// selectedTheme the theme column (0 island, 1 mountain).
        /// </summary>
        public int selectedTheme, selectedGametype;
        Texture2D themeSelectHeader;

        SpriteFont playerNameFont;
        Texture2D playerHeader;
        Texture2D pressAText;
        Texture2D largeHighlight, barHighlight;

        Texture2D help, cantBuy, exit;

        SpriteFont endStatsFont;
        Texture2D endStatsHeader;
        Texture2D buyGameScreen, padlock;


        Texture2D statsScreen;
        /// <summary>
        /// returnToGame marks that the Buy screen was reached from Stats, so leaving Buy through
        /// the marketplace starts a new run and Draw leaves the backdrop off.
        /// </summary>
        bool returnToGame, returnToMain;
        /// <summary>
        /// Delays the restart after accept on Stats by one update: the accept frame saves scores
        /// and sets this, and the next update switches to Ingame and sets up a new dash.
        /// </summary>
        bool respawn;

        Texture2D scoreScreen, scoreScreen_online, scoreScreen_local, emptyScoreScreen;
        Texture2D confirmClearScoresScreen;

        /// <summary>
        /// Source the high score list shows, kept between visits so reopening the screen reloads
        /// the same source; the X button flips it.
        /// </summary>
        bool getOnlineScores = false;

        Texture2D winnerText, tiedText;

        /// <summary>
        /// Last seen state of each of the four pads, indexed by PlayerIndex value; every press
        /// check compares against it, so it must hold four entries before Update or any check runs.
        /// </summary>
        List<GamePadState> previousStates = new List<GamePadState>();

        Color menuColor = Color.White;

        /// <summary>
        /// Phase in radians for the pulsing splash text; Draw advances it by 0.05 per call, so the
        /// pulse follows the draw rate, not game time.
        /// </summary>
        float pressScale;

        /// <summary>
        /// Loads every asset once, seeds previousStates and builds the fixed camera used for the 3D
        /// previews.
        /// </summary>
        public Menus ()
        {
            ContentManager Content = AvatarDash.game.Content;

            background = Content.Load<Texture2D>("AvatarDash/UI/background");
            foreground = Content.Load<Texture2D>("AvatarDash/UI/foreground");
            burst = Content.Load<Texture2D>("AvatarDash/UI/burst");

            mainMenuButtonsN.Add(Content.Load<Texture2D>("AvatarDash/UI/speedrun_n"));
            mainMenuButtonsN.Add(Content.Load<Texture2D>("AvatarDash/UI/survival_n"));
            mainMenuButtonsN.Add(Content.Load<Texture2D>("AvatarDash/UI/highScores_n"));
            mainMenuButtonsN.Add(Content.Load<Texture2D>("AvatarDash/UI/helpOptions_n"));
            mainMenuButtonsN.Add(Content.Load<Texture2D>("AvatarDash/UI/buyNow_n"));
            mainMenuButtonsN.Add(Content.Load<Texture2D>("AvatarDash/UI/returnToDash_n"));

            mainMenuButtonsH.Add(Content.Load<Texture2D>("AvatarDash/UI/speedrun_h"));
            mainMenuButtonsH.Add(Content.Load<Texture2D>("AvatarDash/UI/survival_h"));
            mainMenuButtonsH.Add(Content.Load<Texture2D>("AvatarDash/UI/highScores_h"));
            mainMenuButtonsH.Add(Content.Load<Texture2D>("AvatarDash/UI/helpOptions_h"));
            mainMenuButtonsH.Add(Content.Load<Texture2D>("AvatarDash/UI/buyNow_h"));
            mainMenuButtonsH.Add(Content.Load<Texture2D>("AvatarDash/UI/returnToDash_h"));

            themeSelectButtonsN.Add(Content.Load<Texture2D>("AvatarDash/UI/fiji_n"));
            themeSelectButtonsN.Add(Content.Load<Texture2D>("AvatarDash/UI/matterhorn_n"));

            themeSelectButtonsH.Add(Content.Load<Texture2D>("AvatarDash/UI/fiji_h"));
            themeSelectButtonsH.Add(Content.Load<Texture2D>("AvatarDash/UI/matterhorn_h"));

            // Stored in pairs, the first image of each pair for an idle row and the second for a
            // selected one, so options row r uses index 2r when idle and 2r + 1 when selected.
            helpOptionsButtons.Add(Content.Load<Texture2D>("AvatarDash/UI/help_n"));
            helpOptionsButtons.Add(Content.Load<Texture2D>("AvatarDash/UI/help_h"));
            helpOptionsButtons.Add(Content.Load<Texture2D>("AvatarDash/UI/musicVolume_n"));
            helpOptionsButtons.Add(Content.Load<Texture2D>("AvatarDash/UI/musicVolume_h"));
            helpOptionsButtons.Add(Content.Load<Texture2D>("AvatarDash/UI/sfxVolume_n"));
            helpOptionsButtons.Add(Content.Load<Texture2D>("AvatarDash/UI/sfxVolume_h"));
            helpOptionsBG = Content.Load<Texture2D>("AvatarDash/UI/helpOptionsBG");

            // Index 0 is the idle look and index 1 the selected look for both the slider knob and
            // its bar.
            slider.Add(Content.Load<Texture2D>("AvatarDash/UI/slider_n"));
            slider.Add(Content.Load<Texture2D>("AvatarDash/UI/slider_h"));
            sliderBar.Add(Content.Load<Texture2D>("AvatarDash/UI/slideBar_n"));
            sliderBar.Add(Content.Load<Texture2D>("AvatarDash/UI/slideBar_h"));

            statsScreen = Content.Load<Texture2D>("AvatarDash/UI/statsScreen");

            menuWindow = Content.Load<Texture2D>("AvatarDash/UI/menuBox");

            effect = Content.Load<Effect>("AvatarDash/RimEffect");

            // For each island mesh, keep the texture from its BasicEffect, then put the shared rim
            // effect on the first mesh part; Draw later binds the saved texture to slot 0. The
            // cast throws if that part's effect is not a BasicEffect, and only part 0 of each mesh
            // is changed.
            List<MeshTexture> textureList = new List<MeshTexture>();
            Model model = Content.Load<Model>("AvatarDash/levelIsland");
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = model.Meshes[i];
                mt.texture = ((BasicEffect)model.Meshes[i].MeshParts[0].Effect).Texture;
                mt.mesh.MeshParts[0].Effect = effect;
                textureList.Add(mt);
            }
            themeSelectModels.Add(textureList);

            // Same extraction for the mountain model, which becomes index 1 in themeSelectModels.
            textureList = new List<MeshTexture>();
            model = Content.Load<Model>("AvatarDash/levelMountain");
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = model.Meshes[i];
                mt.texture = ((BasicEffect)model.Meshes[i].MeshParts[0].Effect).Texture;
                mt.mesh.MeshParts[0].Effect = effect;
                textureList.Add(mt);
            }
            themeSelectModels.Add(textureList);

            // One rotation slot per theme model, matching the two lists just added.
            themeSelectRotation.Add(0);
            themeSelectRotation.Add(0);

            themeSelectHeader = Content.Load<Texture2D>("AvatarDash/UI/pickATheme");

            playerNameFont = Content.Load<SpriteFont>("AvatarDash/UI/uiFont");
            playerHeader = Content.Load<Texture2D>("AvatarDash/UI/pressAToJoin");
            pressAText = Content.Load<Texture2D>("AvatarDash/UI/PressAToStart");
            largeHighlight = Content.Load<Texture2D>("AvatarDash/UI/selectionBox");
            barHighlight = Content.Load<Texture2D>("AvatarDash/UI/barHighlight");

            endStatsFont = Content.Load<SpriteFont>("AvatarDash/UI/uiFont");
            endStatsHeader = Content.Load<Texture2D>("AvatarDash/UI/gameOver");

            buyGameScreen = Content.Load<Texture2D>("AvatarDash/UI/buyScreen");
            help = Content.Load<Texture2D>("AvatarDash/UI/help");
            cantBuy = Content.Load<Texture2D>("AvatarDash/UI/cantBuy");
            exit = Content.Load<Texture2D>("AvatarDash/UI/exit");

            padlock = Content.Load<Texture2D>("AvatarDash/UI/lock");

            scoreScreen = Content.Load<Texture2D>("AvatarDash/UI/highscoresScreen");
            scoreScreen_online = Content.Load<Texture2D>("AvatarDash/UI/highscoresScreen_online");
            scoreScreen_local = Content.Load<Texture2D>("AvatarDash/UI/highscoresScreen_local");
            confirmClearScoresScreen = Content.Load<Texture2D>("AvatarDash/UI/clearScoresConfirm");
            emptyScoreScreen = Content.Load<Texture2D>("AvatarDash/UI/highscoresScreen_empty");

            winnerText = Content.Load<Texture2D>("AvatarDash/UI/winner");
            tiedText = Content.Load<Texture2D>("AvatarDash/UI/tied");

            // resetMenus sets the screen to MainMenu and starts the box opening from scale 0; the
            // next line replaces the screen so the game opens on the splash while the box still
            // grows.
            resetMenus();

            currentScreen = Screens.Splash;

            // A baseline for each pad, so a button already held at construction does not count as
            // a new press on the first Update.
            for (int i = 0; i < 4; i++)
            {
                previousStates.Add(GamePad.GetState((PlayerIndex)i));
            }

            // Field of view 1.3 radians at a 16:9 aspect, near plane 1 and far plane 100; the
            // camera sits at (0, 0.3, 2) looking at the origin, and models and avatars are placed
            // around x = ±0.57 in front of it.
            Projection = Matrix.CreatePerspectiveFieldOfView(1.3f, 16 / (float)9, 1f, 100f);
            View = Matrix.CreateLookAt(new Vector3(0, 0.3f, 2), Vector3.Zero, Vector3.UnitY);
            
            islandWorld = Matrix.Identity;
            mountainWorld = Matrix.Identity;
        }

        /// <summary>
        /// Returns to a fresh main menu opening from scale 0, clears both join slots and tells the
        /// game to clear its players. It sets currentScreen directly, so there is no shrink
        /// animation and no click sound.
        /// </summary>
        public void resetMenus()
        {
            currentWindowSize = 0f;
            currentButton = 0;
            currentScreen = Screens.MainMenu;
            windowShrinking = false;
            windowIncreasing = true;

            selectedTheme = 0;
            selectedGametype = 0;

            player1Joined = false;
            player2Joined = false;
            player1Loaded = false;
            player2Loaded = false;

            AvatarDash.game.clearPlayers();
        }

        /// <summary>
        /// Requests a screen change and runs the entry work for the target. A change only starts
        /// the shrink; currentScreen stays put until Update sees the box reach 0. Passing the
        /// current screen skips the animation, sound and button reset, but the entry work below
        /// still runs, such as clearing the join slots or reloading scores.
        /// </summary>
        public void switchTo (Screens newScreen)
        {
            if (newScreen != currentScreen)
            {
                windowShrinking = true;
                windowIncreasing = false;
                targetScreen = newScreen;
                currentButton = 0;
                // No click for entering the game; Update plays the begin cue at the moment the box
                // closes onto Ingame.
                if (newScreen != Screens.Ingame)
                {
                    AvatarDash.game.soundBank.PlayCue("click4");
                }
            }

            // PlayerJoin always starts with both slots empty and the game's player list cleared,
            // so avatars from an earlier visit are not reused.
            if (newScreen == Screens.PlayerJoin)
            {
                player1Joined = false;
                player2Joined = false;
                player1Loaded = false;
                player2Loaded = false;

                AvatarDash.game.clearPlayers();
            }

            // Back on the main menu the theme previews restart from zero rotation and any pending
            // return from Buy into a run is dropped.
            if (newScreen == Screens.MainMenu)
            {
                for (int i = 0; i < themeSelectRotation.Count; i++)
                {
                    themeSelectRotation[i] = 0;
                }
                returnToGame = false;
            }

            // The high score component is turned off while players join and back on when heading
            // to the main menu; other targets leave it as it is.
            if (newScreen == Screens.PlayerJoin)
            {
                Highscores.HighscoreComponent.Global.Enabled = false;
            }
            else if (targetScreen == Screens.MainMenu)
            {
                Highscores.HighscoreComponent.Global.Enabled = true;
            }

            // Scores are fetched on entry, from whichever source was last viewed.
            if (newScreen == Screens.Highscores)
            {
                updateScores(getOnlineScores);
            }

        }

        /// <summary>
        /// Fills scores from the online or local list and stores the returned count in
        /// numberScores, which Draw uses to choose between the list and the empty screen; it also
        /// stores the source for the next visit.
        /// </summary>
        public void updateScores (bool online)
        {
            if (online)
            {
                numberScores = Highscores.HighscoreComponent.Global.GetHighscores(scores);
            }
            else
            {
                numberScores = Highscores.HighscoreComponent.Global.GetLocalHighscores(scores);
            }
            getOnlineScores = online;
        }

        /// <summary>
        /// Advances the burst spin and the box animation, then, only with the box fully open,
        /// applies the current screen's input rules and finally records all four pads for the next
        /// frame. The early return skips that recording, so previousStates stays as it was on the
        /// frame the change was requested, and a button still held when the box reopens does not
        /// fire again.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            burstRot += (float)gameTime.ElapsedGameTime.TotalSeconds * 0.1f;

            // Each update moves the scale by 0.1, so closing and reopening take about ten updates
            // each, and the swap to targetScreen happens while only the empty box is drawn.
            if (windowShrinking)
            {
                currentWindowSize -= 0.1f;
                if (currentWindowSize <= 0)
                {
                    windowIncreasing = true;
                    windowShrinking = false;
                    currentWindowSize = 0;
                    currentScreen = targetScreen;
                    // Reaching Ingame plays the begin cue once, at the moment of the swap.
                    if (currentScreen == Screens.Ingame)
                    {
                        AvatarDash.game.soundBank.PlayCue("begin");
                    }
                }
            }
            else if (windowIncreasing)
            {
                currentWindowSize += 0.1f;
                if (currentWindowSize >= 1f)
                {
                    windowIncreasing = false;
                    windowShrinking = false;
                    currentWindowSize = 1;
                }
            }

            // While the box is animating no selection moves and no screen reacts to presses.
            if (currentWindowSize < 1)
            {
                return;
            }

            // Selection moves first, so the wrap rules below see this frame's step before accept
            // is checked.
            updateButtonSelection();

            int accept, back;

            if (currentScreen == Screens.MainMenu)
            {
                // In the full game the buy button is hidden, leaving 0 to 4, and 4 is drawn as
                // "return". In trial mode the range is 0 to 5.
                int lastButton = 4;
                if (Guide.IsTrialMode)
                {
                    lastButton = 5;
                }
                if (currentButton > lastButton)
                {
                    currentButton = 0;
                }
                else if (currentButton < 0)
                {
                    currentButton = lastButton;
                }

                // Rows 0 and 1 choose the game type, stored in selectedGametype; in trial mode row
                // 1 leads to Buy instead. Example: in the full game row 4 is the return entry, so
                // it fails the trial-only Buy test and falls through to Exit.
                if (checkAcceptButton() != -1)
                {
                    if (currentButton == 0 || currentButton == 1)
                    {
                        if (currentButton == 1 && Guide.IsTrialMode)
                        {
                            switchTo(Screens.Buy);
                        }
                        else
                        {
                            selectedGametype = currentButton;
                            switchTo(Screens.ThemeSelect);
                        }
                    }
                    else if (currentButton == 2)
                    {
                        switchTo(Screens.Highscores);
                    }
                    else if (currentButton == 3)
                    {
                        switchTo(Screens.HelpOptions);
                    }
                    else if (currentButton == 4 && Guide.IsTrialMode)
                    {
                        switchTo(Screens.Buy);
                    }
                    else if (currentButton == 4 || currentButton == 5)
                    {
                        switchTo(Screens.Exit);
                    }
                }
                else if (checkBackButton() != -1)
                {
                    // Back from the main menu returns to the splash screen.
                    switchTo(Screens.Splash);
                }
            }
            else if (currentScreen == Screens.Stats)
            {
                // Cleared every frame on Stats, so only the trial accept path below leaves it set
                // on the way to Buy.
                returnToGame = false;
                // Second half of the full game's accept path: this runs before the accept check,
                // so the switch to Ingame lands one update after the scores were saved.
                if (respawn)
                {
                    switchTo(Screens.Ingame);
                    AvatarDash.game.setupNewDash();
                    respawn = false;
                }
                if (checkAcceptButton() != -1)
                {
                    // Trial players go to Buy with returnToGame set, so the marketplace path there
                    // starts a new run; in the full game scores are saved now and respawn arms the
                    // restart for the next update.
                    if (Guide.IsTrialMode)
                    {
                        returnToGame = true;
                        switchTo(Screens.Buy);
                        respawn = false;
                    }
                    else
                    {
                        AvatarDash.game.setScores();
                        respawn = true;
                    }
                }
                else if (checkBackButton() != -1)
                {
                    // Back in trial mode goes to Buy without returnToGame, so leaving that screen
                    // leads to the main menu; the full game saves scores before returning to the
                    // menu.
                    if (Guide.IsTrialMode)
                    {
                        switchTo(Screens.Buy);
                        respawn = false;
                    }
                    else
                    {
                        AvatarDash.game.setScores();
                        switchTo(Screens.MainMenu);
                        respawn = false;
                    }
                }
            }
            else if (currentScreen == Screens.PlayerJoin)
            {
                // accept holds the index of the pad that pressed A or Start, which is how each
                // slot learns which pad owns it.
                accept = checkAcceptButton();

                // Loading runs on the update after a slot is joined, because the join below comes
                // after this check; player 2 is never loaded in trial mode.
                if (player1Joined && !player1Loaded)
                {
                    AvatarDash.game.LoadPlayer(player1ID, true);
                    player1Loaded = true;
                }

                if (player2Joined && !player2Loaded && !Guide.IsTrialMode)
                {
                    AvatarDash.game.LoadPlayer(player2ID, false);
                    player2Loaded = true;
                }

                if (accept != -1)
                {
                    AvatarDash.game.soundBank.PlayCue("click4");

                    // The first accepting pad claims slot 1. A later press from that same pad
                    // starts the run once the player list is non-empty and every avatar renderer
                    // reports loaded; while any is still loading the press is ignored. Example:
                    // pad Three presses A and player1ID becomes Three; outside trial mode, pad One
                    // pressing next claims slot 2.
                    if (!player1Joined)
                    {
                        player1ID = (PlayerIndex)accept;
                        player1Joined = true;
                    }
                    else if (player1Joined && accept == (int)player1ID && AvatarDash.game.players.Count > 0)
                    {
                        bool bothLoaded = true;
                        for (int i = 0; i < AvatarDash.game.players.Count; i++)
                        {
                            if (!AvatarDash.game.players[i].avatarRenderer.IsLoaded)
                            {
                                bothLoaded = false;
                                break;
                            }
                        }

                        if (bothLoaded)
                        {
                            AvatarDash.game.setupNewDash();
                            switchTo(Screens.Ingame);
                        }
                    }
                    else if (!player2Joined && !Guide.IsTrialMode)
                    {
                        player2ID = (PlayerIndex)accept;
                        player2Joined = true;
                    }
                    else if (player2Joined && accept == (int)player2ID && AvatarDash.game.players.Count > 0 && !Guide.IsTrialMode)
                    {
                        // Either joined player can start the run; the loop covers every entry in
                        // the player list, so with two players both avatars must be ready.
                        bool bothLoaded = true;
                        for (int i = 0; i < AvatarDash.game.players.Count; i++)
                        {
                            if (!AvatarDash.game.players[i].avatarRenderer.IsLoaded)
                            {
                                bothLoaded = false;
                                break;
                            }
                        }

                        if (bothLoaded)
                        {
                            AvatarDash.game.setupNewDash();
                            switchTo(Screens.Ingame);
                        }
                    }
                }

                // Back from a slot's own pad leaves that slot and removes its player; if the list
                // holds only one entry, leaving slot 2 removes index 0, the only one there is.
                // Back from any other pad returns to theme selection and drops both joins.
                back = checkBackButton();
                if (back != -1)
                {
                    if (back == (int)player1ID && player1Joined)
                    {
                        if (AvatarDash.game.players.Count > 0)
                        {
                            AvatarDash.game.players.RemoveAt(0);
                        }
                        player1Joined = false;
                        player1Loaded = false;
                    }
                    else if (back == (int)player2ID && player2Joined)
                    {
                        if (AvatarDash.game.players.Count >= 2)
                        {
                            AvatarDash.game.players.RemoveAt(1);
                        }
                        else if (AvatarDash.game.players.Count == 1)
                        {
                            AvatarDash.game.players.RemoveAt(0);
                        }
                        player2Joined = false;
                        player2Loaded = false;
                    }
                    else
                    {
                        switchTo(Screens.ThemeSelect);
                        player1Joined = false;
                        player2Joined = false;
                    }
                }
            }
            else if (currentScreen == Screens.ThemeSelect)
            {
                // Two columns, so the wrap keeps the index at 0 or 1; with only two values every
                // left or right press toggles the selection.
                if (currentButton > 1)
                {
                    currentButton = 0;
                }
                else if (currentButton < 0)
                {
                    currentButton = 1;
                }

                // The selected model spins at 1 radian per second, while the other keeps turning
                // at its coasting speed, which drops by 0.05 each update, so from 1 it stops after
                // about 20 updates. Selecting a model resets its speed to 1, so it coasts again
                // once deselected.
                if (currentButton == 0)
                {
                    islandSpeed = 1;
                    themeSelectRotation[0] += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (mountainSpeed > 0)
                    {
                        themeSelectRotation[1] += mountainSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        mountainSpeed -= 0.05f;
                    }
                }
                else
                {
                    mountainSpeed = 1;
                    themeSelectRotation[1] += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (islandSpeed > 0)
                    {
                        themeSelectRotation[0] += islandSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        islandSpeed -= 0.05f;
                    }
                }

                if (checkAcceptButton() != -1)
                {
                    // In trial mode only column 0, the island, can be picked and column 1 leads to
                    // Buy; updateButtonSelection ignores input here in trial mode, so the
                    // selection stays on the column 0 that switchTo set.
                    if (Guide.IsTrialMode)
                    {
                        if (currentButton == 0)
                        {
                            selectedTheme = currentButton;
                            switchTo(Screens.PlayerJoin);
                        }
                        else
                        {
                            switchTo(Screens.Buy);
                        }
                    }
                    else
                    {
                        selectedTheme = currentButton;
                        switchTo(Screens.PlayerJoin);
                    }
                }
                else if (checkBackButton() != -1)
                {
                    switchTo(Screens.MainMenu);
                }
                
                // World transforms are rebuilt every update from the rotations: scale by 2, spin
                // about Y, then move the island to the left and the mountain to the right, the
                // same order as the buttons.
                islandWorld = Matrix.CreateScale(2.0f) * Matrix.CreateRotationY(themeSelectRotation[0]) * Matrix.CreateTranslation(new Vector3(-0.57f, 0.15f, 0));
                mountainWorld = Matrix.CreateScale(2.0f) * Matrix.CreateRotationY(themeSelectRotation[1]) * Matrix.CreateTranslation(new Vector3(0.57f, 0.05f, 0));
            }
            else if (currentScreen == Screens.HelpOptions)
            {
                // Only the Help row reacts to accept; the two volume rows change with left and
                // right in updateButtonSelection.
                if (currentButton == 0)
                {
                    if (checkAcceptButton() != -1)
                    {
                        switchTo(Screens.Help);
                    }
                }

                if (checkBackButton() != -1)
                {
                    switchTo(Screens.MainMenu);
                }
            }
            else if (currentScreen == Screens.Help)
            {
                // Help is dismissed with either accept or back.
                if (checkAcceptButton() != -1 || checkBackButton() != -1)
                {
                    switchTo(Screens.HelpOptions);
                }
            }
            else if (currentScreen == Screens.Buy)
            {
                // The marketplace opens for the pad that pressed accept, and if that call throws
                // the CantBuy screen is shown. After it returns, a Buy screen reached from Stats
                // goes straight into a new run and any other goes to the main menu.
                accept = checkAcceptButton();
                if (accept != -1)
                {
                    try
                    {
                        Guide.ShowMarketplace((PlayerIndex)accept);
                        if (returnToGame)
                        {
                            switchTo(Screens.Ingame);
                            AvatarDash.game.setupNewDash();
                        }
                        else
                        {
                            switchTo(Screens.MainMenu);
                        }
                    }
                    catch (Exception)
                    {
                        switchTo(Screens.CantBuy);
                    }
                }
                else if (checkBackButton() != -1)
                {
                    switchTo(Screens.MainMenu);
                }
            }
            else if (currentScreen == Screens.Highscores)
            {
                // The three checks are independent, so Y, X and back pressed in the same update
                // can each act; X re-fetches from the other source without leaving the screen.
                if (checkButton(Buttons.Y) != -1)
                {
                    switchTo(Screens.ClearScores);
                }
                if (checkButton(Buttons.X) != -1)
                {
                    updateScores(!getOnlineScores);
                }
                if (checkBackButton() != -1)
                {
                    switchTo(Screens.MainMenu);
                }
            }
            else if (currentScreen == Screens.ClearScores)
            {
                // Both choices return to the high score list, whose entry reload then shows the
                // result.
                if (checkAcceptButton() != -1)
                {
                    Highscores.HighscoreComponent.Global.ClearHighscores();
                    switchTo(Screens.Highscores);
                }
                else if (checkBackButton() != -1)
                {
                    switchTo(Screens.Highscores);
                }
            }
            else if (currentScreen == Screens.Exit)
            {
                // Accept leaves the menus by clearing the main game's runningAvatarDash flag and
                // stopping music; no screen change is requested.
                if (checkAcceptButton() != -1)
                {
                    AvatarDash.game.mainGame.runningAvatarDash = false;
                    MediaPlayer.Stop();
                }
                else if (checkBackButton() != -1)
                {
                    switchTo(Screens.MainMenu);
                }
            }
            else if (currentScreen == Screens.Splash)
            {
                if (checkAcceptButton() != -1)
                {
                    // Accept on the splash sets the component's userWantsToLoad_ flag before
                    // opening the main menu.
                    Highscores.HighscoreComponent.Global.userWantsToLoad_ = true;
                    switchTo(Screens.MainMenu);
                }
            }
            else if (currentScreen == Screens.CantBuy)
            {
                if (checkAcceptButton() != -1 || checkBackButton() != -1)
                {
                    switchTo(Screens.MainMenu);
                }
            }

            // Recorded after all checks, so every check in this update compared against the same
            // earlier frame.
            for (int i = 0; i < 4; i++)
            {
                previousStates[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// Moves currentButton one step for each pad that newly crossed the stick threshold of 0.5
        /// or newly pressed a D-pad direction, so several pads can each add a step in one update.
        /// Wrapping is left to Update, except on the options screen, where it happens here because
        /// the row decides which volume left and right change.
        /// </summary>
        public void updateButtonSelection()
        {
            if (currentScreen == Screens.ThemeSelect)
            {
                // Trial mode returns before any input is read, so the theme selection cannot move.
                if (Guide.IsTrialMode)
                    return;
                
                // Right lowers and left raises the index; once Update wraps it across the two
                // columns, either direction toggles between them.
                for (int i = 0; i < 4; i++)
                {
                    if ((GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.X > 0.5f && previousStates[i].ThumbSticks.Left.X < 0.5f)
                        || (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadRight) && previousStates[i].IsButtonUp(Buttons.DPadRight)))
                    {
                        currentButton--;
                    }
                    else if ((GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.X < -0.5f && previousStates[i].ThumbSticks.Left.X > -0.5f)
                             || (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadLeft) && previousStates[i].IsButtonUp(Buttons.DPadLeft)))
                    {
                        currentButton++;
                    }
                }
                return;
            }

            if (currentScreen == Screens.HelpOptions)
            {
                // Up and down move between three rows; the wrap sits inside the pad loop so the
                // volume check below always sees a row from 0 to 2.
                for (int i = 0; i < 4; i++)
                {
                    if ((GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.Y > 0.5f && previousStates[i].ThumbSticks.Left.Y < 0.5f)
                        || (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadUp) && previousStates[i].IsButtonUp(Buttons.DPadUp)))
                    {
                        currentButton--;
                    }
                    else if ((GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.Y < -0.5f && previousStates[i].ThumbSticks.Left.Y > -0.5f)
                             || (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadDown) && previousStates[i].IsButtonUp(Buttons.DPadDown)))
                    {
                        currentButton++;
                    }

                    if (currentButton > 2)
                    {
                        currentButton = 0;
                    }
                    else if (currentButton < 0)
                    {
                        currentButton = 2;
                    }

                    // On rows 1 and 2 a new right or left press changes music or effects volume by
                    // one step of 0.1; row 0 ignores sideways input.
                    if (currentButton != 0)
                    {
                        if ((GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.X > 0.5f && previousStates[i].ThumbSticks.Left.X < 0.5f)
                        || (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadRight) && previousStates[i].IsButtonUp(Buttons.DPadRight)))
                        {
                            if (currentButton == 1)
                            {
                                musicVolume(1);
                            }
                            else
                            {
                                sfxVolume(1);
                            }
                        }
                        else if ((GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.X < -0.5f && previousStates[i].ThumbSticks.Left.X > -0.5f)
                             || (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadLeft) && previousStates[i].IsButtonUp(Buttons.DPadLeft)))
                        {
                            if (currentButton == 1)
                            {
                                musicVolume(-1);
                            }
                            else
                            {
                                sfxVolume(-1);
                            }
                        }
                    }
                }
                return;
            }

            // Vertical movement for every remaining screen; MainMenu wraps the result in Update,
            // and the other screens do not read it.
            for (int i = 0; i < 4; i++)
            {
                if ((GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.Y > 0.5f && previousStates[i].ThumbSticks.Left.Y < 0.5f)
                    || (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadUp) && previousStates[i].IsButtonUp(Buttons.DPadUp)))
                {
                    currentButton--;
                }
                else if ((GamePad.GetState((PlayerIndex)i).ThumbSticks.Left.Y < -0.5f && previousStates[i].ThumbSticks.Left.Y > -0.5f)
                         || (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.DPadDown) && previousStates[i].IsButtonUp(Buttons.DPadDown)))
                {
                    currentButton++;
                }
            }
        }

        /// <summary>
        /// Steps the effects volume by 0.1 in the given direction, clamps it to 0..1 and applies it
        /// to the XACT category named Default. Example: 0.95 plus one step gives 1.05, clamped to
        /// 1.
        /// </summary>
        private void sfxVolume (int dir)
        {
            AvatarDash.game.sfxVolume += 0.1f * dir;
            
            if (AvatarDash.game.sfxVolume > 1)
            {
                AvatarDash.game.sfxVolume = 1;
            }
            else if (AvatarDash.game.sfxVolume < 0)
            {
                AvatarDash.game.sfxVolume = 0;
            }
            AvatarDash.game.audioEngine.GetCategory("Default").SetVolume(AvatarDash.game.sfxVolume);
        }

        /// <summary>
        /// Same stepping and clamping for music, applied through MediaPlayer.Volume. Example: 0.05
        /// minus one step gives -0.05, clamped to 0.
        /// </summary>
        private void musicVolume(int dir)
        {
            AvatarDash.game.musicVolume += 0.1f * dir;

            if (AvatarDash.game.musicVolume > 1)
            {
                AvatarDash.game.musicVolume = 1;
            }
            else if (AvatarDash.game.musicVolume < 0)
            {
                AvatarDash.game.musicVolume = 0;
            }
            MediaPlayer.Volume = AvatarDash.game.musicVolume;
        }


        /// <summary>
        /// Returns the index of the first pad, scanning One to Four, whose button b is down now and
        /// was up in previousStates, or -1 if none; when two pads press together the lower index is
        /// reported.
        /// </summary>
        public int checkButton(Buttons b)
        {
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(b) && previousStates[i].IsButtonUp(b))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Start and A both count as accept; the first pad in scan order that newly pressed either
        /// one is returned.
        /// </summary>
        public int checkAcceptButton()
        {
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.Start) &&
                    previousStates[i].IsButtonUp(Buttons.Start))
                {
                    return i;
                }

                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.A) &&
                    previousStates[i].IsButtonUp(Buttons.A))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Back and B both count as back, with the same first-pad rule.
        /// </summary>
        public int checkBackButton()
        {
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.Back) &&
                    previousStates[i].IsButtonUp(Buttons.Back))
                {
                    return i;
                }

                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.B) &&
                    previousStates[i].IsButtonUp(Buttons.B))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Draws the backdrop, then the menu box at its current scale, then the current screen's
        /// content once the box is full size. One sprite batch is begun here and ended at the
        /// bottom or in the early return; the theme screen ends and restarts it around its 3D
        /// drawing so Begin and End stay paired.
        /// </summary>
        public void Draw()
        {
            AvatarDash.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Stats, and the Buy screen when reached from Stats, draw no backdrop.
            if (currentScreen != Screens.Stats)
            {
                if (currentScreen != Screens.Buy || !returnToGame)
                {
                    AvatarDash.game.spriteBatch.Draw(background, Vector2.Zero, menuColor);

                    // Rotated by burstRot about texture point (512, 512), drawn at double size and
                    // placed at (470, 500).
                    AvatarDash.game.spriteBatch.Draw(burst, new Vector2(470, 500), null, Color.White, burstRot, new Vector2(512, 512), 2, SpriteEffects.None, 0);

                    AvatarDash.game.spriteBatch.Draw(foreground, Vector2.Zero, menuColor);
                }
            }

            if (currentScreen != Screens.Splash)
            {
                // The box is scaled about its own centre by currentWindowSize, so it grows out of
                // and shrinks into windowCenter.
                Vector2 windowOrigin = new Vector2(menuWindow.Width * 0.5f, menuWindow.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(menuWindow, windowCenter, null, Color.White, 0, windowOrigin,
                                                 currentWindowSize, SpriteEffects.None, 0);
            }
            else
            {
                // Text scale swings between 0.975 and 1.225 as the sine of pressScale goes from -1
                // to 1; the text is centred on (640, 500) by half its measured size.
                pressScale += 0.05f;
                AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.bigFont, "Press A To Start", new Vector2(640, 500),
                    Color.White, 0, AvatarDash.game.bigFont.MeasureString("Press A To Start") * .5f,
                    1.1f + (float)Math.Sin(pressScale) * 0.125f, SpriteEffects.None, 0);
            }

            // Content waits for a full-size box, matching the input gate in Update; the batch is
            // still ended before returning.
            if (currentWindowSize < 1)
            {
                AvatarDash.game.spriteBatch.End();
                return;
            }

            if (currentScreen == Screens.MainMenu)
            {
                // The full game drops one row, shifts the column 20 pixels down and draws texture
                // 5 at row 4, so the buy entry is skipped. Example: in the full game row 4 draws
                // the return image at y 170 + 4 * 65 = 430; in trial mode six rows run from y 150
                // to 475.
                int count = mainMenuButtonsH.Count;
                int start = 150;
                if (!Guide.IsTrialMode)
                {
                    count--;
                    start += 20;
                }
                for (int i = 0; i < count; i++)
                {
                    int index = i;
                    if (i == 4 && !Guide.IsTrialMode)
                    {
                        index++;
                    }
                    Vector2 temp = new Vector2(windowCenter.X, start + (i * 65));
                    Vector2 origin = new Vector2(mainMenuButtonsN[index].Width * 0.5f, mainMenuButtonsN[index].Height * 0.5f);

                    // The highlight follows row number i, not the texture index, which matches the
                    // row numbers Update acts on.
                    if (currentButton == i)
                    {
                        AvatarDash.game.spriteBatch.Draw(mainMenuButtonsH[index], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.Draw(mainMenuButtonsN[index], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    }
                }
            }
            else if (currentScreen == Screens.Stats)
            {
                Vector2 temp = windowCenter;
                Vector2 origin = new Vector2(statsScreen.Width * 0.5f, statsScreen.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(statsScreen, temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);

                temp = new Vector2(windowCenter.X - 150, 175);
                if (AvatarDash.game.players.Count == 1)
                {
                    temp.X = 640;
                }
                float add = 30;
                SpriteFont tempFont = AvatarDash.game.hudFont;
                if (AvatarDash.game.players.Count == 1)
                {
                    tempFont = AvatarDash.game.bigFont;
                    add = 40;
                }
                for (int i = 0; i < AvatarDash.game.players.Count; i++)
                {
                    temp.Y = 200;
                    Player p = AvatarDash.game.players[i];
                    string gamerTag;
                    // The name falls back to Player n if reading the signed-in gamer at the
                    // player's index throws.
                    try
                    {
                        gamerTag = SignedInGamer.SignedInGamers[p.index].Gamertag;
                    }
                    catch (Exception)
                    {
                        gamerTag = "Player" + (i + 1).ToString();
                    }

                    origin = tempFont.MeasureString(gamerTag) * 0.5f;
                    AvatarDash.game.spriteBatch.DrawString(tempFont, gamerTag, temp, Color.White, 0, origin, 1f,
                                                            SpriteEffects.None, 0);
                    temp.Y += add;

                    // The "0." format shows the score rounded to a whole number.
                    String text = "Score:  " + p.score.ToString("0.");
                    origin = tempFont.MeasureString(text) * 0.5f;
                    AvatarDash.game.spriteBatch.DrawString(tempFont, text, temp, Color.White, 0, origin, 1f,
                                                            SpriteEffects.None, 0);
                    temp.Y += add;

                    text = "Jumps:  " + p.jumpCount;
                    origin = tempFont.MeasureString(text) * 0.5f;
                    AvatarDash.game.spriteBatch.DrawString(tempFont, text, temp, Color.White, 0, origin, 1f,
                                                            SpriteEffects.None, 0);
                    temp.Y += add;

                    text = "Water:  " + p.deoderant;
                    origin = tempFont.MeasureString(text) * 0.5f;
                    AvatarDash.game.spriteBatch.DrawString(tempFont, text, temp, Color.White, 0, origin, 1f,
                                                            SpriteEffects.None, 0);
                    temp.Y += add;

                    text = "Landings:  " + p.landings;
                    origin = tempFont.MeasureString(text) * 0.5f;
                    AvatarDash.game.spriteBatch.DrawString(tempFont, text, temp, Color.White, 0, origin, 1f,
                                                            SpriteEffects.None, 0);

                    temp.Y += add * 3;

                    // Next column: 490 becomes 790.
                    temp.X += 300;
                }

                // With two players a score gap under 0.5 counts as a tie; otherwise the winner
                // image goes over the higher scorer's column. Example: 120.2 against 119.9 differ
                // by 0.3 and show the tied image; 100 against 130 give -30, so player 2's column
                // at 790 gets it.
                if (AvatarDash.game.players.Count > 1)
                {
                    float difference = AvatarDash.game.players[0].score -
                        AvatarDash.game.players[1].score;
                    
                    if (Math.Abs(difference) < 0.5)
                    {
                        AvatarDash.game.spriteBatch.Draw(tiedText, new Vector2(640, 375), null, Color.White, 0,
                            new Vector2(tiedText.Width, tiedText.Height) * .5f, 1.0f, SpriteEffects.None, 0);
                    }
                    else if (difference < 0)
                    {
                        AvatarDash.game.spriteBatch.Draw(winnerText, new Vector2(640 + 150, 375), null, Color.White, 0,
                            new Vector2(winnerText.Width, winnerText.Height) * .5f, 1.0f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.Draw(winnerText, new Vector2(640 - 150, 375), null, Color.White, 0,
                            new Vector2(winnerText.Width, winnerText.Height) * .5f, 1.0f, SpriteEffects.None, 0);
                    }
                }
            }
            else if (currentScreen == Screens.Buy)
            {
                Vector2 origin = new Vector2(buyGameScreen.Width * 0.5f, buyGameScreen.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(buyGameScreen, windowCenter, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);

            }
            else if (currentScreen == Screens.ThemeSelect)
            {
                Vector2 temp = new Vector2(themeSelectHeader.Width * 0.5f, themeSelectHeader.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(themeSelectHeader, new Vector2(640, 115), null, Color.White, 0, temp, 1f, SpriteEffects.None, 0);

                temp = new Vector2(themeSelectButtonsH[0].Width * 0.5f, themeSelectButtonsH[0].Height * 0.5f);

                // Buttons sit at x 504 and 779, 275 apart, each centred by the first highlighted
                // image's half size.
                for (int i = 0; i < themeSelectButtonsH.Count; i++)
                {
                    Vector2 pos = new Vector2(504, 330);
                    pos.X += i * 275;

                    if (currentButton == i)
                    {
                        AvatarDash.game.spriteBatch.Draw(themeSelectButtonsH[i], pos, null, Color.White, 0, temp, 1.0f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.Draw(themeSelectButtonsN[i], pos, null, Color.White, 0, temp, 1.0f, SpriteEffects.None, 0);
                    }
                }

                // The batch ends before the 3D models, and depth testing is switched back on
                // because SpriteBatch sets the depth state to None when it begins.
                AvatarDash.game.spriteBatch.End();
                AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                // Rim effect settings shared by both models: the camera matrices, a WaterTint of
                // 0, a light direction and an eye position at the camera's z of 2.
                effect.Parameters["View"].SetValue(View);
                effect.Parameters["Projection"].SetValue(Projection);
                effect.Parameters["WaterTint"].SetValue(0);
                effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, 1));
                effect.Parameters["EyePos"].SetValue(new Vector3(0, 0, 2));

                // Each mesh binds its saved texture to slot 0 before drawing, because every mesh
                // now shares one effect and its own texture exists only in its MeshTexture entry.
                for (int i = 0; i < themeSelectModels[0].Count; i++)
                {
                    effect.Parameters["World"].SetValue(islandWorld);
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = themeSelectModels[0][i].texture;
 
                    themeSelectModels[0][i].mesh.Draw();
                }

                for (int i = 0; i < themeSelectModels[1].Count; i++)
                {
                    effect.Parameters["World"].SetValue(mountainWorld);
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = themeSelectModels[1][i].texture;

                    themeSelectModels[1][i].mesh.Draw();
                }

                // The batch restarts so the padlock and the End at the bottom stay paired.
                AvatarDash.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                
                // In trial mode a padlock is drawn over the mountain column.
                if (Guide.IsTrialMode)
                {
                    AvatarDash.game.spriteBatch.Draw(padlock, new Vector2(770, 300), null, Color.White, 0,
                        new Vector2(padlock.Width, padlock.Height) * .5f, 0.6f, SpriteEffects.None, 0);
                }
            }
            else if (currentScreen == Screens.PlayerJoin)
            {
                Vector2 temp = new Vector2(playerHeader.Width * 0.5f, playerHeader.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(playerHeader, new Vector2(640, 115), null, Color.White, 0, temp, 1f,
                                                 SpriteEffects.None, 0);

                // Two selection boxes mark the slots at x 504 and 779; names go below them at y
                // 480, with the avatars drawn in between by their own renderers.
                temp = new Vector2(largeHighlight.Width * 0.5f, largeHighlight.Height * 0.5f);
                Vector2 pos = new Vector2(504, 300);
                AvatarDash.game.spriteBatch.Draw(largeHighlight, pos, null, Color.White, 0, temp, 1.0f, SpriteEffects.None, 0);

                pos.X += 275;
                AvatarDash.game.spriteBatch.Draw(largeHighlight, pos, null, Color.White, 0, temp, 1.0f, SpriteEffects.None, 0);

                if (player1Joined)
                {
                    // The gamertag is read for the pad that joined; if no gamer is signed in on
                    // that pad the slot shows Player1.
                    if (SignedInGamer.SignedInGamers[player1ID] != null)
                    {
                        AvatarDash.game.spriteBatch.DrawString(playerNameFont, SignedInGamer.SignedInGamers[player1ID].Gamertag,
                            new Vector2(504, 480), Color.White, 0, playerNameFont.MeasureString(SignedInGamer.SignedInGamers[player1ID].Gamertag) * 0.5f, 1, SpriteEffects.None, 0);
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.DrawString(playerNameFont, "Player1",
                            new Vector2(504, 480), Color.White, 0, playerNameFont.MeasureString("Player1") * 0.5f, 1, SpriteEffects.None, 0);
                    }
                   
                    if (AvatarDash.game.players.Count > 0 && AvatarDash.game.players[0].avatarRenderer != null)
                    {
                        // Avatar world: scale 0.75, rotate 3.14 radians about Y, then move to x
                        // -0.57, slightly below the camera target, using the same view and
                        // projection as the theme previews; slot 2 uses x +0.57.
                        AvatarDash.game.players[0].avatarRenderer.World = Matrix.CreateScale(0.75f) * Matrix.CreateRotationY(3.14f) *
                                Matrix.CreateTranslation(new Vector3(-0.57f, -0.25f, 0));
                        AvatarDash.game.players[0].avatarRenderer.View = View;
                        AvatarDash.game.players[0].avatarRenderer.Projection = Projection;
                        AvatarDash.game.players[0].avatarRenderer.Draw(AvatarDash.game.players[0].animController.BoneTransforms, AvatarDash.game.players[0].customExpression);
                    }
                }
                else
                {
                    AvatarDash.game.spriteBatch.DrawString(playerNameFont, "Join Now!",
                            new Vector2(504, 480), Color.White, 0, playerNameFont.MeasureString("Join Now!") * 0.5f, 1, SpriteEffects.None, 0);
                }

                if (player2Joined)
                {
                    if (SignedInGamer.SignedInGamers[player2ID] != null)
                    {
                        AvatarDash.game.spriteBatch.DrawString(playerNameFont, SignedInGamer.SignedInGamers[player2ID].Gamertag,
                            new Vector2(504 + 275, 480), Color.White, 0, playerNameFont.MeasureString(SignedInGamer.SignedInGamers[player2ID].Gamertag) * 0.5f, 1, SpriteEffects.None, 0);
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.DrawString(playerNameFont, "Player2",
                            new Vector2(504 + 275, 480), Color.White, 0, playerNameFont.MeasureString("Player2") * 0.5f, 1, SpriteEffects.None, 0);
                    }

                    if (AvatarDash.game.players.Count > 1 && AvatarDash.game.players[1].avatarRenderer != null)
                    {
                        AvatarDash.game.players[1].avatarRenderer.World = Matrix.CreateScale(0.75f) * Matrix.CreateRotationY(3.14f) *
                            Matrix.CreateTranslation(new Vector3(0.57f, -0.25f, 0));
                        AvatarDash.game.players[1].avatarRenderer.View = View;
                        AvatarDash.game.players[1].avatarRenderer.Projection = Projection;
                        AvatarDash.game.players[1].avatarRenderer.Draw(AvatarDash.game.players[1].animController.BoneTransforms, AvatarDash.game.players[1].customExpression);
                    }
                }
                else
                {
                    AvatarDash.game.spriteBatch.DrawString(playerNameFont, "Join Now!",
                            new Vector2(504 + 275, 480), Color.White, 0, playerNameFont.MeasureString("Join Now!") * 0.5f, 1, SpriteEffects.None, 0);
                }

                // The prompt appears only once the slot's avatar renderer has loaded, the same
                // condition Update requires before accept starts the run.
                if (player1Joined && AvatarDash.game.players.Count > 0 && AvatarDash.game.players[0].avatarRenderer != null && AvatarDash.game.players[0].avatarRenderer.IsLoaded)
                {
                    AvatarDash.game.spriteBatch.Draw(pressAText, new Vector2(504, 425),
                    null, Color.White, 0, new Vector2(pressAText.Width, pressAText.Height) * .5f, 1, SpriteEffects.None, 0);
                }
                if (player2Joined && AvatarDash.game.players.Count > 1 && AvatarDash.game.players[1].avatarRenderer != null && AvatarDash.game.players[1].avatarRenderer.IsLoaded)
                {
                    AvatarDash.game.spriteBatch.Draw(pressAText, new Vector2(504 + 275, 425),
                    null, Color.White, 0, new Vector2(pressAText.Width, pressAText.Height) * .5f, 1, SpriteEffects.None, 0);
                }
                
                if (Guide.IsTrialMode)
                {
                    AvatarDash.game.spriteBatch.Draw(padlock, new Vector2(770, 300), null, Color.White, 0,
                        new Vector2(padlock.Width, padlock.Height) * .5f, 0.6f, SpriteEffects.None, 0);
                }
            }
            else if (currentScreen == Screens.CantBuy)
            {
                Vector2 origin = new Vector2(buyGameScreen.Width * 0.5f, cantBuy.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(cantBuy, windowCenter, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
            }
            else if (currentScreen == Screens.Exit)
            {
                Vector2 origin = new Vector2(buyGameScreen.Width * 0.5f, exit.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(exit, windowCenter, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
            }
            else if (currentScreen == Screens.HelpOptions)
            {
                // Layout from y 180 down: Help at 180, music label at 255 with its bar at 310,
                // effects label at 385 with its bar at 440; row r shows image 2r, or 2r + 1 when
                // selected.
                int start = 180;
                Vector2 temp = windowCenter;
                Vector2 origin = new Vector2(helpOptionsBG.Width * 0.5f, helpOptionsBG.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(helpOptionsBG, temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);

                temp = new Vector2(windowCenter.X, start);
                origin = new Vector2(helpOptionsButtons[0].Width * 0.5f, helpOptionsButtons[0].Height * 0.5f);
                if (currentButton == 0)
                {
                    AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[1], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                }
                else
                {
                    AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[0], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                }

                temp.Y += 75;

                if (currentButton == 1)
                {
                    AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[3], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    temp.Y += 55;
                    AvatarDash.game.spriteBatch.Draw(sliderBar[1], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    // Knob x is the bar's x plus volume times 80% of the bar width plus 8% of that
                    // width. Example: a bar width of 400 and volume 0.5 put the knob 160 + 32 =
                    // 192 pixels right of the bar; every piece uses the Help button's origin.
                    AvatarDash.game.spriteBatch.Draw(slider[1], new Vector2(temp.X + 
                        (AvatarDash.game.musicVolume * sliderBar[0].Width * 0.8f) + 
                        sliderBar[0].Width * 0.08f, temp.Y), null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                }
                else
                {
                    AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[2], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    temp.Y += 55;
                    AvatarDash.game.spriteBatch.Draw(sliderBar[0], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    AvatarDash.game.spriteBatch.Draw(slider[0], new Vector2(temp.X + 
                        (AvatarDash.game.musicVolume * sliderBar[0].Width * 0.8f) + 
                        sliderBar[0].Width * 0.08f, temp.Y), null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                }

                temp.Y += 75;

                if (currentButton == 2)
                {
                    AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[5], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    temp.Y += 55;
                    AvatarDash.game.spriteBatch.Draw(sliderBar[1], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    AvatarDash.game.spriteBatch.Draw(slider[1], new Vector2(temp.X +
                        (AvatarDash.game.sfxVolume * sliderBar[0].Width * 0.8f) + 
                        sliderBar[0].Width * 0.08f, temp.Y), null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                }
                else
                {
                    AvatarDash.game.spriteBatch.Draw(helpOptionsButtons[4], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    temp.Y += 55;
                    AvatarDash.game.spriteBatch.Draw(sliderBar[0], temp, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                    AvatarDash.game.spriteBatch.Draw(slider[0], new Vector2(temp.X +
                        (AvatarDash.game.sfxVolume * sliderBar[0].Width * 0.8f) + 
                        sliderBar[0].Width * 0.08f, temp.Y), null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
                }
            }
            else if (currentScreen == Screens.Help)
            {
                Vector2 origin = new Vector2(buyGameScreen.Width * 0.5f, help.Height * 0.5f);
                AvatarDash.game.spriteBatch.Draw(help, windowCenter, null, Color.White, 0, origin, 1f, SpriteEffects.None, 0);
            }
            else if (currentScreen == Screens.Highscores)
            {
                // With any scores, the online or local frame is drawn depending on the source last
                // fetched; with none, the empty frame and a message are drawn.
                if (numberScores > 0)
                {
                    if (getOnlineScores)
                    {
                        AvatarDash.game.spriteBatch.Draw(scoreScreen_online, windowCenter, null, Color.White, 0,
                            new Vector2(scoreScreen.Width, scoreScreen.Height) * .5f, 1.0f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        AvatarDash.game.spriteBatch.Draw(scoreScreen_local, windowCenter, null, Color.White, 0,
                            new Vector2(scoreScreen.Width, scoreScreen.Height) * .5f, 1.0f, SpriteEffects.None, 0);
                    }
                }
                else
                {
                    AvatarDash.game.spriteBatch.Draw(emptyScoreScreen, windowCenter, null, Color.White, 0,
                        new Vector2(emptyScoreScreen.Width, emptyScoreScreen.Height) * .5f, 1.0f, SpriteEffects.None, 0);
                }

                if (numberScores == 0)
                {
                    AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.bigFont, "No highscores yet\n       Go Dash!", windowCenter, Color.White, 0,
                        AvatarDash.game.bigFont.MeasureString("No highscores yet\n       Go Dash!") * 0.5f, 1, SpriteEffects.None, 0);
                }
                else
                {
                    Vector2 temp = new Vector2(640, 170);
                    // One line per valid entry, written as Gamer - Score and centred on x 640.
                    for (int i = 0; i < numberScores; i++)
                    {
                        Vector2 origin = AvatarDash.game.hudFont.MeasureString(scores[i].Gamer + " - " + scores[i].Score) * 0.5f;
                        AvatarDash.game.spriteBatch.DrawString(AvatarDash.game.hudFont, scores[i].Gamer + " - " + scores[i].Score, temp, Color.White, 0,
                            origin, 1, SpriteEffects.None, 0);
                        temp.Y += 30;
                    }
                }
            }
            else if (currentScreen == Screens.ClearScores)
            {
                AvatarDash.game.spriteBatch.Draw(confirmClearScoresScreen, windowCenter, null, Color.White, 0,
                    new Vector2(confirmClearScoresScreen.Width, confirmClearScoresScreen.Height) * .5f, 1.0f, SpriteEffects.None, 0);
            }

            // Closes the batch begun at the top, or the one the theme screen restarted.
            AvatarDash.game.spriteBatch.End();
        }
    }
}
