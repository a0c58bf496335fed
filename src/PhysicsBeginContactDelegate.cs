/*
 * Contact-start callback carrying the point, approach velocity, normal, each body's velocity, and
 * both bodies.
 */
using AdvanceMath;

namespace TE
{
    public delegate void PhysicsBeginContactDelegate(Vector2D collisionPoint, float approachVelocity, Vector2D normal, Vector2D bodyAVelocity, Vector2D bodyBVelocity, IPhysicsBody bodyA, IPhysicsBody bodyB);
}
