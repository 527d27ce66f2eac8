/*
 * Holds one player's state and moves it each frame. Update applies stick input, a held-jump thrust
 * that weakens as jumpLength runs down, gravity and horizontal drag, then moves position and the
 * four rays to position plus (32,32). kill starts a death pause that Update counts down before
 * calling finishKill. While ended is set, Update shrinks the player toward the level end and then
 * advances the level. onGround is cleared at the end of every Update, so it is true only if
 * something sets it again before the next frame. Draw picks a 3D mesh, a rainbow ribbon with
 * sprites, or plain sprites by theme, so loadArt must have run for the current theme.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Utility = AvatarRun.Utility;
using Microsoft.Xna.Framework.Audio;

namespace HarderPlatformer
{
	//This Class is what the player uses, certain aspects of the player's behavior is determined here
	public class Player
	{

		/// <summary>
		/// Horizontal velocity is multiplied by this once per frame, not scaled by dt, so the
		/// slowdown per second depends on frame rate.
		/// </summary>
		private float drag = .88f;
		public float rayLength = 32f;

		public Vector2 startPosition = new Vector2();

		/// <summary>
		/// Full stick tilt adds 64 * 88 = 5632 units per second squared to velocity.X, before drag.
		/// </summary>
		private float speed = 88;
		private float gravity = 4000f;
		/// <summary>
		/// While A is held the upward push per second is jumpPower * (jumpLength / .75); with
		/// jumpLength at .3 that is 4800, against gravity's 4000.
		/// </summary>
		private float jumpPower = 12000f;
		public float totalJump = .3f;

		public Vector2 position;
		public Vector2 velocity;

		/// <summary>
		/// Drawing scale: 1 normally, multiplied by .95 each frame while ended until it drops to
		/// .05 or below.
		/// </summary>
		private float shrink = 1;

		public float killPause = 1f;

		public Texture2D texture;

		private Texture2D eye;

		private Model model;
		private Model eyeModel;

		private Effect effect;

		private float eyeRotation = 0f;
		private float eyeRotTarget = 0f;

		private Vector2 eyePosition = new Vector2();

		public Ray rayDown;
		public Ray rayUp;
		public Ray rayLeft;
		public Ray rayRight;

		public bool started;
		public bool ended;

		/// <summary>
		/// Seconds of jump thrust left. Any airborne frame without A held sets it to 0, so a
		/// released jump cannot be resumed mid-air.
		/// </summary>
		public float jumpLength = .10f;
		public bool onGround;

		public int deaths;

		public bool dead;


		private Texture2D leg;
		private Texture2D body;
		private Texture2D arm;
		private Texture2D rainbow;

		/// <summary>
		/// Pivots and offsets are in unscaled sprite pixels; Draw applies them at quarter scale,
		/// and Update negates the X of legPos and armPos when facing changes.
		/// </summary>
		private Vector2 armOrigin = new Vector2(22, 10);
		private Vector2 bodyOrigin = new Vector2(128, 20);
		private Vector2 legOrigin = new Vector2(16, 12);

		private Vector2 legPos = new Vector2(30, 216);
		private Vector2 armPos = new Vector2(15, 161);

		private float legRot = 0;
		private float armRot = 0;

		private bool flip = false;

		/// <summary>
		/// Trail of recent positions for the rainbow ribbon; Update keeps at most 30.
		/// </summary>
		public List<Vector2> positions = new List<Vector2>();



		private List<CustomAnim> customAnims = new List<CustomAnim>();

		private Vector2 leprechaunOffset = new Vector2(30, 0);

		AvatarDescription avatarDescription;
		AvatarRenderer avatarRenderer;
		private AvatarAnimation avatarAnimation;

		/// <summary>
		/// Vertical scale of the Color-theme mesh, eased toward .9 on the ground and 1.15 in the
		/// air.
		/// </summary>
		private float squish = 1;

		private int currentAnim = 0;


		//Contructor
		public Player()
		{
			loadArt();
			// position is still zero here; reset right after moves every ray origin to
			// startPosition plus (32,32).
			rayDown = new Ray(new Vector3(position,0), Vector3.UnitY);
			rayUp = new Ray(new Vector3(position, 0), -Vector3.UnitY);
			rayLeft =new Ray(new Vector3(position, 0), Vector3.Left);
			rayRight = new Ray(new Vector3(position, 0), Vector3.Right);
			started = false;
			ended = false;

			reset();
		}

		//This method loads art specified by the current theme
		public void loadArt()
		{

			// Any theme not matched below, Rainbow included, keeps the empty prefix and loads the
			// unprefixed player and eye textures.
			String artPath = "";
			if (Game1.game.theme == ArtTheme.Grid)
			{
				artPath = "grid_";
			}
			else if (Game1.game.theme == ArtTheme.Inverted)
			{
				artPath = "inverted_";
			}
			else if (Game1.game.theme == ArtTheme.Simple3D)
			{
				artPath = "simple3d_";
			}
			else if (Game1.game.theme == ArtTheme.Color)
			{
				artPath = "color_";
			}

			velocity = Vector2.Zero;
			texture = Game1.game.Content.Load<Texture2D>(artPath + "player");
			eye = Game1.game.Content.Load<Texture2D>(artPath + "eye");

			// Only the two mesh themes attach the effect to the first mesh part of each model,
			// which is the only part Draw renders.
			if (Game1.game.theme == ArtTheme.Simple3D)
			{
				model = Game1.game.Content.Load<Model>("simple3d_playermesh");
				eyeModel = Game1.game.Content.Load<Model>("simple3d_eyemesh");
				effect = Game1.game.Content.Load<Effect>("SimpleEffect");
				model.Meshes[0].MeshParts[0].Effect = effect;
				eyeModel.Meshes[0].MeshParts[0].Effect = effect;
			}
			else if (Game1.game.theme == ArtTheme.Color)
			{
				model = Game1.game.Content.Load<Model>("color_playermesh");
				eyeModel = Game1.game.Content.Load<Model>("simple3d_eyemesh");
				effect = Game1.game.Content.Load<Effect>("UnlitEffect");
				model.Meshes[0].MeshParts[0].Effect = effect;
				eyeModel.Meshes[0].MeshParts[0].Effect = effect;
			}
			else if (Game1.game.theme == ArtTheme.Rainbow)
			{
				effect = Game1.game.Content.Load<Effect>("RibbonEffect");
				arm = Game1.game.Content.Load<Texture2D>("leprechaun_arm");
				body = Game1.game.Content.Load<Texture2D>("leprechaun_body");
				leg = Game1.game.Content.Load<Texture2D>("leprechaun_leg");
				rainbow = Game1.game.Content.Load<Texture2D>("rainbow");

			}
		}


		//Resets the level ( restarts )
		public void reset()
		{
			Game1.game.currentLevelTime = 0;
			position = startPosition;
			started = false;
			ended = false;
			jumpLength = totalJump;
			shrink = 1;
			dead = false;

			// Every ray shares one origin, the same (32,32) centre offset Draw uses for the plain
			// sprite.
			Vector2 pos = new Vector2(32, 32);
			rayDown.Position = new Vector3(position + pos, 0);
			rayUp.Position = new Vector3(position + pos, 0);
			rayLeft.Position = new Vector3(position + pos, 0);
			rayRight.Position = new Vector3(position + pos, 0);

			velocity = Vector2.Zero;
		}

		public void kill()
		{

			// Ignores further hits during the death pause so they add no deaths.
			if (dead)
				return;

			Game1.game.firstTimeOnLevel = false;
			Game1.game.showLevelText = false;

			deaths++;

			// Equality raises the skip offer only on exactly the skipDeathCount-th death, and
			// never on the last level.
			if (deaths == Game1.game.skipDeathCount &&
				Game1.game.currentLevel < Game1.game.maxLevels - 1)
				Game1.game.wantSkip = true;

			Game1.game.addDeath();

			shrink = 1;
			killPause = .75f;
			dead = true;
			Game1.game.bloodParticles.Spawn(position);
			velocity = Vector2.Zero;

			// Emptying the trail keeps the ribbon from joining the death spot to the respawn
			// point.
			positions.Clear();

			if (Game1.game.soundsOn)
				Game1.game.explosions[Game1.game.random.Next(5)].Play();
		}

		/// <summary>
		/// Ends the death pause and returns the player to the start. Unlike reset, it leaves shrink
		/// and velocity alone, as kill has already reset them.
		/// </summary>
		public void finishKill()
		{
			jumpLength = totalJump;
			position = startPosition;
			started = false;
			dead = false;
			Game1.game.currentLevelTime = 0;
			ended = false;

			Vector2 pos = new Vector2(32, 32);
			rayDown.Position = new Vector3(position + pos, 0);
			rayUp.Position = new Vector3(position + pos, 0);
			rayLeft.Position = new Vector3(position + pos, 0);
			rayRight.Position = new Vector3(position + pos, 0);
		}


		//Updates the player ( called every frame )
		public void Update(GameTime gameTime)
		{

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// Nothing else runs while dead; on the frame killPause reaches 0 finishKill respawns
			// the player and input resumes the next frame.
			if (dead)
			{
				killPause -= dt;

				if (killPause <= 0)
					finishKill();

				return;
			}

			if (ended)
			{

				// At .95 per frame, shrink falls below .05 after 59 frames (.95^59 is about .048),
				// about one second at 60 frames per second.
				shrink *= .95f;

				Vector2 dir = Game1.game.level.end + new Vector2(32, 32) - position;

				// Moves by dt times the remaining gap, so the player eases toward the end point's
				// centre instead of travelling at a set speed.
				position += dir * dt ;



				if (shrink <= .05f)
				{

					int beaten = Game1.game.currentLevel;
					Game1.game.NextLevel();
					// NextLevel moves currentLevel on, so the level just beaten is the one kept before it.
					// The check leaves out user levels, which have no flag.
					if (beaten < Game1.game.maxLevels)
					{
						Game1.game.gameData.levelBeat[beaten] = true;
						Game1.game.checkUnlocks();
					}

				}

				return;
			}

			if (Game1.game.theme == ArtTheme.Color)
			{
				// Moves 30% of the way per frame on the ground and 10% in the air; landing from 1
				// gives 1 + (.9 - 1) * .3 = .97.
				if (onGround)
					squish = squish + (.9f - squish) * .3f;
				else
					squish = squish + (1.15f - squish) * .1f;
			}
			else
				squish = 1;

			//Handling input and gravity
			GamePadState g = GamePad.GetState(Game1.game.playerIndex);

			Vector2 left = g.ThumbSticks.Left;

			velocity.X += left.X * 64 * speed * dt;


			// Thrust continues in the air while A is held and time remains; the jump sound plays
			// only on frames that begin on the ground.
			if (jumpLength > 0 && GamePad.GetState(Game1.game.playerIndex).IsButtonDown(Buttons.A))
			{
				if (onGround)
				{
					if (Game1.game.soundsOn)
						Game1.game.jumps[Game1.game.random.Next(2)].Play();
				}
				// Y grows downward here since gravity adds to it; at 60 frames per second with
				// jumpLength .3 this takes 12000 * .4 / 60 = 80 off velocity.Y.
				velocity.Y -= jumpPower * (jumpLength / .75f) * dt;
				jumpLength -= dt;
			}
			else
			{
				// On the ground jumpLength is left unchanged, so releasing A there does not use up
				// the jump.
				if (!onGround)
					jumpLength = 0;

				velocity.Y += gravity * dt;
			}



			position += velocity * dt;
			// Position moves with the pre-drag velocity; drag touches only X, so vertical speed
			// changes only through thrust and gravity here.
			velocity.X *= drag;

			Vector2 pos = new Vector2(32, 32);
			rayDown.Position = new Vector3(position + pos, 0);
			rayUp.Position = new Vector3(position + pos, 0);
			rayLeft.Position = new Vector3(position + pos, 0);
			rayRight.Position = new Vector3(position + pos, 0);

			// Target angle is chosen by ground, falling (positive Y) or rising, each split by the
			// sign of velocity.X; zero X is treated like positive.
			if (onGround)
			{
				if (velocity.X < 0)
					eyeRotTarget = 3.14f;
				else
					eyeRotTarget = 0;

			}
			else if (velocity.Y > 0)
			{
				if (velocity.X < 0)
					eyeRotTarget = MathHelper.Pi + MathHelper.PiOver4;
				else
					eyeRotTarget = MathHelper.PiOver4;
			}
			else
			{
				if (velocity.X < 0)
					eyeRotTarget = MathHelper.PiOver2 + MathHelper.PiOver4;
				else
					eyeRotTarget = -MathHelper.PiOver4;
			}

			if (eyeRotation != eyeRotTarget)
			{
				// Each frame removes 10 * dt of the gap. A gap above Pi is replaced by TwoPi minus
				// it; from 3.14 toward -PiOver4 the gap of about 3.93 becomes about 2.35.
				float diff =eyeRotation - eyeRotTarget;

				if (diff > MathHelper.Pi)
				{
					diff = MathHelper.TwoPi - diff;
				}

				eyeRotation -= diff * dt * 10;
			}

			//Animations
			if (Game1.game.theme == ArtTheme.Rainbow)
			{
				// Limb phase advances by |velocity.X| / 32 radians per second, so limbs swing
				// faster with speed and stop when still.
				armRot += Math.Abs(velocity.X) * (float)gameTime.ElapsedGameTime.TotalSeconds / 32;
				legRot += Math.Abs(velocity.X) * (float)gameTime.ElapsedGameTime.TotalSeconds / 32;

				if (velocity.X < 0)
				{
					// Offsets are mirrored only on the frame facing changes; at zero X speed the
					// facing is kept.
					if (flip == false)
					{
						armPos.X = -armPos.X;
						legPos.X = -legPos.X;
					}
					flip = true;
				}
				else if (velocity.X > 0)
				{
					if (flip == true)
					{
						armPos.X = -armPos.X;
						legPos.X = -legPos.X;
					}
					flip = false;
				}

				// A point is added every frame, standing still too; Draw later drops points that
				// repeat their predecessor.
				positions.Add(position);

				if (positions.Count > 30)
				{
					positions.RemoveAt(0);
				}
			}

			onGround = false;

			// Runs after this frame's physics, so the player has already moved when the pause menu
			// opens at its first item.
			if (Game1.game.buttonJustPressed(Buttons.Start))
			{
				Game1.game.paused = true;
				Game1.game.pauseItem = 0;
			}


		}


		//Draws the player in 2D or 3D depending on theme
		public void Draw(Vector3 camOffset)
		{
			// Nothing is drawn during the death pause.
			if (dead)
				return;

			// In the main menu every theme falls through to the plain sprite branch.
			if (!Game1.game.inMainMenu)
			{
				if (Game1.game.theme == ArtTheme.Simple3D || Game1.game.theme == ArtTheme.Color)
				{
					effect.Parameters["View"].SetValue(Utility.Camera.View);
					effect.Parameters["Projection"].SetValue(Utility.Camera.Projection);
					// Squashes by squish, scales by shrink, then places at depth -128; the Y shift
					// 20 * (1 - squish) is +2 at squish .9. The eye mesh is not squished.
					effect.Parameters["World"].SetValue(Matrix.CreateScale(new Vector3(1, squish, 1)) * Matrix.CreateScale(shrink) * Matrix.CreateTranslation(new Vector3(position.X, position.Y + 20 * (1 - squish), -128)));
					Game1.game.GraphicsDevice.Textures[0] = texture;
					model.Meshes[0].Draw();

					effect.Parameters["World"].SetValue(Matrix.CreateScale(shrink) * Matrix.CreateRotationY(1.57f) * Matrix.CreateRotationZ(eyeRotation + 1.57f) * Matrix.CreateTranslation(new Vector3(position.X, position.Y, -128)));
					Game1.game.GraphicsDevice.Textures[0] = eye;
					eyeModel.Meshes[0].Draw();

					return;
				}
			}

			if (Game1.game.theme == ArtTheme.Rainbow && !Game1.game.inMainMenu)
			{
				SpriteEffects spriteEffect = SpriteEffects.None;

				// r and a are the two legs' phase offsets, swapped when facing left.
				float r = 3.14f;
				float a = 0;

				if (flip == true)
				{
					r = 0;
					a = 3.14f;
					spriteEffect = SpriteEffects.FlipHorizontally;
				}

				// Walking backward lets RemoveAt shrink the list without disturbing pairs still to
				// be compared.
				for (int i = positions.Count - 1; i >= 1; i--)
				{
					Vector3 dir = new Vector3(positions[i] - positions[i - 1], 0);

					if (dir.Length() == 0)
					{
						positions.RemoveAt(i);
					}
				}

				if (positions.Count > 2)
				{

					// Two vertices for each point from index 1 on gives Count * 2 - 2; a triangle
					// strip of N vertices draws N - 2 triangles.
					VertexPositionTexture[] vertices = new VertexPositionTexture[positions.Count * 2 - 2];

					for (int i = 1; i < positions.Count; i++)
					{
						// A point at exactly (0,0) is skipped, and its two vertices keep their
						// default values.
						if (positions[i].X != 0 || positions[i].Y != 0)
						{
							Vector3 dir = new Vector3(positions[i] - positions[i - 1], 0);

							if (dir.Length() != 0)
							{
								dir.Normalize();

								Vector3 normal = Vector3.Cross(dir, Vector3.UnitZ);

								// The newest point gets a vertical normal, so the ribbon's head
								// ends upright.
								if (i == positions.Count - 1)
									normal = Vector3.UnitY;


								// U runs from 1 / (Count - 1) at the oldest drawn point to 1 at
								// the newest, with V 0 and 1 on the two edges.
								float c = (float)i / (float)(positions.Count - 1);



								int startIndex = (i - 1) * 2;

								// The ribbon is 25 units either side of the path, offset by -10 in
								// Y and placed at the player's depth of -128.
								vertices[startIndex].Position = new Vector3(positions[i], -128) - normal * 100 * .25f - Vector3.UnitY * 10;
								vertices[startIndex + 1].Position = new Vector3(positions[i], -128) + normal * 100 * .25f - Vector3.UnitY * 10;

								vertices[startIndex].TextureCoordinate = new Vector2(c, 1);
								vertices[startIndex + 1].TextureCoordinate = new Vector2(c, 0);

							}
						}
					}

					Game1.game.GraphicsDevice.Textures[0] = rainbow;
					effect.Parameters["View"].SetValue(Utility.Camera.View);
					effect.Parameters["Projection"].SetValue(Utility.Camera.Projection);
					effect.Parameters["World"].SetValue(Matrix.Identity);
					effect.CurrentTechnique.Passes[0].Apply();
					Game1.game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, vertices.Length - 2);
				}


				// Translating by minus camPos plus camOffset lets sprites be drawn at world
				// positions.
				Game1.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Matrix.CreateTranslation(-new Vector3(Game1.game.camPos.X, Game1.game.camPos.Y, 0) + camOffset));

				// Limb sprites are drawn at quarter scale, so their offsets and bob amplitude are
				// scaled by .25 to match.
				Game1.game.spriteBatch.Draw(leg, leprechaunOffset + position + (legPos  * .25f) + new Vector2(0, (float)Math.Cos(legRot + r) * 10 * .25f), null, Color.White, (float)Math.Sin(legRot + 3.14f) * .9f + .3f, legOrigin, .25f, spriteEffect, 1);

				Game1.game.spriteBatch.Draw(body, leprechaunOffset + position , null, Color.White, 0, bodyOrigin, .25f, spriteEffect, 1);
				Game1.game.spriteBatch.Draw(arm, leprechaunOffset + position + (armPos  * .25f), null, Color.White, (float)(Math.Sin(armRot) * .8f), armOrigin, .25f, spriteEffect, 1);


				Game1.game.spriteBatch.Draw(leg, leprechaunOffset + position + (legPos * .25f) + new Vector2(0, (float)Math.Cos(legRot + a) * 10 * .25f), null, Color.White, (float)Math.Sin(legRot) * .9f + .3f, legOrigin, .25f, spriteEffect, 1);


				Game1.game.spriteBatch.End();

			}
			else
			{
				Game1.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Matrix.CreateTranslation(-new Vector3(Game1.game.camPos.X, Game1.game.camPos.Y, 0) + camOffset));


				// Origin (32,32) placed at position plus (32,32) keeps the sprite's centre fixed
				// while shrink scales it, and the eye turns about that same centre.
				Game1.game.spriteBatch.Draw(texture, position + new Vector2(32, 32), null, Color.White, 0, new Vector2(32, 32), shrink, SpriteEffects.None, 0);
				Game1.game.spriteBatch.Draw(eye, position + new Vector2(32, 32), null, Color.White, eyeRotation, new Vector2(32, 32), shrink, SpriteEffects.None, 0);

				Game1.game.spriteBatch.End();

			}

		}
	}
}
