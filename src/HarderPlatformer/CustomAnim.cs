/*
 * Pairs an AvatarAnimationEx with a flag telling whether it should loop.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AvatarRun;

namespace HarderPlatformer
{
    public class CustomAnim
    {
        public bool loop;
        public AvatarAnimationEx anim;

        public CustomAnim(AvatarAnimationEx a, bool l)
        {
            anim = a;
            loop = l;
        }
    }
}
