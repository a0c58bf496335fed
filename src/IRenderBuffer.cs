/*
 * Exposes a distortion flag, the RenderMoment stage a buffer belongs to, a DepthZ value, and a
 * Render call that receives the current RendererState.
 */
namespace TE
{
    public interface IRenderBuffer
    {
        bool IsDistorter { get; }

        RenderMoment RenderMoment { get; }

        float DepthZ { get; }

        void Render(RendererState state);
    }
}
