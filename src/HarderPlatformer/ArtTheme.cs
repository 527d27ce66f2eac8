/*
 * Names the visual themes; the last entry, Count, equals six, their number.
 */
namespace HarderPlatformer
{
    public enum ArtTheme
    {
        Standard,
        Inverted,
        Grid,
        Simple3D,
        Color,
        Rainbow,
        Count
    }
}
