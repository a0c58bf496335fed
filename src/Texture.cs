
/*
 * Declares a callback type that gets texture render data by reference, so its edits reach the
 * caller's copy.
 */
namespace TE
{
    public delegate void TextureRenderDataRenderThreadUpdateCallback(ref TextureRenderData data);
}
