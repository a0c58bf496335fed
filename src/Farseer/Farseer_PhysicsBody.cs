/*
 * Wraps one Farseer body as the engine's IPhysicsBody. It converts positions between display and
 * simulation units with FUnitConv, and angles between degrees and radians. The wrapper registers
 * itself as the body's WrapperOwner, so Farseer's contact callbacks map back to wrappers and reach
 * the one handler kept for each of collision, separation and contact creation. Position and Angle
 * report a blend: UpdatePrevPositionForInterpolation records the state to blend from, and
 * UpdateInterpolatedTransformation blends towards the body's current state by the core's
 * StepAlpha. Remove detaches the handlers and takes the body out of the world once.
 */
using System;
using System.Linq;
using AdvanceMath;
using FarseerPhysics331;
using FarseerPhysics331.Common;
using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Contacts;
using FarseerPhysics331.Collision.Shapes;
using TE;

namespace Farseer
{
	public class Farseer_PhysicsBody : IPhysicsBody
	{
		World world;
		bool isActive;
		bool isRemoved;
		Farseer_PhysicsCore core;
		/// <summary>
		/// A weak reference, so this body does not keep its entity alive.
		/// </summary>
		WeakReference parentEntity = new WeakReference(null);
		Action<IPhysicsBody, IPhysicsBody> onContactCreated;
		Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> onCollision;
		Action<IPhysicsBody, IPhysicsBody> onSeparation;
		bool isSensor;

		/// <summary>
		/// Display-unit positions at the last record and the one before it; their difference gives
		/// PositionDiff.
		/// </summary>
		Vector2D prevPosition;
		Vector2D prevPosition2;
		Vector2D interpolatedPosition;
		float prevAngle;
		float interpolatedAngle;
		Vector2D positionfDiff;

		public Body body;

		float friction;
		/// <summary>
		/// Starts at 1, so friction alone sets fixture friction until a multiplier is given.
		/// </summary>
		float frictionMultiplier = 1;

		bool fixedRotation;
		public Farseer_PhysicsBody(World world, Farseer_PhysicsCore core)
		{
			this.world = world;
			this.core = core;
			body = new Body(world);
			// Lets the Farseer callbacks cast a fixture's body back to this wrapper.
			body.WrapperOwner = this;
			isActive = true;
			AffectsTriggers = true;
		}

		public float Friction
		{
			get
			{
				return friction;
			}
			set
			{
				// With no fixture list nothing is stored either, so the property keeps its old
				// value.
				if (body == null || body.FixtureList == null)
					return;

				friction = value;

				// Fixtures get friction times multiplier; for example, friction 0.5 with
				// multiplier 2 gives every fixture 1.0, and setting either property recomputes the
				// product.
				value *= frictionMultiplier;

				int fixtureListCount = body.FixtureList.Count;
				for (int i = 0; i < fixtureListCount; i++)
					body.FixtureList[i].Friction = value;
			}
		}

		public float FrictionMultiplier
		{
			get
			{
				return frictionMultiplier;
			}
			set
			{
				if (body == null || body.FixtureList == null)
					return;

				frictionMultiplier = value;

				value *= friction;

				int fixtureListCount = body.FixtureList.Count;
				for (int i = 0; i < fixtureListCount; i++)
					body.FixtureList[i].Friction = value;
			}
		}

		public float Restitution
		{
			// Only the first fixture is read and written, so the body needs at least one fixture.
			get { return body.FixtureList[0].Restitution; }
			set { body.FixtureList[0].Restitution = value; }
		}

		public float Density
		{
			get
			{
				if (body == null)
					return 1;
				else
					return body.FixtureList[0].Shape.Density;
			}
			set
			{
				body.FixtureList[0].Shape.Density = value;
				// Recomputes mass and inertia from the new density; without this, Mass would keep
				// the value from the old density.
				body.ResetMassData();
			}
		}

		public float Mass
		{
			get { return body.Mass; }
			set { body.Mass = value; }
		}

		public Vector2D Position
		{
			get { return interpolatedPosition; }
			set
			{
				// Both the interpolated and the previous position take the new value, so the next
				// blend starts here instead of sliding from the old place.
				interpolatedPosition = value;
				prevPosition = value;
				body.Position = FUnitConv.ToSimUnits(value);
			}
		}

		public Vector2D PositionNonInterpolated
		{
			// Read straight from the simulation, with no interpolation.
			get { return FUnitConv.ToDispUnits(body.Position); }
		}

		public Vector2D PositionNonInterpolatedPrev
		{
			get { return prevPosition; }
		}

		public float Angle
		{
			get { return interpolatedAngle; }
			set
			{
				interpolatedAngle = value;
				prevAngle = value;
				// Only the rotation changes; the position is passed back unchanged, and the degree
				// value is converted to radians.
				body.SetTransform(body.Position, value.ToRadians());
			}
		}

		public Vector2D Velocity
		{
			get { return FUnitConv.ToDispUnits(body.LinearVelocity); }
			set { body.LinearVelocity = FUnitConv.ToSimUnits(value); }
		}

		public float PositionDiff
		{
			// This is the length of the movement between the last two recorded positions, in
			// display units.
			get { float length = positionfDiff.Magnitude; return length; }
		}

		public float AngularVelocity
		{
			get { return body.AngularVelocity; }
			set { body.AngularVelocity = value; }
		}

		public float AngularDamping
		{
			get { return body.AngularDamping; }
			set { body.AngularDamping = value; }
		}

		public float LinearDamping
		{
			get { return body.LinearDamping; }
			set { body.LinearDamping = value; }
		}

		public Vector2D GetLocalPoint(Vector2D point)
		{
			return FUnitConv.ToDispUnits(body.GetLocalPoint(FUnitConv.ToSimUnits(point)));
		}

		public Vector2D GetWorldPoint(Vector2D point)
		{
			// Uses the interpolated position and angle, whereas GetLocalPoint goes through the
			// simulated body.
			return interpolatedPosition + Vector2D.Rotate(interpolatedAngle.ToRadians(), point);
		}

		public float Inertia
		{
			get
			{
				return body.Inertia;
			}
		}

		public bool IsStatic
		{
			get { return body.IsStatic; }
			set { body.IsStatic = value; }
		}

		public bool ReverseGravity
		{
			get { return body.IgnoreGravity; }
			set { body.IgnoreGravity = value; }
		}

		public bool FixedRotation
		{
			get { return fixedRotation; }
			set
			{
				// An unchanged value returns early and leaves the body untouched.
				if (fixedRotation == value) return;
				fixedRotation = value;
				body.FixedRotation = value;
			}
		}

		public bool IsBullet
		{
			get { return body.IsBullet; }
			set { body.IsBullet = value; }
		}

		public bool IsAwake
		{
			get { return body.Awake; }
			set { body.Awake = value; }
		}

		public void Deactivate()
		{
			// The isActive flag makes repeated calls remove or add the body only once.
			if (isActive)
			{
				world.RemoveBody(body);
				isActive = false;
			}
		}

		public void Activate()
		{
			if (isActive == false)
			{
				world.AddBody(body);
				isActive = true;
			}
		}

		public bool Enabled
		{
			get { return body.Enabled; }
			set { body.Enabled = value; }
		}

		public bool AffectsTriggers { get; set; }

		public TE.PhysicsBodyType BodyType
		{
			get { return (TE.PhysicsBodyType)body.BodyType; }
			set { body.BodyType = (BodyType)value; }
		}

		public PhysicsCollisionGroup CollisionGroup
		{
			get => (PhysicsCollisionGroup)body.FixtureList[0].CollisionCategories;
            set
            {
				// Setting the category also replaces CollidesWith with the current world's
				// definition for this group, so set CollidesWith afterwards to override it. The
				// getter reads the first fixture.
				body.CollisionCategories = (Category)value;
				Farseer_PhysicsWorld world = (Farseer_PhysicsWorld)PhysicsManager.Core.CurrentWorld;

				body.CollidesWith = (Category)world.groupCollisionDefinitions[value];
			}
		}

		public TE.PhysicsCollisionGroup CollidesWith
		{
			get => (TE.PhysicsCollisionGroup)body.FixtureList[0].CollidesWith;
			set => body.CollidesWith = (Category)value;
		}

		public short CollidesWithGroup
		{
			get => body.FixtureList[0].CollisionGroup;
			set => body.CollisionGroup = value;
		}

		public bool IsSensor
		{
			get { return isSensor; }
			set
			{
				// With no fixtures nothing changes, and the stored flag keeps its old value.
				if (body.FixtureList == null) return;
				body.IsSensor = value;
				isSensor = value;
			}
		}

		public void FilterChanged()
		{
		}

		public void SetCollidesWithBody(IPhysicsBody body, bool doesCollide)
		{
			if (doesCollide == true)
			{
				// The cast expects the other body to be a Farseer_PhysicsBody as well.
				this.body.RestoreCollisionWith(((Farseer_PhysicsBody)body).body);
			}
			else
			{
				this.body.IgnoreCollisionWith(((Farseer_PhysicsBody)body).body);
			}
		}

		public void ApplyAngularImpulse(float impulse)
		{
			body.ApplyAngularImpulse(impulse);
		}
		public void ApplyLinearImpulse(Vector2D impulse)
		{
			// The impulse components are passed on unconverted; only the overloads taking a point
			// convert that point to simulation units.
			body.ApplyLinearImpulse(new Vector2(impulse.X, impulse.Y));
		}
		public void ApplyLinearImpulse(ref Vector2D impulse)
		{
			body.ApplyLinearImpulse(new Vector2(impulse.X, impulse.Y));
		}
		public void ApplyLinearImpulse(float force, float radianAngle)
		{
			// Builds a vector of length force along x and turns it by radianAngle before applying
			// it.
			Vector2D pos = new Vector2D(force, 0);
			Matf.RotatePoint(ref pos, radianAngle);
			body.ApplyLinearImpulse(new Vector2(pos.X, pos.Y));
		}
		public void ApplyLinearImpulse(Vector2D impulse, Vector2D point)
		{
			body.ApplyLinearImpulse(new Vector2(impulse.X, impulse.Y), FUnitConv.ToSimUnits(point));
		}
		public void ApplyLinearImpulse(ref Vector2D impulse, ref Vector2D point)
		{
			body.ApplyLinearImpulse(new Vector2(impulse.X, impulse.Y), FUnitConv.ToSimUnits(point));
		}
		public void ApplyForce(Vector2D force)
		{
			body.ApplyForce(new Vector2(force.X, force.Y));
		}
		public void ApplyForce(ref Vector2D force)
		{
			body.ApplyForce(new Vector2(force.X, force.Y));
		}
		public void ApplyForce(float force, float radianAngle)
		{
			Vector2D pos = new Vector2D(force, 0);
			Matf.RotatePoint(ref pos, radianAngle);
			body.ApplyForce(new Vector2(pos.X, pos.Y));
		}
		public void ApplyForce(Vector2D force, Vector2D point)
		{
			body.ApplyForce(new Vector2(force.X, force.Y), FUnitConv.ToSimUnits(point));
		}
		public void ApplyForce(ref Vector2D force, ref Vector2D point)
		{
			body.ApplyForce(new Vector2(force.X, force.Y), FUnitConv.ToSimUnits(point));
		}
		public void ApplyTorque(float torque)
		{
			body.ApplyTorque(torque);
		}
		public IPhysicsBody CheckForCollisions(PhysicsCollisionGroup groupsToCheck)
		{
			throw new Exception("CheckForCollision() <- THIS METHOD IS INACCURATE - FIX");
		}


		public Entity ParentEntity
		{
			get
			{
				// Returns null when no entity was set or the entity has been collected.
				if (parentEntity.IsAlive == true)
				{
					return (Entity)parentEntity.Target;
				}

				return null;
			}
			set
			{
				parentEntity.Target = value;
			}
		}

		public int SpecialId { get; set; }

		public PhysicsMaterial PhysicsMaterial { get; set; }

		public void Remove()
		{
			// A second call returns at once, and the handlers are cleared before removal so no
			// callback reaches them.
			if (isRemoved == true) return;

			if (body == null)
				return;

			ClearOnCollisionEvent();
			ClearOnContactCreatedEvent();
			ClearOnSeparationEvent();

			world.RemoveBody(body);
			isRemoved = true;
		}

		//
		//Relating to interpolation
		//
		internal void UpdatePrevPositionForInterpolation()
		{
			if (body != null)
			{
				// Shifts the older record back, then takes the body's current position and angle
				// in display units and degrees.
				prevPosition2 = prevPosition;
				prevPosition = FUnitConv.ToDispUnits(body.Position);
				prevAngle = Matf.ToDegrees(body.Rotation);
				// Older minus newer, the movement over the last recorded step.
				positionfDiff = prevPosition2 - prevPosition;
			}
		}

		public void UpdateInterpolatedTransformation()
		{

			bool useInterpolation = true;
			if (useInterpolation == false)
			{
				interpolatedPosition = FUnitConv.ToDispUnits(body.Position);
				interpolatedAngle = Matf.ToDegrees(body.Rotation);
				return;
			}


			// With StepAlpha 0.25, a previous x of 10 and a body x of 14, the shown x is 10·0.75 +
			// 14·0.25 = 11.
			float alphaInter = core.StepAlpha;
			float alpha = 1 - alphaInter;

			interpolatedPosition = (FUnitConv.ToDispUnits(body.Position) * alphaInter) + (prevPosition * alpha);
			// Angles are blended linearly in degrees.
			interpolatedAngle = (Matf.ToDegrees(body.Rotation) * alphaInter) + (prevAngle * alpha);
		}

		//
		//Events
		//

		public void ClearOnCollisionEvent()
		{
			// Unsubscribes only when a handler was set, so a repeated call does nothing.
			if (onCollision != null)
			{
				onCollision = null;

				if (body != null)
				{
					body.OnCollision -= OnCollisionFarseer;
				}
			}
		}
		public void ClearOnSeparationEvent()
		{
			if (onSeparation != null)
			{

				onSeparation = null;

				if (body != null)
				{
					body.OnSeparation -= OnSeparationFarseer;
				}
			}
		}
		public void ClearOnContactCreatedEvent()
		{
			if (onContactCreated != null)
			{
				onContactCreated = null;
				if (body != null)
				{
					body.OnContactCreated -= OnContactCreatedFarseer;
				}
			}
		}
		public void AddOnContactCreatedEvent(Action<IPhysicsBody, IPhysicsBody> onContactCreated)
		{
			if (onContactCreated == null)
			{
				throw new ArgumentNullException();
			}

			// With no fixtures it returns without storing the handler.
			if (body.FixtureList == null)
				return;

			this.onContactCreated = onContactCreated;
			body.OnContactCreated += OnContactCreatedFarseer;
		}
		public void AddOnCollisionEvent(Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> onCollision)
		{
			if (onCollision == null)
			{
				throw new ArgumentNullException();
			}

			this.onCollision = onCollision;

			body.OnCollision += OnCollisionFarseer;
		}
		public void AddOnSeparationEvent(Action<IPhysicsBody, IPhysicsBody> onSeparation)
		{
			if (onSeparation == null)
			{
				throw new ArgumentNullException();
			}

			this.onSeparation = onSeparation;
			int fixtureListCount = body.FixtureList.Count;
			for (int i = 0; i < fixtureListCount; i++)
			{
				// Removing before adding leaves exactly one subscription, however many times the
				// loop runs.
				body.OnSeparation -= OnSeparationFarseer;
				body.OnSeparation += OnSeparationFarseer;
			}
		}

		bool OnCollisionFarseer(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{
			Vector2 normal;
			FixedArray2<Vector2> points;
			// The world manifold gives contact points in simulation units; the first one is
			// converted for the handler.
			contact.GetWorldManifold(out normal, out points);

			Farseer_PhysicsBody fragmentA;
			Farseer_PhysicsBody fragmentB;

			fragmentA = ((Farseer_PhysicsBody)contact.FixtureA.Body.WrapperOwner);
			fragmentB = ((Farseer_PhysicsBody)contact.FixtureB.Body.WrapperOwner);

			// With no handler this returns true and the contact resolves as usual; otherwise the
			// handler's result decides whether Farseer keeps the contact.
			if (onCollision == null)
				return true;

			bool resolve = onCollision(FUnitConv.ToDispUnits(points[0]), fragmentA, fragmentB);

			return resolve;
		}

		void OnSeparationFarseer(Fixture fixtureA, Fixture fixtureB)
		{
			Farseer_PhysicsBody fragmentA;
			Farseer_PhysicsBody fragmentB;

			// The wrappers come from the fixtures' bodies, in the A then B order Farseer passes.
			fragmentA = ((Farseer_PhysicsBody)fixtureA.Body.WrapperOwner);
			fragmentB = ((Farseer_PhysicsBody)fixtureB.Body.WrapperOwner);

			if (onSeparation != null)
				onSeparation(fragmentA, fragmentB);
		}

		void OnContactCreatedFarseer(Contact c)
		{
			Farseer_PhysicsBody fragmentA;
			Farseer_PhysicsBody fragmentB;
			fragmentA = ((Farseer_PhysicsBody)c.FixtureA.Body.WrapperOwner);
			fragmentB = ((Farseer_PhysicsBody)c.FixtureB.Body.WrapperOwner);

			if (onContactCreated != null)
			{
				onContactCreated(fragmentA, fragmentB);
			}
		}

		public void DebugRender(ColorF color)
		{
			DebugRender(color, 0f);
		}

		public void DebugRender(ColorF color, float z)
		{
			try
			{
				Body body = this.body;

				if (body == null || isRemoved == true)
					return;

				// Works on an array copy of the fixture list.
				Fixture[] fixtures = body.FixtureList.ToArray();

				int fixturesLength = fixtures.Length;
				for (int f = 0; f < fixturesLength; f++)
				{
					Shape shape = fixtures[f].Shape;

					if (shape == null)
						continue;

					switch (shape.ShapeType)
					{
						case ShapeType.Circle:

							CircleShape circle = (CircleShape)shape;

							// The circle is drawn at the interpolated position with its radius
							// converted to display units.
							GraphicsManager.Core.DrawCircle(Position.ToVector3D(0f), FUnitConv.ToDispUnits(circle.Radius), color);
							break;

						case ShapeType.Polygon:

							PolygonShape poly = (PolygonShape)shape;

							Vector2[] points = poly.Vertices.ToArray();
							Vector2D[] disUnitPoints = new Vector2D[points.Length];

							// Vertices are turned by the negated body rotation and then offset by
							// the interpolated Position.
							float rundenk = -body.Rotation;

							int pointsLength = points.Length;

							for (int p = 0; p < pointsLength; p++)
							{
								disUnitPoints[p] = FUnitConv.ToDispUnits(points[p]);
								disUnitPoints[p].Rotate(rundenk);
								disUnitPoints[p] += Position;
							}

							GraphicsManager.Core.DrawLineLoop(disUnitPoints, default(Vector3D), 1, color);

							break;
					}
				}
			}
			catch { }
		}

		public override string ToString()
		{
			// Shows the interpolated position and the collision group.
			return "" + Position + "  " + CollisionGroup;
		}
	}
}
