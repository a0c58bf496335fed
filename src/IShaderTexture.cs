/*
 * Bundles a settable texture, normal map and gloss map with a read-only Size.
 */
using AdvanceMath;
namespace TE
{
    public interface IShaderTexture
    {
        ITexture Texture { get; set; }
        ITexture NormalMap { get; set; }
        ITexture GlossMap { get; set; }

        Vector2D Size { get; }
    }
}
