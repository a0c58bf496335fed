/*
 * Wraps a Farseer PrismaticJoint behind IPrismaticJoint. Lengths, positions and speeds are
 * converted between the game's display units and the physics world's simulation units through
 * FUnitConv. The constructor unwraps both bodies, builds the joint and adds it to the given world.
 * Remove later takes the joint out of that same stored world. MaxMotorForce, MotorForce, the
 * reaction torque, the axis and the boolean flags pass through unchanged.
 */
using System.Runtime.CompilerServices;
using AdvanceMath;
using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Joints;

namespace Farseer{
	using TE;	

	public class Farseer_PrismaticJoint:IPrismaticJoint
	{
        public PrismaticJoint joint;

        private IPhysicsBody bodyA;
        private IPhysicsBody bodyB;
        private World world;


        public Farseer_PrismaticJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor, Vector2D axis, World world)
        {
            this.bodyA = bodyA;
            this.bodyB = bodyB;
            // Both bodies must be Farseer_PhysicsBody, otherwise the cast throws. The anchor is
            // converted to simulation units, the second vector argument is a zero vector, and the
            // axis is cast without unit conversion.
            this.joint = new PrismaticJoint(((Farseer_PhysicsBody)bodyA).body, ((Farseer_PhysicsBody)bodyB).body, FUnitConv.ToSimUnits(anchor), new FarseerPhysics331.Vector2(), (FarseerPhysics331.Vector2)axis);
            // The joint takes part in the simulation from construction onward. The world is stored
            // so that Remove can detach the joint.
            world.AddJoint(joint);
            this.world = world;
        }

        public float JointTranslation
        {
            // The joint reports translation in simulation units, and it is returned here in
            // display units.
            get { return FUnitConv.ToDispUnits(this.joint.JointTranslation); }
        }

        public float JointSpeed
        {
            get { return FUnitConv.ToDispUnits(this.joint.JointSpeed); }
        }

        public bool LimitEnabled
        {
            get { return this.joint.LimitEnabled; }
            set { this.joint.LimitEnabled = value; }
        }

        public float LowerLimit
        {
            get { return FUnitConv.ToDispUnits(this.joint.LowerLimit); }
            set { this.joint.LowerLimit = FUnitConv.ToSimUnits(value); }
        }

        public float UpperLimit
        {
            get { return FUnitConv.ToDispUnits(this.joint.UpperLimit); }
            set { this.joint.UpperLimit = FUnitConv.ToSimUnits(value); }
        }

        public bool MotorEnabled
        {
            get { return this.joint.MotorEnabled; }
            set { this.joint.MotorEnabled = value; }
        }

        public float MotorSpeed
        {
            get { return FUnitConv.ToDispUnits(this.joint.MotorSpeed); }
            set { this.joint.MotorSpeed = FUnitConv.ToSimUnits(value); }
        }

        /// <summary>
        /// Motor forces are read and written in the physics engine's own units, with no FUnitConv
        /// scaling.
        /// </summary>
        public float MaxMotorForce
        {
            get { return this.joint.MaxMotorForce; }
            set { this.joint.MaxMotorForce = value; }
        }

        public float MotorForce
        {
            get { return this.joint.MotorForce; }
            set { this.joint.MotorForce = value; }
        }

        public Vector2D LocalXAxis1
        {
            // The axis is only cast between vector types, so its length and direction are
            // unchanged.
            get { return (Vector2D)this.joint.LocalXAxis1; }
            set { this.joint.LocalXAxis1 = (FarseerPhysics331.Vector2)value; }
        }

        public Vector2D WorldAnchorA
        {
            get { return FUnitConv.ToDispUnits(this.joint.WorldAnchorA); }
        }

        public Vector2D WorldAnchorB
        {
            get { return FUnitConv.ToDispUnits(this.joint.WorldAnchorB); }
        }

        public Vector2D LocalAnchorA
        {
            get { return FUnitConv.ToDispUnits(this.joint.LocalAnchorA); }
            set { this.joint.LocalAnchorA = FUnitConv.ToSimUnits(value); }
        }

        public Vector2D LocalAnchorB
        {
            get { return FUnitConv.ToDispUnits(this.joint.LocalAnchorB); }
            set { this.joint.LocalAnchorB = FUnitConv.ToSimUnits(value); }
        }

        /// <summary>
        /// inv_dt is passed through as given. The resulting force vector is scaled to display
        /// units, while the torque below is returned raw.
        /// </summary>
        public Vector2D GetReactionForce(float inv_dt)
        {
            return FUnitConv.ToDispUnits(this.joint.GetReactionForce(inv_dt));
        }

        public float GetReactionTorque(float inv_dt)
        {
            return this.joint.GetReactionTorque(inv_dt);
        }



        #region IPrismaticJoint Members


        public IPhysicsBody BodyA
        {
            get
            {
                return this.bodyA;
            }
            set
            {
                // The wrapper field and the joint's body are both replaced. A value that is not a
                // Farseer_PhysicsBody throws after the field has already been replaced, and null
                // throws when `.body` is read.
                this.bodyA = value;
                this.joint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
            }
        }

        public IPhysicsBody BodyB
        {
            get
            {
                return this.bodyB;
            }
            set
            {
                this.bodyB = value;
                this.joint.BodyB = ((Farseer_PhysicsBody)bodyB).body;
            }
        }

        public object UserData
        {
            get{return this.joint.UserData; }
            set{ this.joint.UserData = value; }
        }

        public bool CollideConnected
        {
            get
            {
                return this.joint.CollideConnected;
            }
            set
            {
                this.joint.CollideConnected = value;
            }
        }
           
        
        #endregion

        /// <summary>
        /// This only removes the joint from the world. The wrapper still references it.
        /// </summary>
        public void Remove()
        {
            world.RemoveJoint(this.joint);
        }
    }
}
