/*
 * Three body kinds; Static is 0 and so the default.
 */
namespace TE
{
    public enum PhysicsBodyType
    {
        Static,
        Kinematic,
        Dynamic
    }
}
