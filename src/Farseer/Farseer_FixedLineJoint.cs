/*
 * Wraps a Farseer fixed line joint that ties one body to a fixed world anchor along an axis,
 * converting between display units and simulation units whenever a value crosses the wrapper. The
 * constructor builds the joint in simulation units and adds it to the world at once, so the joint
 * acts on the body as soon as the wrapper exists. Positions, translations, speeds and reaction
 * forces are converted. Motor values and torque are passed through unchanged. BodyA keeps the
 * wrapper's body and the joint's body in step.
 */
using TE;
using AdvanceMath;
namespace Farseer
{
    public partial class Farseer_FixedLineJoint : IFixedLineJoint
    {
        FarseerPhysics331.Dynamics.Joints.FixedLineJoint joint;
        IPhysicsBody bodyA;
        public Farseer_FixedLineJoint(IPhysicsBody bodyA, Vector2D anchor, Vector2D axis, FarseerPhysics331.Dynamics.World world)
        {
            this.bodyA = bodyA;
            // The cast requires bodyA to be a Farseer_PhysicsBody; any other IPhysicsBody throws
            // InvalidCastException here. Both anchor and axis go through ToSimUnits before
            // reaching the joint.
            this.joint = new FarseerPhysics331.Dynamics.Joints.FixedLineJoint(((Farseer_PhysicsBody)bodyA).body, FUnitConv.ToSimUnits(anchor), FUnitConv.ToSimUnits(axis));
            world.AddJoint(joint);
        }
        #region Line Joint
        public bool EnableLimit { get; set; }
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }
        public bool MotorEnabled { get { return joint.MotorEnabled; } set { joint.MotorEnabled = value; } }
        public float MotorSpeed { get {return joint.MotorSpeed; } set { joint.MotorSpeed = value; } }
        /// <summary>
        /// Maps onto the joint's MaxMotorTorque. Like MotorSpeed, it is passed through without unit
        /// conversion.
        /// </summary>
        public float MaxMotorForce { get { return joint.MaxMotorTorque; } set { joint.MaxMotorTorque = value; } }
        public float JointTranslation { get { return FUnitConv.ToDispUnits(joint.JointTranslation); } }

        public float JointSpeed { get { return FUnitConv.ToDispUnits(joint.JointSpeed); } }
        #endregion

        public Vector2D WorldAnchorA { get { return FUnitConv.ToDispUnits(joint.WorldAnchorA); } }

        public Vector2D WorldAnchorB { get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); } }

        public Vector2D LocalAnchorA
        {
            get
            {
                return FUnitConv.ToDispUnits(joint.LocalAnchorA);
            }
            set
            {
                joint.LocalAnchorA = FUnitConv.ToSimUnits(value);
            }
        }

        public Vector2D LocalAnchorB
        {
            get
            {
                return FUnitConv.ToDispUnits(joint.LocalAnchorB);
            }
            set
            {
                joint.LocalAnchorB = FUnitConv.ToSimUnits(value);
            }
        }
        public Vector2D GetReactionForce(float inv_dt) { return FUnitConv.ToDispUnits(joint.GetReactionForce(inv_dt)); }
        /// <summary>
        /// Unlike GetReactionForce, the torque is returned in the joint's own units with no
        /// conversion.
        /// </summary>
        public float GetReactionTorque(float inv_dt) { return joint.GetReactionTorque(inv_dt); }
        /// <summary>
        /// The setter replaces both the stored wrapper and the joint's body, with the same
        /// Farseer_PhysicsBody cast requirement as the constructor.
        /// </summary>
        public IPhysicsBody BodyA { get { return bodyA; } set { bodyA = value; joint.BodyA = ((Farseer_PhysicsBody)bodyA).body; } }
        public object UserData { get { return joint.UserData; } set { joint.UserData = value; } }
        public bool CollideConnected { get { return joint.CollideConnected; } set { joint.CollideConnected = value; } }
    }
}
