/*
 * Exposes a Farseer friction joint through IFrictionJoint. It links two Farseer_PhysicsBody
 * instances at anchors converted from display units to simulation units, and it adds the joint to
 * the world at construction. Unlike the line joint wrapper, it keeps no reference to the world,
 * and its local anchors can only be read.
 */
using AdvanceMath;
using TE;
using FarseerPhysics331.Dynamics;
using FarseerPhysics331;

namespace Farseer
{
    public class Farseer_FrictionJoint : IFrictionJoint
    {
        FarseerPhysics331.Dynamics.Joints.FrictionJoint joint;
        IPhysicsBody bodyA;
        IPhysicsBody bodyB;

        public Farseer_FrictionJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor1, Vector2D anchor2, World world)
        {
            this.bodyA = bodyA;
            this.bodyB = bodyB;

            // Each body is cast to Farseer_PhysicsBody, so any other IPhysicsBody fails with
            // InvalidCastException before the joint exists.
            this.joint = new FarseerPhysics331.Dynamics.Joints.FrictionJoint(
                ((Farseer_PhysicsBody)bodyA).body, // Bone A
                ((Farseer_PhysicsBody)bodyB).body,  // Bone B
                FUnitConv.ToSimUnits(anchor1),
                FUnitConv.ToSimUnits(anchor2));
            world.AddJoint(this.joint);
        }

        /// <summary>
        /// MaxForce and MaxTorque pass straight to Farseer with no unit conversion.
        /// </summary>
        public float MaxForce { get { return joint.MaxForce; } set { joint.MaxForce = value; } }
        public float MaxTorque { get { return joint.MaxTorque; } set { joint.MaxTorque = value; } }

        public Vector2D WorldAnchorA
        {
            get { return FUnitConv.ToDispUnits(joint.WorldAnchorA); }
        }

        public Vector2D WorldAnchorB
        {
            get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); }
        }

        public Vector2D LocalAnchorA
        {
            get { return FUnitConv.ToDispUnits(joint.LocalAnchorA); }
        }

        public Vector2D LocalAnchorB
        {
            get { return FUnitConv.ToDispUnits(joint.LocalAnchorB); }
        }

        public Vector2D GetReactionForce(float inv_dt)
        {
            // Only the force is converted to display units; the torque below is returned
            // unconverted.
            return FUnitConv.ToDispUnits(joint.GetReactionForce(inv_dt));
        }

        public float GetReactionTorque(float inv_dt)
        {
            return joint.GetReactionTorque(inv_dt);
        }

        public IPhysicsBody BodyA
        {
            get
            {
                return bodyA;
            }
            set
            {
                // The wrapper is stored before the cast, and the joint then gets the Farseer body
                // underneath it.
                this.bodyA = value;
                joint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
            }
        }

        public IPhysicsBody BodyB
        {
            get
            {
                return bodyB;
            }
            set
            {
                this.bodyB = value;
                joint.BodyB = ((Farseer_PhysicsBody)bodyB).body;
            }
        }

        public object UserData
        {
            get
            {
                return joint.UserData;
            }
            set
            {
                joint.UserData = value;
            }
        }

        public bool CollideConnected
        {
            get
            {
                return joint.CollideConnected;
            }
            set
            {
                joint.CollideConnected = value;
            }
        }
    }
}
