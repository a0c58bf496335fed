/*
 * Pairs an IShaderTexture with its TextureRenderData.
 */
namespace TE
{
    public struct ModelRenderBatchSettings
    {
        public IShaderTexture ShaderTexture;
        public TextureRenderData TextureRenderData;
    }
}
