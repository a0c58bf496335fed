/*
 * Exposes a Farseer line joint through the engine's ILineJoint interface. The constructor converts
 * the anchor and axis from display units to simulation units, registers the joint in the given
 * world, and keeps that world so Remove can take the joint out again. Lengths and positions pass
 * through FUnitConv in both directions, while motor values, flags, torque and user data go through
 * unchanged. Both bodies must be Farseer_PhysicsBody, because each one is cast to reach its
 * Farseer body.
 */
using AdvanceMath;
using TE;
using FarseerPhysics331.Dynamics;

namespace Farseer
{
    public class Farseer_LineJoint : ILineJoint
    {
        FarseerPhysics331.Dynamics.Joints.LineJoint joint;
        FarseerPhysics331.Dynamics.World world;
        /// <summary>
        /// Engine-side wrappers, which BodyA and BodyB return instead of the Farseer bodies the
        /// joint holds.
        /// </summary>
        IPhysicsBody bodyA;
        IPhysicsBody bodyB;

        public Farseer_LineJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor1, Vector2D axis, World world)
        {
            this.bodyA = bodyA;
            this.bodyB = bodyB;

            // The second anchor is passed as the zero vector, and the axis goes through the same
            // unit conversion as the anchor.
            this.joint = new FarseerPhysics331.Dynamics.Joints.LineJoint(
                ((Farseer_PhysicsBody)bodyA).body, // Bone A
                ((Farseer_PhysicsBody)bodyB).body,  // Bone B
                FUnitConv.ToSimUnits(anchor1),
                FarseerPhysics331.Vector2.Zero,
                FUnitConv.ToSimUnits(axis)
            );
            // The joint takes part in the simulation only once it is added to the world; the world
            // is stored so Remove can use it.
            world.AddJoint(this.joint);
            this.world = world;
        }

        public bool EnableLimit
        {
            get { return joint.EnableLimit; }
            set { joint.EnableLimit = value; }
        }

        /// <summary>
        /// The limits are translations along the axis, so they convert like lengths.
        /// </summary>
        public float LowerLimit
        {
            get { return FUnitConv.ToDispUnits(joint.LowerLimit); }
            set { joint.LowerLimit = FUnitConv.ToSimUnits(value); }
        }

        public float UpperLimit
        {
            get { return FUnitConv.ToDispUnits(joint.UpperLimit); }
            set { joint.UpperLimit = FUnitConv.ToSimUnits(value); }
        }

        public bool MotorEnabled
        {
            get { return joint.MotorEnabled; }
            set { joint.MotorEnabled = value; }
        }

        /// <summary>
        /// Motor speed and the motor forces are handed through without FUnitConv, so they are in
        /// simulation units.
        /// </summary>
        public float MotorSpeed
        {
            get { return joint.MotorSpeed; }
            set { joint.MotorSpeed = value; }
        }

        public float MaxMotorForce
        {
            get { return joint.MaxMotorForce; }
            set { joint.MaxMotorForce = value; }
        }
        public float MotorForce
        {
            get { return joint.MotorForce; }
            set { joint.MotorForce = value; }
        }

        public float JointTranslation
        {
            get { return FUnitConv.ToDispUnits(joint.JointTranslation); }
        }
        public float JointSpeed
        {
            get { return FUnitConv.ToDispUnits(joint.JointSpeed); }
        }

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
            set { joint.LocalAnchorA = FUnitConv.ToSimUnits(value); }
        }

        public Vector2D LocalAnchorB
        {
            get { return FUnitConv.ToDispUnits(joint.LocalAnchorB); }
            set { joint.LocalAnchorB = FUnitConv.ToSimUnits(value); }
        }

        /// <summary>
        /// The force vector is converted to display units, while the torque below is returned as
        /// Farseer reports it.
        /// </summary>
        public Vector2D GetReactionForce(float inv_dt)
        {
            FarseerPhysics331.Vector2 v = joint.GetReactionForce(inv_dt);
            return FUnitConv.ToDispUnits(v);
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
                // The wrapper field is set first, and then the Farseer joint gets the underlying
                // body from the cast.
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

        /// <summary>
        /// Takes the joint out of the world captured at construction; this wrapper keeps its own
        /// reference to the joint.
        /// </summary>
        public void Remove()
        {
            world.RemoveJoint(this.joint);
        }
    }
}
