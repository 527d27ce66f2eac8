using Microsoft.Xna.Framework;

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
