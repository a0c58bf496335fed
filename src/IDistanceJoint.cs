/*
 * Keeps BodyA and BodyB Length apart, softened as a spring by Frequency and DampingRatio; anchors
 * are set per body in local space and read back in world space.
 */
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// A joint that keeps two bodies at a given distance
    /// </summary>
    public interface IDistanceJoint
    {
        float Length { get; set; }
        float Frequency { get; set; }
        float DampingRatio { get; set; }

        Vector2D WorldAnchorA { get; }
        Vector2D WorldAnchorB { get; }
        Vector2D LocalAnchorA { get; set; }
        Vector2D LocalAnchorB { get; set; }

        /// <summary>
        /// inv_dt is steps per second: pass 60 for a 1/60 s step.
        /// </summary>
        Vector2D GetReactionForce(float inv_dt);
        float GetReactionTorque(float inv_dt);

        IPhysicsBody BodyA { get; set; }
        IPhysicsBody BodyB { get; set; }
        object UserData { get; set; }
        bool CollideConnected { get; set; }

        void Remove();
    }
}
