namespace TE
{
    /// <summary>
    /// What the world map keeps of an IMapRenderableObject: whether progress lets it show.
    /// </summary>
    public class MapRenderableObjectInfo
    {
        public bool ProgressBasedVisibility;
    }
}
