/*
 * Callback that receives a RendererLoadbarState and returns a bool to its caller.
 */
namespace TE
{
    public delegate bool LoadProgressBarUpdateDelegate(RendererLoadbarState progressBarState);
}
