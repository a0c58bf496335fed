/*
 * Defines a two-body rotational joint with a settable reference angle, a read-only angle and
 * speed, limit and motor settings, anchors and reaction queries. Two extra methods take a target
 * angle in degrees plus a speed. It also carries a settable integer SpecialId that the other joint
 * interfaces here do not declare.
 */
using AdvanceMath;

namespace TE
{
    public interface IRevoluteJoint
    {

        /// <summary>
        /// ReferenceAngle can be set here but is read-only on IWeldJoint.
        /// </summary>
        float ReferenceAngle {
            get;
            set;
        }

        float JointAngle {
            get;
        }

        float JointSpeed {
            get;
        }

        bool LimitEnabled {
            get;
            set;
        }

        /// <summary>
        /// The limits are independent settable floats; nothing in this contract keeps LowerLimit at
        /// or below UpperLimit.
        /// </summary>
        float LowerLimit {
            get;
            set;
        }

        float UpperLimit {
            get;
            set;
        }

        bool MotorEnabled {
            get;
            set;
        }

        float MotorSpeed {
            get;
            set;
        }

        float MaxMotorTorque {
            get;
            set;
        }

        float MotorTorque {
            get;
            set;
        }

        Vector2D WorldAnchorA {
            get;
        }

        Vector2D WorldAnchorB {
            get;
        }

        Vector2D LocalAnchorA {
            get;
            set;
        }

        Vector2D LocalAnchorB {
            get;
            set;
        }

        Vector2D GetReactionForce(float invDt);

		float GetReactionTorque(float invDt);

        /// <summary>
        /// These two methods take their target in degrees, while the contract states no unit for
        /// ReferenceAngle or the limits, so check an implementation before mixing the two.
        /// </summary>
        void SetMotorRotationForAnim(float desiredAngleInDegrees, float desiredSpeed);
        void SetMotorRotationSmooth(float desiredAngleInDegrees, float desiredSpeed);

        IPhysicsBody BodyA {
            get;
            set;
        }

        IPhysicsBody BodyB {
            get;
            set;
        }

        object UserData {
            get;
            set;
        }

        /// <summary>
        /// SpecialId is a plain settable int with no uniqueness rule in this contract.
        /// </summary>
        int SpecialId {
            get;
            set;
        }

        bool CollideConnected {
            get;
            set;
        }
        void Remove();
    }
}
