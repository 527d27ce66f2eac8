/*
 * Builds and animates an avalanche of spinning textured quads and swaying rock chunks, all placed
 * relative to one shared base position. The constructor picks random offsets and loads the
 * textures, effects and chunk mesh. Update slides basePos toward negative X, rebuilds each quad's
 * world matrix and advances each chunk's sway. Draw renders the chunks with the rim effect, then
 * the quads with the simple effect, using the matrices Update last set.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarRun
{
    public class Avalanche
    {
        Texture2D texture;
        Effect effect;
        Effect quadEffect;

        VertexDeclaration vertDec;

        MeshTexture chunk;

        public Vector3 basePos;
        List<Quad> quads = new List<Quad>();
        /// <summary>
        /// positions[i] and times[i] describe the same chunk, with times[i] holding that chunk's
        /// sway phase.
        /// </summary>
        List<Vector3> positions = new List<Vector3>();
        List<float> times = new List<float>();
        
        public Avalanche()
        {
            basePos = Vector3.Zero;

            for (int i = 0; i < 10; i++)
            {
                Vector3 vec = Vector3.Zero;
                // Random.Next(100) yields 0 to 99, so quad offsets span X 0 to 7.92, Y 3 to 7.95
                // and Z 0 to 2.97 from basePos.
                vec.X = (AvatarDash.game.random.Next(100) * 0.01f) * 8.0f;
                vec.Y = (AvatarDash.game.random.Next(100) * 0.01f) * 5.0f + 3.0f;
                vec.Z = (AvatarDash.game.random.Next(100) * 0.03f);
                Quad qd = new Quad(vec, 5.0f);
                quads.Add(qd);
            }

            for (int i = 0; i < 10; i++)
            {
                Vector3 vec = Vector3.Zero;
                // Chunk offsets span X 0 to 3.96, Y 3 to 10.92 and Z 0 to 0.99, and each chunk
                // gets a starting phase of 0 to 0.99 so the chunks don't sway in step.
                vec.X = (AvatarDash.game.random.Next(100) * 0.01f) * 4.0f;
                vec.Y = (AvatarDash.game.random.Next(100) * 0.01f) * 8.0f + 3.0f;
                vec.Z = (AvatarDash.game.random.Next(100) * 0.01f);
                positions.Add(vec);
                times.Add(AvatarDash.game.random.Next(100) * 0.01f);
            }

            texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/avalanche");
            quadEffect = AvatarDash.game.Content.Load<Effect>("AvatarDash/SimpleEffect");
            effect = AvatarDash.game.Content.Load<Effect>("AvatarDash/RimEffect");

            Model m = AvatarDash.game.Content.Load<Model>("AvatarDash/avalancheChunk");
            chunk = new MeshTexture();
            chunk.mesh = m.Meshes[0];
            // The mesh part now uses the rim effect, so chunk.mesh.Draw picks up the parameters
            // Draw sets on it.
            chunk.mesh.MeshParts[0].Effect = effect;
            chunk.texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/mountainDeco");
        }

        public void Update(GameTime gameTime)
        {
            // The avalanche moves 3 units per second toward negative X, and every quad and chunk
            // is placed from basePos, so they all move with it.
            basePos.X -= ((float)gameTime.ElapsedGameTime.TotalSeconds) * 3.0f;

            for (int i = 0; i < quads.Count; i++)
            {
                quads[i].world = Matrix.CreateRotationZ((float)gameTime.TotalGameTime.TotalSeconds * 1.7f + quads[i].rotOffset)
                    * Matrix.CreateTranslation(quads[i].position + basePos);
            }

            for (int i = 0; i < positions.Count; i++)
            {
                // The phase advances 12 radians per second, and each frame adds 0.07 times its
                // sine to X, so the chunk's X swings back and forth as the sine changes sign.
                times[i] += ((float)gameTime.ElapsedGameTime.TotalSeconds) * 12.0f;
                Vector3 vec = positions[i];
                vec.X += (0.07f * (float)Math.Sin(times[i]));
                positions[i] = vec;
            }
        }

        public void Draw(Camera camera)
        {
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["EyePos"].SetValue(camera.Position);
            effect.Parameters["LightDir"].SetValue(new Vector3(0.0f, 1.0f, -1.0f));
            effect.Parameters["WaterTint"].SetValue(0.0f);
            effect.Parameters["FogTint"].SetValue(0.0f);

            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = chunk.texture;

            for (int i = 0; i < positions.Count; i++)
            {
                // Spin comes from the phase plus ten times the chunk's Y, e.g. Y 5 and phase 2
                // give 50.2 radians about Z.
                effect.Parameters["World"].SetValue(Matrix.CreateScale(3.5f)
                    * Matrix.CreateRotationZ(times[i] * 0.1f + positions[i].Y * 10.0f)
                    * Matrix.CreateTranslation(basePos + positions[i]));
                chunk.mesh.Draw();
            }

            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = texture;

            quadEffect.Parameters["View"].SetValue(camera.View);
            quadEffect.Parameters["Projection"].SetValue(camera.Projection);
            // DepthRead lets earlier geometry hide the quads without the quads writing depth, so
            // overlapping quads don't cut into each other; the default state is restored after the
            // loop so later draws write depth again.
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            quadEffect.Parameters["Fade"].SetValue(1f);

            for (int i = 0; i < quads.Count; ++i)
            {
                quadEffect.Parameters["World"].SetValue(quads[i].world);
                quadEffect.CurrentTechnique.Passes[0].Apply();
                AvatarDash.game.mainGame.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, quads[i].verts, 0, 2);
            }

            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
