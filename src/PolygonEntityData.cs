namespace TE
{
    /// <summary>
    /// Extra data that a polygon entity can carry besides its polygon; none of the engine's polygon
    /// entities has any.
    /// </summary>
    public class PolygonEntityData
    {
    }
}
