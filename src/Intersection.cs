namespace TE
{
    public enum Intersection
    {
        Complete, // entirely inside the frustum
        Partial, // partially inside the frustum
        False // entirely outside the frustum
    } 
}
