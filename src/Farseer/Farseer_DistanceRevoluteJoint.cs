/*
 * Wraps a revolute joint and a distance joint built between the same two physics bodies so that
 * they act as one pinned joint. The revolute joint supplies the angle, limits and motor, and the
 * distance joint holds the anchor points together. Most properties read and write only the
 * revolute joint, converting degrees to radians and display units to simulation units at the
 * boundary. Anchors and bodies are written to both joints so that the pair stays matched.
 */
using TE;
using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Joints;
using AdvanceMath;
using FarseerPhysics331;
using FVector2 = FarseerPhysics331.Vector2;

namespace Farseer
{
    public class Farseer_DistanceRevoluteJoint : IDistanceRevoluteJoint
    {
        RevoluteJoint revoJoint;
        DistanceJoint distJoint;

        IPhysicsBody bodyA;
        IPhysicsBody bodyB;


        /// <summary>
        /// Both bodies must be Farseer_PhysicsBody instances, because each is cast to reach its
        /// engine body. Any other IPhysicsBody implementation throws InvalidCastException.
        /// </summary>
        public Farseer_DistanceRevoluteJoint(IPhysicsBody bodyA, IPhysicsBody bodyB,
            Vector2D anchor, World world)
        {
            this.bodyA = bodyA;
            this.bodyB = bodyB;

            //Create revolute joint so the local pieces can be rotated
            revoJoint = new RevoluteJoint(
                ((Farseer_PhysicsBody)bodyA).body,
                ((Farseer_PhysicsBody)bodyB).body,
                anchor.ToSimUnits(),
                FVector2.Zero);

            //Create distance joint to couple the joint parts together.
            distJoint = new DistanceJoint(
                ((Farseer_PhysicsBody)bodyA).body,
                ((Farseer_PhysicsBody)bodyB).body,
                anchor.ToSimUnits(),
                anchor.ToSimUnits());

            //Couple the pieces rigidly
            distJoint.Length = 0.01f;
            // The length and these spring parameters are set directly on the engine joint with no
            // unit conversion, unlike the anchor and the angle properties.
            distJoint.Frequency = 0.000001f;
            distJoint.DampingRatio = 100.0f;
            
            // Both joints must be in the world for the pair to act. The revolute joint was given
            // the converted anchor and the zero vector as its anchors, while the distance joint
            // got the converted anchor for both ends, so their second anchors differ until
            // LocalAnchorB is set.
            world.AddJoint(revoJoint);
            world.AddJoint(distJoint);
        }


        /// <summary>
        /// Angles are exposed in degrees and stored in radians. For example, setting 90 stores
        /// about 1.5708, and reading it back gives 90 again, within float rounding.
        /// </summary>
        public float ReferenceAngle
        {
            get { return Matf.ToDegrees(revoJoint.ReferenceAngle); }
            set { revoJoint.ReferenceAngle = Matf.ToRadians(value); }
        }


        public float JointAngle
        {
            get { return Matf.ToDegrees(revoJoint.JointAngle); }
        }


        /// <summary>
        /// This is converted from radians to degrees like the angles, so an engine speed of π reads
        /// as 180.
        /// </summary>
        public float JointSpeed
        {
            get { return Matf.ToDegrees(revoJoint.JointSpeed); }
        }


        public bool LimitEnabled
        {
            get { return revoJoint.LimitEnabled; }
            set { revoJoint.LimitEnabled = value; }
        }


        public float LowerLimit
        {
            get { return Matf.ToDegrees(revoJoint.LowerLimit); }
            set { revoJoint.LowerLimit = Matf.ToRadians(value); }
        }


        public float UpperLimit
        {
            get { return Matf.ToDegrees(revoJoint.UpperLimit); }
            set { revoJoint.UpperLimit = Matf.ToRadians(value); }
        }


        public bool MotorEnabled
        {
            get { return revoJoint.MotorEnabled; }
            set { revoJoint.MotorEnabled = value; }
        }


        public float MotorSpeed
        {
            get { return Matf.ToDegrees(revoJoint.MotorSpeed); }
            set { revoJoint.MotorSpeed = Matf.ToRadians(value); }
        }


        /// <summary>
        /// Torque values pass through unconverted, unlike speeds and angles.
        /// </summary>
        public float MaxMotorTorque
        {
            get { return revoJoint.MaxMotorTorque; }
            set { revoJoint.MaxMotorTorque = value; }
        }


        public float MotorTorque
        {
            get { return revoJoint.MotorTorque; }
            set { revoJoint.MotorTorque = value; }
        }


        /// <summary>
        /// This is read from the revolute joint only and converted from simulation units to display
        /// units. The distance joint's anchors are not consulted.
        /// </summary>
        public Vector2D WorldAnchorA
        {
            get { return ((FVector2)revoJoint.WorldAnchorA).ToDispUnits(); }
        }


        public Vector2D WorldAnchorB
        {
            get { return ((FVector2)revoJoint.WorldAnchorB).ToDispUnits(); }
        }
        /// <summary>
        /// The setter writes the same converted value to both joints so that the coupling stays at
        /// the revolute pivot. The getter reads only the revolute joint.
        /// </summary>
        public Vector2D LocalAnchorA
        {
            get { return ((FVector2)revoJoint.LocalAnchorA).ToDispUnits(); }
            set 
            { 
                FVector2 val = value.ToSimUnits();
                revoJoint.LocalAnchorA = val;
                distJoint.LocalAnchorA = val; 
            }
        }


        public Vector2D LocalAnchorB
        {
            get { return ((FVector2)revoJoint.LocalAnchorB).ToDispUnits(); }
            set 
            { 
                FVector2 val = value.ToSimUnits();
                revoJoint.LocalAnchorB = val;
                distJoint.LocalAnchorB = val; 
            }
        }


        /// <summary>
        /// Only the revolute joint's reaction is reported, with the force converted to display
        /// units. The distance joint's reaction is not added.
        /// </summary>
        public Vector2D GetReactionForce(float inv_dt)
        {
            return ((FVector2)revoJoint.GetReactionForce(inv_dt)).ToDispUnits();
        }

        public float GetReactionTorque(float inv_dt)
        {
            return revoJoint.GetReactionTorque(inv_dt);
        }


        /// <summary>
        /// The setter stores the wrapper and points both engine joints at its body. The value must
        /// be a non-null Farseer_PhysicsBody because it is cast to reach the engine body.
        /// </summary>
        public IPhysicsBody BodyA
        {
            get { return bodyA; }
            set 
            { 
                bodyA = value;
                revoJoint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
                distJoint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
            }
        }


        public IPhysicsBody BodyB
        {
            get { return bodyB; }
            set
            {
                bodyB = value;
                revoJoint.BodyB = ((Farseer_PhysicsBody)bodyB).body;
                distJoint.BodyB = ((Farseer_PhysicsBody)bodyB).body;
            }
        }


        /// <summary>
        /// This is stored on the revolute joint only. The distance joint's user data is left
        /// untouched.
        /// </summary>
        public object UserData
        {
            get
            {
                return revoJoint.UserData;
            }
            set
            {
                revoJoint.UserData = value;
            }
        }


        /// <summary>
        /// This applies to the revolute joint only, so the distance joint keeps the
        /// collide-connected setting it was created with.
        /// </summary>
        public bool CollideConnected
        {
            get
            {
                return revoJoint.CollideConnected;
            }
            set
            {
                revoJoint.CollideConnected = value;
            }
        }
    }
}
