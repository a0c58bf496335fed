/*
 * Pulls its only body, BodyA, toward Target with force capped by MaxForce and spring softness from
 * Frequency and DampingRatio; anchors here are read-only.
 */
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// A joint that pulls a body towards a target point
    /// </summary>
    public interface ICustomMouseJoint : IJoint
    {
        Vector2D Target { get; set; }
        float MaxForce { get; set; }
        float Frequency { get; set; }
        float DampingRatio { get; set; }

        Vector2D WorldAnchorA { get; }
        Vector2D WorldAnchorB { get; }
        Vector2D LocalAnchorA { get; }
        Vector2D LocalAnchorB { get; }

        bool Enabled { get; set; }

        /// <summary>
        /// invDt is steps per second, for example 60 for a 1/60 s step.
        /// </summary>
        Vector2D GetReactionForce(float invDt);
        float GetReactionTorque(float invDt);

        IPhysicsBody BodyA { get; set; }
        object UserData { get; set; }
        bool CollideConnected { get; set; }
    }
}
