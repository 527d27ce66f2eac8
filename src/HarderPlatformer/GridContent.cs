/*
 * Names what one cell of the level grid can hold, including Empty.
 */
namespace HarderPlatformer
{
    public enum GridContent
    {
        Block,
        Spike,
        Lava,
        Start,
        End,
        Laser,
        Empty
    }
}
