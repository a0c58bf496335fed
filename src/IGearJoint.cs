using AdvanceMath;

namespace TE
{
    public interface IGearJoint
    {
        /// <summary>
        /// in units of distance
        /// </summary>
        float Ratio { get; set; }

        IGearJointPart JointA { get; set; }

        IGearJointPart JointB { get; set; }

        Vector2D WorldAnchorA { get;}

        Vector2D WorldAnchorB { get; }

        Vector2D LocalAnchorA { get; }

        Vector2D LocalAnchorB { get; }

        Vector2D GetReactionForce(float invDt);
        float GetReactionTorque(float invDt);

        /// <summary>
        /// Generic interface for elements to store information
        /// </summary>
        object UserData { get; set; }

        bool CollideConnected { get; set; }

    }
}
