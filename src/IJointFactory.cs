/*
 * Creates joints between two bodies. It makes prismatic joints along an axis, revolute joints at
 * one anchor or at separate anchor1 and anchor2, and weld joints at one anchor.
 */
using AdvanceMath;

namespace TE
{
    public interface IJointFactory
    {
        IPrismaticJoint PrismaticJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor, Vector2D axis);

        IRevoluteJoint RevoluteJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor);
        IRevoluteJoint RevoluteJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor1, Vector2D anchor2);

        IWeldJoint WeldJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor);
    }
}
