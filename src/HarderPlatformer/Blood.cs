using Microsoft.Xna.Framework.Graphics;

namespace HarderPlatformer
{
    /// <summary>
    /// A sprite texture with the position where it is drawn.
    /// </summary>
    public class Blood
    {
        public Texture2D texture;

        public Microsoft.Xna.Framework.Vector2 position;

        public Blood(string path, Microsoft.Xna.Framework.Vector2 pos)
        {
            position = pos;
            // The content manager caches loads, so repeated paths share a single texture.
            texture = Game1.game.Content.Load<Texture2D>(path);
        }
    }
}
