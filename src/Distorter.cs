namespace TE
{
    /// <summary>
    /// A transparent particle that is rendered as a distorter.
    /// </summary>
    public abstract class Distorter : Particle
    {
        /// <summary>
        /// Constructs a new Distorter.
        /// </summary>
        public Distorter()
        {
            TextureRenderData trd = TextureRenderData.Default();
            trd.IsDistorter = true;
            trd.IsTransparent = true;
            trd.BlendingMode = BlendingMode.Default;
            TexturedDrawList.Add(trd);
        }
    }
}
