/*
 * Represents a collectable item in the level whose effect is tracked separately for each of two
 * players. The constructor loads a mesh and texture chosen by the item type and attaches the rim
 * effect. Activate is called with a player index when that player collects the item; it adds score
 * and starts the effect. Update runs once per frame, counts down each collecting player's timer,
 * and fires spring jumps or restores gravity. Draw renders the item for one player's camera,
 * shrinking it while that player's effect plays out. Every per-player list is indexed by that
 * player index.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace AvatarRun
{
    public enum PowerupType
    {
        Spring,
        DoubleSpring,
        TripleSpring,
        ClearSweat,
        LowGravity,
        ExtraLife
    }
    public class Powerup
    {
        PowerupType type;
        public Vector3 position;
        /// <summary>
        /// Sphere of radius 0.5 around the starting position, set once in the constructor.
        /// </summary>
        public BoundingSphere collision;
        MeshTexture model;
        Effect effect;
        /// <summary>
        /// Spin angle about Y in radians, shared by both players' views; Update adds 3 per second.
        /// </summary>
        float rotation;
        /// <summary>
        /// Added to the collecting player's score on each Activate call.
        /// </summary>
        public int scoreValue = 25;
        public List<bool> deletable = new List<bool>();

        /// <summary>
        /// Per player: hit marks that the player collected the item, and done that its timed effect
        /// has finished.
        /// </summary>
        public List<bool> hit = new List<bool>();
        public List<bool> done = new List<bool>();

        /// <summary>
        /// One countdown and one spring count per player, so each player gets the whole effect.
        /// </summary>
        List<float> powerupTimer = new List<float>();
        /// <summary>
        /// Per-player copy of the type, so stepping down a multi-spring for one player leaves the
        /// other player's copy at full.
        /// </summary>
        List<PowerupType> types = new List<PowerupType>();

        Player owner;

        /// <summary>
        /// Per-player draw scale, starting at 3.5 and multiplied by 0.9 each frame while that
        /// player's effect runs.
        /// </summary>
        List<float> scale = new List<float>();
        public Powerup(Vector3 pos, PowerupType type)
        {
            position = pos;
            this.type = type;
            collision = new BoundingSphere(pos, 0.5f);

            // Each list gets two entries, so 0 and 1 are the only valid player indices; any other
            // index throws.
            scale.Add(3.5f);
            scale.Add(3.5f);

            hit.Add(false);
            hit.Add(false);

            done.Add(false);
            done.Add(false);

            powerupTimer.Add(0);
            powerupTimer.Add(0);

            types.Add(type);
            types.Add(type);

            deletable.Add(false);
            deletable.Add(false);

            model = new MeshTexture();
            if (type == PowerupType.ClearSweat)
            {
                model.mesh = AvatarDash.game.Content.Load<Model>("AvatarDash/bottleMesh")
                                        .Meshes[0];
                model.texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/bottle");
            }
            else if (type == PowerupType.ExtraLife)
            {
                model.mesh = AvatarDash.game.Content.Load<Model>("AvatarDash/ghostMesh")
                                        .Meshes[0];
                model.texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/ghost");
            }
            else if (type == PowerupType.LowGravity)
            {
                model.mesh = AvatarDash.game.Content.Load<Model>("AvatarDash/featherMesh")
                                        .Meshes[0];
                model.texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/feather");
            }
            else if (type == PowerupType.Spring)
            {
                model.mesh = AvatarDash.game.Content.Load<Model>("AvatarDash/springMesh")
                                        .Meshes[0];
                model.texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/spring");
            }
            else
            {
                // DoubleSpring and TripleSpring both land here and share the triple-spring mesh
                // with the spring texture.
                model.mesh = AvatarDash.game.Content.Load<Model>("AvatarDash/tripleSpringMesh")
                                        .Meshes[0];
                model.texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/spring");
            }

            effect = AvatarDash.game.Content.Load<Effect>("AvatarDash/RimEffect");
            // Content.Load returns the same cached asset for the same name, so all powerups share
            // this mesh and effect; Draw therefore sets every parameter right before each draw.
            model.mesh.MeshParts[0].Effect = effect;
        }

        public void Activate(int id)
        {
            // A zero timer makes spring types fire on the very next Update.
            powerupTimer[id] = 0;
            AvatarDash.game.players[id].score += scoreValue;
            hit[id] = true;
            if (type == PowerupType.LowGravity)
            {
                // This is half of the -62 that Update restores when the 10 seconds run out.
                AvatarDash.game.players[id].gravity.Y = -31f;
                powerupTimer[id] = 10;//time of effect
            }
            else if (type == PowerupType.ClearSweat)
            {
                AvatarDash.game.soundBank.PlayCue("sip");
                // Counts the bottle for the stats ("Water") and raises the sweat decrease rate,
                // which is never restored here.
                AvatarDash.game.players[id].deoderant++;
                AvatarDash.game.players[id].sweatDecreaseAmount = 0.3f;
            }
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < hit.Count; i++)
            {
                if (hit[i] && !done[i])
                {
                    powerupTimer[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (powerupTimer[i] <= 0)
                    {
                        if (types[i] == PowerupType.Spring)
                        {
                            // Spring and LowGravity set done, so their effect ends once; the
                            // other types keep reaching this block every frame.
                            done[i] = true;
                            AvatarDash.game.players[i].jump(gameTime);
                        }
                        else if (types[i] == PowerupType.DoubleSpring)
                        {
                            AvatarDash.game.players[i].jump(gameTime);
                            types[i] = PowerupType.Spring;
                        }
                        else if (types[i] == PowerupType.TripleSpring)
                        {
                            types[i] = PowerupType.DoubleSpring;
                            AvatarDash.game.players[i].jump(gameTime);
                        }
                        else if (types[i] == PowerupType.LowGravity)
                        {
                            done[i] = true;
                            AvatarDash.game.players[i].gravity.Y = -62f;
                        }

                        // Clears the player's held powerup each time the timer has run out,
                        // including every step of a multi-spring.
                        AvatarDash.game.players[i].powerup = null;
                    }
                    // Runs after done is set in the same pass, so a single spring shrinks once,
                    // from 3.5 to 3.15, while LowGravity keeps shrinking through its 10 seconds.
                    scale[i] *= 0.9f;
                }
            }

            rotation += 3f * (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public void Draw(Camera camera, int id)
        {
            if (deletable[id])
            {
                return;
            }
            // Scale first, then spin about Y, then move to the position, so the item turns in
            // place.
            effect.Parameters["World"].SetValue(Matrix.CreateScale(scale[id]) * Matrix.CreateRotationY(rotation) * Matrix.CreateTranslation(position));
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));

            if (type == PowerupType.ClearSweat)
            {
                // WaterTint is 0 for the bottle and 1 for every other type.
                effect.Parameters["WaterTint"].SetValue(0f);
            }
            else
            {
                effect.Parameters["WaterTint"].SetValue(1f);
            }

            // Applies the pass before the texture is bound and the mesh is drawn.
            effect.CurrentTechnique.Passes[0].Apply();

            // Binds the item's texture to texture slot 0 for the rim effect to sample.
            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = model.texture;
            model.mesh.Draw();
        }
    }
}
