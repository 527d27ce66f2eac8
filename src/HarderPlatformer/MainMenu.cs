/*
 * Runs the game's title flow. A splash screen waits for any gamepad. Then comes a main menu whose
 * six buttons double as platforms, and a small player figure hops between them to follow the
 * highlighted item. An options panel and a level-and-theme select screen sit beside the menu in
 * world space. Update reads the controlling pad, moves the shared selection indices, eases camPos
 * toward targetPos to pan between these areas, runs the figure's jump physics and ray landing, and
 * stores the pad state in lastState so the next frame can detect fresh presses. Draw renders every
 * area each frame through a translation by camPos, so only the area panned to is visible, and a
 * ten-step pad sequence tracked by checkCodes raises a dialog that can unlock every level and
 * theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HarderPlatformer
{
    /// <summary>
    /// World layout used by both Update and Draw: the menu occupies x 0..1280 and y 0..720. The
    /// options panel sits above it at y -720..0, and level select sits to its right at x
    /// 1280..2560. The sprite batch translates by camPos, so each targetPos is the negated origin
    /// of its area, for example (-1280, 0, 0) for level select.
    /// </summary>
    public class MainMenu
    {
        Texture2D playN;
        BoundingBox playCol;

        Texture2D editorN;
        BoundingBox editorCol;

        Texture2D buyN;
        BoundingBox buyCol;

        Texture2D optionsN;
        BoundingBox optionsCol;

        Texture2D dashN;
        BoundingBox dashCol;

        Texture2D exitN;
        BoundingBox exitCol;

        BoundingBox lavaCol;

        /// <summary>
        /// The figure's position is copied from playerPos every frame; all physics and collision
        /// work on playerPos and playerVel, not on the Player itself.
        /// </summary>
        Player player;
        Vector2 playerVel;
        Vector2 playerPos;

        public Texture2D block;
        public Texture2D lava;
        public Texture2D spike;

        /// <summary>
        /// Landing boxes for the button platforms, in the same order as currentItem (0 play, 1
        /// editor, 2 buy, 3 options, 4 dash, 5 exit). The collision loop relies on this order to
        /// turn a hit box index into playerButton.
        /// </summary>
        List<BoundingBox> collision = new List<BoundingBox>();
        List<BoundingBox> spikeCol = new List<BoundingBox>();

        /// <summary>
        /// Grid cells scaled by the 64-pixel tile size: play's (5,1) becomes (320,64) and exit's
        /// (7,8) becomes (448,512).
        /// </summary>
        Vector2 playPos = new Vector2(5, 1) * 64;
        Vector2 editorPos = new Vector2(8f, 2f) * 64;
        Vector2 buyPos = new Vector2(10, 4) * 64;
        Vector2 optionsPos = new Vector2(4, 5) * 64;
        Vector2 dashPos = new Vector2(9, 6) * 64;
        Vector2 exitPos = new Vector2(7, 8) * 64;

        /// <summary>
        /// Main menu selection in the range 0..5. Update steps over 2 (Buy) whenever the game is
        /// not in trial mode.
        /// </summary>
        public int currentItem = 0;
        /// <summary>
        /// Options selection: 0 toggles music, 1 toggles sound effects, 2 is Back. It is wrapped to
        /// 0..2.
        /// </summary>
        int currentOptionsItem = 0;

        /// <summary>
        /// Index into both impulse tables. Update moves it one place per hop in the hop's direction
        /// and clamps it to 0..5.
        /// </summary>
        int nextJump = 0;

        /// <summary>
        /// Launch velocities in pixels per second, with negative Y meaning upward. The down table
        /// is used when the selected item's index is higher than the platform the figure stands on,
        /// and the up table when it is lower.
        /// </summary>
        List<Vector2> jumpDownImpulse = new List<Vector2>();
        List<Vector2> jumpUpImpulse = new List<Vector2>();

        bool inOptions = false;
        public bool levelSelect = false;
        public SpriteFont font;

        /// <summary>
        /// camPos eases toward targetPos every frame; set targetPos to pan the camera.
        /// </summary>
        public Vector3 camPos;
        public Vector3 targetPos;

        List<Texture2D> levelTextures = new List<Texture2D>();
        Texture2D levelBack;
        /// <summary>
        /// currentLevel indexes built-in levels first, then editor levels after them.
        /// currentLevelVert picks the level-select row: 0 for the level strip, 1 for the theme row.
        /// </summary>
        int currentLevel = 0;
        int currentLevelVert = 0;

        /// <summary>
        /// Picked at random each time level select opens.
        /// </summary>
        int currentTaunt = 0;
        List<String> taunts = new List<string>();

        Texture2D locked16;
        Texture2D locked32;
        Texture2D locked64;
        Texture2D next16;
        Texture2D next32;
        Texture2D next64;

        Texture2D themeLock;

        Texture2D selectArrow;

        /// <summary>
        /// While true, Update only waits for a pad to claim control and Draw only shows the splash.
        /// </summary>
        public bool onSplash = true;
        Texture2D splash;

        /// <summary>
        /// Set when opening the marketplace throws. The next A or B press clears it.
        /// </summary>
        bool showCantBuy = false;

        /// <summary>
        /// Repeat timers for a held stick. They count down by deflection times elapsed seconds and
        /// reload to 0.5 when they fire.
        /// </summary>
        float stickTimer = 0f;
        float stickTimerX = 0f;

        /// <summary>
        /// jumped means airborne, which switches gravity on. moving, xStep and stepCount drive a
        /// ten-frame horizontal slide after landing. playerButton is the collision index of the
        /// last box landed on.
        /// </summary>
        bool jumped = false;
        bool moving = false;
        float xStep = 0f;
        int stepCount = 0;
        int playerButton = 0;

        /// <summary>
        /// themes holds six previews, indexed like the ArtTheme values cast from ints. themeLocks
        /// holds five overlays for themes 1..5.
        /// </summary>
        List<Texture2D> themes = new List<Texture2D>();
        List<Texture2D> themeLocks = new List<Texture2D>();

        /// <summary>
        /// Pad state from the end of the previous Update. Both just-pressed helpers compare against
        /// it.
        /// </summary>
        public GamePadState lastState;

        /// <summary>
        /// Snapshot taken when options open, so B can restore theme and sound. The music setting is
        /// not part of the snapshot.
        /// </summary>
        ArtTheme lastTheme;
        bool lastSoundState;

        /// <summary>
        /// Progress through the code sequences, plus the seconds since the last correct step.
        /// </summary>
        int codePos = 0;
        List<Buttons> codeButtons = new List<Buttons>();
        List<Buttons> codeButtons2 = new List<Buttons>();
        float codeTimer = 0f;

        /// <summary>
        /// While true, Update shows a yes/no dialog and ignores all other input.
        /// </summary>
        bool checkUnlockAll = false;
        
        /// <summary>
        /// Loads all menu content through Game1.game.Content, so it must run after the game object
        /// and its content manager exist. It also resets the theme to Standard and places the
        /// figure at playPos + (64, -64), which is (384, 0), just above the Play platform.
        /// </summary>
        public MainMenu()
        {
            splash = Game1.game.Content.Load<Texture2D>("splash");

            playN = Game1.game.Content.Load<Texture2D>("UI/play_n");
            editorN = Game1.game.Content.Load<Texture2D>("UI/levelEditor_n");
            buyN = Game1.game.Content.Load<Texture2D>("UI/buy_n");
            optionsN = Game1.game.Content.Load<Texture2D>("UI/options_n");
            dashN = Game1.game.Content.Load<Texture2D>("UI/avatarDash_n");
            exitN = Game1.game.Content.Load<Texture2D>("UI/exit_n");

            block = Game1.game.Content.Load<Texture2D>("block");
            lava = Game1.game.Content.Load<Texture2D>("lava");
            spike = Game1.game.Content.Load<Texture2D>("spike");

            font = Game1.game.Content.Load<SpriteFont>("MenuFont");

            next16 = Game1.game.Content.Load<Texture2D>("nextLevel16");
            next32 = Game1.game.Content.Load<Texture2D>("nextLevel32");
            next64 = Game1.game.Content.Load<Texture2D>("nextLevel64");

            locked16 = Game1.game.Content.Load<Texture2D>("lockedLevel16");
            locked32 = Game1.game.Content.Load<Texture2D>("lockedLevel32");
            locked64 = Game1.game.Content.Load<Texture2D>("lockedLevel64");

            Game1.game.theme = ArtTheme.Standard;

            player = new Player();
            playerPos = playPos + new Vector2(64, -64);
            player.position = playerPos;
            
            // Add the bounding boxes
            collision.Add(new BoundingBox(new Vector3(playPos, -32), new Vector3(playPos + new Vector2(playN.Width, playN.Height), 32)));
            // Each box spans its button image in X and Y and -32..32 in Z, so the ray cast at Z 0
            // in Update passes through it.
            collision.Add(new BoundingBox(new Vector3(editorPos, -32), new Vector3(editorPos + new Vector2(editorN.Width, editorN.Height), 32)));
            collision.Add(new BoundingBox(new Vector3(buyPos, -32), new Vector3(buyPos + new Vector2(buyN.Width, buyN.Height), 32)));
            collision.Add(new BoundingBox(new Vector3(optionsPos, -32), new Vector3(optionsPos + new Vector2(optionsN.Width, optionsN.Height), 32)));
            collision.Add(new BoundingBox(new Vector3(dashPos, -32), new Vector3(dashPos + new Vector2(dashN.Width, dashN.Height), 32)));
            collision.Add(new BoundingBox(new Vector3(exitPos, -32), new Vector3(exitPos + new Vector2(exitN.Width, exitN.Height), 32)));

            // Entries are read by nextJump, with some indices remapped in Update, so the order of
            // entries matters.
            jumpDownImpulse.Add(new Vector2(350, -500));
            jumpDownImpulse.Add(new Vector2(-200, -500));
            jumpDownImpulse.Add(new Vector2(430, -500));
            jumpDownImpulse.Add(new Vector2(110, -1000));
            jumpDownImpulse.Add(new Vector2(-300, -180));
            jumpDownImpulse.Add(new Vector2(-150, -400));

            jumpUpImpulse.Add(new Vector2(-350, -900));
            jumpUpImpulse.Add(new Vector2(120, -1500));
            jumpUpImpulse.Add(new Vector2(-390, -800));
            jumpUpImpulse.Add(new Vector2(-300, -180));
            jumpUpImpulse.Add(new Vector2(120, -1000));
            jumpUpImpulse.Add(new Vector2(150, -1200));

            camPos = Vector3.Zero;

            // One thumbnail per built-in level, named from level0 to level(maxLevels-1).
            // levelTextures.Count is the built-in level count used by the wrapping, start and
            // drawing logic.
            for (int i = 0; i < Game1.game.maxLevels; i++)
            {
                levelTextures.Add(Game1.game.Content.Load<Texture2D>("Levels/level" + i));
            }

            levelBack = Game1.game.Content.Load<Texture2D>("white");

            taunts.Add("You're gonna die");
            taunts.Add("You can't handle the pressure!");
            taunts.Add("Splat goes the player!");
            taunts.Add("You must love punishment");
            taunts.Add("I'm better than you");
            taunts.Add("This is the beginning of your death!");
            taunts.Add("I foresee many deaths in your future.");

            themeLock = Game1.game.Content.Load<Texture2D>("themeLock");

            // Loads theme1..theme6 into indices 0..5, matching the theme indices that Update casts
            // to ArtTheme.
            for (int i = 1; i < 7; i++)
            {
                themes.Add(Game1.game.Content.Load<Texture2D>("theme" + i));
            }

            selectArrow = Game1.game.Content.Load<Texture2D>("selectArrow");

            // Loads locked_theme2..locked_theme6 into indices 0..4, so theme k uses
            // themeLocks[k-1] and the first theme has no lock overlay.
            for (int i = 2; i < 7; i++)
            {
                themeLocks.Add(Game1.game.Content.Load<Texture2D>("locked_theme" + i));
            }

            // codes: Up, Up, Down, Down, Left, Right, Left, Right, B, A
            codeButtons.Add(Buttons.DPadUp);
            codeButtons.Add(Buttons.DPadUp);
            codeButtons.Add(Buttons.DPadDown);
            codeButtons.Add(Buttons.DPadDown);
            codeButtons.Add(Buttons.DPadLeft);
            codeButtons.Add(Buttons.DPadRight);
            codeButtons.Add(Buttons.DPadLeft);
            codeButtons.Add(Buttons.DPadRight);
            codeButtons.Add(Buttons.B);
            codeButtons.Add(Buttons.A);

            // The same sequence on the left stick, so each step can be entered with either the
            // D-pad or the stick. The final B and A match the first list.
            codeButtons2.Add(Buttons.LeftThumbstickUp);
            codeButtons2.Add(Buttons.LeftThumbstickUp);
            codeButtons2.Add(Buttons.LeftThumbstickDown);
            codeButtons2.Add(Buttons.LeftThumbstickDown);
            codeButtons2.Add(Buttons.LeftThumbstickLeft);
            codeButtons2.Add(Buttons.LeftThumbstickRight);
            codeButtons2.Add(Buttons.LeftThumbstickLeft);
            codeButtons2.Add(Buttons.LeftThumbstickRight);
            codeButtons2.Add(Buttons.B);
            codeButtons2.Add(Buttons.A);
        }

        /// <summary>
        /// True only on the frame a button goes from up in lastState to down now. This depends on
        /// lastState being refreshed at the end of every Update path, including the early returns.
        /// </summary>
        bool buttonJustPressed(Buttons b)
        {
            return GamePad.GetState(Game1.game.playerIndex).IsButtonDown(b) && lastState.IsButtonUp(b);
        }

        /// <summary>
        /// Order within a frame matters: splash, then the unlock dialog, then code checking, then
        /// menu input, then figure physics, then collision, and finally the lastState refresh.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            #region onsplash
            if (onSplash)
            {
                // Any of the four pads pressing A or Start becomes playerIndex. lastState is
                // seeded from that pad so the held button is not read as a new press next frame,
                // and initial data is loaded.
                for (int i = 0; i < 4; i++)
                {
                    if (!GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.A))
                        if (!GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.Start))
                            continue;

                    Game1.game.playerIndex = (PlayerIndex)i;
                    onSplash = false;
                    lastState = GamePad.GetState(Game1.game.playerIndex);
                    Game1.game.loadInitialData();
                }
                // Nothing else updates on the splash, not even particles.
                return;
            }
            #endregion

            #region unlock all
            // Modal dialog: B declines, A accepts and unlocks. Either way the dialog closes, and
            // no other input is processed this frame.
            if (checkUnlockAll)
            {
                if (buttonJustPressed(Buttons.B))
                    checkUnlockAll = false;

                if (buttonJustPressed(Buttons.A))
                {
                    checkUnlockAll = false;
                    unlockAll();
                }

                // The D-pad presses used to enter the code also moved the selection, so it is
                // reset to Play here.
                currentItem = 0;
                lastState = GamePad.GetState(Game1.game.playerIndex);
                return;
            }
            #endregion

            #region MainMenu
            else
            {
                // Code checking runs before menu input. If this press completed the sequence, the
                // frame ends here so the same A press does not also activate a menu item, and
                // refreshing lastState stops the dialog from reading it as a fresh A.
                checkCodes(gameTime);
                if (checkUnlockAll)
                {
                    lastState = GamePad.GetState(Game1.game.playerIndex);
                    return;
                }

                // Moves 10% of the remaining distance each frame, so the pan slows as it arrives.
                // Heading to -1280, X goes to -128, then -243.2, and so on.
                camPos += (targetPos - camPos) * 0.1f;
                
                // One D-pad press moves all three selection indices at once; only the one for the
                // active area matters, and each is wrapped below. Outside trial mode, item 2 (Buy,
                // drawn only in trial) is stepped over in the direction of travel.
                if (buttonJustPressed(Buttons.DPadDown))
                {
                    currentOptionsItem++;
                    currentItem++;
                    currentLevelVert++;
                    if (!Guide.IsTrialMode && currentItem == 2)
                    {
                        currentItem++;
                    }
                }
                else if (buttonJustPressed(Buttons.DPadUp))
                {
                    currentOptionsItem--;
                    currentItem--;
                    currentLevelVert--;
                    if (!Guide.IsTrialMode && currentItem == 2)
                    {
                        currentItem--;
                    }
                }

                // Wraps the menu selection so moving down from Exit reaches Play and moving up
                // from Play reaches Exit.
                if (currentItem > 5)
                {
                    currentItem = 0;
                }
                if (currentItem < 0)
                {
                    currentItem = 5;
                }

                if (currentOptionsItem > 2)
                {
                    currentOptionsItem = 0;
                }
                else if (currentOptionsItem < 0)
                {
                    currentOptionsItem = 2;
                }

                // Read once and shared by the horizontal repeat in level select and the vertical
                // repeat below.
                Vector2 stickState = GamePad.GetState(Game1.game.playerIndex).ThumbSticks.Left;
                if (levelSelect)
                {
                    // Left and right act on whichever row is active: they change the level on row
                    // 0 and cycle themes on row 1.
                    if (buttonJustPressed(Buttons.DPadLeft))
                    {
                        if (currentLevelVert == 0)
                        {
                            currentLevel--;
                        }
                        else if (currentLevelVert == 1)
                        {
                            // Steps back one theme, wrapping from 0 to 5, and keeps stepping while
                            // the theme is locked, so only unlocked themes can be chosen.
                            int themeIndex = (int)Game1.game.theme;
                            themeIndex--;
                            if (themeIndex < 0)
                            {
                                themeIndex = 5;
                            }
                            while (Game1.game.gameData.themeLocked[themeIndex])
                            {
                                themeIndex--;
                                if (themeIndex < 0)
                                {
                                    themeIndex = 5;
                                }
                            }
                            if (themeIndex >= 6)
                            {
                                themeIndex = 0;
                            }
                            Game1.game.theme = (ArtTheme)themeIndex;
                        }
                    }
                    else if (buttonJustPressed(Buttons.DPadRight))
                    {
                        if (currentLevelVert == 0)
                        {
                            currentLevel++;
                        }
                        else if (currentLevelVert == 1)
                        {
                            // Same walk as the left case, moving forward and wrapping from 5 to 0.
                            int themeIndex = (int)Game1.game.theme;
                            themeIndex++;
                            if (themeIndex > 5)
                            {
                                themeIndex = 0;
                            }
                            while (Game1.game.gameData.themeLocked[themeIndex])
                            {
                                themeIndex++;
                                if (themeIndex > 5)
                                {
                                    themeIndex = 0;
                                }
                            }
                            if (themeIndex < 0)
                            {
                                themeIndex = 5;
                            }
                            Game1.game.theme = (ArtTheme)themeIndex;
                        }
                    }
                    // Held-stick repeat: the timer falls by |X| times elapsed seconds and fires at
                    // zero, then waits another 0.5. Full deflection repeats every 0.5 s and a
                    // deflection of 0.5 every second; releasing the stick zeroes the timer so the
                    // next push fires at once.
                    if (Math.Abs(stickState.X) > 0.3)
                    {
                        stickTimerX -= Math.Abs(stickState.X) * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (stickTimerX <= 0.0f)
                        {
                            stickTimerX = 0.5f;
                            if (currentLevelVert == 0)
                            {
                                currentLevel += Math.Sign(stickState.X);
                            }
                            else if (currentLevelVert == 1)
                            {
                                // Moves one theme in the stick's direction, wrapping at both ends,
                                // and skips locked themes the same way the D-pad does.
                                int themeIndex = (int)Game1.game.theme;
                                themeIndex += Math.Sign(stickState.X);
                                if (themeIndex > 5)
                                {
                                    themeIndex = 0;
                                }
                                else if (themeIndex < 0)
                                {
                                    themeIndex = 5;
                                }
                                while (Game1.game.gameData.themeLocked[themeIndex])
                                {
                                    themeIndex += Math.Sign(stickState.X);
                                    if (themeIndex > 5)
                                    {
                                        themeIndex = 0;
                                    }
                                    else if (themeIndex < 0)
                                    {
                                        themeIndex = 5;
                                    }
                                }
                                if (themeIndex >= 6)
                                {
                                    themeIndex = 0;
                                }
                                else if (themeIndex < 0)
                                {
                                    themeIndex = 5;
                                }
                                Game1.game.theme = (ArtTheme)themeIndex;
                            }
                        }
                    }
                    else
                    {
                        stickTimerX = 0.0f;
                    }

                    // Wraps across the combined list. With 10 built-in and 2 user levels the valid
                    // range is 0..11, so -1 becomes 11 and 12 becomes 0.
                    if (currentLevel < 0)
                    {
                        currentLevel = levelTextures.Count - 1 + Game1.game.editor.textures.Count;
                    }
                    else if (currentLevel > levelTextures.Count - 1 + Game1.game.editor.textures.Count)
                    {
                        currentLevel = 0;
                    }

                    // A starts built-in levels up to highestLevel, and any user level, which means
                    // any index past the last built-in one.
                    if (buttonJustPressed(Buttons.A) && (currentLevel <= Game1.game.gameData.highestLevel || currentLevel > levelTextures.Count - 1))
                    {
                        Game1.game.startGame(currentLevel);
                    }
                    else if (buttonJustPressed(Buttons.B))
                    {
                        // B pans back to the menu with Play selected.
                        targetPos = Vector3.Zero;
                        levelSelect = false;
                        currentItem = 0;
                    }
                }
                else
                {
                    // Holding the row at 0 outside level select means level select always opens on
                    // the level strip.
                    currentLevelVert = 0;
                }

                // Vertical repeat with the same timing as the horizontal one. Stick Y is positive
                // when pushed up, so its sign is subtracted to move the selection toward lower
                // indices.
                if (Math.Abs(stickState.Y) > 0.3)
                {
                    stickTimer -= Math.Abs(stickState.Y) * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (stickTimer <= 0.0f)
                    {
                        stickTimer = 0.5f;
                        // Wrapped here too, as the D-pad's moves are above.
                        currentItem = (currentItem - Math.Sign(stickState.Y) + 6) % 6;
                        currentOptionsItem = (currentOptionsItem - Math.Sign(stickState.Y) + 3) % 3;
                        currentLevelVert -= Math.Sign(stickState.Y);
                        // Steps once more in the same direction to pass Buy: pushing down (sign
                        // -1) from item 1 gives 2, then 3.
                        if (!Guide.IsTrialMode && currentItem == 2)
                        {
                            currentItem -= Math.Sign(stickState.Y);
                        }
                    }
                }
                else
                {
                    stickTimer = 0.0f;
                }

                // Wraps the two-row index after both the D-pad and stick changes: -1 becomes 1,
                // and 2 becomes 0.
                if (currentLevelVert < 0)
                {
                    currentLevelVert = 1;
                }
                else if (currentLevelVert > 1)
                {
                    currentLevelVert = 0;
                }

                // A in the menu or options. Level select handled its own A above, so it is
                // excluded here.
                if (buttonJustPressed(Buttons.A) && !levelSelect)
                {
                    if (inOptions)
                    {
                        // Music is toggled and applied at once through updateMusic; the sound
                        // toggle only flips the flag.
                        if (currentOptionsItem == 0)
                        {
                            Game1.game.musicOn = !Game1.game.musicOn;
                            Game1.game.updateMusic(null, EventArgs.Empty);
                        }
                        else if (currentOptionsItem == 1)
                        {
                            Game1.game.soundsOn = !Game1.game.soundsOn;
                        }
                        else if (currentOptionsItem == 2)
                        {
                            // Back keeps the current settings, unlike B, which restores the
                            // snapshot.
                            targetPos = Vector3.Zero;
                            inOptions = false;
                            currentItem = 0;
                        }
                    }
                    else
                    {
                        // With the message showing, A only dismisses it.
                        if (showCantBuy)
                        {
                            showCantBuy = false;
                        }
                        else
                        {
                            // fadeIn is set only for items 1, 4 and 5. Play and Options pan within
                            // this menu's world space, and Buy opens the marketplace or the
                            // message.
                            if (currentItem != 3 && currentItem != 0 && currentItem != 2)
                                Game1.game.fadeIn = true;
                            if (currentItem == 0)
                            {
                                // Unlock state is refreshed before the screen opens so lock
                                // overlays and the start check use current data. The camera pans
                                // right, the strip starts at level 0, and a new taunt is picked.
                                Game1.game.checkUnlocks();
                                levelSelect = true;
                                targetPos = new Vector3(-1280, 0, 0);
                                currentLevel = 0;
                                currentTaunt = Game1.game.random.Next(taunts.Count);
                            }
                            else if (currentItem == 1)
                            {
                                Game1.game.startEditor();
                            }
                            else if (currentItem == 2)
                            {
                                // If ShowMarketplace throws any exception, the message box is
                                // shown instead.
                                try
                                {
                                    Guide.ShowMarketplace(Game1.game.playerIndex);
                                }
                                catch (Exception)
                                {
                                    showCantBuy = true;
                                }
                            }
                            else if (currentItem == 3)
                            {
                                // Takes the snapshot that B restores; the music toggle is not
                                // included, so a music change survives B.
                                lastSoundState = Game1.game.soundsOn;
                                lastTheme = Game1.game.theme;
                                // A Y translation of 720 brings the panel drawn at y -720..0 into
                                // view.
                                targetPos = new Vector3(0, 720, 0);

                                inOptions = true;
                                currentOptionsItem = 0;
                            }
                            else if (currentItem == 4)
                            {
                                Game1.game.startAvatarDash();
                            }
                            else if (currentItem == 5)
                            {
                                Game1.game.preExit();
                            }
                        }
                    }
                }
                else if (buttonJustPressed(Buttons.B))
                {
                    // B always clears the message. In options, it also restores the snapshot and
                    // returns to the menu with Play selected.
                    showCantBuy = false;
                    if (inOptions)
                    {
                        Game1.game.theme = lastTheme;
                        Game1.game.soundsOn = lastSoundState;

                        targetPos = Vector3.Zero;
                        currentItem = 0;
                        inOptions = false;
                    }
                }

                // Integrates velocity over elapsed seconds. Gravity of 4000 pixels per second
                // squared applies only while airborne.
                playerPos += playerVel * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (jumped)
                {
                    playerVel.Y += 4000 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                // The slide moves a fixed xStep per frame, not per second, so it always takes
                // stepCount frames.
                if (moving)
                {
                    playerPos.X += xStep;
                    stepCount--;
                    if (stepCount <= 0)
                    {
                        moving = false;
                    }
                }

                // A hop starts only when the figure is at rest on a platform other than the
                // selected item, and the selection is not 2. change only sets the direction; the
                // figure keeps hopping on each landing until playerButton equals currentItem.
                if (!moving && !jumped && playerButton != currentItem && currentItem != 2)
                {
                    int newCurrentItem = currentItem;
                    if (Guide.IsTrialMode && currentItem == 2 && playerButton != 4)
                    {
                        newCurrentItem = 4;
                    }
                    int change = newCurrentItem - playerButton;
                    if (change > 0)
                    {
                        Console.WriteLine(nextJump);
                        // Post-increment: the current nextJump picks the entry, then advances. An
                        // index of 3 is swapped for entry 5 and nextJump jumps to 5; for example,
                        // nextJump 2 uses entry 2 and leaves 3, and the next down hop uses entry
                        // 5.
                        int impulseIndex = nextJump++;

                        if (impulseIndex == 3)
                        {
                            impulseIndex = 5;
                            nextJump = 5;
                        }

                        if (Guide.IsTrialMode && newCurrentItem == 2)
                        {
                            impulseIndex = 2;
                        }

                        playerVel = jumpDownImpulse[impulseIndex];

                        System.Diagnostics.Trace.WriteLine("down" + impulseIndex + " " + nextJump);
                    }
                    else if (change < 0)
                    {
                        // Post-decrement: the current nextJump picks the entry, then steps back.
                        // An index of 4 is swapped for entry 2 and nextJump is set to 1.
                        int impulseIndex = nextJump--;

                        if (impulseIndex == 4)
                        {
                            impulseIndex = 2;
                            nextJump = 1;
                        }

                        if (Guide.IsTrialMode && newCurrentItem == 2)
                        {
                            impulseIndex = 2;
                        }

                        playerVel = jumpUpImpulse[impulseIndex];

                        System.Diagnostics.Trace.WriteLine("up" + impulseIndex + " " + nextJump);
                    }

                    // Keeps nextJump within 0..5, the index range of both six-entry tables.
                    if (nextJump >= jumpUpImpulse.Count)
                        nextJump = jumpUpImpulse.Count - 1;
                    else if (nextJump <= 0)
                        nextJump = 0;

                    jumped = true;
                }

                player.position = playerPos;
                // Y 576 is the top of the lava row that Draw paints. The figure dies there and
                // respawns 300 pixels above the Play platform at (384, -236), still airborne so it
                // falls back. nextJump is reset to 0 for Play.
                if (playerPos.Y >= 576)
                {
                    player.kill();
                    player.finishKill();

                    playerPos = playPos + new Vector2(64, -300);
                    player.position = playerPos;
                    playerVel = Vector2.Zero;
                    nextJump = 0;
                    jumped = true;
                }

                #region collision
                // The ray starts at the centre of the 64-pixel figure.
                Vector2 halfPlayer = new Vector2(32, 32);
                player.rayDown.Position = new Vector3(playerPos + halfPlayer, 0.0f);

                for (int i = 0; i < collision.Count; i++)
                {
                    var distance = player.rayDown.Intersects(collision[i]);
                    // Intersects returns a nullable float; the lifted < is false on null, so a
                    // miss never passes this test.
                    if (distance < player.rayLength && distance != null)
                    {
                        playerVel = Vector2.Zero;
                        // Snaps the figure so the hit lies exactly rayLength from the ray origin.
                        // With distance 30 and rayLength 32, the figure moves up by 2.
                        playerPos.Y += (float)distance - player.rayLength;
                        jumped = false;
                        float toP;
                        // Landing spot per platform: the left edge for editor, buy and dash, and
                        // the rightmost 64-pixel tile for play, options and exit.
                        if (i == 0)
                            toP = playPos.X + playN.Width - 64;
                        else if (i == 1)
                            toP = editorPos.X;
                        else if (i == 2)
                            toP = buyPos.X;
                        else if (i == 3)
                            toP = optionsPos.X + optionsN.Width - 64;
                        else if (i == 4)
                            toP = dashPos.X;
                        else
                            toP = exitPos.X + exitN.Width - 64;

                        playerButton = i;

                        float dif = toP - playerPos.X;
                        // Within 2 pixels the figure snaps into place. Otherwise it slides over
                        // ten frames; a gap of 100 pixels gives 10 pixels per frame.
                        if (Math.Abs(dif) < 2)
                        {
                            playerPos.X += dif;
                        }
                        else
                        {
                            moving = true;
                            xStep = dif / 10f;
                            stepCount = 10;
                        }
                    }
                }
            }
            #endregion
            #endregion

            // Particles advance only on normal menu frames; the splash and the dialog return
            // before this.
            Game1.game.bloodParticles.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            // Stores this frame's pad state for the next frame's edge detection.
            lastState = GamePad.GetState(Game1.game.playerIndex);
        }
        /// <summary>
        /// Draws every world-space area in one batch translated by camPos. The figure, the
        /// particles and the unlock dialog follow in separate calls.
        /// </summary>
        public void Draw()
        {
            #region onsplash
            if (onSplash)
            {
                // The splash is drawn through the same camera translation as the menu.
                Game1.game.GraphicsDevice.Clear(Color.White);
                Game1.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Matrix.CreateTranslation(camPos));

                Game1.game.spriteBatch.Draw(splash, Vector2.Zero, Color.White);
                Game1.game.spriteBatch.DrawString(font, "Press Start to Begin", new Vector2(640, 580), Color.Black, 0, font.MeasureString("Press Start to Begin") * .5f, 1, 0, 0);
                Game1.game.spriteBatch.End();
                return;
            }
            #endregion

            #region MainMenu
            Game1.game.GraphicsDevice.Clear(Color.White);
            Game1.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateTranslation(camPos));

            // Twenty 64-pixel columns cover the 1280-pixel width. Lava sits at y 576, the same
            // height at which Update kills the figure, with two block rows below it.
            for (int i = 0; i < 20; i++)
            {
                Game1.game.spriteBatch.Draw(lava, new Vector2(i * 64, 576), Color.White);
                Game1.game.spriteBatch.Draw(block, new Vector2(i * 64, 640), Color.White);
                Game1.game.spriteBatch.Draw(block, new Vector2(i * 64, 704), Color.White);
            }

            // Walls at x 0 and 1216 (1280 - 64). The 23 rows run from y -720 to 688, covering both
            // the options panel and the menu.
            for (int i = 0; i < 23; i++)
            {
                Game1.game.spriteBatch.Draw(block, new Vector2(0, i * 64 - 720), Color.White);
                Game1.game.spriteBatch.Draw(block, new Vector2(1216, i * 64 - 720), Color.White);
            }

            // The selected button is tinted red; the others are drawn untinted.
            if (currentItem == 0)
            {
                Game1.game.spriteBatch.Draw(playN, playPos, Color.Red);
            }
            else
            {
                Game1.game.spriteBatch.Draw(playN, playPos, Color.White);
            }

            if (currentItem == 1)
            {
                Game1.game.spriteBatch.Draw(editorN, editorPos, Color.Red);
            }
            else
            {
                Game1.game.spriteBatch.Draw(editorN, editorPos, Color.White);
            }

            // Buy is drawn only in trial mode, matching Update skipping item 2 otherwise.
            if (Guide.IsTrialMode)
            {
                if (currentItem == 2)
                {
                    Game1.game.spriteBatch.Draw(buyN, buyPos, Color.Red);
                }
                else
                {
                    Game1.game.spriteBatch.Draw(buyN, buyPos, Color.White);
                }
            }

            if (currentItem == 3)
            {
                Game1.game.spriteBatch.Draw(optionsN, optionsPos, Color.Red);
            }
            else
            {
                Game1.game.spriteBatch.Draw(optionsN, optionsPos, Color.White);
            }

            if (currentItem == 4)
            {
                Game1.game.spriteBatch.Draw(dashN, dashPos, Color.Red);
            }
            else
            {
                Game1.game.spriteBatch.Draw(dashN, dashPos, Color.White);
            }

            if (currentItem == 5)
            {
                Game1.game.spriteBatch.Draw(exitN, exitPos, Color.Red);
            }
            else
            {
                Game1.game.spriteBatch.Draw(exitN, exitPos, Color.White);
            }

            // Decorative spikes on the options platform's left tile and the dash platform's right
            // tile; Update has no collision for them.
            Game1.game.spriteBatch.Draw(spike, new Vector2(optionsPos.X, optionsPos.Y - 64), Color.White);
            Game1.game.spriteBatch.Draw(spike, new Vector2(dashPos.X + dashN.Width - 64, dashPos.Y - 64), Color.White);

            // In options, this string is the music row (options item 0). Elsewhere it is the theme
            // name shown on level select's theme row.
            string themeString = "";
            if (inOptions)
            {
                themeString = "Music On: " + (Game1.game.musicOn ? "Yes" : "No");
            }
            else
            {
                themeString = "Theme: " + Game1.game.theme;
            }
            string sfxString = "Sfx On: " + (Game1.game.soundsOn ? "Yes" : "No");
            string backString = "Back";

            //280, -520
            Vector2 themeStringSize = font.MeasureString(themeString);
            Vector2 sfxStringSize = font.MeasureString(sfxString);
            Vector2 backStringSize = font.MeasureString(backString);

            // Black backdrops 40 pixels wider and 20 pixels taller than their text. The text is
            // placed 20 pixels in from each box's top-left corner.
            Game1.game.spriteBatch.Draw(block, new Rectangle(280, -520, (int)themeStringSize.X + 40, (int)themeStringSize.Y + 20), Color.Black);
            Game1.game.spriteBatch.Draw(block, new Rectangle(430, -420, (int)sfxStringSize.X + 40, (int)sfxStringSize.Y + 20), Color.Black);
            Game1.game.spriteBatch.Draw(block, new Rectangle(580, -320, (int)backStringSize.X + 40, (int)backStringSize.Y + 20), Color.Black);

            

            if (currentOptionsItem == 0)
            {
                Game1.game.spriteBatch.DrawString(font, themeString, new Vector2(300, -500), Color.Red);
            }
            else
            {
                Game1.game.spriteBatch.DrawString(font, themeString, new Vector2(300, -500), Color.White);
            }

            Game1.game.spriteBatch.DrawString(font, "             Epic Music by\nPeter Brandt (Owl Forge Studio)", new Vector2(300, -650), Color.Black);

            if (currentOptionsItem == 1)
            {
                Game1.game.spriteBatch.DrawString(font, sfxString, new Vector2(450, -400), Color.Red);
            }
            else
            {
                Game1.game.spriteBatch.DrawString(font, sfxString, new Vector2(450, -400), Color.White);
            }
            if (currentOptionsItem == 2)
            {
                Game1.game.spriteBatch.DrawString(font, backString, new Vector2(600, -300), Color.Red);
            }
            else
            {
                Game1.game.spriteBatch.DrawString(font, backString, new Vector2(600, -300), Color.White);
            }

            if (showCantBuy)
            {
                // A 740 by 200 box, with the message drawn 10 pixels inside its corner.
                Game1.game.spriteBatch.Draw(block, new Rectangle(280 - 10, 270 - 10, 720 + 20, 180 + 20), Color.Black);
                string cantBuy = "Your Xbox account is not permitted\n to purchase.  Please try with a\n different account.";
                Game1.game.spriteBatch.DrawString(font, cantBuy, new Vector2(280, 270), Color.White);
            }

            // Chooses a window of up to five thumbnails, starting two before currentLevel. If the
            // window reaches the last index it is shifted back: with a last index of 12 and
            // currentLevel 11, the window becomes 9..12 and then 8..12. With currentLevel 5 it is
            // 3..7.
            int levelStart = Math.Max(currentLevel - 2, 0);
            int builtInLevels = levelTextures.Count;
            // This is the editor level count minus one, so builtInLevels + userLevels is the
            // last valid combined index.
            int userLevels = Game1.game.editor.textures.Count - 1;
            int levelEnd = Math.Min(levelStart + 4, builtInLevels + userLevels);
            if (levelEnd == builtInLevels + userLevels)
            {
                levelStart = levelEnd - 4;
            }

            int levelX = 200;
            // levelY is the horizontal centre line of the strip; every thumbnail is centred on it
            // vertically.
            int levelY = 219;
            int scale = 3;
            
            // PointClamp (in Begin) keeps the tiny level thumbnails sharp when drawn at 3x scale.
            int totalWidth = -20;
            for (int i = levelStart; i <= levelEnd; i++)
            {
                if (i < builtInLevels)
                {
                    totalWidth += levelTextures[i].Width * scale + 20;
                }
                else
                {
                    totalWidth += Game1.game.editor.textures[i - builtInLevels].Width * scale + 20;
                }
            }
            // Centres the strip within the level-select screen (one screen width to the right),
            // using the widths with the 20 px gaps that drawing below advances by.
            levelX = 640 - totalWidth / 2;
            levelX += 1280;

            // Centred on x 1920, the middle of the level-select area, in light grey.
            Game1.game.spriteBatch.DrawString(font, taunts[currentTaunt], new Vector2(1920 - font.MeasureString(taunts[currentTaunt]).X / 2, 63), new Color(180, 180, 180));
            // Black band behind the whole strip.
            Game1.game.spriteBatch.Draw(levelBack, new Rectangle(1280 + 120, -600 + 719, 1040, 250), Color.Black);

            Color frameColor = Color.White;
            for (int i = levelStart; i <= levelEnd; i++)
            {
                // The frame turns red only for the current level, and only while the level row is
                // active.
                if (currentLevel == i && currentLevelVert == 0)
                {
                    frameColor = Color.Red;
                }
                else
                {
                    frameColor = Color.White;
                }

                if (i < builtInLevels)
                {
                    // A frame 2 pixels larger on every side, drawn before the thumbnail so only
                    // its border shows.
                    Game1.game.spriteBatch.Draw(levelBack, new Rectangle(levelX - 2, levelY - 2 - levelTextures[i].Height * scale / 2, levelTextures[i].Width * scale + 4, levelTextures[i].Height * scale + 4), frameColor);

                    // The label sits 32 × scale + 8 = 104 pixels below levelY.
                    Game1.game.spriteBatch.DrawString(font, "#" + (i + 1), new Vector2(levelX + levelTextures[i].Width - font.MeasureString("#" + (i + 1)).X * .5f, levelY + 32 * scale + 8), frameColor);
                }
                else
                {
                    Game1.game.spriteBatch.Draw(levelBack, new Rectangle(levelX - 2, levelY - 2 - Game1.game.editor.textures[i - builtInLevels].Height * scale / 2, Game1.game.editor.textures[i - builtInLevels].Width * scale + 4, Game1.game.editor.textures[i - builtInLevels].Height * scale + 4), frameColor);

                    Game1.game.spriteBatch.DrawString(font, "User #" + (i + 1 - builtInLevels), new Vector2(levelX + Game1.game.editor.textures[i - builtInLevels].Width - font.MeasureString("User #" + (i + 1 - builtInLevels)).X * .5f, levelY + 32 * scale + 8), frameColor);
                }

                // For built-in levels, the level at highestLevel gets the next marker and levels
                // above it get the locked marker, chosen by thumbnail width (16, 32 or 64). The
                // marker is drawn instead of the thumbnail, and user levels always show their own
                // thumbnail.
                if (i == Game1.game.gameData.highestLevel && i < builtInLevels)
                {
                    if (levelTextures[i].Width == 16)
                    {
                        Game1.game.spriteBatch.Draw(next16, new Rectangle(levelX, levelY - next16.Height * scale / 2, next16.Width * scale, next16.Height * scale), Color.White);
                    }
                    else if (levelTextures[i].Width == 32)
                    {
                        Game1.game.spriteBatch.Draw(next32, new Rectangle(levelX, levelY - next32.Height * scale / 2, next32.Width * scale, next32.Height * scale), Color.White);
                    }
                    else if (levelTextures[i].Width == 64)
                    {
                        Game1.game.spriteBatch.Draw(next64, new Rectangle(levelX, levelY - next64.Height * scale / 2, next64.Width * scale, next64.Height * scale), Color.White);
                    }
                }
                else if (i > Game1.game.gameData.highestLevel && i < builtInLevels)
                {
                    if (levelTextures[i].Width == 16)
                    {
                        Game1.game.spriteBatch.Draw(locked16, new Rectangle(levelX, levelY - locked16.Height * scale / 2, locked16.Width * scale, locked16.Height * scale), Color.White);
                    }
                    else if (levelTextures[i].Width == 32)
                    {
                        Game1.game.spriteBatch.Draw(locked32, new Rectangle(levelX, levelY - locked32.Height * scale / 2, locked32.Width * scale, locked32.Height * scale), Color.White);
                    }
                    else if (levelTextures[i].Width == 64)
                    {
                        Game1.game.spriteBatch.Draw(locked64, new Rectangle(levelX, levelY - locked64.Height * scale / 2, locked64.Width * scale, locked64.Height * scale), Color.White);
                    }
                }
                else if (i < builtInLevels)
                {
                    Game1.game.spriteBatch.Draw(levelTextures[i], new Rectangle(levelX, levelY - levelTextures[i].Height * scale / 2, levelTextures[i].Width * scale, levelTextures[i].Height * scale), Color.White);
                }
                else
                {
                    Game1.game.spriteBatch.Draw(Game1.game.editor.textures[i - builtInLevels], new Rectangle(levelX, levelY - Game1.game.editor.textures[i - builtInLevels].Height * scale / 2, Game1.game.editor.textures[i - builtInLevels].Width * scale, Game1.game.editor.textures[i - builtInLevels].Height * scale), Color.White);
                }

                if (i < builtInLevels)
                {
                    // Advances by the scaled width plus the same 20-pixel gap that totalWidth
                    // counted.
                    levelX += levelTextures[i].Width * scale + 20;
                }
                else
                {
                    levelX += Game1.game.editor.textures[i - builtInLevels].Width * scale + 20;
                }
            }

            // When the theme row is active, its label turns red and arrows are drawn on either
            // side.
            if (currentLevelVert == 1)
            {
                Game1.game.spriteBatch.DrawString(font, themeString, new Vector2(1920 - font.MeasureString(themeString).X / 2, 375), Color.Red);
                Game1.game.spriteBatch.Draw(selectArrow, new Vector2(2147, 375), Color.Red);
                Game1.game.spriteBatch.Draw(selectArrow, new Vector2(1670, 375), null, Color.Red, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
            }
            else
            {
                Game1.game.spriteBatch.DrawString(font, themeString, new Vector2(1920 - font.MeasureString(themeString).X / 2, 375), Color.Black);
            }

            // Maps the current theme to its cell in the 3 × 2 preview grid: columns at 250, 538
            // and 830, rows at 430 and 545, all offset 1280 into level select.
            int selectedThemeOffset = 0;
            int selectedThemeOffset2 = 0;
            if (Game1.game.theme == ArtTheme.Standard)
            {
                selectedThemeOffset = 250;
                selectedThemeOffset2 = 430;
            }
            else if (Game1.game.theme == ArtTheme.Inverted)
            {
                selectedThemeOffset = 538;
                selectedThemeOffset2 = 430;
            }
            else if (Game1.game.theme == ArtTheme.Grid)
            {
                selectedThemeOffset = 830;
                selectedThemeOffset2 = 430;
            }
            else if (Game1.game.theme == ArtTheme.Simple3D)
            {
                selectedThemeOffset = 250;
                selectedThemeOffset2 = 545;
            }
            else if (Game1.game.theme == ArtTheme.Color)
            {
                selectedThemeOffset = 538;
                selectedThemeOffset2 = 545;
            }
            else if (Game1.game.theme == ArtTheme.Rainbow)
            {
                selectedThemeOffset = 830;
                selectedThemeOffset2 = 545;
            }
            
            // Red highlight with a 4-pixel border, drawn before the frames and previews so only
            // its border shows. All sizes come from themes[0].
            Game1.game.spriteBatch.Draw(levelBack, new Rectangle(selectedThemeOffset + 1280 - 4, selectedThemeOffset2 - 4, themes[0].Width + 8, themes[0].Height + 8), Color.Red);

            // Black 2-pixel frames behind each of the six previews, in grid order.
            Game1.game.spriteBatch.Draw(levelBack, new Rectangle(1280 + 248, 428, themes[0].Width + 4, themes[0].Height + 4), Color.Black);
            Game1.game.spriteBatch.Draw(levelBack, new Rectangle(1280 + 248 + 288, 428, themes[0].Width + 4, themes[0].Height + 4), Color.Black);
            Game1.game.spriteBatch.Draw(levelBack, new Rectangle(1280 + 248 + 288 + 292, 428, themes[0].Width + 4, themes[0].Height + 4), Color.Black);
            Game1.game.spriteBatch.Draw(levelBack, new Rectangle(1280 + 248, 428 + 115, themes[0].Width + 4, themes[0].Height + 4), Color.Black);
            Game1.game.spriteBatch.Draw(levelBack, new Rectangle(1280 + 248 + 288, 428 + 115, themes[0].Width + 4, themes[0].Height + 4), Color.Black);
            Game1.game.spriteBatch.Draw(levelBack, new Rectangle(1280 + 248 + 288 + 292, 428 + 115, themes[0].Width + 4, themes[0].Height + 4), Color.Black);

            Game1.game.spriteBatch.Draw(themes[0], new Vector2(1280 + 250, 430), Color.White);
            Game1.game.spriteBatch.Draw(themes[1], new Vector2(1280 + 538, 430), Color.White);
            Game1.game.spriteBatch.Draw(themes[2], new Vector2(1280 + 830, 430), Color.White);
            Game1.game.spriteBatch.Draw(themes[3], new Vector2(1280 + 250, 430 + 115), Color.White);
            Game1.game.spriteBatch.Draw(themes[4], new Vector2(1280 + 538, 430 + 115), Color.White);
            Game1.game.spriteBatch.Draw(themes[5], new Vector2(1280 + 830, 430 + 115), Color.White);

            // Lock overlays for themes 1..5 use themeLocks[k-1]; theme 0 gets none.
            if (Game1.game.gameData.themeLocked[1])
            {
                Game1.game.spriteBatch.Draw(themeLocks[0], new Vector2(1280 + 538, 430), Color.White);
            }
            if (Game1.game.gameData.themeLocked[2])
            {
                Game1.game.spriteBatch.Draw(themeLocks[1], new Vector2(1280 + 830, 430), Color.White);
            }
            if (Game1.game.gameData.themeLocked[3])
            {
                Game1.game.spriteBatch.Draw(themeLocks[2], new Vector2(1280 + 250, 430 + 115), Color.White);
            }
            if (Game1.game.gameData.themeLocked[4])
            {
                Game1.game.spriteBatch.Draw(themeLocks[3], new Vector2(1280 + 538, 430 + 115), Color.White);
            }
            if (Game1.game.gameData.themeLocked[5])
            {
                Game1.game.spriteBatch.Draw(themeLocks[4], new Vector2(1280 + 830, 430 + 115), Color.White);
            }

            Game1.game.spriteBatch.End();
            #endregion

            // Drawn after the menu batch ends, each given camPos so they pan with the camera.
            player.Draw(camPos);
            Game1.game.bloodParticles.Draw(camPos);

            // The dialog's batch has no transform, so it stays in screen space over whichever area
            // is showing. A half-transparent white wash dims the scene behind it.
            if (checkUnlockAll)
            {
                Game1.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                Game1.game.spriteBatch.Draw(Game1.game.white, new Rectangle(0, 0, 1280, 720), Color.FromNonPremultiplied(255, 255, 255, 128));
                Game1.game.spriteBatch.Draw(Game1.game.white, new Rectangle(130, 210, 1020, 240), Color.Black);
                Game1.game.spriteBatch.DrawString(Game1.game.hudFont, "Do you want to unlock all levels and themes?", new Vector2(640 - Game1.game.hudFont.MeasureString("Do you want to unlock all levels and themes?").X * .5f, 250), Color.White);
                Game1.game.spriteBatch.DrawString(Game1.game.hudFont, "B - No, I'll do it the real way        A - Yes, I'm a wimp", new Vector2(640 - Game1.game.hudFont.MeasureString("B - No, I'll do it the real way        A - Yes, I'm a wimp").X * .5f, 350), Color.Red);
                Game1.game.spriteBatch.End();
            }
        }

        /// <summary>
        /// Advances codePos when the next expected step is pressed on either the D-pad or the stick
        /// list. A wrong button neither advances nor resets progress, but more than 3 seconds
        /// without a correct step restarts at the beginning. After ten steps it sets
        /// checkUnlockAll. Presses are not consumed, so the D-pad steps also move the menu
        /// selection.
        /// </summary>
        void checkCodes(GameTime gameTime)
        {
            // On the frame the timeout fires, no press is checked.
            if (codeTimer > 3f)
            {
                codePos = 0;
                codeTimer = 0f;
            }
            else if (justPressed(codeButtons[codePos], Game1.game.playerIndex) || justPressed(codeButtons2[codePos], Game1.game.playerIndex))
            {
                codePos++;
                if (codePos >= codeButtons2.Count)
                {
                    checkUnlockAll = true;
                    codePos = 0;
                }
                codeTimer = 0f;
            }
            codeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Same up-then-down test as buttonJustPressed, but with an explicit pad index.
        /// </summary>
        bool justPressed(Buttons b, PlayerIndex index)
        {
            if (lastState.IsButtonUp(b) && GamePad.GetState(index).IsButtonDown(b))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets highestLevel to maxLevels, one past the last built-in index. Every built-in level
        /// then passes the start check in Update, and none draws a next or locked marker. The theme
        /// flag is then applied through checkUnlocks, the same call made when level select opens.
        /// </summary>
        void unlockAll()
        {
            Game1.game.gameData.highestLevel = Game1.game.maxLevels;
            Game1.game.gameData.unlockAllThemes = true;
            Game1.game.checkUnlocks();
        }
    }
}
