using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarRun
{
    /// <summary>
    /// Holds sampled keyframes for all 71 bones and blends the two frames closest to a time value.
    /// </summary>
    public class AvatarAnimationEx
    {
        public class SFrame
        {
            public Quaternion[] rotation;
            public Vector3[] translation;
        };

        public const int BoneCount = 71;
        private int nframes;

        /// <summary>
        /// This array is indexed [bone], and each bone's arrays are indexed [frame]; every bone
        /// must hold nframes entries.
        /// </summary>
        public SFrame[] bones = new SFrame[BoneCount];

        List<Matrix> bone_transforms = new List<Matrix>(BoneCount);

        public AvatarAnims type;
        public AvatarAnims nextType;

        public AvatarAnimationEx(SFrame[] abones, int count_frames)
        {
            bones = abones;
            nframes = count_frames;
            FramesPerSecond = 30;

            for (int i = 0; i < BoneCount; i++)
            {
                bone_transforms.Add(Matrix.Identity);
            }

            nextType = AvatarAnims.None;
        }

        public float TotalLength
        {
            get { return (float)nframes / (float)FramesPerSecond; }
        }

        bool loop;
        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }

        public List<Matrix> GetBoneTransformsForTime(float time)
        {
            float frame = FramesPerSecond * time;
            int begin_frame = (int)frame;
            int next_frame = begin_frame + 1;

            // Example at 30 fps with 60 frames and t=2.0: frame 60 is past the end. Looping turns
            // it into frame 0; otherwise playback holds on frame 59.
            if (begin_frame + 1 >= nframes)
            {
                if (loop)
                {
                    // Time past the end wraps to the matching position in the cycle, and the last
                    // frame blends into frame 0.
                    frame %= nframes;
                    begin_frame = (int)frame;
                    next_frame = (begin_frame + 1) % nframes;
                }
                else
                {
                    frame = nframes - 1;
                    next_frame = begin_frame = nframes - 1;
                }
            }

            float delta = frame - begin_frame;
            updateBoneTransforms(begin_frame, next_frame, delta);

            // The same list is reused on every call, so callers must copy it if they need the
            // values to survive the next call.
            return bone_transforms;

        }

        private void updateBoneTransforms(int begin_frame, int next_frame, float delta)
        {
            for (int i = 0; i < BoneCount; i++)
            {
                Quaternion r = Quaternion.Slerp(
                    bones[i].rotation[begin_frame],
                    bones[i].rotation[next_frame],
                    delta);

                Vector3 t = Vector3.Lerp(
                    bones[i].translation[begin_frame],
                    bones[i].translation[next_frame],
                    delta);

                // Rotation comes before translation, so each bone turns in place and is then
                // moved.
                bone_transforms[i] = Matrix.CreateFromQuaternion(r) * Matrix.CreateTranslation(t);
            }
        }

        public AvatarExpression Expression
        {
            get;
            set;
        }

        public int TotalFrames
        {
            get
            {
                return nframes;
            }
        }

        public int FramesPerSecond
        {
            get;
            set;
        }

        // Occurs when the an animation end time has been reached
        public event AvatarAnimationEndReachedHandler AvatarEnd;

        // Called when the animation end handler should be called
        public virtual void OnAnimEnd(EventArgs e)
        {
            if (AvatarEnd != null) { AvatarEnd(this, e); }
        }
    }


}
