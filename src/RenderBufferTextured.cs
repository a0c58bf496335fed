namespace TE
{
    /// <summary>
    /// One sprite of an entity's textured draw list, as handed to the render thread.
    /// </summary>
    public struct RenderBufferTextured : IRenderBuffer
    {
        public TextureRenderData Data;

        public RenderBufferTextured(TextureRenderData data)
        {
            Data = data;
        }

        public bool IsDistorter { get { return Data.IsDistorter; } }
        public bool UseDepthTesting { get { return Data.UseDepthTesting; } }
        public RenderMoment RenderMoment { get { return Data.RenderMoment; } }
        public float DepthZ { get { return Data.Position.Z; } }

        /// <summary>
        /// Draws the sprite as a quad; Auto blends like Default, as in the renderer's own passes.
        /// </summary>
        public void Render(RendererState state)
        {
            if (Data.BeforeRenderCallback != null)
            {
                Data.BeforeRenderCallback(ref Data);
            }
            BlendingMode blending = Data.BlendingMode == BlendingMode.Additive ? BlendingMode.Additive : BlendingMode.Default;
            Data.Texture.Draw(Data.Position.X, Data.Position.Y, Data.Position.Z, Data.Angle, Data.Scale.X, Data.Scale.Y, Data.BlendColor, blending);
        }
    }
}
