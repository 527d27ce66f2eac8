/*
 * Simulates and draws blood drops as a simple particle system, next to two small EventArgs types
 * that carry a storage-device selector response and a prompt flag. Spawn adds a burst of drops to
 * three parallel lists of positions, velocities and vertices. Update moves them under gravity and
 * drag, freezes any that land inside a level collision box, and trims the oldest when too many
 * build up. Draw shows them as camera-facing textured quads built by PointsToQuads, or as sprites,
 * depending on the art theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Utility = AvatarRun.Utility;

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
    public class BloodParticles
    {
        Texture2D texture;
        /// <summary>
        /// positions, velocities and verts are parallel by index, so every add or remove must touch
        /// all three to keep them aligned.
        /// </summary>
        public List<Vector2> positions = new List<Vector2>();
        public List<Vector2> velocities = new List<Vector2>();
        /// <summary>
        /// Gravity is in units per second squared, and positive Y pulls drops down the screen in
        /// sprite space.
        /// </summary>
        Vector2 gravity = new Vector2(0, 4000);
        /// <summary>
        /// Drag multiplies velocity once per Update call whatever the time step, so how fast drops
        /// slow down depends on how often Update runs.
        /// </summary>
        float drag = .98f;
        /// <summary>
        /// This is the sprite origin for the 2D path: pixel (2,2) of the texture is placed at each
        /// drop's position.
        /// </summary>
        Vector2 center = new Vector2(2, 2);

        List<VertexPositionColor> verts = new List<VertexPositionColor>();
        Effect effect;

        public BloodParticles()
        {
            texture = Game1.game.Content.Load<Texture2D>("blood");

            effect = Game1.game.Content.Load<Effect>("PointSpriteEffect");
        }

        public void Spawn(Vector2 pos)
        {
            // Next's upper bound is exclusive, so a burst has 20 to 39 drops. Each is aimed at an
            // angle of 0 to 6.27 radians in hundredths, at 400 to 599 units per second.
            int dropCount = Game1.game.random.Next(20, 40);

            for (int i = 0; i < dropCount; i++)
            {
                float dir = Game1.game.random.Next(628) * .01f;

                   
                float speed = Game1.game.random.Next(400, 600);

                Vector2 vel = new Vector2(speed * (float)Math.Cos(dir), speed * (float)Math.Sin(dir));
                this.velocities.Add(vel);
                this.positions.Add(pos);

                // The vertex starts at the spawn point at depth -130. Update later keeps it offset
                // by (-25, -45) from the simulated position.
                verts.Add(new VertexPositionColor(new Vector3(pos, -130), Color.Red));
            }
        }

        public void Update(float time)
        {
            for (int i = 0; i < this.positions.Count; i++)
            {
                // Drops with a squared speed of 1 or less count as at rest and are skipped.
                // Collisions zero the velocity, so a drop that hits a block stays where it hit.
                if (this.velocities[i].LengthSquared() > 1)
                {
                    // Position moves with the velocity from before this step's gravity, and then
                    // gravity and drag are applied. For example, with time 0.01 and velocity
                    // (0,0), the position stays put and the velocity becomes (0,40) * 0.98 =
                    // (0,39.2).
                    this.positions[i] += this.velocities[i] * time;
                    this.velocities[i] += gravity * time;
                    this.velocities[i] *= drag;

                    // Only the drop's point, at Z = 0, is tested against each collision box, and
                    // overlapping any one box is enough to stop it.
                    for (int j = Game1.game.level.blockCollision.Count - 1; j >= 0; j--)
                    {
                        if (Game1.game.level.blockCollision[j].Contains(new Vector3(this.positions[i],0)) != ContainmentType.Disjoint)
                        {
                            this.velocities[i] = Vector2.Zero;
                        }
                    }

                    VertexPositionColor vert = verts[i];
                    vert.Position.X = positions[i].X-25;
                    vert.Position.Y = positions[i].Y - 45;
                    verts[i] = vert;
                }
            }
            // Past 500 drops, the oldest 40 at the front are removed from all three lists
            // together, and only one batch is removed per call.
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
            // In these themes the drops are drawn as 5-unit quads in world space with the shared
            // camera, and the method then returns without running the sprite path.
            if (Game1.game.theme == ArtTheme.Simple3D || Game1.game.theme == ArtTheme.Color)
            {
                if (verts.Count == 0) return;
                Game1.game.GraphicsDevice.Textures[0] = texture;

                effect.Parameters["View"].SetValue(Utility.Camera.View);
                effect.Parameters["Projection"].SetValue(Utility.Camera.Projection);

                Game1.game.GraphicsDevice.BlendState = BlendState.Opaque;

                effect.CurrentTechnique.Passes[0].Apply();

                // Each point yields six vertices, which make two triangles, hence verts.Count * 2
                // primitives.
                Game1.game.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>
                (PrimitiveType.TriangleList, PointsToQuads(verts, 5), 0, verts.Count * 2);

                return;
            }
             
            
            // The sprite path shifts everything by the negative camera position plus camOffset, so
            // drop positions serve directly as world coordinates.
            Game1.game.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, null,
                Matrix.CreateTranslation(-new Vector3(Game1.game.camPos.X, Game1.game.camPos.Y, 0) + camOffset));
            for (int i = positions.Count - 1; i >= 0; i--)
            {
                Game1.game.spriteBatch.Draw(texture, positions[i], null, Color.White, 0, center, 1f,
                    SpriteEffects.None, 0);
            }
            Game1.game.spriteBatch.End();
        }

        /// <summary>
        /// XNA 4.0 has no point sprites: each point becomes a camera-facing square, size world
        /// units across (pixels at z = -128), as two clockwise triangles, texture (0,0) top left.
        /// </summary>
        public static VertexPositionColorTexture[] PointsToQuads(IList<VertexPositionColor> points, float size)
        {
            Matrix view = Utility.Camera.View;
            // The top three entries of a view matrix's first and second columns are the camera's
            // right and up axes in world space. Halving size gives the distance from the centre to
            // each edge.
            Vector3 right = new Vector3(view.M11, view.M21, view.M31) * size * 0.5f;
            Vector3 up = new Vector3(view.M12, view.M22, view.M32) * size * 0.5f;
            VertexPositionColorTexture[] quads = new VertexPositionColorTexture[points.Count * 6];
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 p = points[i].Position;
                Color c = points[i].Color;
                // Per point the vertices are top-left, top-right, bottom-left, then bottom-left,
                // top-right, bottom-right, so the two triangles share a diagonal. For example, p =
                // (100,50,-130) with size 5, right = (2.5,0,0) and up = (0,2.5,0) gives corners at
                // X 97.5 or 102.5 and Y 47.5 or 52.5.
                quads[i * 6] = new VertexPositionColorTexture(p - right + up, c, Vector2.Zero);
                quads[i * 6 + 1] = quads[i * 6 + 4] = new VertexPositionColorTexture(p + right + up, c, Vector2.UnitX);
                quads[i * 6 + 2] = quads[i * 6 + 3] = new VertexPositionColorTexture(p - right - up, c, Vector2.UnitY);
                quads[i * 6 + 5] = new VertexPositionColorTexture(p + right - up, c, Vector2.One);
            }
            return quads;
        }
    }
}
