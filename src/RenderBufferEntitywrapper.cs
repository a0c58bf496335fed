namespace TE
{
    /// <summary>
    /// Lets the render thread draw an entity that draws itself (its Draw), or one of its forward
    /// shape buffers.
    /// </summary>
    public struct RenderBufferEntitywrapper : IRenderBuffer
    {
        readonly Entity entity;
        readonly IShapeBuffer shape;

        public RenderBufferEntitywrapper(Entity entity)
            : this(entity, null)
        {
        }

        public RenderBufferEntitywrapper(Entity entity, IShapeBuffer shape)
        {
            this.entity = entity;
            this.shape = shape;
        }

        public bool IsDistorter { get { return false; } }
        public RenderMoment RenderMoment { get { return entity.RenderMoment; } }
        public float DepthZ { get { return entity.ZPosition; } }

        public void Render(RendererState state)
        {
            if (shape != null)
            {
                shape.Draw();
            }
            else
            {
                entity.Draw();
            }
        }
    }
}
