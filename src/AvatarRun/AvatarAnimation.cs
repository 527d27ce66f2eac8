/*
 * Declares a sender-and-arguments handler for an avatar animation reaching its end, plus two enums
 * naming avatar actions and animations; AvatarAnims ends with None for no animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarRun
{
    public delegate void AvatarAnimationEndReachedHandler(object sender, EventArgs e);
    public enum AnimationType
    {
        Run,
        Jump,
        Kick,
        Punch,
        Faint
    }
    public enum AvatarAnims
    {
        Run,
        Jump,
        FallDown,
        Freefall,
        Mugshot,
        Roll,
        None
    };
}
