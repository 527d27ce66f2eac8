using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRun
{
    /// <summary>
    /// A textured square of the given size in the XY plane, centred on its own origin; callers
    /// place it through world (or a billboard) at position.
    /// </summary>
    public class Quad
    {
        public Vector3 position;
        public Matrix world;
        /// <summary>
        /// Random starting angle in radians, so quads spinning together stay out of step.
        /// </summary>
        public float rotOffset;
        /// <summary>
        /// Bottom-left, bottom-right, top-left, top-right, then top-left and bottom-right again:
        /// the first four draw as a 2-triangle strip, all six as a 2-triangle list, with the same
        /// triangles and winding either way.
        /// </summary>
        public VertexPositionTexture[] verts;

        public Quad(Vector3 position, float size)
        {
            this.position = position;
            world = Matrix.CreateTranslation(position);
            rotOffset = (float)AvatarDash.game.random.NextDouble() * MathHelper.TwoPi;

            float half = size * 0.5f;
            VertexPositionTexture bottomLeft = new VertexPositionTexture(new Vector3(-half, -half, 0), new Vector2(0, 1));
            VertexPositionTexture bottomRight = new VertexPositionTexture(new Vector3(half, -half, 0), new Vector2(1, 1));
            VertexPositionTexture topLeft = new VertexPositionTexture(new Vector3(-half, half, 0), new Vector2(0, 0));
            VertexPositionTexture topRight = new VertexPositionTexture(new Vector3(half, half, 0), new Vector2(1, 0));

            verts = new VertexPositionTexture[] { bottomLeft, bottomRight, topLeft, topRight, topLeft, bottomRight };
        }
    }
}
