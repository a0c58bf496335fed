using AdvanceMath;

namespace TE
{
    /// <summary>
    /// What the renderer draws while assets load: a background colour, a background texture and
    /// an additive progress bar texture, seen from a camera.
    /// </summary>
    public class RendererLoadbarState
    {
        public Vector3D cameraPosition;
        public Vector3D cameraOrientation;
        public ColorF bgColor;
        public TextureRenderData progressBarBg;
        public TextureRenderData progressBar;
    }
}
