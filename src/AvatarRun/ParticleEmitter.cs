/*
 * Runs a one-shot burst of textured billboard particles. The constructor creates the whole burst
 * at once, each particle moving from the same point in a random direction at the given speed, and
 * it loads the texture and effect. Update moves particles by velocity plus a constant gravity
 * drift and lowers each particle's scale at fadeRate. Draw then uses that scale as shader fade, as
 * a size factor, or as both, per the particle's flags. No particles are added or removed after
 * construction.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using HarderPlatformer;

namespace AvatarRun
{
    public class Particle
    {
        public Quad quad;
        public float scale;
        public Vector3 velocity;
        public bool fade;
        public bool shrink;

        /// <summary>
        /// Scale starts at 1 so a new particle draws at full opacity and full size; Update lowers
        /// it over time.
        /// </summary>
        public Particle(Vector3 pos, Vector3 vel, float size, bool fade, bool shrink)
        {
            quad = new Quad(pos, size);
            scale = 1.0f;
            velocity = vel;
            this.fade = fade;
            this.shrink = shrink;
        }
    }

    public class ParticleEmitter
    {
        Texture2D texture;
        List<Particle> particles = new List<Particle>();
        Effect effect;
        VertexDeclaration vertDec;
        public Vector3 position;
        /// <summary>
        /// Units of scale lost per second, e.g. 0.5 takes scale from 1 to 0 in two seconds.
        /// </summary>
        float fadeRate; //For scaling
        Vector3 gravity;

        public ParticleEmitter(Vector3 pos, string textureName,
            float speed, int quantity, float size, bool fade, bool shrink, float fadeRate, bool useGravity)
        {
            Vector3 velocity = Vector3.UnitY;

            for (int i = 0; i < quantity; i++)
            {
                // Each component is an integer from -50 to 49, so the direction is random but not
                // evenly spread over the sphere.
                velocity.X = AvatarDash.game.random.Next(100) - 50;
                velocity.Y = AvatarDash.game.random.Next(100) - 50;
                velocity.Z = AvatarDash.game.random.Next(100) - 50;

                // All three components can come out 0, which cannot be normalized, so that case
                // falls back to +Z.
                if (velocity.LengthSquared() == 0)
                {
                    velocity = Vector3.UnitZ;                    
                }
                else
                {
                    velocity.Normalize();
                }

                // The direction is unit length here, so speed sets the magnitude, e.g. (30,-40,0)
                // normalizes to (0.6,-0.8,0) and speed 5 gives (3,-4,0).
                velocity.X = velocity.X * speed;
                velocity.Y = velocity.Y * speed;
                velocity.Z = velocity.Z * speed;

                Particle particle = new Particle(pos, velocity, size, fade, shrink);
                particles.Add(particle);
            }

            this.texture = AvatarDash.game.Content.Load<Texture2D>(textureName);
            this.effect = AvatarDash.game.Content.Load<Effect>("AvatarDash/SimpleEffect");

            this.position = pos;
            this.fadeRate = fadeRate;

            if (useGravity)
            {
                // Gravity is a fixed downward velocity of one unit per second added each update,
                // not an acceleration, so the fall does not speed up.
                this.gravity = -Vector3.UnitY;
            }
            else
            {
                this.gravity = Vector3.Zero;
            }
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < particles.Count; i ++)
            {
                // Movement is scaled by elapsed seconds, so particle motion does not depend on
                // frame rate.
                particles[i].quad.position += particles[i].velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                particles[i].quad.position += gravity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                particles[i].scale -= fadeRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }

        public void Draw(Camera camera)
        {
            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = texture;
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);

            // DepthRead tests against depth but does not write it, so overlapping particle quads
            // do not hide each other while scene geometry can still hide them.
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            for (int i = 0; i < particles.Count; i ++)
            {
                if (particles[i].fade)
                {
                    effect.Parameters["Fade"].SetValue(particles[i].scale);
                }
                else
                {
                    effect.Parameters["Fade"].SetValue(1.0f);
                }

                if (particles[i].shrink)
                {
                    // Scaling is applied before the billboard transform so the quad shrinks about
                    // its own center while facing the camera.
                    effect.Parameters["World"].SetValue(Matrix.CreateScale(particles[i].scale) * Matrix.CreateBillboard(particles[i].quad.position,
                        camera.Position, camera.Up, camera.Direction));
                }
                else
                {
                    effect.Parameters["World"].SetValue(Matrix.CreateBillboard(particles[i].quad.position,
                        camera.Position, camera.Up, camera.Direction));
                }

                // The pass is applied for each particle so its own Fade and World values reach the
                // shader before its draw.
                effect.CurrentTechnique.Passes[0].Apply();

                // A triangle strip of two primitives uses four vertices, drawing one quad per
                // particle.
                AvatarDash.game.mainGame.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>
                    (PrimitiveType.TriangleStrip, particles[i].quad.verts, 0, 2);
            }
            // Restores the default depth state so later draws write depth again.
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
