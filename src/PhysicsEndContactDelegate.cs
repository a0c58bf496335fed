/*
 * Contact-end callback that gives only the two bodies, without the point or velocities of the
 * begin callback.
 */
namespace TE
{
    public delegate void PhysicsEndContactDelegate(IPhysicsBody bodyA, IPhysicsBody bodyB);
}
