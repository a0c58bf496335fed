/*
 * Extends IJoint with a distance joint that names only BodyA. It has settable Length, Frequency
 * and DampingRatio, plus anchors in local and world space. World anchors are read-only, while
 * local anchors can be set.
 */
using AdvanceMath;

namespace TE
{
    public interface IFixedDistanceJoint : IJoint
    {
        float Length { get; set; }

        float Frequency { get; set; }

        float DampingRatio { get; set; }

        Vector2D WorldAnchorA { get; }

        Vector2D WorldAnchorB { get; }

        Vector2D LocalAnchorA { get; set; }

        Vector2D LocalAnchorB { get; set; }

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
