/*
 * Defines a two-body joint with a read-only reference angle and anchors, reaction queries, bodies,
 * user data and a collide flag. Unlike the prismatic and revolute joints, it declares no limit,
 * motor or Remove members.
 */
using AdvanceMath;

namespace TE
{
    public interface IWeldJoint
    {
        float ReferenceAngle {
            get;
        }

        Vector2D WorldAnchorA {
            get;
        }

        Vector2D WorldAnchorB {
            get;
        }

        /// <summary>
        /// Both local anchors are read-only here, as are the world anchors.
        /// </summary>
        Vector2D LocalAnchorA {
            get;
        }

        Vector2D LocalAnchorB {
            get;
        }

        Vector2D GetReactionForce(float invDt);

		float GetReactionTorque(float invDt);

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

        bool CollideConnected {
            get;
            set;
        }

    }
}
