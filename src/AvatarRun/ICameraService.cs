/*
 * Gives components one read-only way to reach the shared Camera.
 */
using Microsoft.Xna.Framework;

namespace AvatarRun
{
    public interface ICameraService
    {
        Camera Camera { get; }
    }
}
