/*
 * Declares a line joint between BodyA and BodyB. It has a translation limit switched by
 * EnableLimit, a motor in units per second with MaxMotorForce and MotorForce, and anchors in local
 * and world space. JointTranslation, JointSpeed and the world anchors are read-only. It adds
 * Remove, which IFixedLineJoint lacks, and has no axis property.
 */
using AdvanceMath;

namespace TE
{
    public interface ILineJoint
    {
        bool EnableLimit { get; set; }

        float LowerLimit { get; set; }

        float UpperLimit { get; set; }

        bool MotorEnabled { get; set; }

        /// <summary>
        /// in unit per second
        /// </summary>
        float MotorSpeed { get; set; }

        float MaxMotorForce { get; set; }

        float MotorForce { get; set; }

        Vector2D LocalAnchorA { get; set; }

        Vector2D LocalAnchorB { get; set; }

        float JointTranslation { get; }

        float JointSpeed { get; }

        Vector2D WorldAnchorA { get; }

        Vector2D WorldAnchorB { get; }

        Vector2D GetReactionForce(float invDt);
        float GetReactionTorque(float invDt);

        IPhysicsBody BodyA { get; set; }

        IPhysicsBody BodyB { get; set; }

        /// <summary>
        /// Generic interface for elements to store information
        /// </summary>
        object UserData { get; set; }

        bool CollideConnected { get; set; }

        void Remove();

    }
}
