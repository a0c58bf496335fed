/*
 * Wraps a physics-library weld joint between two engine bodies. The constructor places the first
 * local anchor at the given point in simulation units and the second at the zero vector, then adds
 * the joint to the world. Anchors and reaction force come back in display units, and the reference
 * angle comes back in degrees. Only the bodies, user data and collide flag can be changed
 * afterwards.
 */
using AdvanceMath;
using FarseerPhysics331;
using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Joints;
using TE;

namespace Farseer
{
	public class Farseer_WeldJoint : IWeldJoint
	{
		WeldJoint joint;

		IPhysicsBody bodyA;
		IPhysicsBody bodyB;

		public Farseer_WeldJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor, World world)
		{
			this.bodyA = bodyA;
			this.bodyB = bodyB;

			// Both casts throw if either body is not a Farseer_PhysicsBody. The second argument
			// after the anchor is a zero vector.
			joint = new WeldJoint(((Farseer_PhysicsBody)bodyA).body, ((Farseer_PhysicsBody)bodyB).body, FUnitConv.ToSimUnits(anchor), new FarseerPhysics331.Vector2());
			world.AddJoint(joint);
		}

		/// <summary>
		/// The joint holds radians; Matf.ToDegrees turns them into degrees for callers.
		/// </summary>
		public float ReferenceAngle { get { return Matf.ToDegrees(joint.ReferenceAngle); } }

		public Vector2D WorldAnchorA { get { return FUnitConv.ToDispUnits(joint.WorldAnchorA); } }

		public Vector2D WorldAnchorB { get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); } }

		public Vector2D LocalAnchorA { get { return FUnitConv.ToDispUnits(joint.LocalAnchorA); } }

		public Vector2D LocalAnchorB { get { return FUnitConv.ToDispUnits(joint.LocalAnchorB); } }

		public Vector2D GetReactionForce(float inv_dt)
		{
			return FUnitConv.ToDispUnits(joint.GetReactionForce(inv_dt));
		}

		public float GetReactionTorque(float inv_dt)
		{
			return joint.GetReactionTorque(inv_dt);
		}

		public IPhysicsBody BodyA
		{
			get { return bodyA; }
			set
			{
				bodyA = value;
				// Keeps the wrapper field and the physics joint's body in step.
				joint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
			}
		}

		public IPhysicsBody BodyB
		{
			get { return bodyB; }
			set
			{
				bodyB = value;
				joint.BodyB = ((Farseer_PhysicsBody)bodyB).body;
			}
		}

		public object UserData
		{
			get { return joint.UserData; }
			set { joint.UserData = value; }
		}

		public bool CollideConnected
		{
			get { return joint.CollideConnected; }
			set { joint.CollideConnected = value; }
		}
	}
}
