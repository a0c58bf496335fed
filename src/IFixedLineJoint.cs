/*
 * Declares a line joint tied to one body, BodyA. It has a translation limit switched by
 * EnableLimit, a motor with MaxMotorForce, and an axis in LocalXAxis1. JointTranslation,
 * JointSpeed and the world anchors are read-only. Unlike ILineJoint, it has no MotorForce, no
 * BodyB and no Remove method.
 */
using AdvanceMath;

namespace TE
{
    public interface IFixedLineJoint
    {
        Vector2D WorldAnchorA { get; }

        Vector2D WorldAnchorB { get; }

        bool EnableLimit { get; set; }

        float LowerLimit { get; set; }

        float UpperLimit { get; set; }

        bool MotorEnabled { get; set; }

        float MotorSpeed { get; set; }

        float MaxMotorForce { get; set; }

        Vector2D LocalAnchorA { get; set; }

        Vector2D LocalAnchorB { get; set; }

        float JointTranslation { get; }

        float JointSpeed { get; }

        Vector2D GetReactionForce(float inv_dt);
        float GetReactionTorque(float inv_dt);

        Vector2D LocalXAxis1 { get; set; }

        IPhysicsBody BodyA { get; set; }

        /// <summary>
        /// Generic interface for elements to store information
        /// </summary>
        object UserData { get; set; }

        bool CollideConnected { get; set; }


    }
}
