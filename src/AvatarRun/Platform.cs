/*
 * Builds and draws one floating platform of the runner's course. It is either a fixed three-piece
 * ground strip with random decorations and an occasional arch, or a collapsing plank that each of
 * four players can sink separately. The first constructor call loads every mesh and the shared
 * effect into static fields, and clearStatics drops them so the next constructor reloads them. The
 * constructor places models by scaling, translating and then applying a quarter turn about X, so a
 * translation's Z becomes world height; it also derives one collision box. Collapse starts a
 * player's sinking state, Update advances it, and getHeight, getCollision and Draw read that
 * player's state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AvatarRun
{
    /// <summary>
    /// Each instance holds its own placement matrices and collision box; all meshes and effects are
    /// static and shared by every platform.
    /// </summary>
    public class Platform
    {
        /// <summary>
        /// Reused in two roles: first the model anchor raised on Z, then overwritten with the
        /// collision anchor raised on Y and pulled back on Z.
        /// </summary>
        private Vector3 position;
        /// <summary>
        /// Only entries 36 to 43 are written, in the arch branch of the constructor, as four pairs
        /// of segment end points outlining the arch box's face at its minimum X.
        /// </summary>
        private VertexPositionColor[] verts = new VertexPositionColor[44];
        //will have a right, middle, and left segment to fill it
        public BoundingBox collision;

        //rendering stuff
        private VertexDeclaration vertDec;
        private VertexBuffer buffer;
        private int shapeTriangles;
        private static Effect effect;
        private static Effect depthEffect;
        private static BasicEffect debugEffect = null;
        /// <summary>
        /// Five beach decorations, indexed 0 to 4 by decoIdx; mountainDecoModels holds the five
        /// winter counterparts at the same indices.
        /// </summary>
        private static List<MeshTexture> decoModels = new List<MeshTexture>();
        private static List<MeshTexture> mountainDecoModels = new List<MeshTexture>();
        private static MeshTexture leftEndBeach;
        private static MeshTexture middleBeach;
        private static MeshTexture rightEndBeach;
        private static MeshTexture arch;
        private static MeshTexture snowArch;
        private static MeshTexture leftEndMountain;
        private static MeshTexture middleMountain;
        private static MeshTexture rightEndMountain;
        /// <summary>
        /// Shared by all platforms; clearStatics replaces it with a fresh generator.
        /// </summary>
        private static Random rand = new Random();
        /// <summary>
        /// decoIdx and decoWorld are parallel lists: entry i pairs a model index with its placement
        /// matrix.
        /// </summary>
        private List<int> decoIdx = new List<int>();
        private List<Matrix> decoWorld = new List<Matrix>();
        private float decoStartPos;
        private Matrix leftWorld;
        private Matrix midWorld;
        private Matrix rightWorld;

        /// <summary>
        /// Set only on non-collapsing platforms that are not the first in the course; archCol is
        /// the box around the arch posts and is filled in the same branch.
        /// </summary>
        public bool hasArch = false;
        public BoundingBox archCol;
        private Matrix archWorld;

        //dynamic stuff
        public float height;

        public bool collapsable;
        /// <summary>
        /// One separate CollapseState per player slot 0 to 3, filled only for collapsing platforms,
        /// so one player's collapse does not sink the plank for the others.
        /// </summary>
        public Dictionary<PlayerIndex, CollapseState> collapseState = new Dictionary<PlayerIndex, CollapseState>();
        private static MeshTexture woodPlat;
        private static MeshTexture ropeBridge;
        private Matrix woodPlatWorld;

        /// <summary>
        /// Drops the cached effects, models and generator so the next constructor call takes the
        /// loading branch again, since that branch is keyed on debugEffect being null.
        /// </summary>
        public static void clearStatics()
        {
            debugEffect = null;
            effect = null;
            depthEffect = null;
            rand = new Random();

            decoModels.Clear();
            mountainDecoModels.Clear();

            leftEndBeach = null;
            middleBeach = null;
            rightEndBeach = null;
            arch = null;
            snowArch = null;

            leftEndMountain = null;
            middleMountain = null;
            rightEndMountain = null;
        }

        /// <summary>
        /// pos is the platform's right anchor, length sets how far it extends to the left, and
        /// collapse selects the plank form. The game's platform count is read here, so the first
        /// platform is built while that list is still empty.
        /// </summary>
        public Platform(Vector3 pos, float length, GraphicsDevice graphics, bool collapse = false)
        {
            // Lazy static load on the first platform built: every later platform reuses the same
            // meshes, and each mesh part is switched to the one shared effect.
            if (debugEffect == null)
            {
                effect = AvatarDash.game.Content.Load<Effect>("AvatarDash/RimEffect");
                depthEffect = AvatarDash.game.Content.Load<Effect>("AvatarDash/Depth");

                debugEffect = new BasicEffect(AvatarDash.game.mainGame.GraphicsDevice);
                debugEffect.World = Matrix.Identity;

                for (int i = 1; i < 6; i++)
                {
                    Model model = AvatarDash.game.Content.Load<Model>("AvatarDash/deco" + i);
                    MeshTexture mt = new MeshTexture();
                    mt.mesh = model.Meshes[0];
                    // The texture is read from the imported BasicEffect before the next line swaps
                    // in the shared effect, after which the cast to BasicEffect would no longer
                    // find it; Draw binds this texture to the device itself.
                    mt.texture = (model.Meshes[0].Effects[0] as BasicEffect).Texture;
                    mt.mesh.MeshParts[0].Effect = effect;
                    decoModels.Add(mt);
                }

                for (int i = 1; i < 6; i++)
                {
                    Model model = AvatarDash.game.Content.Load<Model>("AvatarDash/winterDeco" + i);
                    MeshTexture mt = new MeshTexture();
                    mt.mesh = model.Meshes[0];
                    mt.texture = (model.Meshes[0].Effects[0] as BasicEffect).Texture;
                    mt.mesh.MeshParts[0].Effect = effect;
                    mountainDecoModels.Add(mt);
                }

                leftEndBeach = new MeshTexture();
                rightEndBeach = new MeshTexture();
                middleBeach = new MeshTexture();

                leftEndMountain = new MeshTexture();
                rightEndMountain = new MeshTexture();
                middleMountain = new MeshTexture();

                var model1 = AvatarDash.game.Content.Load<Model>("AvatarDash/sandLeftEnd");
                leftEndBeach.mesh = model1.Meshes[0];
                leftEndBeach.texture = (model1.Meshes[0].Effects[0] as BasicEffect).Texture;

                model1 = AvatarDash.game.Content.Load<Model>("AvatarDash/sandRightEnd");
                rightEndBeach.mesh = model1.Meshes[0];
                rightEndBeach.texture = (model1.Meshes[0].Effects[0] as BasicEffect).Texture;

                model1 = AvatarDash.game.Content.Load<Model>("AvatarDash/sandMiddle");
                middleBeach.mesh = model1.Meshes[0];
                middleBeach.texture = (model1.Meshes[0].Effects[0] as BasicEffect).Texture;

                model1 = AvatarDash.game.Content.Load<Model>("AvatarDash/mountainLeftEdge");
                leftEndMountain.mesh = model1.Meshes[0];
                leftEndMountain.texture = (model1.Meshes[0].Effects[0] as BasicEffect).Texture;
                
                model1 = AvatarDash.game.Content.Load<Model>("AvatarDash/mountainRightEdge");
                rightEndMountain.mesh = model1.Meshes[0];
                rightEndMountain.texture = (model1.Meshes[0].Effects[0] as BasicEffect).Texture;

                model1 = AvatarDash.game.Content.Load<Model>("AvatarDash/mountainCenter");
                middleMountain.mesh = model1.Meshes[0];
                middleMountain.texture = (model1.Meshes[0].Effects[0] as BasicEffect).Texture;
                
                
                // The six ground pieces get the shared effect only after their textures have been
                // read above.
                leftEndBeach.mesh.MeshParts[0].Effect = effect;
                rightEndBeach.mesh.MeshParts[0].Effect = effect;
                middleBeach.mesh.MeshParts[0].Effect = effect;

                leftEndMountain.mesh.MeshParts[0].Effect = effect;
                rightEndMountain.mesh.MeshParts[0].Effect = effect;
                middleMountain.mesh.MeshParts[0].Effect = effect;

                model1 = AvatarDash.game.Content.Load<Model>("AvatarDash/arch");
                arch = new MeshTexture();
                arch.mesh = model1.Meshes[0];
                arch.texture = (model1.Meshes[0].Effects[0] as BasicEffect).Texture;
                arch.mesh.MeshParts[0].Effect = effect;

                Model snowArchModel = AvatarDash.game.Content.Load<Model>("AvatarDash/snowArch");
                snowArch = new MeshTexture();
                snowArch.mesh = snowArchModel.Meshes[0];
                snowArch.texture = (snowArchModel.Meshes[0].Effects[0] as BasicEffect).Texture;
                snowArch.mesh.MeshParts[0].Effect = effect;

                Model woodPlatModel = AvatarDash.game.Content.Load<Model>("AvatarDash/woodPlat");
                woodPlat = new MeshTexture();
                woodPlat.mesh = woodPlatModel.Meshes[0];
                woodPlat.texture = (woodPlatModel.Meshes[0].Effects[0] as BasicEffect).Texture;
                woodPlat.mesh.MeshParts[0].Effect = effect;
                
                Model ropeBridgeModel = AvatarDash.game.Content.Load<Model>("AvatarDash/ropeBridge");
                ropeBridge = new MeshTexture();
                ropeBridge.mesh = ropeBridgeModel.Meshes[0];
                ropeBridge.texture = (ropeBridgeModel.Meshes[0].Effects[0] as BasicEffect).Texture;
                ropeBridge.mesh.MeshParts[0].Effect = effect;
            }

            // Collapsing plank: the height is fixed at 5, and the start state is moved 0.25 left
            // and raised by the height on Z.
            if (collapse)
            {
                position = pos;
                collapsable = true;
                height = 5;

                CollapseState state = new CollapseState();
                state.collapsing = false;
                state.collapseHeight = height;

                Vector3 statePos = position;
                statePos.Z += height;
                statePos.X -= 0.25f;
                state.position = statePos;
                // Scale, then translate, then rotate about -90 degrees about X: a pre-rotation
                // point (x, y, z) ends at about (x, z, -y), so statePos.Z becomes the world height
                // the plank is drawn at.
                state.collapseWorld = Matrix.CreateScale(new Vector3(2, 2, 2)) * Matrix.CreateTranslation(statePos) * Matrix.CreateRotationX(-1.57f);
                for (int i = 0; i < 4; i++)
                {
                    // Each player gets a new object copied from the template rather than the
                    // template itself, so sinking one player's plank leaves the other three
                    // untouched.
                    collapseState.Add((PlayerIndex)i, new CollapseState { collapseHeight = state.collapseHeight, position = state.position, collapseWorld = state.collapseWorld });
                }
                // Kept as the fallback world matrix that Draw uses when a player has no state.
                woodPlatWorld = state.collapseWorld;
            }
            else
            {
                //non-collapsing platform
                if (AvatarDash.game.platforms.Count == 0)
                {
                    // The first platform of the course is always at height 3 and, below, never
                    // gets an arch.
                    height = 3;
                }
                else
                {
                    // rand.Next(4) yields 0 to 3, so heights run from 2 to 5; a roll of 1 gives 4
                    // + 1 - 2 = 3.
                    height = 4 + rand.Next(4) - 2;
                }

                position = pos;
                position.Z += height;
                float len = length;

                Vector3 tmp = position;
                // The left end cap sits len + 0.75 left of the anchor and the right cap sits at
                // the anchor. The middle piece starts 0.75 left of the anchor and is stretched
                // along X.
                tmp.X -= (len + 0.75f);

                leftWorld = Matrix.CreateScale(new Vector3(3, 3, 3)) *
                    Matrix.CreateTranslation(tmp) * Matrix.CreateRotationX(-1.57f);

                tmp = position;
                rightWorld = Matrix.CreateScale(new Vector3(3, 3, 3)) *
                    Matrix.CreateTranslation(tmp) * Matrix.CreateRotationX(-1.57f);

                tmp = position;
                tmp.X -= 0.75f;
                // The beach middle mesh is scaled by the full length and the mountain one by a
                // fifth of it; with len 10 that is 10 and 2.
                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    midWorld = Matrix.CreateScale(new Vector3(len, 3, 3)) *
                        Matrix.CreateTranslation(tmp) * Matrix.CreateRotationX(-1.57f);
                }
                else
                {
                    midWorld = Matrix.CreateScale(new Vector3(len * 0.2f, 3, 3)) *
                        Matrix.CreateTranslation(tmp) * Matrix.CreateRotationX(-1.57f);
                }


                float modSize = 3;
                // One decoration per full 3 units of length: len 10 gives floor(10 / 3) = 3,
                // centred 1.5, 4.5 and 7.5 left of the anchor.
                int nDecorations = (int)Math.Floor(len / modSize);
                bool foundGrass = false;

                for (int i = 0; i < nDecorations; i++)
                {
                    tmp = position;
                    tmp.X -= ((float)i * modSize + 0.5f * modSize);

                    tmp.Y += modSize / 2.0f;
                    // An index from 0 to 3 into the five decoration models.
                    int idx = rand.Next(0, 4);
                    if (idx > 4)
                    {
                        if (foundGrass)
                        {
                            idx = rand.Next(0, 3);
                        }
                        foundGrass = true;
                    }

                    // A roll equal to the previous decoration's index is moved up by one, so two
                    // neighbours never repeat; a repeated 3 becomes 4, the fifth model.
                    if (decoIdx.Count > 0 && idx == decoIdx[decoIdx.Count - 1])
                    {
                        idx += 1;
                        if (idx > 6)
                        {
                            idx = 1;
                        }
                    }

                    decoIdx.Add(idx);
                    Matrix deco = Matrix.CreateScale(modSize) * Matrix.CreateTranslation(tmp) * Matrix.CreateRotationX(-1.57f);
                    // M43 is the world Z translation of the finished matrix; zeroing it puts every
                    // decoration at world Z 0.
                    deco.M43 = 0;
                    decoWorld.Add(deco);
                }

                // rand.Next(1000) gives 0 to 999, and only the 100 values ending in 1 pass, so a
                // later platform gets an arch with probability one in ten.
                if (AvatarDash.game.platforms.Count != 0 && rand.Next(1000) % 10 == 1)
                {
                    hasArch = true;
                    tmp = position;
                    tmp.X -= 2;
                    tmp.Y -= 2;      // Solves depth issue
                    archWorld = Matrix.CreateScale(3) * Matrix.CreateTranslation(tmp) * Matrix.CreateRotationX(-1.57f);

                    tmp = position;
                    tmp.Y += height;
                    tmp.Z -= 3;

                    //vertical posts
                    Vector3 mn = new Vector3(-0.7f, 3.2f, -4.8f) + tmp;
                    // Box around the arch posts, offset from the anchor after it is raised by the
                    // height on Y and moved 3 back on Z; these corners are not passed through the
                    // model rotation.
                    Vector3 mx = new Vector3(0.1f, 4.0f, 2.6f) + tmp;
                    archCol = new BoundingBox(mn, mx);

                    verts[36] = new VertexPositionColor(new Vector3(mn.X, mn.Y, mn.Z), Color.White);
                    verts[37] = new VertexPositionColor(new Vector3(mn.X, mn.Y, mx.Z), Color.White);
                    verts[38] = new VertexPositionColor(new Vector3(mn.X, mn.Y, mx.Z), Color.White);
                    verts[39] = new VertexPositionColor(new Vector3(mn.X, mx.Y, mx.Z), Color.White);
                    verts[40] = new VertexPositionColor(new Vector3(mn.X, mx.Y, mx.Z), Color.White);
                    verts[41] = new VertexPositionColor(new Vector3(mn.X, mx.Y, mn.Z), Color.White);
                    verts[42] = new VertexPositionColor(new Vector3(mn.X, mx.Y, mn.Z), Color.White);
                    verts[43] = new VertexPositionColor(new Vector3(mn.X, mn.Y, mn.Z), Color.White);
                }
            }

            // From here both kinds share one collision box: the anchor is raised by the height on
            // Y, with no rotation applied, and pulled 4 back on Z.
            pos.Y += height;
            position = pos;
            Vector3 posAdj = new Vector3(length + .5f, height, 4);
            position.Z -= posAdj.Z;

            // The eight corners scale posAdj by fixed factors; only lbr and bbl, which are
            // opposite corners, feed the box below.
            VertexPositionColor tr = new VertexPositionColor(new Vector3(position.X + (-1.0f) * posAdj.X, position.Y + 0.0f * posAdj.Y, position.Z + -4.0f * posAdj.Z), Color.White);
            VertexPositionColor tl = new VertexPositionColor(new Vector3(position.X + 0.00f * posAdj.X, position.Y + 0.0f * posAdj.Y, position.Z + -4.0f * posAdj.Z), Color.White);
            VertexPositionColor lbr = new VertexPositionColor(new Vector3(position.X + (-1.0f) * posAdj.X, position.Y + (-15.0f) * posAdj.Y, position.Z + -4.0f * posAdj.Z), Color.Gray);
            VertexPositionColor lbl = new VertexPositionColor(new Vector3(position.X + 0.00f * posAdj.X, position.Y + (-15.0f) * posAdj.Y, position.Z + -4.0f * posAdj.Z), Color.Gray);
            VertexPositionColor bbr = new VertexPositionColor(new Vector3(position.X + (-1.0f) * posAdj.X, position.Y + 0.0f * posAdj.Y, position.Z + 4.0f * posAdj.Z), Color.White);
            VertexPositionColor bbl = new VertexPositionColor(new Vector3(position.X + 0.00f * posAdj.X, position.Y + 0.0f * posAdj.Y, position.Z + 4.0f * posAdj.Z), Color.White);
            VertexPositionColor lfr = new VertexPositionColor(new Vector3(position.X + (-1.0f) * posAdj.X, position.Y + (-15.0f) * posAdj.Y, position.Z + 4.0f * posAdj.Z), Color.White);
            VertexPositionColor lfl = new VertexPositionColor(new Vector3(position.X + 0.00f * posAdj.X, position.Y + (-15.0f) * posAdj.Y, position.Z + 4.0f * posAdj.Z), Color.White);

            // Worked example: pos (100, 0, 0), length 10 and height 4 give posAdj (10.5, 4, 4) and
            // position (100, 4, -4). The minimum is then (89.5, 4 - 60 = -56, -4 - 16 = -20) and
            // the maximum is (100, 4, 12).
            Vector3 mn2 = lbr.Position;
            Vector3 mx2 = bbl.Position;

            //shift slightly to account for width of model
            if (collapsable)
            {
                // Collapsing planks widen only on the left, by 0.5. Fixed platforms widen 2 to the
                // left and 0.25 to the right, so the example box spans X 87.5 to 100.25.
                mn2.X -= 0.5f;
            }
            else
            {
                mn2.X -= 2; //Shift left
                mx2.X += 0.25f; //Shift right
            }
            collision = new BoundingBox(mn2, mx2);

            if (collapsable)
            {
                for (int id = 0; id < 4; id++)
                {
                    // BoundingBox is a struct, so each player's state gets its own copy, which
                    // Update can lower without touching the shared box.
                    collapseState[(PlayerIndex)id].collision = collision;
                }
            }
        }

        /// <summary>
        /// On a collapsing platform this returns the player's state Z, which starts at the anchor's
        /// Z plus 5 and falls while collapsing; otherwise it returns the fixed height field.
        /// </summary>
        public float getHeight(PlayerIndex id)
        {
            if (collapsable && collapseState.ContainsKey(id))
            {
                return collapseState[id].position.Z;
            }
            else
            {
                return height;
            }
        }

        /// <summary>
        /// Collapsing platforms answer with the player's own box, whose top Update lowers; fixed
        /// platforms return the one shared box.
        /// </summary>
        public BoundingBox getCollision(PlayerIndex id)
        {
            if (collapsable && collapseState.ContainsKey(id))
            {
                return collapseState[id].collision;
            }
            else
            {
                return collision;
            }
        }

        /// <summary>
        /// Only collapsing platforms have states, so this loop does nothing for fixed ones; states
        /// that have not started collapsing are left as built.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            //update any collapseStates of this platform
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex id = (PlayerIndex)i;
                if (collapseState.ContainsKey(id))
                {
                    CollapseState s = collapseState[id];
                    if (s.collapsing)
                    {
                        // Sinks 0.5 units per second of game time; after 2 seconds a plank
                        // starting at Z 5 sits at 4.
                        s.position.Z -= 0.5f * (float)gameTime.ElapsedGameTime.TotalSeconds;

                        // Shake on pre-rotation Y, which the quarter turn maps to world depth:
                        // amplitude 0.15, with a frequency that varies over time and along X.
                        s.position.Y = 0.15f * (float)Math.Sin(
                            (float)gameTime.TotalGameTime.TotalSeconds * 25f * Math.Cos(s.position.X + (float)gameTime.TotalGameTime.TotalSeconds * 20f));

                        s.collapseWorld = Matrix.CreateScale(new Vector3(2, 2, 2)) * Matrix.CreateTranslation(s.position) * Matrix.CreateRotationX(-1.57f);

                        //update collision
                        Vector3 v = s.collision.Max;
                        // The box top follows the state's Z, the same value the world matrix turns
                        // into height, so the collision sinks with the drawn plank.
                        v.Y = s.position.Z;
                        s.collision.Max = v;
                    }
                }
            }
        }

        /// <summary>
        /// Only valid on a collapsing platform: a fixed one has no entry, and the dictionary
        /// indexer throws KeyNotFoundException. The crumble cue plays on every call, even if the
        /// state is already collapsing.
        /// </summary>
        public void Collapse(PlayerIndex id)
        {
            collapseState[id].collapsing = true;
            AvatarDash.game.soundBank.PlayCue("crumble");
        }

        public void Draw(Camera camera, PlayerIndex id)
        {
            //basic frustum culling
            if (camera.Frustum.Contains(collision) == ContainmentType.Disjoint)
            {
                return;
            }

            // The depth state is reset to default before any mesh is drawn, so whatever state was
            // set before this draw does not carry over.
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            if (collapsable)
            {
                // The shared effect takes camera, light and theme tints on every draw; theme 0
                // selects the water tint, and other themes select the fog tint.
                effect.Parameters["Projection"].SetValue(camera.Projection);
                effect.Parameters["View"].SetValue(camera.View);
                effect.Parameters["EyePos"].SetValue(camera.Position);
                effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));

                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    effect.Parameters["WaterTint"].SetValue(1.0f);
                    effect.Parameters["FogTint"].SetValue(0.0f);
                }
                else
                {
                    effect.Parameters["WaterTint"].SetValue(0.0f);
                    effect.Parameters["FogTint"].SetValue(1.0f);
                }

                // A state that has not started collapsing still holds the start matrix.
                bool hasState = false;
                if (collapseState.ContainsKey(id))
                {
                    hasState = true;
                    effect.Parameters["World"].SetValue(collapseState[id].collapseWorld);
                }

                if (!hasState)
                {
                    effect.Parameters["World"].SetValue(woodPlatWorld);
                }

                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = woodPlat.texture;
                    // The pass is applied after the parameter and texture changes before each mesh
                    // draw (mesh.Draw applies it again itself).
                    effect.CurrentTechnique.Passes[0].Apply();
                    woodPlat.mesh.Draw();
                }
                else
                {
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = ropeBridge.texture;
                    effect.CurrentTechnique.Passes[0].Apply();
                    ropeBridge.mesh.Draw();
                }
            }
            else
            {
                // The beach parts are pointed back at the shared effect on each draw before the
                // pieces are drawn.
                leftEndBeach.mesh.MeshParts[0].Effect = effect;
                rightEndBeach.mesh.MeshParts[0].Effect = effect;
                middleBeach.mesh.MeshParts[0].Effect = effect;
                
                effect.Parameters["Projection"].SetValue(camera.Projection);
                effect.Parameters["View"].SetValue(camera.View);
                effect.Parameters["EyePos"].SetValue(camera.Position);
                effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));

                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    effect.Parameters["WaterTint"].SetValue(1.0f);
                    effect.Parameters["FogTint"].SetValue(0.0f);
                }
                else
                {
                    effect.Parameters["WaterTint"].SetValue(0.0f);
                    effect.Parameters["FogTint"].SetValue(1.0f);
                }

                // leftWorld stays set for the mountain branch too, which draws its left cap
                // without setting World again.
                effect.Parameters["World"].SetValue(leftWorld);
                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = leftEndBeach.texture;
                    effect.CurrentTechnique.Passes[0].Apply();
                    leftEndBeach.mesh.Draw();

                    effect.Parameters["World"].SetValue(rightWorld);
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = rightEndBeach.texture;
                    effect.CurrentTechnique.Passes[0].Apply();
                    rightEndBeach.mesh.Draw();

                    effect.Parameters["World"].SetValue(midWorld);
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = middleBeach.texture;
                    effect.CurrentTechnique.Passes[0].Apply();
                    middleBeach.mesh.Draw();
                }
                else
                {
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = leftEndMountain.texture;
                    effect.CurrentTechnique.Passes[0].Apply();
                    leftEndMountain.mesh.Draw();

                    effect.Parameters["World"].SetValue(rightWorld);
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = rightEndMountain.texture;
                    effect.CurrentTechnique.Passes[0].Apply();
                    rightEndMountain.mesh.Draw();

                    effect.Parameters["World"].SetValue(midWorld);
                    AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = middleMountain.texture;
                    effect.CurrentTechnique.Passes[0].Apply();
                    middleMountain.mesh.Draw();
                }

                if (AvatarDash.game.menus.selectedTheme == 0)
                {
                    for (int i = 0; i < decoIdx.Count; i++)
                    {
                        // Theme 0 lifts models 1 and 3 by 0.5 and model 4 by 0.17 in their local Y
                        // before the decoration matrix is applied; that matrix scales these lifts
                        // by 3 to 1.5 and 0.51 units.
                        if (decoIdx[i] == 1 || decoIdx[i] == 3)
                        {
                            effect.Parameters["World"].SetValue(Matrix.CreateTranslation(Vector3.UnitY * 0.5f) * decoWorld[i]);
                        }
                        else if (decoIdx[i] == 4)
                        {
                            effect.Parameters["World"].SetValue(Matrix.CreateTranslation(Vector3.UnitY * 0.17f) * decoWorld[i]);
                        }
                        else
                        {
                            effect.Parameters["World"].SetValue(decoWorld[i]);
                        }
                        AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = decoModels[decoIdx[i]].texture;
                        effect.CurrentTechnique.Passes[0].Apply();
                        decoModels[decoIdx[i]].mesh.Draw();
                    }
                }
                else
                {
                    // Winter decorations use the same indices into their own five-model list,
                    // without per-model offsets.
                    for (int i = 0; i < decoIdx.Count; i++)
                    {
                        effect.Parameters["World"].SetValue(decoWorld[i]);
                        AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = mountainDecoModels[decoIdx[i]].texture;
                        effect.CurrentTechnique.Passes[0].Apply();
                        mountainDecoModels[decoIdx[i]].mesh.Draw();
                    }
                }

                if (hasArch)
                {
                    // The arch uses the same archWorld in both themes; only the mesh and texture
                    // change.
                    effect.Parameters["World"].SetValue(archWorld);

                    if (AvatarDash.game.menus.selectedTheme == 0)
                    {
                        AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = arch.texture;
                        effect.CurrentTechnique.Passes[0].Apply();
                        arch.mesh.Draw();
                    }
                    else
                    {
                        AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = snowArch.texture;
                        effect.CurrentTechnique.Passes[0].Apply();
                        snowArch.mesh.Draw();
                    }
                }
            }
        }
    }
}
