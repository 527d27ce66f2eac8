using Microsoft.Xna.Framework;
using AvatarRun;

namespace HarderPlatformer
{
    /// <summary>
    /// Service that exposes the platformer's camera.
    /// </summary>
    public interface ICameraService
    {
        Camera Camera { get; }
    }
}
