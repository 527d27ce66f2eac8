/*
 * Runs an in-game tile level editor whose grid is three parallel column-major boolean layers
 * (blocks, spikes, lava), plus pixel positions for the start line, the goal and the player spawn.
 * Update reads the gamepad and keyboard each frame and does one of three things: it edits cells
 * under a clamped cursor, drives a five-item pause menu with a level-loading sub-list, or, while a
 * level is being playtested, checks for the input that returns to editing. Levels are converted to
 * LevelData and kept in a LevelCollection, which is read from and written to levels.dat through a
 * prompt-then-finish pattern on Game1's storage manager. Draw renders the grid in camera space,
 * then the control legend, the menu or a scrolling list of thumbnails built by LoadTextures.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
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

namespace HarderPlatformer
{
    public class Editor
    {
        /// <summary>
        /// Each layer is indexed [x][y]: the outer list has width columns and each column holds
        /// height cells. setSize keeps all three layers the same shape.
        /// </summary>
        public List<List<bool>> blocks = new List<List<bool>>();
        public List<List<bool>> spikes = new List<List<bool>>();
        public List<List<bool>> lava = new List<List<bool>>();
        /// <summary>
        /// Thumbnails kept parallel to levelCollection.levels, so textures[i] pictures levels[i]
        /// once LoadTextures has run.
        /// </summary>
        public List<Texture2D> textures = new List<Texture2D>();

        /// <summary>
        /// Grid size in cells, set only by setSize; every nested loop over the layers relies on
        /// these matching the list lengths.
        /// </summary>
        public int width;
        public int height;

        /// <summary>
        /// Start and goal marker positions in pixels, each the cursor cell times gridSize. They
        /// stay at zero until placed, and Draw hides a marker that is at zero.
        /// </summary>
        public Vector2 start;
        public Vector2 end;

        /// <summary>
        /// Player spawn in pixels, copied to the player when a playtest begins.
        /// </summary>
        public Vector2 startPosition;

        private Texture2D cursorTexture;
        private Texture2D gridLine;

        /// <summary>
        /// Cursor position in cells, not pixels; Update clamps it inside the border each edit
        /// frame.
        /// </summary>
        private Point cursor;

        private LevelCollection levelCollection;

        /// <summary>
        /// True while the grid has not yet been appended to the collection; saveThisLevel uses it
        /// to choose between appending and replacing the last entry.
        /// </summary>
        private bool levelUnsaved = true;
        private bool displayMenu = false;

        private SpriteFont font;

        /// <summary>
        /// Keyboard state from the end of the last Update that reached its tail, used for the
        /// press-edge tests on arrows, Q, E and Enter.
        /// </summary>
        private KeyboardState lastState;

        /// <summary>
        /// Key-repeat timers for the left stick in edit mode. A value of 0 means the next frame
        /// with the stick tilted moves the cursor at once.
        /// </summary>
        float moveHorizontal = 0;
        float moveVertical = 0;

        /// <summary>
        /// Shared selection index: a menu row (0 to 4) in the main menu, or a level index while the
        /// load list is shown.
        /// </summary>
        int currentItem = 0;

        float stickTimer = 0;

        /// <summary>
        /// The editor's own flag for showing the load list; it is separate from
        /// storageManager.loading.
        /// </summary>
        bool loading = false;

        /// <summary>
        /// Gates gamepad A and B placement so a button still held from the menu does not paint a
        /// cell.
        /// </summary>
        bool canAdd = true;

        /// <summary>
        /// Sets up a default 64 by 16 walled grid and forces the standard art theme, because Draw
        /// uses the level's block, lava, spike, goal and start textures and the player's texture.
        /// </summary>
        public Editor()
        {
            setSize(64, 16);
            cursorTexture = Game1.game.Content.Load<Texture2D>("grid_block");
            gridLine = Game1.game.Content.Load<Texture2D>("white");
            font = Game1.game.Content.Load<SpriteFont>("MenuFont");

            Game1.game.theme = ArtTheme.Standard;
            Game1.game.level.loadArt();
            Game1.game.player.loadArt();

            // Default spawn at pixel (64, 64), one cell in from the top-left corner when cells are
            // 64 pixels.
            startPosition = new Vector2(64, 64);

            // Starts empty; LoadLevels or FinishLoadLevels replaces it with the saved collection.
            levelCollection = new LevelCollection();
        }

        /// <summary>
        /// Starts reading levels.dat. With no connected device it registers FinishLoadLevels as the
        /// storage manager's callback and opens the device selector; otherwise it finishes at once
        /// with a null result.
        /// </summary>
        public void LoadLevels()
        {
            
            levelCollection = new LevelCollection();
            // Raised here and cleared at the end of FinishLoadLevels, on every path through it.
            Game1.game.storageManager.loading = true;

            if (Game1.game.storageManager.Device == null || !Game1.game.storageManager.Device.IsConnected)
            {
                Game1.game.storageManager.SpecificCallback = FinishLoadLevels;
                Game1.game.storageManager.PromptForDevice();
            }
            else
            {
                FinishLoadLevels(null);
            }
        }

        /// <summary>
        /// Runs either directly or as the device-selector callback. It resolves the device,
        /// deserializes the collection when one is available, and always ends by clearing the
        /// loading flag and rebuilding thumbnails.
        /// </summary>
        public void FinishLoadLevels(IAsyncResult result)
        {
            // Clears the selector request and the callback first, so this completion is not
            // triggered a second time.
            Game1.game.storageManager.showDeviceSelector = false;
            Game1.game.storageManager.SpecificCallback = null;

            // When called back from the selector, the device is not yet set;
            // deviceSelectorCallback takes it from the async result.
            if (Game1.game.storageManager.Device == null || !Game1.game.storageManager.Device.IsConnected)
            {
                Game1.game.storageManager.deviceSelectorCallback(result);
            }

            // Still no device (for example, the selector was cancelled): the game is asked to
            // offer a retry, and the current collection is kept.
            if (Game1.game.storageManager.Device == null || !Game1.game.storageManager.Device.IsConnected)
            {
                Game1.game.promptToRetryLoad = true;
            }
            else
            {
                // A null result means the direct path where the device was already connected.
                if (result == null || result.IsCompleted)
                {
                    bool failed = false;

                    // The container is disposed below on every path through this block, including
                    // after a failed read.
                    StorageContainer container = Game1.game.storageManager.Device.OpenContainer(Game1.game.containerName);

                    String path = Path.Combine(container.Path, "levels.dat");
                    if (File.Exists(path))
                    {
                        FileStream openStream = null;
                        try
                        {
                            openStream = File.Open(path, FileMode.Open);
                            XmlSerializer xmlSer = new XmlSerializer(typeof(LevelCollection));
                            // Any exception here, such as malformed XML or a read error, is caught
                            // below and the collection falls back to an empty one.
                            levelCollection = (LevelCollection)xmlSer.Deserialize(XmlReader.Create(openStream));
                        }
                        catch (Exception)
                        {
                            failed = true;
                        }
                        // Closes the stream after either outcome of the try.
                        if (openStream != null)
                        {
                            openStream.Close();
                        }
                    }
                    else
                    {
                        failed = true;
                    }
                    container.Dispose();

                    // A missing or unreadable file leaves the editor with an empty collection
                    // rather than a partly filled one.
                    if (failed)
                    {
                        levelCollection = new LevelCollection();
                    }
                }
            }

            Game1.game.storageManager.loading = false;
            // The thumbnail count now differs from any new level count, so LoadTextures rebuilds
            // them all.
            LoadTextures();
        }

        /// <summary>
        /// Saves the whole collection to levels.dat, prompting for a storage device first when none
        /// is connected, just as LoadLevels does.
        /// </summary>
        public void SaveLevels()
        {
            // An empty collection is written too, so deleting the last level empties the file.
            if (levelCollection == null)
            {
                return;
            }

            // Marks a save in progress; FinishSaveLevels clears it once the write attempt
            // finishes.
            Game1.game.storageManager.saving = true;

            if (Game1.game.storageManager.Device == null || !Game1.game.storageManager.Device.IsConnected)
            {
                Game1.game.storageManager.PromptForDevice();
                Game1.game.storageManager.SpecificCallback = FinishSaveLevels;
            }
            else
            {
                // Device already connected: the write happens synchronously within this call.
                FinishSaveLevels(null);
            }
        }

        /// <summary>
        /// Counterpart of FinishLoadLevels for writing. It resolves the device the same way, then
        /// writes the collection only if CheckSpace accepts its estimated size.
        /// </summary>
        public void FinishSaveLevels(IAsyncResult result)
        {
            Game1.game.storageManager.showDeviceSelector = false;
            Game1.game.storageManager.SpecificCallback = null;

            if (Game1.game.storageManager.Device == null || !Game1.game.storageManager.Device.IsConnected)
            {
                Game1.game.storageManager.deviceSelectorCallback(result);
            }

            if (Game1.game.storageManager.Device == null || !Game1.game.storageManager.Device.IsConnected)
            {
                // No device: the same retry prompt as for loading is raised, and nothing is
                // written.
                Game1.game.promptToRetryLoad = true;
            }
            else
            {
                if (result == null || result.IsCompleted)
                {
                    FileStream openStream = null;
                    StorageContainer container = null;

                    try
                    {
                        int size = levelCollection.Size();

                        // If the space check fails, nothing is written and no message is shown;
                        // the file on disk keeps its earlier contents.
                        if (Game1.game.storageManager.CheckSpace(size))
                        {
                            container = Game1.game.storageManager.Device.OpenContainer(Game1.game.containerName);
                            String path = Path.Combine(container.Path, "levels.dat");

                            // Written beside the old file and moved over it once complete, so a
                            // failure leaves the saved levels as they were.
                            String newPath = path + ".new";
                            // Clears out a temporary file left behind by an earlier failed write
                            // before creating it again.
                            if (File.Exists(newPath))
                            {
                                File.Delete(newPath);
                            }

                            openStream = File.Create(newPath);
                            XmlSerializer xmlSer = new XmlSerializer(typeof(LevelCollection));
                            xmlSer.Serialize(openStream, levelCollection);
                            openStream.Close();
                            // The third argument lets the move replace an existing levels.dat.
                            File.Move(newPath, path, true);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Matters when Serialize threw before the Close inside the try; closing a
                    // FileStream that is already closed is harmless.
                    if (openStream != null)
                    {
                        openStream.Close();
                    }
                    if (container != null)
                    {
                        container.Dispose();
                    }

                    Game1.game.storageManager.saving = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds all three layers at x by y cells, emptying every cell. Border cells get a
        /// block: with setSize(64, 16), columns 0 and 63 and rows 0 and 15 are solid.
        /// </summary>
        public void setSize(int x, int y)
        {
            width = x;
            height = y;

            blocks.Clear();
            spikes.Clear();
            lava.Clear();

            for (int i = 0; i < x; i++)
            {
                blocks.Add(new List<bool>());
                spikes.Add(new List<bool>());
                lava.Add(new List<bool>());

                for (int j = 0; j < y; j++)
                {
                    // The clamp in Update keeps the cursor off these border cells, so the wall
                    // cannot be edited from the grid.
                    if (i == 0 || i == width - 1 || j == 0 || j == height - 1)
                    {
                        blocks[i].Add(true);
                    }
                    else
                    {
                        blocks[i].Add(false);
                    }

                    spikes[i].Add(false);
                    lava[i].Add(false);

                }
            }
        }

        /// <summary>
        /// Flattens the grid into a LevelData: lists of occupied cells, plus start, goal and spawn
        /// as cell coordinates.
        /// </summary>
        public LevelData toLevelData()
        {
            LevelData level = new LevelData();

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    // Each cell is saved into at most one list, checked in the order block, spike,
                    // lava. Update's placement code already keeps the layers exclusive.
                    if (blocks[i][j])
                    {
                        level.blocks.Add(new Point(i, j));
                    }
                    else if (spikes[i][j])
                    {
                        level.spikes.Add(new Point(i, j));
                    }
                    else if (lava[i][j])
                    {
                        level.lava.Add(new Point(i, j));

                    }
                }
            }

            // Pixel positions become cells by integer division: with gridSize 64, start (320, 128)
            // becomes cell (5, 2).
            level.start = new Point((int)(start.X / Game1.game.level.gridSize), (int)(start.Y / Game1.game.level.gridSize));
            level.end = new Point((int)(end.X / Game1.game.level.gridSize), (int)(end.Y / Game1.game.level.gridSize));

            level.spawn = new Point((int)(startPosition.X / Game1.game.level.gridSize), (int)(startPosition.Y / Game1.game.level.gridSize));

            level.width = width;
            level.height = height;

            return level;
        }

        /// <summary>
        /// Runs one frame of editor input. Edit mode needs the menu closed and no playtest running;
        /// the menu branch always returns early; the tail handles leaving a playtest.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Playtesting another level may switch the theme; the editor always shows the standard
            // art and reloads it when the theme has changed.
            if (Game1.game.theme != ArtTheme.Standard)
            {
                Game1.game.theme = ArtTheme.Standard;
                Game1.game.level.loadArt();
            }

            if (!displayMenu && !Game1.game.playingEditor)
            {
                GamePadState state = GamePad.GetState(Game1.game.playerIndex);
                Vector2 leftStick = state.ThumbSticks.Left;
                // Left stick with a 0.25 dead zone. The timer drops by 4 per second and resets to
                // 1 on each step, so a held stick moves one cell at once and then one cell every
                // 0.25 seconds.
                if (Math.Abs(leftStick.X) > 0.25f)
                {
                    moveHorizontal -= (float)gameTime.ElapsedGameTime.TotalSeconds * 4;
                    // Releasing the stick resets the timer to 0, so the next tilt moves the cursor
                    // immediately.
                    if (moveHorizontal <= 0)
                    {
                        moveHorizontal = 1;
                        cursor.X += Math.Sign(leftStick.X);
                    }
                }

                else
                {
                    moveHorizontal = 0;
                }

                if (Math.Abs(leftStick.Y) > 0.25f)
                {
                    moveVertical -= (float)gameTime.ElapsedGameTime.TotalSeconds * 4;
                    if (moveVertical <= 0)
                    {
                        moveVertical = 1;
                        // Stick Y is positive when pushed up, but cell rows grow downward, so the
                        // sign is reversed.
                        cursor.Y -= Math.Sign(leftStick.Y);
                    }
                }

                else
                {
                    moveVertical = 0;
                }

                // D-pad and arrow keys move one cell per press. Left takes priority over Right and
                // Up over Down when both are pressed in the same frame.
                if (Game1.game.buttonJustPressed(Buttons.DPadLeft) || ((Keyboard.GetState().IsKeyDown(Keys.Left) && lastState.IsKeyUp(Keys.Left))))
                {
                    cursor.X--;
                }
                else if (Game1.game.buttonJustPressed(Buttons.DPadRight) || ((Keyboard.GetState().IsKeyDown(Keys.Right) && lastState.IsKeyUp(Keys.Right))))
                {
                    cursor.X++;
                }
                if (Game1.game.buttonJustPressed(Buttons.DPadUp) || ((Keyboard.GetState().IsKeyDown(Keys.Up) && lastState.IsKeyUp(Keys.Up))))
                {
                    cursor.Y--;
                }
                else if (Game1.game.buttonJustPressed(Buttons.DPadDown) || ((Keyboard.GetState().IsKeyDown(Keys.Down) && lastState.IsKeyUp(Keys.Down))))
                {
                    cursor.Y++;
                }


                // Gamepad placement is re-armed only when A and B are both up.
                if (GamePad.GetState(Game1.game.playerIndex).IsButtonUp(Buttons.A) && GamePad.GetState(Game1.game.playerIndex).IsButtonUp(Buttons.B))
                {
                    canAdd = true;
                }

                // The cursor is clamped to 1..width-2 and 1..height-2, so it never reaches the
                // border cells.
                cursor.X = Math.Min(Math.Max(cursor.X, 1), width - 2);
                cursor.Y = Math.Min(Math.Max(cursor.Y, 1), height - 2);

                // Cells are painted only when the cursor lies more than 32 pixels from the start
                // marker and from the goal marker on some axis. With 64-pixel cells this excludes
                // only the marker cells themselves.
                if (Math.Abs(cursor.X * Game1.game.level.gridSize - start.X) > 32 || Math.Abs(cursor.Y * Game1.game.level.gridSize - start.Y) > 32)
                {
                    if (Math.Abs(cursor.X * Game1.game.level.gridSize - end.X) > 32 || Math.Abs(cursor.Y * Game1.game.level.gridSize - end.Y) > 32)
                    {
                        // Keyboard A, S, D and F act every frame while held. Gamepad A and B also
                        // need canAdd, while X and Y do not check it.
                        if ((GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.A) && canAdd) || Keyboard.GetState().IsKeyDown(Keys.A))
                        {
                            blocks[cursor.X][cursor.Y] = true;
                            spikes[cursor.X][cursor.Y] = false;
                            lava[cursor.X][cursor.Y] = false;
                        }
                        else if (GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.X) || Keyboard.GetState().IsKeyDown(Keys.S))
                        {
                            blocks[cursor.X][cursor.Y] = false;
                            spikes[cursor.X][cursor.Y] = true;
                            lava[cursor.X][cursor.Y] = false;
                        }
                        else if (GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.Y) || Keyboard.GetState().IsKeyDown(Keys.D))
                        {
                            blocks[cursor.X][cursor.Y] = false;
                            spikes[cursor.X][cursor.Y] = false;
                            lava[cursor.X][cursor.Y] = true;
                        }
                        else if ((GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.B) && canAdd) || Keyboard.GetState().IsKeyDown(Keys.F))
                        {
                            blocks[cursor.X][cursor.Y] = false;
                            spikes[cursor.X][cursor.Y] = false;
                            lava[cursor.X][cursor.Y] = false;

                        }
                    }
                }

                // Placing the start, goal or spawn marker clears the cell under it. Gamepad
                // shoulder buttons act while held; keyboard Q and E act on the press edge, and
                // only when the cursor is not on the other marker.
                if (GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.LeftShoulder) || (Keyboard.GetState().IsKeyDown(Keys.Q) && lastState.IsKeyUp(Keys.Q) && (Math.Abs(cursor.X * Game1.game.level.gridSize - end.X) > 32 || Math.Abs(cursor.Y * Game1.game.level.gridSize - end.Y) > 32)))
                {
                    blocks[cursor.X][cursor.Y] = false;
                    spikes[cursor.X][cursor.Y] = false;
                    lava[cursor.X][cursor.Y] = false;
                    start = new Vector2(cursor.X * Game1.game.level.gridSize, cursor.Y * Game1.game.level.gridSize);
                }
                else if (GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.RightShoulder) || (Keyboard.GetState().IsKeyDown(Keys.E) && lastState.IsKeyUp(Keys.E) && (Math.Abs(cursor.X * Game1.game.level.gridSize - start.X) > 32 || Math.Abs(cursor.Y * Game1.game.level.gridSize - start.Y) > 32)))
                {
                    blocks[cursor.X][cursor.Y] = false;
                    spikes[cursor.X][cursor.Y] = false;
                    lava[cursor.X][cursor.Y] = false;
                    end = new Vector2(cursor.X * Game1.game.level.gridSize, cursor.Y * Game1.game.level.gridSize);
                }
                else if (GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.RightTrigger) || (Keyboard.GetState().IsKeyDown(Keys.W) && lastState.IsKeyDown(Keys.W)))
                {
                    blocks[cursor.X][cursor.Y] = false;
                    spikes[cursor.X][cursor.Y] = false;
                    lava[cursor.X][cursor.Y] = false;
                    // Spawn is stored in pixels; it reaches the player only when a playtest starts
                    // from the menu.
                    startPosition = new Vector2(cursor.X * Game1.game.level.gridSize, cursor.Y * Game1.game.level.gridSize);
                }

                // Keeps the camera offset so that the cursor cell's top-left corner sits 640
                // pixels right of and 360 pixels below the camera origin.
                Game1.game.camPos = new Vector3((cursor.X * Game1.game.level.gridSize) - 640, (cursor.Y * Game1.game.level.gridSize) - 360, 0);

                // Opens the pause menu. From the next frame on, input goes to the menu branch
                // below.
                if (GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.Start) || (Keyboard.GetState().IsKeyDown(Keys.Enter) && lastState.IsKeyUp(Keys.Enter)))
                {
                    displayMenu = true;
                }
            }
            else if (displayMenu)
            {
                // Load-list controls: B returns to the main menu rows, A loads the highlighted
                // level into the grid, and Y deletes it.
                if (loading)
                {
                    if (Game1.game.buttonJustPressed(Buttons.B))
                    {
                        loading = false;
                    }
                    if (Game1.game.buttonJustPressed(Buttons.A))
                    {
                        // Loading leaves the menu and the list open, so further levels can be
                        // tried in turn.
                        LoadLevelFromData(currentItem);
                    }
                    if (Game1.game.buttonJustPressed(Buttons.Y))
                    {
                        // The next save appends, so it cannot overwrite another saved level; the
                        // list closes when its last level goes.
                        levelCollection.levels.RemoveAt(currentItem);
                        levelUnsaved = true;
                        // After removal the list is saved to disk and the thumbnails are rebuilt,
                        // because the level count has changed.
                        loading = levelCollection.levels.Count > 0;
                        SaveLevels();
                        LoadTextures();
                    }
                }
                else
                {
                    // A runs the highlighted row: 0 playtest, 1 open load list, 2 save, 3 clear, 4
                    // back to the main menu.
                    if (Game1.game.buttonJustPressed(Buttons.A))
                    {
                        if (currentItem == 0)
                        {
                            // Builds the playable level from the editor's grid, then hands over
                            // the spawn and resets the player, so the playtest starts at the
                            // marker set with RT.
                            Game1.game.level.loadFromEditor();
                            Game1.game.player.startPosition = startPosition;

                            Game1.game.playingEditor = true;
                            Game1.game.editing = false;
                            Game1.game.player.reset();
                        }
                        else if (currentItem == 1)
                        {
                            // The menu stays open in load-list mode; the thumbnails are built here
                            // if their count is stale.
                            loading = true;
                            LoadTextures();
                        }
                        else if (currentItem == 2)
                        {
                            saveThisLevel();
                        }
                        else if (currentItem == 3)
                        {
                            clearThisLevel();
                        }
                        else if (currentItem == 4)
                        {
                            Game1.game.editing = false;
                            Game1.game.inMainMenu = true;
                            Game1.game.mainMenu.targetPos = Vector3.Zero;
                            Game1.game.mainMenu.levelSelect = false;
                            Game1.game.camPos = Vector3.Zero;
                            Game1.game.mainMenu.camPos = Vector3.Zero;
                            Game1.game.mainMenu.currentItem = 0;
                        }
                        // Every other row closes the menu; row 1 keeps it open for the level list.
                        if (currentItem != 1)
                        {
                            displayMenu = false;
                        }
                        // Resets the selection, so both the reopened menu and a new load list
                        // start at their first entry.
                        currentItem = 0;
                    }
                    else if (Game1.game.buttonJustPressed(Buttons.B))
                    {
                        displayMenu = false;
                    }
                }

                // Remembered so the skip below can tell which way the selection just moved.
                int oldCurrentItem = currentItem;
                if (Game1.game.buttonJustPressed(Buttons.DPadDown))
                    currentItem++;
                else if (Game1.game.buttonJustPressed(Buttons.DPadUp))
                    currentItem--;

                GamePadThumbSticks thumbsticks = GamePad.GetState(Game1.game.playerIndex).ThumbSticks;
                Vector2 leftStick = thumbsticks.Left;

                // Stick navigation with a 0.3 dead zone. The timer drains in proportion to the
                // tilt: at full tilt the selection steps every 0.5 seconds, and at half tilt every
                // second.
                if (Math.Abs(leftStick.Y) > 0.3f)
                {
                    stickTimer -= Math.Abs(leftStick.Y) * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (stickTimer <= 0)
                    {
                        stickTimer = 0.5f;
                        // Pushing up gives a positive Y, which moves the selection toward the top
                        // row.
                        currentItem -= Math.Sign(leftStick.Y);
                    }
                }
                else
                {
                    stickTimer = 0;
                }

                // With no saved levels, row 1 is skipped in the direction of travel: moving down
                // from 0 lands on 2, and moving up from 2 lands on 0.
                if (levelCollection.levels.Count == 0 && !loading && currentItem == 1)
                {
                    currentItem += currentItem - oldCurrentItem;
                }

                // The load list stops at both ends, while the main menu wraps around: 5 becomes 0
                // and -1 becomes 4.
                if (loading)
                {
                    if (currentItem >= levelCollection.levels.Count)
                    {
                        currentItem = levelCollection.levels.Count - 1;
                    }
                    else if (currentItem <= 0)
                    {
                        currentItem = 0;
                    }
                }
                else
                {
                    if (currentItem >= 5)
                    {
                        currentItem = 0;
                    }
                    if (currentItem < 0)
                    {
                        currentItem = 4;
                    }
                }
                // canAdd stays false while the menu is open, so the A or B press that closes the menu
                // cannot also place or clear a block. It becomes true again only once A and B are
                // released in edit mode.
                canAdd = false;
                return;
            }

            // Reached only when the menu is closed, that is, in edit mode or during a playtest.
            // Back or Escape returns to editing from a playtest.
            if (GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.Back) ||Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                Game1.game.editing = true;
                Game1.game.playingEditor = false;
            }

            // Menu frames return before this line, so lastState is not updated while the menu is
            // open.
            lastState = Keyboard.GetState();
        }

        /// <summary>
        /// Replaces the grid with a stored level: it resizes to the level's dimensions, sets each
        /// listed cell, and converts the markers back to pixels at 64 per cell.
        /// </summary>
        private void LoadLevelFromData(int id)
        {
            clearThisLevel();

            LevelData data = levelCollection.levels[id];
            // setSize also puts the border blocks back; stored levels include those border cells
            // in their blocks list, as toLevelData saves every block.
            setSize(data.width, data.height);

            for (int i = 0; i < data.blocks.Count; i++)
            {
                blocks[data.blocks[i].X][data.blocks[i].Y] = true;
            }

            for (int i = 0; i < data.lava.Count; i++)
            {
                lava[data.lava[i].X][data.lava[i].Y] = true;
            }

            for (int i = 0; i < data.spikes.Count; i++)
            {
                spikes[data.spikes[i].X][data.spikes[i].Y] = true;
            }

            // For example, a stored start of cell (5, 2) becomes pixel (320, 128).
            start = new Vector2(data.start.X, data.start.Y) * 64;
            end = new Vector2(data.end.X, data.end.Y) * 64;

            startPosition = new Vector2(data.spawn.X, data.spawn.Y) * 64;
        }

        /// <summary>
        /// Builds one thumbnail per stored level with LevelData.toTexture.
        /// </summary>
        public void LoadTextures()
        {
            // Thumbnails are rebuilt only when the count differs; saveThisLevel drops them when it
            // replaces a level in place.
            if (textures.Count != levelCollection.levels.Count)
            {
                textures.Clear();
                for (int i = 0; i < levelCollection.levels.Count; i++)
                {
                    textures.Add(levelCollection.levels[i].toTexture());
                }
            }
        }

        /// <summary>
        /// Empties every interior cell and leaves the border wall. The markers are not moved. The
        /// grid is marked unsaved, so the next save appends a new entry.
        /// </summary>
        void clearThisLevel()
        {
            levelUnsaved = true;
            // Runs from 1 to width - 2 and from 1 to height - 2, the same range the cursor is
            // clamped to.
            for (int i = 1; i < width - 1; i++)
            {
                for (int j = 1; j < height - 1; j++)
                {
                    blocks[i][j] = false;
                    lava[i][j] = false;
                    spikes[i][j] = false;
                }
            }
        }

        /// <summary>
        /// The first save of a level appends it, and later saves replace the last entry until
        /// clearThisLevel starts a new level.
        /// </summary>
        void saveThisLevel()
        {
            // An unsaved grid is appended as a new level; otherwise it overwrites the last entry,
            // which holds the level saved most recently.
            if (levelUnsaved)
            {
                LevelData level = this.toLevelData();
                levelCollection.levels.Add(level);
                levelUnsaved = false;
            }
            else
            {
                // The level count does not change here, so the thumbnails are cleared to make
                // LoadTextures rebuild them, including the one for the new content.
                levelCollection.levels[levelCollection.levels.Count - 1] = this.toLevelData();
                textures.Clear();
            }
            // Each menu save writes the whole collection to disk, not only this level.
            SaveLevels();
            LoadTextures();
        }

        /// <summary>
        /// Renders the editor in up to three passes: the world through the camera, then a
        /// screen-space legend, the menu or the load list.
        /// </summary>
        public void Draw()
        {
            // Translating by the negative camera position lines world pixels up with the
            // cursor-following camera set in Update.
            Game1.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Matrix.CreateTranslation(-new Vector3(Game1.game.camPos.X, Game1.game.camPos.Y, 0)));
            for (int i = 0; i < width; i++)
            {
                // Grid lines are 2 pixels wide and centred on each 64-pixel cell edge, which is
                // why they start at i * 64 - 1.
                Game1.game.spriteBatch.Draw(gridLine, new Rectangle(i * 64 - 1, 0, 2, height * 64), Color.LightGray);
            }

            for (int j = 0; j < height; j++)
            {
                Game1.game.spriteBatch.Draw(gridLine, new Rectangle(0, j * 64 - 1, width * 64, 2), Color.LightGray);
            }

            // Layers are drawn blocks, then lava, then spikes, so a later layer would cover an
            // earlier one on the same cell.
            for (int i = 0; i < blocks.Count; i++)
            {
                for (int j = 0; j < blocks[i].Count; j++)
                {
                    if (blocks[i][j])
                    {
                        Game1.game.spriteBatch.Draw(Game1.game.level.blockTexture, new Vector2(i * Game1.game.level.gridSize, j * Game1.game.level.gridSize), Color.White);
                    }
                }
            }

            for (int i = 0; i < lava.Count; i++)
            {
                for (int j = 0; j < lava[i].Count; j++)
                {
                    if (lava[i][j])
                    {
                        Game1.game.spriteBatch.Draw(Game1.game.level.lavaTexture, new Vector2(i * Game1.game.level.gridSize, j * Game1.game.level.gridSize), Color.White);
                    }
                }
            }

            for (int i = 0; i < spikes.Count; i++)
            {
                for (int j = 0; j < spikes[i].Count; j++)
                {
                    if (spikes[i][j])
                    {
                        Game1.game.spriteBatch.Draw(Game1.game.level.spikeTexture, new Vector2(i * Game1.game.level.gridSize, j * Game1.game.level.gridSize), Color.White);
                    }
                }
            }

            // A marker at the origin is treated as unplaced. Placed markers are never there,
            // because the cursor is at least one cell from the edge.
            if (end != Vector2.Zero)
            {
                Game1.game.spriteBatch.Draw(Game1.game.level.goal, end, Color.White);
            }
            if (start != Vector2.Zero)
            {
                Game1.game.spriteBatch.Draw(Game1.game.level.startLine, start, Color.White);
            }
            if (startPosition != Vector2.Zero)
            {
                Game1.game.spriteBatch.Draw(Game1.game.player.texture, startPosition, Color.White);
            }

            // The cursor highlight is drawn last in the world pass, so it appears over every tile
            // and marker.
            Game1.game.spriteBatch.Draw(cursorTexture, new Vector2(cursor.X * Game1.game.level.gridSize, cursor.Y * Game1.game.level.gridSize), Color.White);
            Game1.game.spriteBatch.End();

            // The legend lists the gamepad controls only, and is shown in screen space while
            // editing.
            if (!displayMenu)
            {
                Game1.game.spriteBatch.Begin();

                Game1.game.spriteBatch.Draw(gridLine, new Rectangle(890, 80, 260, 370), Color.Black);

                Game1.game.spriteBatch.DrawString(font, "A - Block", new Vector2(900, 90), Color.White);
                Game1.game.spriteBatch.DrawString(font, "X - Spike", new Vector2(900, 140), Color.White);
                Game1.game.spriteBatch.DrawString(font, "Y - Lava", new Vector2(900, 190), Color.White);
                Game1.game.spriteBatch.DrawString(font, "B - Clear", new Vector2(900, 240), Color.White);

                Game1.game.spriteBatch.DrawString(font, "LB - Start", new Vector2(900, 290), Color.White);
                Game1.game.spriteBatch.DrawString(font, "RB - Goal", new Vector2(900, 340), Color.White);
                Game1.game.spriteBatch.DrawString(font, "RT - Spawn", new Vector2(900, 390), Color.White);

                Game1.game.spriteBatch.End();
            }

            if (displayMenu)
            {
                // The load list draws up to four thumbnails at three times their size in a column
                // starting at (640, 235), then returns before the main menu rows.
                if (loading)
                {
                    int posX = 640;
                    int posY = 235;
                    int scale = 3;

                    Game1.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

                    Game1.game.spriteBatch.Draw(gridLine, new Rectangle(365, 195, 550, 310), Color.Black);

                    // Point filtering (PointClamp in Begin) keeps the scaled-up thumbnails sharp.

                    int first = currentItem - 3;
                    // Scrolls the window so the selection is its last row once it passes the
                    // third: with currentItem 5, rows 2 to 5 are shown.
                    if (first < 0)
                    {
                        first = 0;
                    }

                    // The window stops at the texture count, so fewer than four levels draw fewer
                    // rows.
                    for (int i = first; i < first + 4 && i < textures.Count; i++)
                    {
                        if (currentItem == i)
                        {
                            // The selected thumbnail gets a 2-pixel red frame and red label; the
                            // others get a 1-pixel white frame. Each frame is a filled rectangle
                            // drawn under the thumbnail.
                            Game1.game.spriteBatch.Draw(gridLine, new Rectangle(posX - 2, posY - 2, textures[i].Width * scale + 4, textures[i].Height * scale + 4), Color.Red);
                            Game1.game.spriteBatch.DrawString(font, "#" + (i + 1), new Vector2(posX - 200, posY), Color.Red);
                        }
                        else
                        {
                            Game1.game.spriteBatch.DrawString(font, "#" + (i + 1), new Vector2(posX - 200, posY), Color.White);
                            Game1.game.spriteBatch.Draw(gridLine, new Rectangle(posX - 1, posY - 1, textures[i].Width * scale + 2, textures[i].Height * scale + 2), Color.White);
                        }
                        Game1.game.spriteBatch.Draw(textures[i], new Rectangle(posX, posY, textures[i].Width * scale, textures[i].Height * scale), Color.White);
                        // Each row is placed below the previous one by its scaled height plus a
                        // 10-pixel gap.
                        posY += textures[i].Height * scale + 10;
                    }

                    // The hint is centred on (640, 485) by subtracting half its measured size.
                    Game1.game.spriteBatch.DrawString(font, "A Load    B Back    Y Delete", new Vector2(640, 485) - font.MeasureString("A Load    B Back    Y Delete") * 0.5f, Color.White);

                    Game1.game.spriteBatch.End();

                    return;
                }

                Game1.game.spriteBatch.Begin();

                Game1.game.spriteBatch.Draw(gridLine, new Rectangle(415, 195, 450, 310), Color.Black);

                int menuY = 235;

                // Menu rows are 55 pixels apart from y 235, each centred on x 640 by using half
                // the measured string as the origin; the selected row is drawn in red.
                if (currentItem == 0)
                {
                    Game1.game.spriteBatch.DrawString(font, "Playtest Level", new Vector2(640, menuY), Color.Red, 0, font.MeasureString("Playtest Level") * 0.5f, 1, SpriteEffects.None, 0);
                }
                else
                {
                    Game1.game.spriteBatch.DrawString(font, "Playtest Level", new Vector2(640, menuY), Color.White, 0, font.MeasureString("Playtest Level") * 0.5f, 1, SpriteEffects.None, 0);
                }

                // With no saved levels, Load Level is always grey, matching the skip over row 1 in
                // Update.
                if (levelCollection.levels.Count == 0)
                {
                    Game1.game.spriteBatch.DrawString(font, "Load Level", new Vector2(640, menuY + 55), Color.Gray, 0, font.MeasureString("Load Level") * 0.5f, 1, SpriteEffects.None, 0);
                }
                else if (currentItem == 1)
                {
                    Game1.game.spriteBatch.DrawString(font, "Load Level", new Vector2(640, menuY + 55), Color.Red, 0, font.MeasureString("Load Level") * 0.5f, 1, SpriteEffects.None, 0);
                }
                else
                {
                    Game1.game.spriteBatch.DrawString(font, "Load Level", new Vector2(640, menuY + 55), Color.White, 0, font.MeasureString("Load Level") * 0.5f, 1, SpriteEffects.None, 0);
                }

                if (currentItem == 2)
                {
                    Game1.game.spriteBatch.DrawString(font, "Save Level", new Vector2(640, menuY + 110), Color.Red, 0, font.MeasureString("Save Level") * 0.5f, 1, SpriteEffects.None, 0);
                }
                else
                {
                    Game1.game.spriteBatch.DrawString(font, "Save Level", new Vector2(640, menuY + 110), Color.White, 0, font.MeasureString("Save Level") * 0.5f, 1, SpriteEffects.None, 0);
                }


                if (currentItem == 3)
                {
                    Game1.game.spriteBatch.DrawString(font, "Clear Level", new Vector2(640, menuY + 165), Color.Red, 0, font.MeasureString("Clear Level") * 0.5f, 1, SpriteEffects.None, 0);
                }
                else
                {
                    Game1.game.spriteBatch.DrawString(font, "Clear Level", new Vector2(640, menuY + 165), Color.White, 0, font.MeasureString("Clear Level") * 0.5f, 1, SpriteEffects.None, 0);
                }

                if (currentItem == 4)
                {
                    Game1.game.spriteBatch.DrawString(font, "Return to Main Menu", new Vector2(640, menuY + 220), Color.Red, 0, font.MeasureString("Return to Main Menu") * 0.5f, 1, SpriteEffects.None, 0);
                }
                else
                {
                    Game1.game.spriteBatch.DrawString(font, "Return to Main Menu", new Vector2(640, menuY + 220), Color.White, 0, font.MeasureString("Return to Main Menu") * 0.5f, 1, SpriteEffects.None, 0);
                }

                Game1.game.spriteBatch.End();
            }
        }
    }
}
