/*
 * Adapts a Farseer gear joint to the engine's IGearJoint interface. The constructor unwraps both
 * engine joint parts to their Farseer joints, builds the gear joint and adds it to the given world
 * at once, so the wrapper is live as soon as it is constructed. Setters forward to the Farseer
 * joint, and vector results are converted from physics units to display units on the way out.
 */
using AdvanceMath;
using TE;
using FarseerPhysics331.Dynamics.Joints;
using FarseerPhysics331;

namespace Farseer
{
    public class Farseer_GearJoint : IGearJoint
    {
        /// <summary>
        /// The Farseer joint that every member reads and writes; jointA and jointB keep the
        /// engine-side parts so the getters can hand them back unchanged.
        /// </summary>
        GearJoint joint;
        IGearJointPart jointA;
        IGearJointPart jointB;

        public Farseer_GearJoint(IGearJointPart jointA, IGearJointPart jointB, float ratio, FarseerPhysics331.Dynamics.World world)
        {
            this.jointA = jointA;
            this.jointB = jointB;

            // Each part must be a Farseer_IGearJointPart; any other implementation makes the cast
            // throw InvalidCastException before anything is added to the world.
            joint = new GearJoint(((Farseer_IGearJointPart)jointA).Joint, ((Farseer_IGearJointPart)jointB).Joint, ratio);
            world.AddJoint(joint);
        }

        #region IGearJoint Members

        public float Ratio
        {
            get
            {
                return joint.Ratio;
            }
            set
            {
                joint.Ratio = value;
            }
        }

        public IGearJointPart JointA
        {
            get
            {
                return jointA;
            }
            set
            {
                // Both the wrapper field and the Farseer joint are updated so the returned part
                // and the simulated joint stay in step; JointB does the same.
                jointA = value;
                joint.JointA = ((Farseer_IGearJointPart)value).Joint;
            }
        }

        public IGearJointPart JointB
        {
            get
            {
                return jointB;
            }
            set
            {
                jointB = value;
                joint.JointB = ((Farseer_IGearJointPart)value).Joint;
            }
        }

        public Vector2D WorldAnchorA
        {
            get { return ((Vector2)joint.WorldAnchorA).ToDispUnits(); }
        }

        public Vector2D WorldAnchorB
        {
            get { return ((Vector2)joint.WorldAnchorB).ToDispUnits(); }
        }

        public Vector2D LocalAnchorA
        {
            get { return ((Vector2)joint.LocalAnchor1).ToDispUnits(); }
        }

        public Vector2D LocalAnchorB
        {
            get { return ((Vector2)joint.LocalAnchor2).ToDispUnits(); }
        }

        public Vector2D GetReactionForce(float inv_dt)
        {
            return ((Vector2)joint.GetReactionForce(inv_dt)).ToDispUnits();
        }

        public float GetReactionTorque(float inv_dt)
        {
            return joint.GetReactionTorque(inv_dt);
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

        #endregion
    }
}
