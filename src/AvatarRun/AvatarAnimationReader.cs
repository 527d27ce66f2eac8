/*
 * Builds an AvatarAnimationEx from a content stream as per-bone, per-frame rotation and
 * translation tracks. The stream holds a frame count, a bone-count field, and then, for each of
 * BoneCount bones, its own frame count followed by that many matrices. Each matrix is split into a
 * quaternion and a translation. Tracks shorter than the clip are padded with rest poses, so every
 * bone's arrays are exactly frameCount long.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AvatarRun
{
    public class AvatarAnimationReader : ContentTypeReader<AvatarAnimationEx>
    {
        public const int BoneCount = AvatarAnimationEx.BoneCount;

        protected override AvatarAnimationEx Read(ContentReader input, AvatarAnimationEx existingInstance)
        {
            int frameCount = input.ReadInt32();
            AvatarAnimationEx.SFrame[] frames = new AvatarAnimationEx.SFrame[BoneCount];

            // Only the sign of this value matters: any positive value makes the loop read exactly
            // BoneCount bone records, whatever number was stored.
            int nNormalBones = input.ReadInt32(); // Sanity check.

            if (nNormalBones > 0)
            {
                for (int iBone = 0; iBone < BoneCount; iBone++)
                {
                    int nFrames = input.ReadInt32();

                    frames[iBone] = new AvatarAnimationEx.SFrame();
                    frames[iBone].translation = new Vector3[frameCount];
                    frames[iBone].rotation = new Quaternion[frameCount];

                    for (int iFrame = 0; iFrame < frameCount; iFrame++)
                    {
                        // Frames past a bone's own count are padded, e.g. frameCount 30 with
                        // nFrames 20 fills slots 20 to 29 with Identity and Zero.
                        if (iFrame < nFrames)
                        {
                            Matrix transform = input.ReadMatrix();
                            frames[iBone].rotation[iFrame] = Quaternion.CreateFromRotationMatrix(transform);
                            frames[iBone].translation[iFrame] = transform.Translation;
                        }
                        else
                        {
                            frames[iBone].rotation[iFrame] = Quaternion.Identity;
                            frames[iBone].translation[iFrame] = Vector3.Zero;
                        }
                    }
                }
            }

            // When nNormalBones is zero or less, no bone data is read and the frames array is
            // passed on without its entries being filled.
            AvatarAnimationEx anim = new AvatarAnimationEx(frames, frameCount);
            return anim;
        }
    }
}
