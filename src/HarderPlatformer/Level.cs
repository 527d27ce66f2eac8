/*
 * Turns a level mask image (or an editor texture) into a grid of cells, collision boxes and draw
 * positions, then loads art for the current theme and renders the level. The constructor reads
 * each pixel by exact RGB value. It fills the contents array and the per-kind position and box
 * lists, and sets the player's spawn. It then calls loadArt and resets the player. loadFromEditor
 * rebuilds the same lists from the editor's boolean grids instead. loadArt must run before Draw,
 * because Draw uses the textures, models and effects it sets, and the Z flags that findFillBlocks
 * writes into the block and lava lists.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Utility = AvatarRun.Utility;
#endregion

namespace HarderPlatformer
{
    /// <summary>
    /// A uniform grid of blocks, lava and spikes with a start line and a goal.
    /// The level builds the collision boxes and draws itself in the current art theme.
    /// </summary>
    public class Level
    {
        // Physical structure of the level.
        public int width;
        /// <summary>
        /// width and height count cells, one per mask pixel; multiplied by gridSize they give the
        /// level size in pixels, which is the range used to place the background particles.
        /// </summary>
        public int height;
        /// <summary>
        /// One entry per mask pixel, indexed x + y * width; only the constructor fills it, and
        /// loadFromEditor leaves it as it was.
        /// </summary>
        GridContent[] contents;

        /// <summary>
        /// Pixel positions of the start and goal cells, also where the start line and goal art are
        /// drawn; they stay at the zero vector if the mask has no green or blue pixel.
        /// </summary>
        public Vector2 start;
        public Vector2 end;

        /// <summary>
        /// Boxes covering the start and goal cells, built by createCol like every other cell box.
        /// </summary>
        public BoundingBox startCollision;
        public BoundingBox endCollision;

        // Art
        public Texture2D blockTexture;
        /// <summary>
        /// Second textures are used only for cells whose Z flag findFillBlocks has set: blocks in
        /// the Rainbow and Color themes, lava only in Color.
        /// </summary>
        public Texture2D blockSecondTexture;
        public Texture2D lavaTexture;
        public Texture2D lavaSecondTexture;
        public Texture2D spikeTexture;
        public Texture2D startLine;
        public Texture2D goal;

        /// <summary>
        /// X and Y are the cell's top-left pixel position; Z is a flag, 0 when added and set to 1
        /// by findFillBlocks, and Draw tests it with Z &gt; 0.5.
        /// </summary>
        List<Vector3> blocks = new List<Vector3>();
        /// <summary>
        /// Spikes need no flag, so they are kept as plain 2D positions.
        /// </summary>
        public List<Vector2> spikes = new List<Vector2>();
        List<Vector3> lava = new List<Vector3>();


        /// <summary>
        /// Loaded only for the Simple3D and Color themes; each model's first mesh part is given the
        /// shared effect so Draw can set its parameters once per object.
        /// </summary>
        Model blockModel;
        Model lavaModel;
        Model spikeModel;
        Model startLineModel;
        Model goalModel;
        Model spikeBloodModel;
        Effect effect;
        Effect particleEffect;

        /// <summary>
        /// Used only in the Color theme; each particle's alpha drops by one per Draw call and it
        /// respawns when it reaches zero.
        /// </summary>
        VertexPositionColor[] bgParticles;
        Texture2D bgParticleTexture;
        public Texture2D background;

        /// <summary>
        /// Each list gets one box per cell, added in the same order as the matching position list,
        /// so index i in blockCollision is the box of blocks[i].
        /// </summary>
        public List<BoundingBox> blockCollision = new List<BoundingBox>();
        public List<BoundingBox> spikeCollision = new List<BoundingBox>();
        public List<BoundingBox> lavaCollision = new List<BoundingBox>();

        /// <summary>
        /// Draw renders each entry's texture at its position, using the same placement as the
        /// spikes so blood lies over them.
        /// </summary>
        public List<Blood> spikeBlood = new List<Blood>();

        /// <summary>
        /// Pixel length of a cell's side; every position and box in this class is a cell coordinate
        /// times this value.
        /// </summary>
        public int gridSize = 64;

        public float startTime;
        public float endTime;
        
        /// <summary>
        /// A level number at or above maxLevels selects an editor texture, e.g. with maxLevels 10,
        /// n = 12 uses editor.textures[2]; lower numbers load "Levels/level" + n from content.
        /// </summary>
        public Level(int n)
        {
            Texture2D mask;

            if (n >= Game1.game.maxLevels)
            {
                mask = Game1.game.editor.textures[n - Game1.game.maxLevels];
            }
            else
            {
                mask = Game1.game.Content.Load<Texture2D>("Levels/level" + n);
            }

            // One colour per pixel in row-major order, which is why a cell's index is x + y *
            // width.
            Color[] data = new Color[mask.Width * mask.Height];
            contents = new GridContent[mask.Width * mask.Height];

            mask.GetData(data);
            width = mask.Width;
            height = mask.Height;
            Color c;
            // The scan runs from the last column and row back to the first, so when a colour
            // appears more than once the last write wins. For example, two green pixels at (5,3)
            // and (2,7) leave start at cell (2,7), the one with the smaller x. The lists also end
            // up in descending order.
            for (int x = mask.Width - 1; x >= 0; x--)
            {
                for (int y = mask.Height - 1; y >= 0; y--)
                {
                    // reads colors in and places with pixel = 1 grid
                    int index = x + y * mask.Width;
                    c = data[index];
                    // Colours must match exactly; any other colour makes no assignment and adds
                    // nothing to any list.
                    if (c.R == 255 && c.G == 255 && c.B == 255)
                    {
                        contents[index] = GridContent.Empty;
                    }
                    else if (c.R == 128 && c.G == 128 && c.B == 128)
                    {
                        // The gray cell is the player spawn; the extra pixel puts the player just
                        // inside the cell, e.g. cell (3,2) gives (193,129).
                        Game1.game.player.position = new Vector2(x * gridSize + 1, y * gridSize + 1);
                        Game1.game.player.startPosition = new Vector2(x * gridSize + 1, y * gridSize + 1);

                        contents[index] = GridContent.Empty;
                    }
                    else if (c.R == 0 && c.G == 0 && c.B == 0)
                    {
                        contents[index] = GridContent.Block;
                        blockCollision.Add(createCol(x, y));
                        blocks.Add(new Vector3(x * gridSize, y * gridSize, 0));
                    }
                    else if (c.R == 255 && c.G == 128 && c.B == 0)
                    {
                        contents[index] = GridContent.Lava;
                        lava.Add(new Vector3(x * gridSize, y * gridSize, 0));
                        lavaCollision.Add(createCol(x, y));
                    }
                    else if (c.R == 255 && c.G == 0 && c.B == 0)
                    {
                        contents[index] = GridContent.Spike;
                        spikeCollision.Add(createCol(x, y));
                        spikes.Add(new Vector2(x * gridSize, y * gridSize));
                    }
                    else if (c.R == 0 && c.G == 255 && c.B == 0)
                    {
                        contents[index] = GridContent.Start;
                        startCollision = createCol(x, y);
                        start = new Vector2(x * gridSize, y * gridSize);
                    }
                    else if (c.R == 0 && c.G == 0 && c.B == 255)
                    {
                        contents[index] = GridContent.End;
                        endCollision = createCol(x, y);
                        end = new Vector2(x * gridSize, y * gridSize);
                    }
                }
            }

            // Runs after the scan because loadArt may call findFillBlocks, which needs the block
            // and lava lists, and the Color theme spreads particles using width and height.
            loadArt();

            Game1.game.player.reset();
        }
        
        /// <summary>
        /// Compares every pair, so the cost grows with the square of the count. An entry gets Z = 1
        /// when another entry of the same kind has the same X and a Y exactly gridSize smaller,
        /// i.e. sits in the cell directly above. For example, blocks at (64,128) and (64,64): only
        /// the one at Y 128 is flagged. Flags are only ever raised here, never cleared.
        /// </summary>
        public void findFillBlocks()
        {

            for (int i = 0; i < blocks.Count; i++)
            {
                for (int j = 0; j < blocks.Count; j++)
                {
                    if (j != i)
                    {
                        // Y values are cast to int before subtracting, so the difference is
                        // compared as a whole number of pixels.
                        if (blocks[i].X == blocks[j].X && (int)blocks[i].Y - (int)blocks[j].Y == gridSize)
                        {
                            blocks[i] = new Vector3(blocks[i].X, blocks[i].Y, 1);
                            break;
                        }
                    }
                }
            }

            for (int i = 0; i < lava.Count; i++)
            {
                for (int j = 0; j < lava.Count; j++)
                {
                    if (j != i)
                    {
                        if (lava[i].X == lava[j].X && (int)lava[i].Y - (int)lava[j].Y == gridSize)
                        {
                            lava[i] = new Vector3(lava[i].X, lava[i].Y, 1);
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Where a cell has several flags, block wins over lava and lava over spike. Start and end
        /// are copied from the editor rather than found in a grid. Art is not reloaded, and
        /// contents and the player are left unchanged.
        /// </summary>
        public void loadFromEditor()
        {
            blocks.Clear();
            lava.Clear();
            spikes.Clear();

            blockCollision.Clear();
            lavaCollision.Clear();
            spikeCollision.Clear();

            // Glow bits and blood particles from the previous layout are dropped along with the
            // level lists.
            Game1.game.glowBits.Clear();
            Game1.game.bloodParticles.positions.Clear();
            Game1.game.bloodParticles.velocities.Clear();

            for (int i = 0; i < Game1.game.editor.width; i++)
            {
                for (int j = 0; j < Game1.game.editor.height; j++)
                {
                    if (Game1.game.editor.blocks[i][j])
                    {
                        blocks.Add(new Vector3(i*gridSize, j*gridSize, 0));
                        blockCollision.Add(createCol(i, j));
                    }
                    else if (Game1.game.editor.lava[i][j])
                    {
                        lava.Add(new Vector3(i * gridSize, j * gridSize, 0));
                        lavaCollision.Add(createCol(i, j));
                    }
                    else if (Game1.game.editor.spikes[i][j])
                    {
                        spikes.Add( new Vector2(i *gridSize, j* gridSize));
                        spikeCollision.Add(createCol(i, j));

                    }
                    
                }
            }

            start = Game1.game.editor.start;
            end = Game1.game.editor.end;

            // Start and end are pixel positions; rounding them divided by gridSize gives the cell
            // for the box, e.g. X 130 gives cell 2.
            startCollision = createCol((int)Math.Round(start.X / gridSize), (int)Math.Round(start.Y / gridSize));
            endCollision = createCol((int)Math.Round(end.X / gridSize), (int)Math.Round(end.Y / gridSize));
        }

        /// <summary>
        /// Picks a content-name prefix from the theme, loads textures, and for 3D themes also loads
        /// meshes and effects. Particle lists are cleared first. A theme matching none of the five
        /// branches keeps an empty prefix, so textures load by bare names such as "block".
        /// </summary>
        public void loadArt()
        {
            Game1.game.glowBits.Clear();
            Game1.game.bloodParticles.positions.Clear();
            Game1.game.bloodParticles.velocities.Clear();

            string path = "";
            if (Game1.game.theme == ArtTheme.Grid)
            {
                path = "grid_";
            }
            else if (Game1.game.theme == ArtTheme.Inverted)
            {
                path = "inverted_";
            }
            else if (Game1.game.theme == ArtTheme.Rainbow)
            {
                path = "rainbow_";
                
                // Rainbow is a 2D theme that shows filled blocks with a second texture, so it
                // needs the Z flags from findFillBlocks.
                blockSecondTexture = Game1.game.Content.Load<Texture2D>("rainbow_block2");

                findFillBlocks();

                // Skipped when there is no player.
                if (Game1.game.player != null)
                {
                    Game1.game.player.positions.Clear();
                }
                background = Game1.game.Content.Load<Texture2D>("rainbow_background");
                
            }
            else if (Game1.game.theme == ArtTheme.Simple3D)
            {
                path = "simple3d_";

                blockModel = Game1.game.Content.Load<Model>("simple3d_blockmesh");
                lavaModel = Game1.game.Content.Load<Model>("simple3d_lavamesh");
                startLineModel = Game1.game.Content.Load<Model>("simple3d_startmesh");
                goalModel = Game1.game.Content.Load<Model>("simple3d_goalmesh");
                spikeModel = Game1.game.Content.Load<Model>("simple3d_spikemesh");
                spikeBloodModel = Game1.game.Content.Load<Model>("simple3d_spikeBloodmesh");
                effect = Game1.game.Content.Load<Effect>("SimpleEffect");

                // Only the first part of the first mesh gets the effect, and Draw likewise renders
                // only Meshes[0], so each model is treated as a single mesh.
                blockModel.Meshes[0].MeshParts[0].Effect = effect;
                lavaModel.Meshes[0].MeshParts[0].Effect = effect;
                startLineModel.Meshes[0].MeshParts[0].Effect = effect;
                goalModel.Meshes[0].MeshParts[0].Effect = effect;
                spikeModel.Meshes[0].MeshParts[0].Effect = effect;
                spikeBloodModel.Meshes[0].MeshParts[0].Effect = effect;
    
            }
            else if (Game1.game.theme == ArtTheme.Color)
            {
                path = "color_";

                // The Color theme mixes assets: block, lava and spike meshes come from color_
                // names, while start and goal meshes come from simple3d_ names.
                blockModel = Game1.game.Content.Load<Model>("color_blockmesh");
                lavaModel = Game1.game.Content.Load<Model>("color_lavamesh");

                path = "simple3d_";
                startLineModel = Game1.game.Content.Load<Model>("simple3d_startmesh");
                goalModel = Game1.game.Content.Load<Model>("simple3d_goalmesh");

                spikeModel = Game1.game.Content.Load<Model>("color_spikemesh");
                spikeBloodModel = Game1.game.Content.Load<Model>("color_spikeBloodmesh");
                effect = Game1.game.Content.Load<Effect>("UnlitEffect");

                blockModel.Meshes[0].MeshParts[0].Effect = effect;
                lavaModel.Meshes[0].MeshParts[0].Effect = effect;
                startLineModel.Meshes[0].MeshParts[0].Effect = effect;
                goalModel.Meshes[0].MeshParts[0].Effect = effect;
                spikeModel.Meshes[0].MeshParts[0].Effect = effect;
                spikeBloodModel.Meshes[0].MeshParts[0].Effect = effect;

                particleEffect = Game1.game.Content.Load<Effect>("PointSpriteEffect");

                // Thirty particles start with random alpha from 0 to 254, so they fade out and
                // respawn at different times rather than all together.
                bgParticles = new VertexPositionColor[30];
                bgParticleTexture = Game1.game.Content.Load<Texture2D>("color_particle");

                for (int j = 0; j < bgParticles.Length; j++)
                {
                    // Placed across the whole level in pixels, as the ones respawned in Draw are.
                    bgParticles[j].Position = new Vector3(Game1.game.random.Next(width * gridSize), Game1.game.random.Next(height * gridSize), 0);
                    bgParticles[j].Color = new Color((byte)255, (byte)255, (byte)255, (byte)Game1.game.random.Next(255));
                   
                }

                findFillBlocks();
            }

            // Textures are set in a second step; Color again mixes color_ textures for blocks,
            // lava and spikes with simple3d_ ones for the goal and start line.
            if (Game1.game.theme == ArtTheme.Color)
            {
                path = "color_";
                blockTexture = Game1.game.Content.Load<Texture2D>(path + "block");
                blockSecondTexture = Game1.game.Content.Load<Texture2D>("color_block2");
                lavaTexture = Game1.game.Content.Load<Texture2D>(path + "lava");
                lavaSecondTexture = Game1.game.Content.Load<Texture2D>(path + "lava2");
                spikeTexture = Game1.game.Content.Load<Texture2D>(path + "spike");

                path = "simple3d_";

                goal = Game1.game.Content.Load<Texture2D>(path + "goal");
                startLine = Game1.game.Content.Load<Texture2D>(path + "startingLine");

            }
            else
            {

                // Every other theme loads all five textures with the one prefix chosen above.
                blockTexture = Game1.game.Content.Load<Texture2D>(path + "block");
                lavaTexture = Game1.game.Content.Load<Texture2D>(path + "lava");
                spikeTexture = Game1.game.Content.Load<Texture2D>(path + "spike");

                goal = Game1.game.Content.Load<Texture2D>(path + "goal");
                startLine = Game1.game.Content.Load<Texture2D>(path + "startingLine");

            }

        }

        /// <summary>
        /// Covers one cell in X and Y and spans gridSize in depth, centred on z = 0. For example,
        /// with gridSize 64, cell (2,3) gives a box from (128,192,-32) to (192,256,32).
        /// </summary>
        private BoundingBox createCol(int x, int y)
        {
            return new BoundingBox(new Vector3(x * gridSize, y * gridSize, -gridSize * 0.5f), new Vector3((x + 1) * gridSize, (y + 1) * gridSize, gridSize * 0.5f));
        }

        /// <summary>
        /// The Color theme first draws fading background particles, except in the main menu.
        /// Simple3D and Color then draw meshes through the shared effect with the Utility camera.
        /// All other themes draw sprites shifted by camPos.
        /// </summary>
        public void Draw()
        {
            if (Game1.game.theme == ArtTheme.Color)
            {
                if (!Game1.game.inMainMenu)
                {
                    if (bgParticles != null)
                    {
                        for (int i = 0; i < bgParticles.Length; i++)
                        {
                            // Alpha falls by one per call, so a particle respawned at 255 takes
                            // 255 Draw calls to fade out before it moves to a new random spot.
                            bgParticles[i].Color.A -= 1;
                            if (bgParticles[i].Color.A <= 0)
                            {
                                bgParticles[i].Position = new Vector3(Game1.game.random.Next(width * gridSize), Game1.game.random.Next(height * gridSize), 0);
                                bgParticles[i].Color = new Color(255, 255, 255, 255);
                            }
                        }

                        

                        Game1.game.GraphicsDevice.Textures[0] = bgParticleTexture;
                        // Additive blending is used for the particles; the later line puts back
                        // alpha blending for everything drawn after them.
                        Game1.game.GraphicsDevice.BlendState = BlendState.Additive;

                        particleEffect.Parameters["View"].SetValue(Utility.Camera.View);
                        particleEffect.Parameters["Projection"].SetValue(Utility.Camera.Projection);

                        particleEffect.CurrentTechnique.Passes[0].Apply();
                        // The count of bgParticles.Length * 2 triangles means two triangles per
                        // particle quad, e.g. 30 particles draw 60 triangles.
                        Game1.game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, BloodParticles.PointsToQuads(bgParticles, 500), 0, bgParticles.Length * 2);
                        Game1.game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                    }
                }
            }

            // Depth testing and alpha blending are set here, so the 3D path does not depend on the
            // states left by earlier drawing.
            if (Game1.game.theme == ArtTheme.Simple3D || Game1.game.theme == ArtTheme.Color)
            {
                Game1.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                Game1.game.GraphicsDevice.BlendState = BlendState.AlphaBlend;


                effect.Parameters["camPos"].SetValue(Utility.Camera.Position);
                effect.Parameters["View"].SetValue(Utility.Camera.View);
                effect.Parameters["Projection"].SetValue(Utility.Camera.Projection);


                // Ambient 0.3 is the base level; in Simple3D, lava is drawn at 1.0 and the value
                // is then put back to 0.3 for spikes, start, goal and blood.
                effect.Parameters["ambient"].SetValue(0.3f);
                Game1.game.GraphicsDevice.Textures[0] = blockTexture;

                if (Game1.game.theme == ArtTheme.Color)
                {
                    for (int i = 0; i < blocks.Count; i++)
                    {
                        // Meshes are placed at z = -2 * gridSize, e.g. -128, behind the plane the
                        // collision boxes span.
                        effect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(blocks[i].X, blocks[i].Y, -gridSize * 2)));

                        // Flagged blocks, those with a block directly above, use the second
                        // texture.
                        if (blocks[i].Z > 0.5)
                        {
                            Game1.game.GraphicsDevice.Textures[0] = blockSecondTexture;
                        }
                        else
                        {
                            Game1.game.GraphicsDevice.Textures[0] = blockTexture;
                        }

                        blockModel.Meshes[0].Draw();
                    }

                    for (int i = 0; i < lava.Count; i++)
                    {
                        if (lava[i].Z > 0.5)
                        {
                            Game1.game.GraphicsDevice.Textures[0] = lavaSecondTexture;
                        }
                        else
                        {
                            Game1.game.GraphicsDevice.Textures[0] = lavaTexture;
                        }

                        effect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(lava[i].X, lava[i].Y, -gridSize * 2)));
                        lavaModel.Meshes[0].Draw();
                    }
                }
                else
                {

                    for (int i = 0; i < blocks.Count; i++)
                    {
                        effect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(blocks[i].X, blocks[i].Y, -gridSize * 2)));
                        blockModel.Meshes[0].Draw();
                    }
                    // Lava is drawn at full ambient in Simple3D.
                    effect.Parameters["ambient"].SetValue(1.0f);
                    Game1.game.GraphicsDevice.Textures[0] = lavaTexture;

                    for (int i = 0; i < lava.Count; i++)
                    {
                        effect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(lava[i].X, lava[i].Y, -gridSize * 2)));
                        lavaModel.Meshes[0].Draw();
                    }
                    effect.Parameters["ambient"].SetValue(0.3f);

                }
                Game1.game.GraphicsDevice.Textures[0] = spikeTexture;
                for (int i = 0; i < spikes.Count; i++)
                {
                    // Spikes are rotated about X by 1.57 radians, about a quarter turn, then
                    // placed with fixed offsets from the cell's corner.
                    effect.Parameters["World"].SetValue(Matrix.CreateRotationX(1.57f)*Matrix.CreateTranslation(new Vector3(spikes[i].X - 2, spikes[i].Y + 32, -34 - gridSize)));
                    
                    spikeModel.Meshes[0].Draw();
                }

                Game1.game.GraphicsDevice.Textures[0] = startLine;
                effect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(start.X, start.Y, -gridSize * 2)));
                startLineModel.Meshes[0].Draw();
                
                Game1.game.GraphicsDevice.Textures[0] = goal;
                effect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(end.X, end.Y, -gridSize * 2)));
                goalModel.Meshes[0].Draw();

                for (int i = 0; i < spikeBlood.Count; i++)
                {
                    // Blood uses the same rotation and offsets as the spikes, so each piece lines
                    // up with a spike mesh placed at the same position.
                    effect.Parameters["World"].SetValue(Matrix.CreateRotationX(1.57f) * Matrix.CreateTranslation(new Vector3(spikeBlood[i].position.X - 2, spikeBlood[i].position.Y + 32, -34 - gridSize)));
                    Game1.game.GraphicsDevice.Textures[0] = spikeBlood[i].texture;
                    spikeBloodModel.Meshes[0].Draw();
                }

            }
            
            else
            {
                // The translation by -camPos turns the level's pixel positions into screen
                // positions.
                Game1.game.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, null, Matrix.CreateTranslation(-
                        new Vector3(Game1.game.camPos.X, Game1.game.camPos.Y, 0.0f)));


                for (int i = 0; i < blocks.Count; i++)
                {
                    // Only the Rainbow theme uses the fill flag in 2D; lava always uses its single
                    // texture here.
                    if (Game1.game.theme == ArtTheme.Rainbow)
                    {
                        if (blocks[i].Z > 0.5)
                        {
                            Game1.game.spriteBatch.Draw(blockSecondTexture, new Vector2(blocks[i].X, blocks[i].Y), Color.White);
                        }
                        else
                        {
                            Game1.game.spriteBatch.Draw(blockTexture, new Vector2(blocks[i].X, blocks[i].Y), Color.White);
                        }
                    }
                    else
                    {
                        Game1.game.spriteBatch.Draw(blockTexture, new Vector2(blocks[i].X, blocks[i].Y), Color.White);
                    }
                }
                

                for (int i = 0; i < lava.Count; i++)
                {
                    Game1.game.spriteBatch.Draw(lavaTexture, new Vector2(lava[i].X, lava[i].Y), Color.White);
                }

                for (int i = 0; i < spikes.Count; i++)
                {
                    Game1.game.spriteBatch.Draw(spikeTexture, spikes[i], Color.White);
                }

                // Goal and start line are drawn last in the first batch, at the pixel positions
                // set when the level was loaded.
                Game1.game.spriteBatch.Draw(goal, end, Color.White);
                Game1.game.spriteBatch.Draw(startLine, start, Color.White);
                Game1.game.spriteBatch.End();

                // A separate batch, begun after the first one ends, draws blood on top of the
                // spikes, whatever order the first batch's sorting chose.
                Game1.game.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, null, Matrix.CreateTranslation(-
                        new Vector3(Game1.game.camPos.X, Game1.game.camPos.Y, 0.0f)));

                for (int i = 0; i < spikeBlood.Count; i++)
                {
                    Game1.game.spriteBatch.Draw(spikeBlood[i].texture, spikeBlood[i].position, Color.White);
                }

                Game1.game.spriteBatch.End();
            }

            
        }
    }
}
