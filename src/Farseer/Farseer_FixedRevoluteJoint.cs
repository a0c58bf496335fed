/*
 * Wraps a physics-engine fixed revolute joint that pins one body to a fixed point in the world,
 * and exposes it through the engine-independent joint interfaces. Angles are given and returned in
 * degrees but stored in radians on the engine joint. Vectors are converted between display and
 * simulation units with FUnitConv. The constructor creates the joint and adds it to the world
 * straight away. Two motor helpers turn a target angle into a motor speed that is proportional to
 * the remaining angular distance.
 */
using AdvanceMath;
using FarseerPhysics331.Dynamics.Joints;
using TE;
namespace Farseer
{
    public class Farseer_FixedRevoluteJoint : IFixedRevoluteJoint, IGearJointPart, Farseer_IGearJointPart
    {
        /// <summary>
        /// Engine joint that every property reads from and writes to directly; the wrapper keeps no
        /// copies of joint settings.
        /// </summary>
        private FarseerPhysics331.Dynamics.Joints.FixedRevoluteJoint joint;
        /// <summary>
        /// Kept so the BodyA getter can return the interface object instead of the engine body.
        /// </summary>
        private IPhysicsBody bodyA;
        public FarseerPhysics331.Dynamics.Joints.Joint Joint { get { return joint; } }

        public Farseer_FixedRevoluteJoint(IPhysicsBody bodyA, Vector2D anchor, FarseerPhysics331.Dynamics.World world)
        {
            this.bodyA = bodyA;
            // The body must be a Farseer_PhysicsBody, or the cast throws. The body anchor is the
            // zero vector, and the anchor argument becomes the world anchor in simulation units.
            joint = new FarseerPhysics331.Dynamics.Joints.FixedRevoluteJoint(((Farseer_PhysicsBody)bodyA).body, new FarseerPhysics331.Vector2(), FUnitConv.ToSimUnits(anchor));
            // Until the joint is added to the world it takes no part in the simulation.
            world.AddJoint(joint);
        }

        public float ReferenceAngle
        {
            get
            {
                return Matf.ToDegrees(joint.ReferenceAngle);
            }
            set
            {
                joint.ReferenceAngle = Matf.ToRadians(value);
            }
        }

        public float JointAngle
        {
            get
            {
                return Matf.ToDegrees(joint.JointAngle);
            }
        }

        public float JointSpeed
        {
            get
            {
                // Converted like the angles, so the speed comes back in degrees per unit of
                // simulation time.
                return Matf.ToDegrees(joint.JointSpeed);
            }
        }

        public bool LimitEnabled
        {
            get
            {
                return joint.LimitEnabled;
            }
            set
            {
                joint.LimitEnabled = value;
            }
        }

        public float LowerLimit
        {
            get
            {
                return Matf.ToDegrees(joint.LowerLimit);
            }
            set
            {
                joint.LowerLimit = Matf.ToRadians(value);
            }
        }

        public float UpperLimit
        {
            get
            {
                return Matf.ToDegrees(joint.UpperLimit);
            }
            set
            {
                joint.UpperLimit = Matf.ToRadians(value);
            }
        }

        public bool MotorEnabled
        {
            get
            {
                return joint.MotorEnabled;
            }
            set
            {
                joint.MotorEnabled = value;
            }
        }

        public float MotorSpeed
        {
            get
            {
                return Matf.ToDegrees(joint.MotorSpeed);
            }
            set
            {
                // Motor speed is set in degrees and stored in radians, so 180 is stored as pi.
                joint.MotorSpeed = Matf.ToRadians(value);
            }
        }

        public float MaxMotorTorque
        {
            get
            {
                // Torques are passed through without unit conversion, unlike the angles and
                // vectors.
                return joint.MaxMotorTorque;
            }
            set
            {
                joint.MaxMotorTorque = value;
            }
        }

        public float MotorTorque
        {
            get
            {
                return joint.MotorTorque;
            }
            set
            {
                joint.MotorTorque = value;
            }
        }

        public void SetMotorRotationForAnim(float desiredAngleInDegrees, float desiredSpeed)
        {
            // The target is negated before wrapping, so an input of 10 becomes -10 and then 350.
            float desiredAngle = -desiredAngleInDegrees;
            for (; desiredAngle < 0; desiredAngle += 360);
            // Values above 360 are reduced with modulo; exactly 360 is left as it is.
            if (desiredAngle > 360)
                desiredAngle %= 360;
            float curAngle = this.JointAngle % 360;
            if (curAngle < 0)
                curAngle += 360;
            // When the two angles lie on opposite sides of 180, one of them is raised by 360 so
            // the subtraction runs across 0 instead of around the long way. For example, an input
            // of -10 gives a target of 10; with the current angle at 350 the target becomes 370
            // and the difference is 20.
            if (desiredAngle < 180 && curAngle >= 180)
                desiredAngle += 360;
            else if (desiredAngle > 180 && curAngle <= 180)
                curAngle += 360;
            // The speed is the angle gap times desiredSpeed, so the motor slows as the joint nears
            // the target.
            float delta = (desiredAngle - curAngle) * desiredSpeed;
            this.MotorEnabled = true;
            this.MotorSpeed = delta;
        }

        /// <summary>
        /// Unlike SetMotorRotationForAnim, the target is not negated, and the shortest direction is
        /// chosen from the sign and size of the difference.
        /// </summary>
        public void SetMotorRotationSmooth(float desiredAngleInDegrees, float desiredSpeed)
        {
            float desiredAngle = desiredAngleInDegrees;
            for (; desiredAngle < 0; desiredAngle += 360);
            if (desiredAngle > 360)
                desiredAngle %= 360;
            float curAngle = this.JointAngle;
            for (; curAngle < 0; curAngle += 360) ;
            if (curAngle > 360)
                curAngle %= 360;
            float delta = desiredAngle - curAngle;
            float motorSpeed;
            // A gap above 180 or below -180 is replaced by its complement so the joint turns the
            // short way. Target 350 with current 10 gives a delta of 340, so the speed is -20 *
            // desiredSpeed. Target 10 with current 350 gives -340, so the speed is 20 *
            // desiredSpeed.
            if (desiredAngle > curAngle)
                if (delta > 180)
                    motorSpeed = -(360 - delta) * desiredSpeed;
                else
                    motorSpeed = delta * desiredSpeed;
            else
            {
                if (delta > -180)
                    motorSpeed = delta * desiredSpeed;
                else
                    motorSpeed = (delta + 360) * desiredSpeed;
            }
            // The motor is enabled on every call, so calling either helper also turns the motor
            // on.
            this.MotorEnabled = true;
            this.MotorSpeed = motorSpeed;
        }

        public Vector2D WorldAnchorA
        {
            // World anchors are read-only here and are converted back to display units.
            get { return FUnitConv.ToDispUnits(joint.WorldAnchorA); }
        }

        public Vector2D WorldAnchorB
        {
            get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); }
        }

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
            get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); }
            set { joint.WorldAnchorB = FUnitConv.ToSimUnits(value); }
        }

        /// <summary>
        /// inv_dt is passed to the engine as given; only the resulting force vector is converted to
        /// display units.
        /// </summary>
        public Vector2D GetReactionForce(float inv_dt)
        {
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
                // The interface reference and the engine body are updated together. The new body
                // must also be a Farseer_PhysicsBody.
                this.bodyA = value;
                joint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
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
