/*
 * Shows a floating score sprite that rises and fades after points are earned. All popups share two
 * textures, one effect and one quad, loaded on the first construction and dropped by clearStatics
 * so the next construction reloads them. Each instance keeps only its position, fade level and
 * which texture it shows; Update moves and fades it, and Draw renders the shared quad at its
 * position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AvatarRun
{
    public class ScorePopup
    {
        /// <summary>
        /// Clearing plus25 makes the next constructor call reload everything, since that field is
        /// the load check.
        /// </summary>
        public static void clearStatics()
        {
            plus25 = null; plus50 = null;
            effect = null;
            vertDec = null;
        }

        #region Constructor
        static Texture2D plus25 = null;
        static Texture2D plus50 = null;
        static Effect effect = null;
        /// <summary>
        /// Quad two units wide and one tall, with its bottom edge at the popup position; u runs
        /// from 1 to 0 left to right.
        /// </summary>
        static VertexPositionTexture[] verts = new VertexPositionTexture[4];
        static VertexDeclaration vertDec = null;

        Vector3 position;
        public float fade;
        int type;

        public ScorePopup(int type, Vector3 pos)
        {
            if (plus25 == null)
            {
                plus25 = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/plus25");
                plus50 = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/plus50");
                effect = AvatarDash.game.Content.Load<Effect>("AvatarDash/SimpleEffect");

                verts[0].Position = new Vector3(-1, 0, 0);
                verts[1].Position = new Vector3(1, 0, 0);
                verts[2].Position = new Vector3(-1, 1, 0);
                verts[3].Position = new Vector3(1, 1, 0);

                verts[0].TextureCoordinate = new Vector2(1, 1);
                verts[1].TextureCoordinate = new Vector2(0, 1);
                verts[2].TextureCoordinate = new Vector2(1, 0);
                verts[3].TextureCoordinate = new Vector2(0, 0);
            }
            position = pos;

            fade = 1;
            this.type = type;
        }
        #endregion

        #region Update
        public void Update(GameTime gameTime)
        {
            position.Y += (float)gameTime.ElapsedGameTime.TotalSeconds * 2;
            // Starting from 1, fade reaches 0 after two seconds, while the popup climbs 4 units;
            // nothing here clamps it below 0.
            fade -= (float)gameTime.ElapsedGameTime.TotalSeconds * 0.5f;
        }
        #endregion

        #region Draw
        public void Draw(Camera camera)
        {
            effect.Parameters["World"].SetValue(Matrix.CreateTranslation(position));
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["Fade"].SetValue(fade);

            // Tests against depth without writing it, so the sprite is hidden by scene geometry
            // but does not hide later draws; depth state is restored after drawing.
            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            AvatarDash.game.mainGame.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            // Type 0 shows the +25 texture and any other value shows +50.
            if(type==0)
                AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = plus25;
            else
                AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = plus50;
            effect.CurrentTechnique.Passes[0].Apply();
            // Four strip vertices make the two triangles of the quad.
            AvatarDash.game.mainGame.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, verts, 0, 2);

            AvatarDash.game.mainGame.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
        #endregion
    }
}
