/*
 * Builds the engine's joints in the world the physics core simulates: Farseer_PhysicsCore sets world
 * whenever its current world changes.
 */
using AdvanceMath;
using TE;

namespace Farseer
{
    /// <summary>
    /// Each method passes the given bodies and anchors, plus the current world, to the matching
    /// Farseer joint constructor.
    /// </summary>
    public class Farseer_JointFactory : IJointFactory
    {
        /// <summary>
        /// Read at each call, so a joint is built in whichever world is set at that moment, and
        /// joints made earlier stay in their world.
        /// </summary>
        internal FarseerPhysics331.Dynamics.World world;

        public IPrismaticJoint PrismaticJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor, Vector2D axis)
        {
            return new Farseer_PrismaticJoint(bodyA, bodyB, anchor, axis, world);
        }

        public IRevoluteJoint RevoluteJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor)
        {
            return new Farseer_RevoluteJoint(bodyA, bodyB, anchor, world);
        }

        /// <summary>
        /// This overload takes two anchors, one per body, rather than one shared anchor.
        /// </summary>
        public IRevoluteJoint RevoluteJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor1, Vector2D anchor2)
        {
            return new Farseer_RevoluteJoint(bodyA, bodyB, anchor1, anchor2, world);
        }

        public IWeldJoint WeldJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor)
        {
            return new Farseer_WeldJoint(bodyA, bodyB, anchor, world);
        }
    }
}
