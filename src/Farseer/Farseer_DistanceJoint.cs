/*
 * Adapts a Farseer distance joint to the engine's IDistanceJoint, converting lengths, anchors and
 * reaction forces between display units and simulation units through FUnitConv. The constructor
 * builds the joint from the two bodies and immediately adds it to the given world; Remove takes it
 * out again. Frequency, damping ratio and reaction torque pass through unconverted.
 */
namespace Farseer
{
	public class Farseer_DistanceJoint : TE.IDistanceJoint
	{
		private FarseerPhysics331.Dynamics.World world;
		private FarseerPhysics331.Dynamics.Joints.DistanceJoint joint;
		private TE.IPhysicsBody bodyA;
		private TE.IPhysicsBody bodyB;

		public Farseer_DistanceJoint(TE.IPhysicsBody bodyA, TE.IPhysicsBody bodyB, AdvanceMath.Vector2D anchor1, AdvanceMath.Vector2D anchor2, FarseerPhysics331.Dynamics.World world)
		{
			this.bodyA = bodyA;
			this.bodyB = bodyB;
			this.world = world;

			// Both bodies must be Farseer_PhysicsBody instances, because the cast used to reach
			// the underlying body throws otherwise. Anchors arrive in display units and are
			// converted before the joint sees them.
			joint = new FarseerPhysics331.Dynamics.Joints.DistanceJoint(((Farseer_PhysicsBody)bodyA).body, ((Farseer_PhysicsBody)bodyB).body,
				FUnitConv.ToSimUnits(anchor1), FUnitConv.ToSimUnits(anchor2));
			world.AddJoint(joint);
		}

		public float Length
		{
			get
			{
				// The joint stores length in simulation units. The getter and setter convert in
				// opposite directions, so callers always work in display units.
				return FUnitConv.ToDispUnits(joint.Length);
			}
			set
			{
				joint.Length = FUnitConv.ToSimUnits(value);
			}
		}

		public float Frequency
		{
			get
			{
				return joint.Frequency;
			}
			set
			{
				joint.Frequency = value;
			}
		}

		public float DampingRatio
		{
			get
			{
				return joint.DampingRatio;
			}
			set
			{
				joint.DampingRatio = value;
			}
		}

		public AdvanceMath.Vector2D WorldAnchorA
		{
			get
			{
				return FUnitConv.ToDispUnits(joint.WorldAnchorA);
			}
		}

		public AdvanceMath.Vector2D WorldAnchorB
		{
			get
			{
				return FUnitConv.ToDispUnits(joint.WorldAnchorB);
			}
		}

		public AdvanceMath.Vector2D LocalAnchorA
		{
			get
			{
				return FUnitConv.ToDispUnits(joint.LocalAnchorA);
			}
			set
			{
				joint.LocalAnchorA = FUnitConv.ToSimUnits(value);
			}
		}

		public AdvanceMath.Vector2D LocalAnchorB
		{
			get
			{
				return FUnitConv.ToDispUnits(joint.LocalAnchorB);
			}
			set
			{
				joint.LocalAnchorB = FUnitConv.ToSimUnits(value);
			}
		}

		public AdvanceMath.Vector2D GetReactionForce(float inv_dt)
		{
			return FUnitConv.ToDispUnits(joint.GetReactionForce(inv_dt));
		}

		public float GetReactionTorque(float inv_dt)
		{
			return joint.GetReactionTorque(inv_dt);
		}

		public TE.IPhysicsBody BodyA
		{
			get
			{
				return bodyA;
			}
			set
			{
				bodyA = value;
				// Keeps the wrapper and the Farseer joint in step: the getter returns the stored
				// interface reference, while the joint receives the unwrapped body.
				joint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
			}
		}

		public TE.IPhysicsBody BodyB
		{
			get
			{
				return bodyB;
			}
			set
			{
				bodyB = value;
				joint.BodyB = ((Farseer_PhysicsBody)bodyB).body;
			}
		}

		public object UserData
		{
			get
			{
				return joint.UserData;
			}
			set
			{
				joint.UserData = value;
			}
		}

		public bool CollideConnected
		{
			get
			{
				return joint.CollideConnected;
			}
			set
			{
				joint.CollideConnected = value;
			}
		}

		public void Remove()
		{
			// Only detaches the joint from the world; this wrapper keeps its references to the
			// joint and both bodies.
			world.RemoveJoint(joint);
		}
	}
}
