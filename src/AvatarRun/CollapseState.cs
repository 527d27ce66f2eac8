/*
 * Plain mutable record of one player's collapse: a flag, height, position, world matrix and
 * collision box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRun
{
    public class CollapseState
    {
        public PlayerIndex id;
        public bool collapsing;
        public float collapseHeight;
        public Vector3 position;
        public Matrix collapseWorld;
        public BoundingBox collision;
    }

}
