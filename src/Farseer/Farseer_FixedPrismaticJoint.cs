/*
 * Wraps a physics-library fixed prismatic joint, which ties one body to a fixed anchor and axis,
 * behind the engine's IFixedPrismaticJoint interface. The constructor converts the anchor and axis
 * to simulation units, builds the joint on the body's underlying physics body, keeps it in both
 * its own field and the inherited one, and registers it with the world. After that, each property
 * forwards to the joint. Length-valued members are scaled through FUnitConv in both directions,
 * and the motor, torque and axis members pass through unscaled.
 */
using AdvanceMath;
using FarseerPhysics331.Dynamics.Joints;
using TE;

namespace Farseer
{
	public class Farseer_FixedPrismaticJoint : Farseer_Joint, IFixedPrismaticJoint, Farseer_IGearJointPart
	{
		/// <summary>
		/// Don't modify
		/// </summary>
		public FixedPrismaticJoint joint;
		
		/// <summary>
		/// Engine-side wrapper for the joint's body, kept so BodyA can return the same object the
		/// caller supplied rather than the raw physics body.
		/// </summary>
		IPhysicsBody bodyA;

		public Farseer_FixedPrismaticJoint(IPhysicsBody bodyA, Vector2D anchor, Vector2D axis, FarseerPhysics331.Dynamics.World world)
		{
			this.bodyA = bodyA;

			// The cast throws InvalidCastException if bodyA is not a Farseer_PhysicsBody. Both the
			// anchor point and the axis go through ToSimUnits.
			joint = new FarseerPhysics331.Dynamics.Joints.FixedPrismaticJoint(((Farseer_PhysicsBody)bodyA).body, FUnitConv.ToSimUnits(anchor), FUnitConv.ToSimUnits(axis));
			// Stores the same instance in the inherited field, so the base class and this class
			// act on one joint.
			base.joint = joint;
			
			// Without this call the joint exists but the world never solves it.
			world.AddJoint(joint);
		}

		public FarseerPhysics331.Dynamics.Joints.Joint Joint { get { return joint; } }

		public float JointTranslation { get { return FUnitConv.ToDispUnits(joint.JointTranslation); } }

		public float JointSpeed { get { return FUnitConv.ToDispUnits(joint.JointSpeed); } }

		public bool LimitEnabled { get { return joint.LimitEnabled; } set { joint.LimitEnabled = value; } }

		public float LowerLimit { get { return FUnitConv.ToDispUnits(joint.LowerLimit); } set { joint.LowerLimit = FUnitConv.ToSimUnits(value); } }

		public float UpperLimit { get { return FUnitConv.ToDispUnits(joint.UpperLimit); } set { joint.UpperLimit = FUnitConv.ToSimUnits(value); } }

		public bool MotorEnabled { get { return joint.MotorEnabled; } set { joint.MotorEnabled = value; } }

		/// <summary>
		/// Motor speed, maximum force and current force are forwarded as-is, with no FUnitConv
		/// scaling.
		/// </summary>
		public float MotorSpeed { get { return joint.MotorSpeed; } set { joint.MotorSpeed = value; } }

		public float MaxMotorForce { get { return joint.MaxMotorForce; } set { joint.MaxMotorForce = value; } }

		public float MotorForce { get { return joint.MotorForce; } set { joint.MotorForce = value; } }

		/// <summary>
		/// Converted only by cast between the two vector types, with no unit scaling, unlike the
		/// anchors.
		/// </summary>
		public AdvanceMath.Vector2D LocalXAxis1 { get { return (AdvanceMath.Vector2D)joint.LocalXAxis1; } set { joint.LocalXAxis1 = (FarseerPhysics331.Vector2)value; } }



		public Vector2D WorldAnchorA { get { return FUnitConv.ToDispUnits(joint.WorldAnchorA); } }

		public Vector2D WorldAnchorB { get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); } }

		public Vector2D LocalAnchorA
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

		public Vector2D LocalAnchorB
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
				// Updates both the cached wrapper and the physics joint so the two stay in step.
				// The same cast rule as the constructor applies.
				joint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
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
