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
    /// <summary>
    /// Model, texture and effect are static, so every obstacle shares the most recently loaded
    /// type; clearStatics drops them so they load again.
    /// </summary>
    public class FallingObstacle
    {
        static public void clearStatics()
        {
            model = null;
            texture = null;
            effect = null;
        }

        int type = -1;
        static Model model;
        static Texture2D texture;
        static Effect effect;
        public List<bool> deletable = new List<bool>();
        

        //SOUND
        Cue fallCue;

        //GRAPHICS
        //list of vert locations
        public List<Vector3> chunkPos = new List<Vector3>();
        public List<Vector3> chunkVel = new List<Vector3>();
        public List<float> chunkScale = new List<float>();

        //COLLISION
        public BoundingSphere collision;

        //position
        public Vector3 position;
        public float targetHeight;
    
        public bool falling;
        public bool alreadyFell;
        bool smashed;

        public FallingObstacle(int type, Vector3 pos, float target)
        {
            // type always starts at -1 on a new instance, so this branch runs on every
            // construction and reloads the shared model.
            if (this.type != type)
            {
                if (type == 0)
                {
                    model = AvatarDash.game.Content.Load<Model>("AvatarDash/breakableCoconut");
                    texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/coconut");
                }
                else
                {
                    model = AvatarDash.game.Content.Load<Model>("AvatarDash/breakableCheese");
                    texture = AvatarDash.game.Content.Load<Texture2D>("AvatarDash/cheeseTex");
                }
                this.type = type;
                effect = AvatarDash.game.Content.Load<Effect>("AvatarDash/RimEffect");
                // One chunk per mesh lets each piece of the breakable model fly apart on its own
                // after a smash.
                for (int i = 0; i < model.Meshes.Count; i++)
                {
                    model.Meshes[i].MeshParts[0].Effect = effect;
                    chunkPos.Add(Vector3.Zero);
                    chunkVel.Add(Vector3.Zero);
                    chunkScale.Add(1);
                }
            }
            // Two flags, one per id given to Draw, let each view hide the obstacle on its own.
            deletable.Add(false);
            deletable.Add(false);

            position = pos;
            targetHeight = target;

            // The sphere is scaled by 5 to match the CreateScale(5) used when drawing.
            collision = model.Meshes[0].BoundingSphere;
            collision.Center = position;
            collision.Radius *= 5;

            alreadyFell = false;
        }

        public void playFall()
        {
            fallCue = AvatarDash.game.soundBank.GetCue("rockFall");
            fallCue.Play();
        }

        public void Smash()
        {
            smashed = true;

            for (int i = 0; i < chunkPos.Count; i++)
            {
                Vector3 dir = Vector3.Zero;
                // X falls in -25..24.5, Z in -50..49 and Y in -20..79, so most chunks fly upward.
                // A zero vector is possible here and would normalize to NaN.
                dir.X = AvatarDash.game.random.Next(100) - 50;
                dir.X *= 0.5f;
                dir.Y = AvatarDash.game.random.Next(100) - 20;
                dir.Z = AvatarDash.game.random.Next(100) - 50;
                dir.Normalize();

                // Every chunk starts at speed 15, with gravity of 5 per second taking effect in
                // Update.
                chunkVel[i] = dir * 15;
            }
        }

        public void Update(GameTime gameTime)
        {
            if (falling)
            {
                alreadyFell = true;
                // The obstacle falls at 25 units per second and is clamped to targetHeight so it
                // never sinks below.
                position.Y -= (float)gameTime.ElapsedGameTime.TotalSeconds * 25;
                collision.Center = position;

                if (position.Y <= targetHeight)
                {
                    position.Y = targetHeight;
                    falling = false;
                    // Each player gets its own dust emitter, chosen by the menu theme.
                    AvatarDash.game.soundBank.PlayCue("rockLand");

                    for (int i = 0; i < AvatarDash.game.players.Count; i++)
                    {
                        if (AvatarDash.game.menus.selectedTheme == 0)
                        {
                            AvatarDash.game.players[i].particleEmitters.Add(
                                new ParticleEmitter(position, "AvatarDash/particle_sand", 2, 10, 1, true, false, 2, true));
                        }
                        else
                        {
                            AvatarDash.game.players[i].particleEmitters.Add(
                                new ParticleEmitter(position, "AvatarDash/particle_snow", 2, 10, 1, true, false, 2, true));
                        }
                    }
                    //stop playing that looongg sound
                    fallCue.Stop(AudioStopOptions.Immediate);
                }
            }

            if (smashed)
            {
                for (int i = 0; i < chunkPos.Count; i++)
                {
                    Vector3 temp = chunkVel[i];
                    temp.Y -= 5 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    chunkVel[i] = temp;
                    chunkPos[i] += chunkVel[i] * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // A scale of 0.95 per frame means chunks shrink faster at higher frame rates.
                    chunkScale[i] *= 0.95f;
                }
            }

        }

        public void Draw(Camera camera, int id)
        {
            if (deletable[id]) return;
            // The X rotation of -1.57 stands the model upright.
            Matrix world = Matrix.CreateScale(5) *
                Matrix.CreateRotationX(-1.57f) *  
                Matrix.CreateTranslation(position);

            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
            effect.Parameters["WaterTint"].SetValue(0f);
            effect.CurrentTechnique.Passes[0].Apply();
            AvatarDash.game.mainGame.GraphicsDevice.Textures[0] = texture;

            for (int i = 0; i < model.Meshes.Count; i++)
            {
                effect.Parameters["World"].SetValue(
                    Matrix.CreateScale(chunkScale[i]) *
                    world *
                    Matrix.CreateTranslation(chunkPos[i]));
                model.Meshes[i].Draw();
            }
        }


    }
}
