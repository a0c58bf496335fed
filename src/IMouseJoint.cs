/*
 * Extends IJoint with a joint on BodyA that has a settable Target, MaxForce, Frequency and
 * DampingRatio. Its anchors are read-only in both local and world space.
 */
using AdvanceMath;

namespace TE
{
    public interface IMouseJoint : IJoint
    {
        Vector2D Target { get; set; }

        float MaxForce { get; set; }

        float Frequency { get; set; }

        float DampingRatio { get; set; }

        Vector2D WorldAnchorA { get; }

        Vector2D WorldAnchorB { get; }

        Vector2D LocalAnchorA { get; }

        Vector2D LocalAnchorB { get; }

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
