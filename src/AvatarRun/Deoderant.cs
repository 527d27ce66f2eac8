/*
 * Draws a spinning bottle pickup whose model, effect and texture are static, shared by all
 * instances and loaded on first construction. Each instance keeps two slots, indexed 0 and 1,
 * across its scale, hit and deletable lists; Update spins it and shrinks hit slots, and Draw
 * renders one slot unless it is deletable.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using HarderPlatformer;

namespace AvatarRun
{
    public class Deoderant
    {
        private static Texture2D texture;
        private static Model model = null;
        private static Effect effect;
        private int stickType = -1;
        public BoundingSphere collision;
        public int scoreValue = 25;
        private List<float> scale = new List<float>();
        public List<bool> deletable = new List<bool>();
        public List<bool> hit = new List<bool>();
        private float rotation;
        public Vector3 position;

        /// <summary>
        /// Nulling model makes the next constructor call reload the model and effect.
        /// </summary>
        public static void clearStatics()
        {
            texture = null;
            model = null;
            effect = null;
        }

        public Deoderant(int type, Vector3 pos, float size)
        {
            // stickType starts at -1 for every new instance, so this load runs for any type other
            // than -1 and replaces the shared texture.
            if (stickType != type)
            {
                texture = AvatarDash.game.Content.Load<Texture2D>("bottle");
                stickType = type;
            }
               
            scale.Add(size);
            scale.Add(size);
            deletable.Add(false);
            deletable.Add(false);
            hit.Add(false);
            hit.Add(false);

            position = pos;
            rotation = 0f;

            if (model == null)
            {
                model = AvatarDash.game.Content.Load<Model>("bottleMesh");

                effect = AvatarDash.game.Content.Load<Effect>("RimEffect");
                model.Meshes[0].MeshParts[0].Effect = effect;
            }

            // BoundingSphere is a struct, so this copy is moved and scaled without touching the
            // mesh's own sphere.
            collision = model.Meshes[0].BoundingSphere;
            collision.Center = position;
            collision.Radius *= size;
        }

        public void Update(GameTime gameTime)
        {
            rotation += 3.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Shrinking happens per call, not per second: after ten updates a hit slot is at about
            // 0.35 of its size.
            if (hit[0])
                scale[0] *= 0.9f;
            if (hit[1])
                scale[1] *= 0.9f;
        }

        public void Draw(Camera camera, int id)
        {
            if (deletable[id])
                return;

            // XNA multiplies row vectors, so the bottle is scaled, then spun about Y, then placed
            // at position.
            effect.Parameters["World"].SetValue(Matrix.CreateScale(scale[id]) * Matrix.CreateRotationY(rotation) * Matrix.CreateTranslation(position));
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
            effect.Parameters["WaterTint"].SetValue(0f);
            effect.CurrentTechnique.Passes[0].Apply();

            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = texture;
            model.Meshes[0].Draw();
        }
    }
}
