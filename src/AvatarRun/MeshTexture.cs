/*
 * Pairs a model mesh with a texture in a plain mutable record.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRun
{
    public class MeshTexture
    {
        public ModelMesh mesh;
        public Texture2D texture;
    }


}
