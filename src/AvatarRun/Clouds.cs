/*
 * Animates and draws a few background clouds that drift along X and wrap back to the left. Clouds
 * loads one effect and one cloud model, then gives four entries the same mesh with separate
 * textures, random start positions and random speeds. Update moves the clouds by elapsed time.
 * Draw sets the camera matrices and a world transform for each cloud, adding the camera's X so the
 * clouds follow it sideways. CloudQuad builds a four-vertex textured rectangle and stores a
 * position beside it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace AvatarRun
{
    public class CloudQuad
    {
        public Texture2D texture;
        public Vector2 position;
        /// <summary>
        /// Corners run in the order (0,0), (X,0), (0,Y), (X,Y). The quad's position is kept in
        /// position and is not built into these vertices.
        /// </summary>
        public VertexPositionTexture[] verts = new VertexPositionTexture[4];

        public CloudQuad(string texName, Vector2 pos, Vector3 size, Vector4 uvs)
        {
            texture = AvatarDash.game.Content.Load<Texture2D>(texName);
            verts[0].Position = new Vector3(0.0f, 0.0f, 0.0f);
            verts[1].Position = new Vector3(size.X, 0.0f, 0.0f);
            verts[2].Position = new Vector3(0.0f, size.Y, 0.0f);
            verts[3].Position = new Vector3(size.X, size.Y, 0.0f);

            // The first UV component follows the vertex's Y: uvs.X at y = 0 and uvs.Z at size.Y.
            // The second component follows its X, from uvs.Y to uvs.W.
            verts[0].TextureCoordinate = new Vector2(uvs.X, uvs.Y);
            verts[1].TextureCoordinate = new Vector2(uvs.X, uvs.W);
            verts[2].TextureCoordinate = new Vector2(uvs.Z, uvs.Y);
            verts[3].TextureCoordinate = new Vector2(uvs.Z, uvs.W);

            position = pos;
        }
    }

    public class Clouds
    {
        Effect effect;
        /// <summary>
        /// These three lists stay parallel by index, so entry i of each belongs to the same cloud;
        /// Update and Draw assume exactly four entries.
        /// </summary>
        List<MeshTexture> clouds = new List<MeshTexture>();
        List<Vector3> positions = new List<Vector3>();
        List<Vector3> velocities = new List<Vector3>();
        VertexDeclaration vertDec;


        public Clouds(ContentManager Content)
        {
            effect = AvatarDash.game.Content.Load<Effect>("AvatarDash/SimpleEffect");

            Model cloudModel = AvatarDash.game.Content.Load<Model>("AvatarDash/cloud");
            for (int i = 0; i < 4; i++)
            {
                MeshTexture cloud = new MeshTexture();
                // All four entries share the model's single mesh and its effect, and only the
                // texture differs. That is why Draw sets Textures[0] before each mesh draw.
                cloud.mesh = cloudModel.Meshes[0];
                cloud.mesh.MeshParts[0].Effect = effect;
                cloud.texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/cloud" + (i + 1).ToString());
                clouds.Add(cloud);

                // A cloud starts off to the left with X in -39..-30, Y in 0..14 and Z = 0. Its
                // speed is 0.1 to 1.0 units per second; for example, Next(10) = 4 gives 0.5.
                positions.Add(new Vector3(-30 - AvatarDash.game.random.Next(10), AvatarDash.game.random.Next(15), 0));
                velocities.Add(new Vector3((AvatarDash.game.random.Next(10) + 1) * .1f, 0, 0));
            }
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                positions[i] += velocities[i] * (float)(gameTime.ElapsedGameTime.TotalSeconds);
                // Past X = 30 a cloud respawns on the left and keeps its speed. Unlike the first
                // spawn, it also gets a random Z in 0..14.
                if (positions[i].X > 30)
                {
                    positions[i] = new Vector3(-30 - AvatarDash.game.random.Next(10), AvatarDash.game.random.Next(15), AvatarDash.game.random.Next(15));
                }
            }
        }

        public void Draw(Camera camera)
        {
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["Fade"].SetValue(1f);

            AvatarDash.game.mainGame.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            // Clouds are depth-tested but write no depth. Depth writes are restored after the
            // loop, but the blend state stays NonPremultiplied.
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            for (int i = 0; i < 4; i++)
            {
                // The X rotation of about -90 degrees comes after the translation, so it also
                // turns the offset. A translated point (x, y, z) ends up near (x, z, -y): the
                // cloud's Y offset points along world -Z and its Z offset along world Y.
                effect.Parameters["World"].SetValue(Matrix.CreateScale(2f) * Matrix.CreateTranslation(new Vector3(camera.Position.X, 0, 0) + positions[i]) *
                    Matrix.CreateRotationX(-1.57f));
                AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = clouds[i].texture;
                clouds[i].mesh.Draw();
            }

            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
