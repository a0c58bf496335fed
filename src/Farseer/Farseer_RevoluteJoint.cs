/*
 * Wraps a Farseer revolute joint behind the engine's IRevoluteJoint interface. Callers use display
 * units and degrees, and the physics joint uses simulation units and radians, so every getter and
 * setter converts through FUnitConv or Matf. Both constructors cast the bodies to
 * Farseer_PhysicsBody to reach the underlying physics bodies, build the joint and add it to the
 * given world. Remove later takes the joint out of that same world. Two helper methods turn a
 * target angle into a motor speed, so an animation can drive the joint toward a pose.
 */
namespace Farseer
{
	using TE;
	using AdvanceMath;

	using FarseerPhysics331.Dynamics;
	using FarseerPhysics331.Dynamics.Joints;
	using FarseerPhysics331.Common;
	using FarseerPhysics331.Controllers;
	using FarseerPhysics331;
	using System;

	public class Farseer_RevoluteJoint : IRevoluteJoint
	{
		/// <summary>
		/// The wrapped physics joint; every property below reads or writes through it.
		/// </summary>
		RevoluteJoint joint;
		/// <summary>
		/// The interface-level bodies are kept so that BodyA and BodyB return the same wrapper
		/// objects that were passed in, not the raw physics bodies.
		/// </summary>
		IPhysicsBody bodyA;
		IPhysicsBody bodyB;

		/// <summary>
		/// Kept so Remove detaches the joint from the same world the constructor added it to.
		/// </summary>
		World world;

		public Farseer_RevoluteJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor, World world)
		{
			this.world = world;
			this.bodyA = bodyA;
			this.bodyB = bodyB;
			// The single anchor becomes body A's local anchor in simulation units, and body B's
			// local anchor is the zero vector. The casts throw InvalidCastException if either body
			// is not a Farseer_PhysicsBody.
			joint = new RevoluteJoint(((Farseer_PhysicsBody)bodyA).body, ((Farseer_PhysicsBody)bodyB).body, FUnitConv.ToSimUnits(anchor), new Vector2());
			world.AddJoint(joint);
		}

		public Farseer_RevoluteJoint(IPhysicsBody bodyA, IPhysicsBody bodyB, Vector2D anchor1, Vector2D anchor2, World world)
		{
			this.world = world;
			this.bodyA = bodyA;
			this.bodyB = bodyB;
			joint = new RevoluteJoint
				(
					((Farseer_PhysicsBody)bodyA).body, ((Farseer_PhysicsBody)bodyB).body,
					FUnitConv.ToSimUnits(anchor1), FUnitConv.ToSimUnits(anchor2)
				);
			world.AddJoint(joint);
		}

		public float ReferenceAngle
		{
			get
			{
				return Matf.ToDegrees(joint.ReferenceAngle);
			}
			set
			{
				joint.ReferenceAngle = Matf.ToRadians(value);
			}
		}

		public float JointAngle
		{
			// Read-only and converted to degrees, so values compare directly with the degree-based
			// limits and ReferenceAngle.
			get { return Matf.ToDegrees(joint.JointAngle); }
		}

		public float JointSpeed
		{
			// The radians-to-degrees conversion applies to the rate too, so the result is in
			// degrees per unit time.
			get { return Matf.ToDegrees(joint.JointSpeed); }
		}

		public bool LimitEnabled
		{
			get
			{
				return joint.LimitEnabled;
			}
			set
			{
				joint.LimitEnabled = value;
			}
		}

		public float LowerLimit
		{
			get
			{
				return Matf.ToDegrees(joint.LowerLimit);
			}
			set
			{
				joint.LowerLimit = Matf.ToRadians(value);
			}
		}

		public float UpperLimit
		{
			get
			{
				return Matf.ToDegrees(joint.UpperLimit);
			}
			set
			{
				joint.UpperLimit = Matf.ToRadians(value);
			}
		}

		public bool MotorEnabled
		{
			get
			{
				return joint.MotorEnabled;
			}
			set
			{
				joint.MotorEnabled = value;
			}
		}

		public float MotorSpeed
		{
			get
			{
				return Matf.ToDegrees(joint.MotorSpeed);
			}
			set
			{
				joint.MotorSpeed = Matf.ToRadians(value);
			}
		}

		public float MaxMotorTorque
		{
			get
			{
				// Torque values are passed through unconverted; only angles and vectors get unit
				// conversion.
				return joint.MaxMotorTorque;
			}
			set
			{
				joint.MaxMotorTorque = value;
			}
		}

		public float MotorTorque
		{
			get
			{
				return joint.MotorTorque;
			}
			set
			{
				joint.MotorTorque = value;
			}
		}


		public Vector2D WorldAnchorA
		{
			// The world anchors are read-only and converted from simulation to display units.
			get { return FUnitConv.ToDispUnits(joint.WorldAnchorA); }
		}

		public Vector2D WorldAnchorB
		{
			get { return FUnitConv.ToDispUnits(joint.WorldAnchorB); }
		}

		public Vector2D LocalAnchorA
		{
			get { return FUnitConv.ToDispUnits(joint.LocalAnchorA); }
			set { joint.LocalAnchorA = FUnitConv.ToSimUnits(value); }
		}

		public Vector2D LocalAnchorB
		{
			get { return FUnitConv.ToDispUnits(joint.LocalAnchorB); }
			set { joint.LocalAnchorB = FUnitConv.ToSimUnits(value); }
		}

		/// <summary>
		/// FindRotation going counter-clockwise
		/// </summary>
		/// <param name="desiredAngleInDegrees"></param>
		/// <param name="desiredSpeed"></param>
		public void SetMotorRotationForAnim(float desiredAngleInDegrees, float desiredSpeed)
		{
			// Convert angles to go clockwise
			float angleA = -desiredAngleInDegrees;
			// The target is negated first. Example: desired 90 becomes -90, then +360 gives 270.
			while (angleA < 0)
			{
				angleA += 360;
			}
			// Only values above 360 are reduced, so exactly 360 stays 360.
			if (angleA > 360)
			{
				angleA %= 360;
			}
			// The C# remainder keeps the sign, so -30 stays -30 and a single +360 below brings it
			// to 330.
			float angleB = JointAngle % 360;
			if (angleB < 0)
			{
				angleB += 360;
			}
			// When the two angles lie on opposite sides of 180, one is lifted by 360 so the
			// difference does not jump across 0. Example: angleA 10 and angleB 350 give angleA
			// 370, a difference of +20.
			if (angleA < 180 && angleB >= 180)
			{
				angleA += 360;
			}
			else if (angleA > 180 && angleB <= 180)
			{
				angleB += 360;
			}
			// The degree difference is scaled by desiredSpeed. The MotorSpeed setter then converts
			// it to radians, so a bigger gap gives a faster motor.
			var angleToRotate = (angleA - angleB) * desiredSpeed;
			MotorEnabled = true;
			MotorSpeed = angleToRotate;
		}
		/// <summary>
		/// Calculate rotation direction counterclockwise based on smallest difference between angles.
		/// </summary>
		/// <param name="desiredAngleInDegrees"></param>
		/// <param name="desiredSpeed"></param>
		public void SetMotorRotationSmooth(float desiredAngleInDegrees, float desiredSpeed)
		{
			// Convert angles to go counter-clockwise
			float desAng = desiredAngleInDegrees;
			while (desAng < 0)
			{
				desAng += 360;
			}
			if (desAng > 360)
			{
				desAng %= 360;
			}
			float curAng = JointAngle;
			while (curAng < 0)
			{
				curAng += 360;
			}
			if (curAng > 360)
			{
				curAng %= 360;
			}
			var diffAng = desAng - curAng;
			float rotateAng;
			// Chooses the shorter way round. Example: desired 350 and current 10 give diff 340,
			// which is above 180, so the result is -20*desiredSpeed. Desired 10 and current 350
			// give diff -340, so the result is +20*desiredSpeed.
			if (desAng > curAng)
			{
				if (diffAng > 180)
				{
					rotateAng = -(360-diffAng) * desiredSpeed;
				}
				else
				{
					rotateAng = diffAng * desiredSpeed;
				}
			}
			else
			{
				if (diffAng > -180)
				{
					rotateAng = diffAng * desiredSpeed;
				}
				else
				{
					rotateAng = (diffAng + 360) * desiredSpeed;
				}
			}
			// The motor is enabled on every call, so calling this is enough to start driving the
			// joint.
			MotorEnabled = true;
			MotorSpeed = rotateAng;
		}

		public Vector2D GetReactionForce(float inv_dt)
		{
			// The force is converted to display units; the torque below is returned unconverted.
			return FUnitConv.ToDispUnits(joint.GetReactionForce(inv_dt));
		}

		public float GetReactionTorque(float inv_dt)
		{
			return joint.GetReactionTorque(inv_dt);
		}

		#region IJoint
		/// <summary>
		/// First IPhysicsBody.
		/// </summary>
		public IPhysicsBody BodyA
		{
			get { return bodyA; }
			set
			{
				bodyA = value;
				// Updates both the wrapper reference and the physics joint's body. Non-Farseer
				// bodies throw on the cast.
				joint.BodyA = ((Farseer_PhysicsBody)bodyA).body;
			}
		}


		/// <summary>
		/// Second IPhysicsBody.
		/// </summary>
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

		/// <summary>
		/// Stored only on this wrapper and never passed to the physics joint.
		/// </summary>
		public int SpecialId { get; set; }

		/// <summary>
		/// Collide Connected - should the two bodies collide with each other?
		/// </summary>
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

		/// <summary>
		/// Removes it from the physics world.
		/// </summary>
		public void Remove()
		{
			world.RemoveJoint(joint);
		}
		#endregion

	}
}
