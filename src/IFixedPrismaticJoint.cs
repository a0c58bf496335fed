/*
 * Combines IJoint and IGearJointPart into a prismatic joint on one body, BodyA. The same object
 * can therefore serve wherever either contract is expected, for example as JointA or JointB of an
 * IGearJoint. It exposes read-only translation and speed, a limit range, a motor in units per
 * second with MaxMotorForce and MotorForce, and an axis set through LocalXAxis1.
 */
using AdvanceMath;

namespace TE
{
    public interface IFixedPrismaticJoint : IJoint, IGearJointPart
    {
        float JointTranslation { get; }

        float JointSpeed { get; }

        bool LimitEnabled { get; set; }

        float LowerLimit { get; set; }

        float UpperLimit { get; set; }

        bool MotorEnabled { get; set; }

        /// <summary>
        /// in units per second
        /// </summary>
        float MotorSpeed { get; set; }

        float MaxMotorForce { get; set; }

        float MotorForce { get; set; }

        Vector2D LocalXAxis1 { get; set; }

        Vector2D GetReactionForce(float invDt);
        float GetReactionTorque(float invDt);

        Vector2D WorldAnchorA { get; }

        Vector2D WorldAnchorB { get; }

        Vector2D LocalAnchorA { get; set; }

        Vector2D LocalAnchorB { get; set; }

        IPhysicsBody BodyA { get; set; }

        /// <summary>
        /// Generic interface for elements to store information
        /// </summary>
        object UserData { get; set; }

        bool CollideConnected { get; set; }
    }
}
