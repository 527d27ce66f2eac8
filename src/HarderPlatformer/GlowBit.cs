/*
 * Plain data holder with public position, velocity and texture fields; the constructor leaves all
 * three at their defaults.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace HarderPlatformer
{
    public class GlowBit
    {
        public Vector2 position;
        public Vector2 velocity;
        public Texture2D texture;
        public GlowBit()
        {
        }
    }
}
