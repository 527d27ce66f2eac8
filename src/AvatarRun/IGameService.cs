/*
 * Gives components one read-only way to reach the running Game.
 */
using Microsoft.Xna.Framework;

namespace AvatarRun
{
    public interface IGameService
    {
        Game Game { get; }
    }
}
