/*
 * Models a shark that shows as a spinning fin and can leap with its body, keeping a collision
 * sphere on the body. setPosition places the fin, puts the body 3 units lower and clears both
 * flags. Jump launches the body, Update slows it and moves the collision sphere, and Draw culls,
 * then draws fins and body with the rim effect.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarRun
{
    public class Shark
    {
        MeshTexture shark;
        MeshTexture sharkFins;

        Effect rimLight;

        public Vector3 finPos;
        public Vector3 sharkPos;

        Vector3 jumpVel;

        float finRot;

        public bool jumping;
        public bool offScreen;

        BoundingSphere bounds;

        public Shark(Vector3 pos)
        {
            shark = new MeshTexture();
            sharkFins = new MeshTexture();

            Model m = AvatarDash.game.Content.Load<Model>("AvatarDash/shark");
            shark.mesh = m.Meshes[0];
            // Each texture is read from the model's BasicEffect before that effect is replaced by
            // the rim effect, since the cast would fail after the swap.
            shark.texture = ((BasicEffect)m.Meshes[0].MeshParts[0].Effect).Texture;

            m = AvatarDash.game.Content.Load<Model>("AvatarDash/sharkFins");
            sharkFins.mesh = m.Meshes[0];
            sharkFins.texture = ((BasicEffect)m.Meshes[0].MeshParts[0].Effect).Texture;

            // The culling sphere comes from the fin mesh, tripled to match the fins' draw scale of
            // 3, and only setPosition moves its center.
            bounds = sharkFins.mesh.BoundingSphere;
            bounds.Radius *= 3.0f;

            rimLight = AvatarDash.game.Content.Load<Effect>("AvatarDash/RimEffect");
            shark.mesh.MeshParts[0].Effect = rimLight;
            sharkFins.mesh.MeshParts[0].Effect = rimLight;

            // The radius of 0.5 is set here, and setPosition then only moves the center.
            collision = new BoundingSphere(pos, 0.5f);

            setPosition(pos);

            jumpVel = Vector3.Zero;

            finRot = 0.0f;
        }

        public void setPosition(Vector3 pos)
        {
            finPos = pos;
            sharkPos = pos;
            sharkPos.Y -= 3.0f;
            bounds.Center = pos;
            offScreen = false;
            jumping = false;
            collision.Center = pos;
        }

        public BoundingSphere collision;

        public void Update(GameTime gameTime)
        {
            finRot += ((float)gameTime.ElapsedGameTime.TotalSeconds) * 2.0f;

            if (jumping)
            {
                // Damping and the fixed decrease apply per frame, e.g. a launch speed of 34
                // becomes 34 * 0.95 - 1 = 31.3 after one frame.
                jumpVel *= 0.95f;
                jumpVel -= Vector3.UnitY * 1.0f;
            }

            // jumpVel stays zero until a jump, so the body stays put until then.
            sharkPos += jumpVel * (float)gameTime.ElapsedGameTime.TotalSeconds;

            collision.Center = sharkPos;
        }

        public void Jump(float playerSpeed)
        {
            // A shark jumps only once until setPosition clears jumping.
            if (!jumping)
            {
                jumping = true;
                sharkPos.Y = 0;
                // Launch speed is twice the player speed capped at 17, e.g. a speed of 20 gives 34
                // units per second upward from Y 0.
                if (playerSpeed > 17.0f)
                {
                    playerSpeed = 17.0f;
                }
                jumpVel = Vector3.UnitY * playerSpeed * 2.0f;
                AvatarDash.game.soundBank.PlayCue("roar");                
            }
        }

        public void Draw(Camera camera)
        {
            // Drawing is skipped and offScreen set only when the fin sphere is wholly outside the
            // view and the fin lies at greater X than the camera.
            if (camera.Frustum.Contains(bounds) == ContainmentType.Disjoint && finPos.X > camera.Position.X)
            {
                offScreen = true;
                return;
            }

            rimLight.Parameters["Projection"].SetValue(camera.Projection);
            rimLight.Parameters["View"].SetValue(camera.View);
            rimLight.Parameters["EyePos"].SetValue(camera.Position);
            rimLight.Parameters["LightDir"].SetValue(new Vector3(0.0f, 1.0f, -1.0f));
            rimLight.Parameters["WaterTint"].SetValue(0.0f);

            rimLight.Parameters["World"].SetValue(Matrix.CreateScale(3f) * 
                Matrix.CreateRotationY(finRot) * Matrix.CreateTranslation(finPos));
            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = sharkFins.texture;
            rimLight.CurrentTechnique.Passes[0].Apply();
            sharkFins.mesh.Draw();

            // The body is scaled by 4, turned about Z by a net of about 1.57 radians and moved to
            // sharkPos.
            rimLight.Parameters["World"].SetValue(Matrix.CreateScale(4f) * Matrix.CreateRotationZ(3.14f) * 
                Matrix.CreateRotationZ(-1.57f) * Matrix.CreateTranslation(sharkPos));
            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = shark.texture;
            rimLight.CurrentTechnique.Passes[0].Apply();
            shark.mesh.Draw();
        }
    }
}
