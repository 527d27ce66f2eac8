/*
 * Drives an avatar's skeleton from a set of loaded animation clips and cross-fades between them.
 * The constructor loads six clips and sets their frame rates and looping. Play queues a target
 * clip, and each Update advances a shared clock and writes either the current clip's pose or a
 * blend of current and target into one bone array. BoneTransforms exposes that array read-only,
 * and the clips' end event together with Update decide when canChangeAnim lets a new clip start.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AvatarRun
{
    public class AvatarAnimationController
    {
        #region Fields
        /// <summary>
        /// Clips keyed by AvatarAnims; every lookup in this class indexes it directly, so a missing
        /// key throws.
        /// </summary>
        Dictionary<AvatarAnims, AvatarAnimationEx> animations;

        Player owner;

        /// <summary>
        /// Written in place every Update; boneTransforms wraps this same array, so readers see each
        /// new pose without a new collection.
        /// </summary>
        Matrix[] avatarBones = new Matrix[AvatarRenderer.BoneCount];

        ReadOnlyCollection<Matrix> boneTransforms;

        AvatarAnimationEx currentAnimation;
        /// <summary>
        /// Clip being faded in; null when no blend is running, which Update uses to choose the
        /// simple or the blended path.
        /// </summary>
        public AvatarAnimationEx targetAnimation;

        public Dictionary<AvatarAnims, AvatarAnimationEx> Animations
        {
            get { return animations; }
            set 
            { 
                animations = value; 
            } 
        }

        public AvatarAnimationEx CurrentAnimation
        {
            get { return currentAnimation; }
        }

        /// <summary>
        /// Length of the fade; Play overwrites it, with 250 ms for looping targets and the caller's
        /// time for non-looping ones.
        /// </summary>
        TimeSpan blendTotalTime = new TimeSpan(0, 0, 0, 0, 250);
        TimeSpan blendCurrentTime;

        /// <summary>
        /// Playback position shared by the current clip and, during a blend, by a looping target.
        /// </summary>
        TimeSpan animationTime;

        /// <summary>
        /// Cleared while a non-looping clip plays; set again by the clip's end event or by Update
        /// once the clock passes the clip's length.
        /// </summary>
        public bool canChangeAnim = true;
        #endregion

        #region Constructor
        public AvatarAnimationController(ContentManager Content, Player player, AvatarAnims startingAnimation)
        {
            owner = player;
            animations = new Dictionary<AvatarAnims, AvatarAnimationEx>();

            animations.Add(AvatarAnims.Run, Content.Load<AvatarAnimationEx>("AvatarDash/avatar_run"));
            animations.Add(AvatarAnims.Jump, Content.Load<AvatarAnimationEx>("AvatarDash/avatar_jump"));
            animations.Add(AvatarAnims.Mugshot, Content.Load<AvatarAnimationEx>("AvatarDash/avatar_mugshot"));
            animations.Add(AvatarAnims.Freefall, Content.Load<AvatarAnimationEx>("AvatarDash/avatar_freefall"));
            animations.Add(AvatarAnims.FallDown, Content.Load<AvatarAnimationEx>("AvatarDash/avatar_fallDown"));
            animations.Add(AvatarAnims.Roll, Content.Load<AvatarAnimationEx>("AvatarDash/avatar_roll"));

            currentAnimation = animations[startingAnimation];

            animationTime = TimeSpan.Zero;

            boneTransforms = new ReadOnlyCollection<Matrix>(avatarBones);

            // Set frame rate and other avatar animation settings
            for (int i = 0; i < 6; i++)
            {
                // The indices 0 to 5 are cast to AvatarAnims, so these defaults reach the entries
                // whose enum values are 0 through 5 before the per-clip overrides below.
                animations[(AvatarAnims)i].FramesPerSecond = 30;
                animations[(AvatarAnims)i].type = (AvatarAnims)i;
                animations[(AvatarAnims)i].AvatarEnd +=new AvatarAnimationEndReachedHandler(AvatarAnimationController_AvatarEnd);
            }

            animations[AvatarAnims.Run].Loop = true;
            animations[AvatarAnims.Jump].Loop = true;

            animations[AvatarAnims.Run].FramesPerSecond = 35;
            animations[AvatarAnims.Jump].FramesPerSecond = 35;

            animations[AvatarAnims.FallDown].FramesPerSecond = 60;
            animations[AvatarAnims.Freefall].FramesPerSecond = 30;

            animations[AvatarAnims.Roll].FramesPerSecond = 40;
        }
        #endregion

        #region Methods
        public void setJumpExpression()
        {
            AvatarExpression exp = new AvatarExpression();
            exp.Mouth = AvatarMouth.Angry;
            exp.LeftEye = AvatarEye.LookDown;
            exp.RightEye = AvatarEye.LookDown;
            // Expression writes to the current clip, so a clip still blending in as target keeps
            // its own expression until it becomes current.
            this.Expression = exp;
        }

        public void setFallExpression()
        {
            AvatarExpression exp = new AvatarExpression();
            exp.Mouth = AvatarMouth.PhoneticDth;
            exp.LeftEye = AvatarEye.Shocked;
            exp.RightEye = AvatarEye.Shocked;
            this.Expression = exp;
        }

        public void setRunExpression()
        {
            AvatarExpression exp = new AvatarExpression();
            exp.Mouth = AvatarMouth.Neutral;
            exp.LeftEye = AvatarEye.Neutral;
            exp.RightEye = AvatarEye.Neutral;
            this.Expression = exp;
        }

        public void setWinExpression()
        {
            AvatarExpression exp = new AvatarExpression();
            exp.Mouth = AvatarMouth.Happy;
            exp.LeftEye = AvatarEye.Happy;
            exp.RightEye = AvatarEye.Happy;
            this.Expression = exp;
        }

        public void setLoseExpression()
        {
            AvatarExpression exp = new AvatarExpression();
            exp.Mouth = AvatarMouth.Sad;
            exp.LeftEye = AvatarEye.Sad;
            exp.RightEye = AvatarEye.Sad;
            this.Expression = exp;
        }

        public void setRunSpeed(float speed)
        {
            // Scales frame rate around 35 at speed 5.5; e.g. speed 11 gives 35 + (int)(35 * 0.75)
            // = 61 for Run and 35 + (int)(35 * 0.3) = 45 for Jump, and speed 0 gives 35 - 26 = 9
            // for Run.
            int framesPerSecond = 35+(int)(((speed / 5.5f * 35)-35)*0.75);
            animations[AvatarAnims.Run].FramesPerSecond = framesPerSecond;

            framesPerSecond = 35 + (int)(((speed / 5.5f * 35) - 35) * 0.3);
            animations[AvatarAnims.Jump].FramesPerSecond = framesPerSecond;
        }

        /// <summary>
        /// Handles the end event of every clip, but only a non-looping clip reaching its end
        /// re-enables changes.
        /// </summary>
        void AvatarAnimationController_AvatarEnd(object sender, EventArgs e)
        {
            AvatarAnimationEx a = sender as AvatarAnimationEx;
            if (a.Loop)
                return;

            canChangeAnim = true;
        }
        #endregion

        #region Update
        public void Update(TimeSpan elapsedAnimationTime)
        {
            this.animationTime += elapsedAnimationTime;
            if (currentAnimation.Loop)
            {
                // Looping clips wrap to zero once the clock passes their length.
                if (animationTime.TotalSeconds > currentAnimation.TotalLength)
                    animationTime = new TimeSpan(0, 0, 0, 0);
            }
            else
            {
                // Only Roll returns to Run by itself, once it has played to its end.
                if(currentAnimation.type == AvatarAnims.Roll)
                if (animationTime.TotalSeconds > currentAnimation.TotalLength)
                {
                    // Run loops, so Play takes its fixed 250 ms fade and ignores this zero.
                    Play(this.Animations[AvatarAnims.Run], 0);
                }
            }

            if (targetAnimation == null)
            {
                // Re-enables changes once a non-looping clip has run past its length with no blend
                // pending.
                if (animationTime.TotalSeconds > currentAnimation.TotalLength)
                    canChangeAnim = true;
                
                currentAnimation.GetBoneTransformsForTime((float)animationTime.TotalSeconds).CopyTo(avatarBones, 0);
                return;
            }

            // Interpolate the bone transforms for the two animations

            ReadOnlyCollection<Matrix> currentTransforms = new ReadOnlyCollection<Matrix>(currentAnimation.GetBoneTransformsForTime((float)animationTime.TotalSeconds));
            ReadOnlyCollection<Matrix> targetTransforms;
            // A non-looping target is sampled from its own start via the blend clock; a looping
            // one stays in step with the shared clock.
            if (!targetAnimation.Loop)
            {
                targetTransforms = new ReadOnlyCollection<Matrix>(targetAnimation.GetBoneTransformsForTime((float)blendCurrentTime.TotalSeconds));
            }
            else
            {
                targetTransforms = new ReadOnlyCollection<Matrix>(targetAnimation.GetBoneTransformsForTime((float)animationTime.TotalSeconds));
            }
            blendCurrentTime += elapsedAnimationTime;
            // Fraction of the fade done; e.g. 100 ms into a 250 ms fade gives 0.4, and a zero fade
            // time reaches 1 on the first update with positive elapsed time.
            float blend = (float)(blendCurrentTime.TotalSeconds / blendTotalTime.TotalSeconds);

            // if blend is 1, that means that the second animation has been niftily faded into
            if (blend >= 1.0f)
            {
                // Switch current animation to target
                if (!targetAnimation.Loop)
                {
                    // Carries the non-looping clip on from the point the fade reached instead of
                    // restarting it.
                    animationTime = blendCurrentTime;
                }
                currentAnimation = targetAnimation;
                targetAnimation = null;
                blend = 1.0f;
            }

            // Each bone is split into rotation and translation, slerped and lerped separately,
            // then recombined as rotation times translation.
            for (int x = 0; x < avatarBones.Length; x++)
            {
                // Interpolate with quaternions
                Quaternion sourceQuaternion = Quaternion.CreateFromRotationMatrix(currentTransforms[x]);
                Quaternion destQuaternion = Quaternion.CreateFromRotationMatrix(targetTransforms[x]);
                Quaternion finalQuaternion;
                Quaternion.Slerp(ref sourceQuaternion, ref destQuaternion, blend, out finalQuaternion);

                // Interpolate translations
                Vector3 sourceTranslation = currentTransforms[x].Translation;
                Vector3 destTranslation = targetTransforms[x].Translation;
                Vector3 finalTranslation;
                Vector3.Lerp(ref sourceTranslation, ref destTranslation, blend, out finalTranslation);

                avatarBones[x] = Matrix.CreateFromQuaternion(finalQuaternion) * Matrix.CreateTranslation(finalTranslation);
            }
        }
        #endregion

        #region Properties
        public AvatarExpression Expression
        {
            get { return currentAnimation.Expression; }
            set { currentAnimation.Expression = value; }
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return this.boneTransforms; }
        }
        #endregion

        #region Change animation
        // Change to a new animation
        public void Play(AvatarAnimationEx nextAnimation, int blendTime)
        {
            // Once the game is over and the fall animation is showing, no further change is
            // accepted.
            if (!(owner.gameOver && currentAnimation.type == AvatarAnims.FallDown))
            {
                if (currentAnimation != nextAnimation)
                {
                    // Ignores requests for the clip already playing or already fading in, so a
                    // repeated call does not restart the fade.
                    if (targetAnimation != nextAnimation)
                    {
                        if (AvatarDash.game.menus.currentScreen == Screens.Ingame)
                        {
                            if (nextAnimation.Loop != true)
                            {
                                // A non-looping clip restarts the shared clock and blocks further
                                // changes until it ends.
                                animationTime = TimeSpan.Zero;
                                targetAnimation = nextAnimation;
                                blendTotalTime = new TimeSpan(0, 0, 0, 0, blendTime);
                                canChangeAnim = false;
                                blendCurrentTime = new TimeSpan(0);
                            }
                            else
                            {
                                blendTotalTime = new TimeSpan(0, 0, 0, 0, 250);
                                targetAnimation = nextAnimation;
                                canChangeAnim = true;
                                blendCurrentTime = new TimeSpan(0);
                            }
                        }
                        else currentAnimation = animations[AvatarAnims.Run];
                    }
                }
            }
        }
        #endregion
    }
}
