using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace HarderPlatformer
{
    public class StorageDeviceEventArgs : EventArgs
    {
        public StorageDeviceSelectorEventResponse EventResponse
        {
            get;
            set;
        }
    }
    public class StorageDevicePromptEventArgs : EventArgs
    {
        public bool PromptForDevice
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Blood drops kept as three parallel lists (positions, velocities, verts). Spawn appends to
    /// all three and Update trims all three together, so index i is the same drop in each and their
    /// lengths must stay equal.
    /// </summary>
    public class BloodParticles
    {
        Texture2D texture;
        public List<Vector2> positions = new List<Vector2>();
        public List<Vector2> velocities = new List<Vector2>();
        /// <summary>
        /// Positive Y is downward in sprite space, so this pulls drops down at 4000 units/s².
        /// </summary>
        Vector2 gravity = new Vector2(0, 4000);
        /// <summary>
        /// Applied once per Update call rather than scaled by time, so the slowdown depends on how
        /// often Update runs.
        /// </summary>
        float drag = .98f;
        Vector2 center = new Vector2(2, 2);

        VertexDeclaration vertDec;
        List<VertexPositionColor> verts = new List<VertexPositionColor>();
        Effect effect;

        public BloodParticles()
        {
            texture = Game1.game.Content.Load<Texture2D>("blood");

            vertDec = new VertexDeclaration(Game1.game.GraphicsDevice, VertexPositionColor.VertexElements);
            effect = Game1.game.Content.Load<Effect>("PointSpriteEffect");
        }

        public void Spawn(Vector2 pos)
        {
            // Upper bound is exclusive, giving 20 to 39 drops per burst.
            int num = Game1.game.random.Next(20, 40);

            for (int i = 0; i < num; i++)
            {
                // 0 to 627 hundredths, about 0 to 6.27 radians, which is nearly a full circle.
                float dir = Game1.game.random.Next(628) * .01f;

                   
                float speed = Game1.game.random.Next(400, 600);

                Vector2 vel = new Vector2(speed * (float)Math.Cos(dir), speed * (float)Math.Sin(dir));
                this.velocities.Add(vel);
                this.positions.Add(pos);

                verts.Add(new VertexPositionColor(new Vector3(pos, -130), Color.Red));
            }
        }

        public void Update(float time)
        {
            for (int i = 0; i < this.positions.Count; i++)
            {
                // Drops stopped by a block have zero velocity and skip everything below, so they
                // stay frozen where they landed.
                if (this.velocities[i].LengthSquared() > 1)
                {
                    // Position advances with the old velocity before gravity and drag change it.
                    this.positions[i] += this.velocities[i] * time;
                    this.velocities[i] += gravity * time;
                    this.velocities[i] *= drag;

                    for (int j = Game1.game.level.blockCollision.Count - 1; j >= 0; j--)
                    {
                        // Only the new position is tested, so a fast drop can stop already inside
                        // a block.
                        if (Game1.game.level.blockCollision[j].Contains(new Vector3(this.positions[i],0)) != ContainmentType.Disjoint)
                        {
                            this.velocities[i] = Vector2.Zero;
                        }
                    }

                    // VertexPositionColor is a struct and the list indexer returns a copy, so it
                    // must be edited and written back.
                    VertexPositionColor vert = verts[i];
                    vert.Position.X = positions[i].X-25;
                    vert.Position.Y = positions[i].Y - 45;
                    verts[i] = vert;
                }
            }
            // Past 500 drops, the 40 oldest are removed from all three lists, for example 510 to
            // 470. Only one batch goes per Update.
            if (positions.Count > 500)
            {
                positions.RemoveRange(0, 40);
                velocities.RemoveRange(0, 40);
                verts.RemoveRange(0, 40);
            }
        }

        public void Draw(Vector3 camOffset)
        {
            if (Game1.game.inMainMenu)
                return;
            if (Game1.game.theme == ArtTheme.Simple3D || Game1.game.theme == ArtTheme.Color)
            {
                // Returns before changing any device state when there is nothing to draw.
                if (verts.Count == 0) return;
                Game1.game.GraphicsDevice.VertexDeclaration = vertDec;
                Game1.game.GraphicsDevice.Textures[0] = texture;

                Game1.game.GraphicsDevice.RenderState.PointSizeMax = 5;
                Game1.game.GraphicsDevice.RenderState.PointSizeMin = 4;

                effect.Parameters["View"].SetValue(Utility.Camera.View);
                effect.Parameters["Projection"].SetValue(Utility.Camera.Projection);

                Game1.game.GraphicsDevice.RenderState.PointSpriteEnable = true;
                Game1.game.GraphicsDevice.RenderState.AlphaBlendEnable = false;

                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();

                Game1.game.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>
                (PrimitiveType.PointList, verts.ToArray(), 0, verts.Count);

                effect.CurrentTechnique.Passes[0].End();
                effect.End();

                Game1.game.GraphicsDevice.RenderState.PointSpriteEnable = false;
                // Turns point sprites off again and sets the destination blend for whatever draws
                // next.
                Game1.game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

                return;
            }
             
            
            // Shifts world positions by the camera position plus camOffset so drops land in screen
            // space.
            Game1.game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None,
                Matrix.CreateTranslation(-new Vector3(Game1.game.camPos.X, Game1.game.camPos.Y, 0) + camOffset));
            for (int i = positions.Count - 1; i >= 0; i--)
            {
                Game1.game.spriteBatch.Draw(texture, positions[i], null, Color.White, 0, center, 1f,
                    SpriteEffects.None, 0);
            }
            Game1.game.spriteBatch.End();
        }
    }
}
