using Microsoft.Xna.Framework;

namespace HarderPlatformer
{
    /// <summary>
    /// Service that exposes the platformer's Game instance.
    /// </summary>
    public interface IGameService
    {
        Game Game { get; }
    }
}
