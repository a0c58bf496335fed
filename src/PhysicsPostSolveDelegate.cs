/*
 * Callback that receives both bodies and the normal impulse as a float.
 */
namespace TE
{
    public delegate void PhysicsPostSolveDelegate(IPhysicsBody bodyA, IPhysicsBody bodyB, float normalImpulse);
}
