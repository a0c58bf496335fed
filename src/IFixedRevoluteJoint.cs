using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Declares a revolute joint on one body, BodyA, that can act as an IGearJointPart, though it
    /// does not extend IJoint. It has a reference angle, read-only angle and speed, a limit range,
    /// and a motor with MaxMotorTorque and MotorTorque. MotorSpeed is in rad/sec, but
    /// SetMotorRotationForAnim and SetMotorRotationSmooth take their target angle in degrees, so
    /// callers must convert when mixing them.
    /// </summary>
    public interface IFixedRevoluteJoint : IGearJointPart
    {
        Vector2D WorldAnchorA { get; }

        Vector2D WorldAnchorB { get; }

        Vector2D LocalAnchorA { get; set; }

        Vector2D LocalAnchorB { get; set; }

        float ReferenceAngle { get; set; }

        float JointAngle { get; }

        float JointSpeed { get; }

        bool LimitEnabled { get; set; }

        float LowerLimit { get; set; }

        float UpperLimit { get; set; }

        bool MotorEnabled { get; set; }

        /// <summary>
        /// in rad/sec
        /// </summary>
        float MotorSpeed { get; set; }

        float MaxMotorTorque { get; set; }

        float MotorTorque { get; set; }

        /// <param name="desiredAngleInDegrees">in degrees</param>
        void SetMotorRotationForAnim(float desiredAngleInDegrees, float desiredSpeed);

        /// <param name="desiredAngleInDegrees">in degrees</param>
        void SetMotorRotationSmooth(float desiredAngleInDegrees, float desiredSpeed);

        Vector2D GetReactionForce(float invDt);
        float GetReactionTorque(float invDt);

        IPhysicsBody BodyA { get; set; }

        /// <summary>
        /// Generic interface for elements to store information
        /// </summary>
        object UserData { get; set; }

        bool CollideConnected { get; set; }
    }
}
