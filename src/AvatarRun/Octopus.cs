using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AvatarRun
{
    /// <summary>
    /// Draws three waving arms as textured triangle strips; each arm is a 40-point polyline that is
    /// rebuilt into vertices every update.
    /// </summary>
    public class Octopus
    {
        Texture2D texture;

        List<float> baseRotation = new List<float>();
        List<float> baseTime = new List<float>();
        List<Vector3> basePos = new List<Vector3>();
        List<List<Vector3>> arms = new List<List<Vector3>>();
        List<List<VertexPositionTexture>> verts = new List<List<VertexPositionTexture>>();

        VertexDeclaration vertDec;
        Effect effect;

        public Octopus()
        {
            float length = 20;
            //set up octopus arms
            baseRotation.Add(0.2f);
            baseRotation.Add(-0.1f);
            baseRotation.Add(0);


            // The three arms share one base position; they differ only by rotation (baseRotation),
            // wave phase (baseTime) and draw depth.
            for (int j = 0; j < 3; j++)
            {
                basePos.Add(new Vector3(4, 7, 0));
                List<Vector3> tempArm = new List<Vector3>();

                for (int i = 0; i < 40; i++)
                {
                    // Points run from the base (the origin here; Draw moves it to basePos) toward -X,
                    // spaced length/40 apart, so point 39 sits 19.5 units from the base.
                    tempArm.Add(-Vector3.UnitX * (i / 40f) * length);
                }
                arms.Add(tempArm);
                verts.Add(new List<VertexPositionTexture>());
                // Phases 0, 1.57 and 3.14 put the arms about a quarter wave apart, so they never
                // move in step.
                baseTime.Add(j * 1.57f);
            }

            effect = AvatarDash.game.Content.Load<Effect>("AvatarDash/SimpleEffect");
            texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/octopusArm");
        }

        public void Update(GameTime gameTime)
        {
            for (int j = 0; j < arms.Count; j++)
            {
                //add a sine wave onto each part of the arm.
                for (int i = 0; i < arms[j].Count; i++)
                {
                    Vector3 temp = arms[j][i];
                    // Y is overwritten, not added to, so the wave never accumulates; X stays
                    // fixed, so temp.X*0.5 makes the wave travel along the arm.
                    temp.Y =
                    (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4
                    + baseTime[j] + temp.X * 0.5f);

                    arms[j][i] = temp;
                }
            }
            setupVerts();
        }

        void setupVerts()
        {
            // Each point gives two vertices offset either side of the arm, so 40 points make 78
            // vertices and 76 triangles in the strip.
            for (int j = 0; j < arms.Count; j++)
            {
                verts[j].Clear();
                for (int i = 0; i < arms[j].Count - 1; i++)
                {
                    Vector3 cam = -Vector3.UnitZ;

                    Vector3 frwd = arms[j][i + 1] - arms[j][i];
                    // Two points in the same place give a zero vector, and normalizing it would
                    // produce NaN positions.
                    if (frwd.Length() != 0)
                        frwd.Normalize();

                    Vector3 cross;
                    // The cross with the view axis is perpendicular to the arm in the XY plane,
                    // one unit long, so each arm is two units wide.
                    Vector3.Cross(ref frwd, ref cam, out cross);

                    VertexPositionTexture vert1 = new VertexPositionTexture();
                    VertexPositionTexture vert2 = new VertexPositionTexture();

                    vert1.Position = arms[j][i] + cross;
                    vert2.Position = arms[j][i] - cross;

                    // The Z value is replaced per arm so that later arms sit behind earlier ones
                    // and do not overlap at the same depth.
                    vert1.Position.Z = 1 + j * .25f;
                    vert2.Position.Z = 1 + j * .25f;

                    // U runs from 0 at the base to 1 at the last pair (i = Count-2), so the
                    // texture covers the full arm exactly once.
                    vert1.TextureCoordinate = new Vector2(i / (float)(arms[j].Count - 2), 1);
                    vert2.TextureCoordinate = new Vector2(vert1.TextureCoordinate.X, 0);

                    verts[j].Add(vert1);
                    verts[j].Add(vert2);
                }
            }
        }

        //lets configure our graphics device's pipeline to draw our arms
        public void Draw(Camera camera)
        {
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["Fade"].SetValue(1f);

            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = texture;

            AvatarDash.game.mainGame.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            // Depth writes are off so that blended edges of one arm do not hide the arms drawn
            // after it; they are turned back on at the end.
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            for (int j = 0; j < arms.Count; j++)
            {
                //only render this part of our arm if it's more than a line.
                if (verts[j].Count > 2)
                {
                    effect.Parameters["World"].SetValue(Matrix.CreateRotationZ(baseRotation[j]) * Matrix.CreateTranslation(basePos[j]));
                    effect.Techniques[0].Passes[0].Apply();
                    // A strip of N vertices holds N-2 triangles.
                    AvatarDash.game.mainGame.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip,
                        verts[j].ToArray(), 0, verts[j].Count - 2);

                }
            }

            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
