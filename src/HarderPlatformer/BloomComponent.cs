using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BloomPostprocess
{
    /// <summary>
    /// Makes the bright parts of the finished frame glow: keeps them, blurs them and adds them back
    /// over the frame. Draw runs after the frame is drawn to the back buffer.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        const float bloomThreshold = 0.25f;
        const float blurAmount = 4;
        const float bloomIntensity = 1.25f;
        const float baseIntensity = 1;
        const float bloomSaturation = 1;
        const float baseSaturation = 1;

        // The blur effect takes this many samples per pass.
        const int sampleCount = 15;

        SpriteBatch spriteBatch;

        Effect bloomExtractEffect;
        Effect gaussianBlurEffect;
        Effect bloomCombineEffect;

        // The back buffer cannot be read as a texture, so each frame is copied into this one.
        Color[] frameData;
        Texture2D frameCopy;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;

        public BloomComponent(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            bloomExtractEffect = Game.Content.Load<Effect>("BloomExtract");
            gaussianBlurEffect = Game.Content.Load<Effect>("GaussianBlur");
            bloomCombineEffect = Game.Content.Load<Effect>("BloomCombine");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            frameData = new Color[width * height];
            frameCopy = new Texture2D(GraphicsDevice, width, height, false, SurfaceFormat.Color);

            // The bright parts are blurred at half size.
            renderTarget1 = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.Color, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.Color, DepthFormat.None);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.GetBackBufferData(frameData);
            frameCopy.SetData(frameData);

            // Keeps the parts of the frame brighter than the threshold.
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(bloomThreshold);
            DrawFullscreenQuad(frameCopy, renderTarget1, bloomExtractEffect);

            // Blurs them across, then down.
            SetBlurEffectParameters(1.0f / renderTarget1.Width, 0);
            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect);

            SetBlurEffectParameters(0, 1.0f / renderTarget1.Height);
            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect);

            // Draws the frame again with the blurred bright parts added over it.
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(bloomIntensity);
            parameters["BaseIntensity"].SetValue(baseIntensity);
            parameters["BloomSaturation"].SetValue(bloomSaturation);
            parameters["BaseSaturation"].SetValue(baseSaturation);
            parameters["BaseTexture"].SetValue(frameCopy);
            GraphicsDevice.Textures[1] = frameCopy;
            DrawFullscreenQuad(renderTarget1, null, bloomCombineEffect);
        }

        /// <summary>
        /// Draws the texture with the effect so that it fills the target (null is the back buffer).
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D target, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(target);
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Sets the blur weights and offsets for one pass; dx and dy are one texel along that pass.
        /// The centre sample comes first, then pairs on either side, each further out by two texels.
        /// Each of those samples falls between two texels, placed so that linear filtering mixes the
        /// two by their weights.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            sampleWeights[0] = Gaussian(0);
            sampleOffsets[0] = Vector2.Zero;
            float totalWeight = sampleWeights[0];

            for (int i = 0; i < sampleCount / 2; i++)
            {
                float weight1 = Gaussian(i * 2 + 1);
                float weight2 = Gaussian(i * 2 + 2);
                float weight = weight1 + weight2;
                Vector2 offset = new Vector2(dx, dy) * ((weight1 * (i * 2 + 1) + weight2 * (i * 2 + 2)) / weight);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                sampleOffsets[i * 2 + 1] = offset;
                sampleOffsets[i * 2 + 2] = -offset;
                totalWeight += weight * 2;
            }

            // The weights add up to one, so the blur keeps the brightness.
            for (int i = 0; i < sampleCount; i++)
            {
                sampleWeights[i] /= totalWeight;
            }

            gaussianBlurEffect.Parameters["SampleWeights"].SetValue(sampleWeights);
            gaussianBlurEffect.Parameters["SampleOffsets"].SetValue(sampleOffsets);
        }

        static float Gaussian(float n)
        {
            return (float)Math.Exp(-(n * n) / (2 * blurAmount * blurAmount));
        }
    }
}
