/*
 * Two gravity modes, with Linear as the default 0.
 */
namespace TE
{
    public enum PhysicsGravityType
    {
        Linear,
        DistanceSquared
    }
}
