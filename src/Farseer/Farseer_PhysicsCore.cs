/*
 * Wraps a Farseer world behind IPhysicsCore. Shapes given in display units are converted to
 * simulation units and built into bodies, and the current world is advanced with a fixed-step
 * accumulator. Point, box and ray queries are answered by mapping each hit fixture back to its
 * wrapper through WrapperOwner. CreateWorld routes every new world's contact callbacks into this
 * object, which converts their data and raises its own notifier events. A world must be made
 * current before Update, body creation or queries run, because they all use the cached world
 * field. Collision groups are cast straight to Farseer categories, and group filters read only a
 * body's first fixture.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using FarseerPhysics331;
using FarseerPhysics331.Collision;
using FarseerPhysics331.Collision.Shapes;
using FarseerPhysics331.Common;
using FarseerPhysics331.Common.Decomposition;
using FarseerPhysics331.Dynamics;
using FarseerPhysics331.Dynamics.Contacts;
using FarseerPhysics331.Dynamics.Joints;
using TE;

namespace Farseer
{
	#region Farseer.PhysicsCore
	
	public class Farseer_PhysicsCore : IPhysicsCore
	{
		/// <summary>
		/// Cast from the shared PhysicsManager factory at construction, so that factory must
		/// already exist and be the Farseer one. The CurrentWorld setter points it at the active
		/// world so joints land in the same world as bodies.
		/// </summary>
		Farseer_JointFactory jointFactory;
		
		/// <summary>
		/// Cached Farseer world of currentWorld. It is assigned only by the CurrentWorld setter and
		/// is null until a world is made current.
		/// </summary>
		World world;
		
		List<IPhysicsBody> checkForRayCollisionsList = new List<IPhysicsBody>();
		
		public Farseer_PhysicsCore()
		{
			this.jointFactory = (Farseer_JointFactory)PhysicsManager.JointFactory;
		}
		
		public Vector2D[] PolygonFromTexture(ITexture texture, int precision, byte alphaTolerance)
		{
			throw new NotImplementedException();
		}
		
		public IPhysicsWorld CreateWorld(Vector2D gravity)
		{
			Farseer_PhysicsWorld newWorld = new Farseer_PhysicsWorld(gravity);
			// Only the first world created becomes current automatically; later worlds must be
			// assigned through CurrentWorld to be stepped or queried.
			if (this.currentWorld == null)
			{
				this.CurrentWorld = newWorld;
			}
			// The contact handlers are attached for every world created, whether or not it is
			// current.
			newWorld.World.ContactManager.BeginContact += this.OnBeginContact;
			newWorld.World.ContactManager.EndContact += this.OnEndContact;
			newWorld.World.ContactManager.PostSolve += this.OnPostSolve;
			
			newWorld.TimeStep = PhysicsManager.TIMESTEP_DEFAULT;
			
			return newWorld;
		}
		
		Farseer_PhysicsWorld currentWorld;
		
		public IPhysicsWorld CurrentWorld
		{
			get
			{
				return this.currentWorld;
			}
			set
			{
				// Switching worlds restarts the step counter. A value that is not a
				// Farseer_PhysicsWorld fails the cast below, and null fails when reading its
				// World.
				this.steps = 0;
				this.currentWorld = (Farseer_PhysicsWorld)value;
				this.world = this.currentWorld.World;
				this.jointFactory.world = this.world;
			}
		}
		
		/// <summary>
		/// Starts with half of a 1/60 step already banked. For example, with a 1/60 step a first
		/// Update of 1/120 s brings the total to 1/60 and runs one step at once.
		/// </summary>
		float accumulator = 1f / 120f;
		
		public void Update(float deltaTime)
		{
			++steps;
			
			// The clamp bounds the catch-up work after a long frame. With a 1/60 step, a call can
			// run at most about 12 steps, however much time passed.
			deltaTime = Math.Min(0.2f, deltaTime);
			this.accumulator += deltaTime;
			while (this.accumulator >= this.currentWorld.TimeStep)
			{
				//update body positions for rendering interpolation
				foreach (Body body in this.world.BodyList)
				{
					// Static bodies are skipped because they do not move. The cast assumes every
					// body in the world is owned by a Farseer_PhysicsBody.
					if (!body.IsStatic)
					{
						((Farseer_PhysicsBody)body.WrapperOwner).UpdatePrevPositionForInterpolation();
					}
				}
				
				// Previous positions are stored before stepping so a renderer can blend between
				// the old and new pose.
				this.world.Step(this.currentWorld.TimeStep);
				if (this.PhysicsSubUpdateNotifier != null)
				{
					this.PhysicsSubUpdateNotifier(this.currentWorld.TimeStep);
				}
				// The remainder carries over to the next Update and ends below one step.
				this.accumulator -= this.currentWorld.TimeStep;
			}
			// The fraction of a step left over, in [0, 1) for a positive step. For example, 0.004
			// left with a 1/60 step gives about 0.24.
			this.StepAlpha = (this.accumulator / this.currentWorld.TimeStep);
			if (this.PhysicsAfterUpdateNotifier != null)
			{
				// Receives the clamped frame time. The sub-update event above receives the fixed
				// step length instead.
				this.PhysicsAfterUpdateNotifier(deltaTime);
			}
		}
		
		/// <summary>
		/// Only the sphere's radius is used; the circle is centred on the body origin.
		/// </summary>
		public IPhysicsBody CreateBody2DCircle(Sphere3D sphere, float density, PhysicsCollisionGroup collisionGroup)
		{
			Farseer_PhysicsBody body = new Farseer_PhysicsBody(this.world, this);
			Fixture fixture = body.body.CreateFixture(new CircleShape(FUnitConv.ToSimUnits(sphere.Radius), density));
			body.CollisionGroup = collisionGroup;
			return body;
		}
		
		public IPhysicsBody CreateBody2DCircle(float radius, float density, PhysicsCollisionGroup collisionGroup)
		{
			Farseer_PhysicsBody body = new Farseer_PhysicsBody(this.world, this);
			Fixture fixture = body.body.CreateFixture(new CircleShape(FUnitConv.ToSimUnits(radius), density));
			body.CollisionGroup = collisionGroup;
			return body;
		}
		
		public IPhysicsBody CreateBody2DEllipse(float xRadius, float yRadius, float density, PhysicsCollisionGroup collisionGroup)
		{
			Farseer_PhysicsBody body = new Farseer_PhysicsBody(this.world, this);
			// The ellipse becomes a 16-vertex polygon, not an exact curve.
			Vertices vertices = PolygonTools.CreateEllipse(FUnitConv.ToSimUnits(xRadius), FUnitConv.ToSimUnits(yRadius), 16);
			Fixture fixture = body.body.CreateFixture(new PolygonShape(vertices, density));
			body.CollisionGroup = collisionGroup;
			return body;
		}
		
		public IPhysicsBody CreateBody2DRectangle(OBRect2D rect, float density, PhysicsCollisionGroup collisionGroup)
		{
			Farseer_PhysicsBody body = new Farseer_PhysicsBody(this.world, this);
			// The half extents set the size, and the offset shifts the box centre by (half size
			// minus centre offset) times scale on each axis. For example, width 40, CenterXOffset
			// 10 and XScale 1 give (10 - 20) * 1 * -1 = 10 display units along +X.
			Vertices vertices = PolygonTools.CreateRectangle(FUnitConv.ToSimUnits(rect.Width * 0.5f),
				                                             FUnitConv.ToSimUnits(rect.Height * 0.5f), 
				                                             FUnitConv.ToSimUnits(new Vector2D((rect.CenterXOffset - rect.Width * 0.5f) * rect.XScale * -1, (rect.CenterYOffset - rect.Height * 0.5f) * rect.YScale  * -1)),
				                                             0f);
			Fixture fixture = body.body.CreateFixture(new PolygonShape(vertices, density));
			body.CollisionGroup = collisionGroup;
			return body;
		}
		
		public IPhysicsBody CreateBody2DRectangle(float width, float height, float density, PhysicsCollisionGroup collisionGroup)
		{
			Farseer_PhysicsBody body = new Farseer_PhysicsBody(this.world, this);
			// Builds a rectangle centred on the body origin with no rotation.
			Vertices vertices = PolygonTools.CreateRectangle(FUnitConv.ToSimUnits(width / 2), FUnitConv.ToSimUnits(height / 2));
			Fixture fixture = body.body.CreateFixture(new PolygonShape(vertices, density));
			body.CollisionGroup = collisionGroup;
			return body;
		}
		
		public IPhysicsBody CreateBody2D(Vector2D[] polygon, float density, PhysicsCollisionGroup collisionGroup)
		{
			// Vertices are converted one by one from display to simulation units, in the order
			// given.
			int length = polygon.Length;
			Vertices vertices = new Vertices(length);
			for (int v = 0; v < length; v++)
			{
				vertices.Add(FUnitConv.ToSimUnits(polygon[v]));
			}
			Farseer_PhysicsBody body = new Farseer_PhysicsBody(this.world, this);
			Fixture fixture = body.body.CreateFixture(new PolygonShape(vertices, density));
			// Sets the back-reference that Update, the queries and the contact handlers cast to
			// reach the wrapper.
			body.body.WrapperOwner = body;
			body.CollisionGroup = collisionGroup;
			return body;
		}
		
		/// <summary>
		/// Each array becomes its own fixture on one body with the same density, so the parts move
		/// as a single rigid body.
		/// </summary>
		public IPhysicsBody CreateBody2D(List<Vector2D[]> polygonParts, float density, PhysicsCollisionGroup collisionGroup)
		{
			Farseer_PhysicsBody body = new Farseer_PhysicsBody(this.world, this);
			int polyCount = polygonParts.Count;
			for (int p = 0; p < polyCount; p++)
			{
				Vertices vertices = new Vertices();
				Vector2D[] vert = polygonParts[p];
				int vertCount = vert.Length;
				for (int v = 0; v < vertCount; v++)
				{
					vertices.Add(FUnitConv.ToSimUnits(vert[v]));
				}
				Fixture fixture = body.body.CreateFixture(new PolygonShape(vertices, density));
			}
			body.CollisionGroup = collisionGroup;
			return body;
		}
		
		public IPhysicsBody CreateBody2DFromConcave(Vector2D[] polygon, float density, PhysicsCollisionGroup collisionGroup)
		{
			Vertices vertices = new Vertices();
			int length = polygon.Length;
			for (int v = 0; v < length; v++)
			{
				vertices.Add(FUnitConv.ToSimUnits(polygon[v]));
			}
			// Ear clipping splits the concave outline into convex pieces, and each piece becomes
			// its own fixture on the same body.
			List<Vertices> convexVertices = EarclipDecomposer.ConvexPartition(vertices);
			Farseer_PhysicsBody body = new Farseer_PhysicsBody(this.world, this);
			for (int v = 0; v < convexVertices.Count; v++)
			{
				Fixture fixture = body.body.CreateFixture(new PolygonShape(convexVertices[v], density));
			}
			body.CollisionGroup = collisionGroup;
			return body;
		}
		
		/// <summary>
		/// Unlike the factory above, this skips unit conversion, so the returned pieces are in the
		/// same units as the input.
		/// </summary>
		public List<Vector2D[]> DecomposeConcave(Vector2D[] polygon)
		{
			// Duplicate code, but less duplicate than calling the above method
			
			Vertices vertices = new Vertices();
			int length = polygon.Length;
			for (int v = 0; v < length; v++)
			{
				vertices.Add(new Vector2(polygon[v].X, polygon[v].Y));
			}
			List<Vertices> convexVertices = EarclipDecomposer.ConvexPartition(vertices);
			
			length = convexVertices.Count;
			List<Vector2D[]> newConvexPortions = new List<Vector2D[]>(length);
			for (int curPoly = 0; curPoly < length; curPoly++)
			{
				Vertices v = convexVertices[curPoly];
				int vertCount = v.Count;
				Vector2D[] vertArray = new Vector2D[vertCount];
				for (int ver = 0; ver < vertCount; ver++)
				{
					vertArray[ver] = new Vector2D(v[ver].X, v[ver].Y);
				}
				
				newConvexPortions.Add(vertArray);
			}
			
			return newConvexPortions;
		}
		
		public Vector2D Gravity
		{
			get
			{
				// Reads and writes the cached world directly, with no unit conversion in either
				// direction.
				return (Vector2D)world.Gravity;
			}
			set
			{
				this.world.Gravity = (Vector2)value;
			}
		}
		
		public void CreateExplosion(Vector2D position, float radius, float power, PhysicsCollisionGroup groupToAffect, Entity parentEntityToExclude)
		{
			Vector2 simExplosionPosition = FUnitConv.ToSimUnits(position);
			
			float simRadius = FUnitConv.ToSimUnits(radius);
			Vector2 radiusVec = new Vector2(simRadius, simRadius);
			// The box spans the position plus or minus the radius on both axes. It finds
			// candidates, and the squared-distance test below trims them to a circle.
			Vector2 upperBound = simExplosionPosition - radiusVec;
			Vector2 lowerBound = simExplosionPosition + radiusVec;
			AABB box = new AABB(upperBound, lowerBound);
			
			// The cast relies on the group flags sharing bit values with Farseer categories.
			Category cat = (Category)groupToAffect;
			
			float simRadiusSquared = simRadius * simRadius;
			// The callback runs once per fixture found, so a body with several fixtures in the box
			// receives the force once for each.
			this.world.QueryAABB(
				fixture => 
				{
					Body body1 = fixture.Body;
					if ((body1.FixtureList[0].CollisionCategories & cat) != 0 &&
					    ((Farseer_PhysicsBody)body1.WrapperOwner).ParentEntity != parentEntityToExclude)
					{
						Vector2 bodyPos = body1.Position;
						Vector2 vecToExplosion = bodyPos - simExplosionPosition;
						// Distance is measured to the body origin, not to its shape. A body whose
						// shape reaches the circle but whose origin lies outside it is not pushed.
						if (vecToExplosion.LengthSquared() < simRadiusSquared)
						{
							// The vector is not normalised, so force grows with distance and
							// points from the centre toward the body. For example, a body 2 units
							// out with power 10 gets a force of 20. Applying it at the body
							// position adds no torque.
							body1.ApplyForce(vecToExplosion * power, bodyPos);
						}
					}
					// Returning true keeps the query going so every body in range is affected.
					return true;
				},
				ref box);
		}
		
		public void CreateImplosion(Vector2D position, float radius, float power, PhysicsCollisionGroup groupToAffect, Entity parentEntityToExclude)
		{
			Vector2 simExplosionPosition = FUnitConv.ToSimUnits(position);
			
			float simRadius = FUnitConv.ToSimUnits(radius);
			Vector2 radiusVec = new Vector2(simRadius, simRadius);
			Vector2 upperBound = simExplosionPosition - radiusVec;
			Vector2 lowerBound = simExplosionPosition + radiusVec;
			AABB box = new AABB(upperBound, lowerBound);
			
			Category cat = (Category)groupToAffect;
			
			float simRadiusSquared = simRadius * simRadius;
			this.world.QueryAABB(
				fixture => 
				{
					Body body1 = fixture.Body;
					if ((body1.FixtureList[0].CollisionCategories & cat) != 0 &&
					    ((Farseer_PhysicsBody)body1.WrapperOwner).ParentEntity != parentEntityToExclude)
					{
						Vector2 bodyPos = body1.Position;
						Vector2 vecToExplosion = bodyPos - simExplosionPosition;
						if (vecToExplosion.LengthSquared() < simRadiusSquared)
						{
							// Distance is measured before the vector is normalised, so only the
							// direction comes from the vector and the size comes from power times
							// the distance factor.
							float implosionForce = CalculateImplosionForce(simRadius, vecToExplosion.Length());
							vecToExplosion.Normalize();
							body1.ApplyForce(vecToExplosion * power * implosionForce, bodyPos);
						}
					}
					return true;
				},
				ref box);
		}
		
		private float CalculateImplosionForce(float simRadius, float distance)
		{
			// Scales by (distance / radius)^4. For example, a body at half the radius gets 0.0625
			// of the power, and one at the edge gets the full amount.
			return (float)Math.Pow((float)(distance / simRadius), 4);
		}
		
		public IGravityWellController CreateGravityWell(float minRadius, float maxRadius, float force, PhysicsGravityType gravityType)
		{
			// The controller is only constructed here and is not added to any world in this
			// method.
			Farseer_GravityWellController well = new Farseer_GravityWellController(minRadius, maxRadius, force, gravityType);
			return well;
		}
		
		public void CreateWind(Vector2D direction, float power)
		{
			throw new NotImplementedException();
		}
		
		public void SetGroupCollidesWith(PhysicsCollisionGroup group, PhysicsCollisionGroup groupsToCollideWith)
		{
			// Replaces any earlier mask stored for this group in the current world's table.
			this.currentWorld.groupCollisionDefinitions[group] = groupsToCollideWith;
		}
		
		public IPhysicsBody CheckForCollisionsWithAll(Vector2D point)
		{
			Vector2 simPoint = FUnitConv.ToSimUnits(point);
			AABB aabb;
			// A box of plus or minus 0.001 simulation units finds candidate fixtures, and
			// TestPoint then does the exact shape test.
			Vector2 delta = new Vector2(0.001f, 0.001f);
			aabb.LowerBound = simPoint - delta;
			aabb.UpperBound = simPoint + delta;
			
			Fixture myFixture = null;
			
			this.world.QueryAABB((Fixture fixture) => 
			    {
					Body body = fixture.Body;
					bool collided = fixture.TestPoint(ref simPoint);
					if (collided)
					{
						myFixture = fixture;
						// Returning false stops the query at the first hit. When shapes overlap,
						// which body is returned depends on the query order.
						return false;
					}
					return true; 
				},
			    ref aabb);
			
			if (myFixture != null)
			{
				return (Farseer_PhysicsBody)myFixture.Body.WrapperOwner;
			}
			
			return null;
		}
		
		public IPhysicsBody CheckForCollisions(Vector2D point, PhysicsCollisionGroup groupToCheck)
		{
			Vector2 simPoint = FUnitConv.ToSimUnits(point);
			AABB aabb;
			Vector2 delta = new Vector2(0.001f, 0.001f);
			aabb.LowerBound = simPoint - delta;
			aabb.UpperBound = simPoint + delta;
			
			Fixture myFixture = null;
			
			Category cat = (Category)groupToCheck;
			
			this.world.QueryAABB((Fixture fixture) => 
			    {
					Body body = fixture.Body;
			    	// Fixtures whose body's first fixture is not in the group are skipped.
			    	if ((body.FixtureList[0].CollisionCategories & cat) == 0) return true;
					bool collided = fixture.TestPoint(ref simPoint);
					if (collided)
					{
						myFixture = fixture;
						return false;
					}
					return true; 
				},
			    ref aabb);
			
			if (myFixture != null)
			{
				return (Farseer_PhysicsBody)myFixture.Body.WrapperOwner;
			}
			
			return null;
		}
		
		public IPhysicsBody CheckForCollisions(Vector2D point, PhysicsCollisionGroup groupToCheck, Func<IPhysicsBody, bool> isParentEntityCollided)
		{
			Vector2 simPoint = FUnitConv.ToSimUnits(point);
			AABB aabb;
			Vector2 delta = new Vector2(0.001f, 0.001f);
			aabb.LowerBound = simPoint - delta;
			aabb.UpperBound = simPoint + delta;
			
			Fixture myFixture = null;
			
			Category cat = (Category)groupToCheck;
			
			this.world.QueryAABB((Fixture fixture) => 
			    {
					Body body = fixture.Body;
			    	// Bodies that fail the caller's predicate are skipped, as well as bodies
			    	// outside the group.
			    	if ((body.FixtureList[0].CollisionCategories & cat) == 0 ||
			    	    !isParentEntityCollided((Farseer_PhysicsBody)body.WrapperOwner)) return true;
					bool collided = fixture.TestPoint(ref simPoint);
					if (collided)
					{
						myFixture = fixture;
						return false;
					}
					return true; 
				},
			    ref aabb);
			
			if (myFixture != null)
			{
				return (Farseer_PhysicsBody)myFixture.Body.WrapperOwner;
			}
			
			return null;
		}
		
		public IPhysicsBody CheckForCollisions(Vector2D point, PhysicsCollisionGroup groupToCheck, PhysicsBodyType type)
		{
			Vector2 simPoint = FUnitConv.ToSimUnits(point);
			AABB aabb;
			Vector2 delta = new Vector2(0.001f, 0.001f);
			aabb.LowerBound = simPoint - delta;
			aabb.UpperBound = simPoint + delta;
			
			Fixture myFixture = null;
			
			Category cat = (Category)groupToCheck;
			// The cast relies on PhysicsBodyType sharing values with Farseer BodyType.
			BodyType bType = (BodyType)type;
			
			this.world.QueryAABB((Fixture fixture) => 
			    {
					Body body = fixture.Body;
			    	if ((body.FixtureList[0].CollisionCategories & cat) == 0 ||
			    	    body.BodyType != bType) return true;
					bool collided = fixture.TestPoint(ref simPoint);
					if (collided)
					{
						myFixture = fixture;
						return false;
					}
					return true; 
				},
			    ref aabb);
			
			if (myFixture != null)
			{
				return (Farseer_PhysicsBody)myFixture.Body.WrapperOwner;
			}
			
			return null;
		}
		
		/// <summary>
		/// Only bounding boxes are compared, and there is no exact shape test. upperLeft becomes
		/// the minimum corner, so it needs smaller X and Y than lowerRight.
		/// </summary>
		public IPhysicsBody CheckForAABBCollisions(Vector2D upperLeft, Vector2D lowerRight, PhysicsCollisionGroup groupToCheck)
		{
			AABB aabb;
			Vector2 simUpperLeft = FUnitConv.ToSimUnits(upperLeft);
			Vector2 simLowerRight = FUnitConv.ToSimUnits(lowerRight);
			aabb.LowerBound = simUpperLeft;
			aabb.UpperBound = simLowerRight;
			
			Fixture myFixture = null;
			
			Category cat = (Category)groupToCheck;
			
			this.world.QueryAABB((Fixture fixture) => 
			    {
					Body body = fixture.Body;
			    	if ((body.FixtureList[0].CollisionCategories & cat) == 0) return true;
					myFixture = fixture;
					return false;
				},
			    ref aabb);
			
			if (myFixture != null)
			{
				return (Farseer_PhysicsBody)myFixture.Body.WrapperOwner;
			}
			
			return null;
		}
		
		public IPhysicsBody CheckForRayCollisions(Vector2D rayStart, Vector2D rayEnd, PhysicsCollisionGroup groupToCheck, Entity parentEntityToExclude, out Vector2D collisionPoint, out Vector2D collisionNormal)
		{
			Vector2 simRayStart = (Vector2)FUnitConv.ToSimUnits(rayStart);
			Vector2 simRayEnd = (Vector2)FUnitConv.ToSimUnits(rayEnd);
			
			Vector2D point;
			Vector2D normal;
			
			Body myBody = null;
			
			Category cat = (Category)groupToCheck;
			
			point = new Vector2D();
			normal = new Vector2D();
			// Returning -1 ignores a fixture. Returning fr clips the ray at that hit, so later
			// callbacks only report nearer fixtures and the last hit kept is the closest.
			this.world.RayCast((fixture, p, n, fr) => 
			                   {
			                   	Body body = fixture.Body;
			                   	if ((body.FixtureList[0].CollisionCategories & cat) != 0)
			                   	{
			                   		// A null parentEntityToExclude excludes nothing.
			                   		if (parentEntityToExclude != null && ((Farseer_PhysicsBody)body.WrapperOwner).ParentEntity == parentEntityToExclude) return -1;
			                   		myBody = body;
									point = FUnitConv.ToDispUnits(p);
									normal = FUnitConv.ToDispUnits(n);
									return fr;
								}
			                   	return -1;
			                   }, simRayStart, simRayEnd);
			
			collisionPoint = point;
			collisionNormal = normal;
			
			if (myBody != null)
			{
				return (Farseer_PhysicsBody)myBody.WrapperOwner;
			}
			
			// On a miss the point is reset to its default value, and the normal still holds its
			// default.
			collisionPoint = new Vector2D();
			return null;
		}
		
		public IPhysicsBody CheckForRayCollisions(Vector2D rayStart, Vector2D rayEnd, PhysicsCollisionGroup groupToCheck, 
		                                          out Vector2D collisionPoint, out Vector2D collisionNormal, Func<IPhysicsBody, bool> isParentEntityCollided)
		{
			checkForRayCollisionsList.Clear();
			Vector2 simRayStart = (Vector2)FUnitConv.ToSimUnits(rayStart);
			Vector2 simRayEnd = (Vector2)FUnitConv.ToSimUnits(rayEnd);
			
			Vector2D point;
			Vector2D normal;
			
			Body myBody = null;
			
			Category cat = (Category)groupToCheck;
			
			point = new Vector2D();
			normal = new Vector2D();
			this.world.RayCast((fixture, p, n, fr) => 
			                   {
			                   	Body body = fixture.Body;
			                   	if ((body.FixtureList[0].CollisionCategories & cat) != 0)
			                   	{
			                   		// A null predicate accepts every body in the group.
			                   		if (isParentEntityCollided != null &&
			                   		    !isParentEntityCollided((Farseer_PhysicsBody)body.WrapperOwner)) return -1;
			                   		myBody = body;
									point = FUnitConv.ToDispUnits(p);
									normal = FUnitConv.ToDispUnits(n);
									return fr;
								}
			                   	return -1;
			                   }, simRayStart, simRayEnd);
			
			collisionPoint = point;
			collisionNormal = normal;
			
			if (myBody != null)
			{
				return (Farseer_PhysicsBody)myBody.WrapperOwner;
			}
			
			collisionPoint = new Vector2D();
			return null;
		}
		
		public void Remove(IJoint joint)
		{
			// The cast requires a Farseer_Joint, and the joint is removed from the current world.
			this.world.RemoveJoint(((Farseer_Joint)joint).joint);
		}
		
		public void SetPhysicsTimeStep(float timeStep)
		{
			// Ignored when no world is current.
			if (this.currentWorld != null)
			{
				this.currentWorld.TimeStep = timeStep;
			}
		}

		/// <summary>
		/// Raised after each fixed step with the step length, so it may fire several times or not
		/// at all in one Update.
		/// </summary>
		public event PhysicsSubUpdateDelegate PhysicsSubUpdateNotifier;

		/// <summary>
		/// Raised once per Update with the clamped frame time.
		/// </summary>
		public event PhysicsSubUpdateDelegate PhysicsAfterUpdateNotifier;

		public event PhysicsBeginContactDelegate PhysicsBeginContactNotifier;

		public event PhysicsEndContactDelegate PhysicsEndContactNotifier;

		public event PhysicsPostSolveDelegate PhysicsPostSolveNotifier;
		
		/// <summary>
		/// Detaches listeners of this core only. The handlers on each world's contact manager stay
		/// attached.
		/// </summary>
		public void ClearAllEventSubscriptions()
		{
			this.PhysicsSubUpdateNotifier = null;
			this.PhysicsAfterUpdateNotifier = null;
			this.PhysicsBeginContactNotifier = null;
			this.PhysicsEndContactNotifier = null;
			this.PhysicsPostSolveNotifier = null;
		}

		/// <summary>
		/// Interpolation factor set by Update from the leftover accumulator.
		/// </summary>
		public float StepAlpha { get; set; }
		
		bool OnBeginContact(Contact contact)
		{
			if (this.PhysicsBeginContactNotifier != null)
			{
				Vector2 normal;
				FixedArray2<Vector2> v;
				// Uses the first manifold point only. The velocities of both bodies at that point
				// are subtracted, B minus A.
				contact.GetWorldManifold(out normal, out v);
				Body bodyA = contact.FixtureA.Body;
				Body bodyB = contact.FixtureB.Body;
				Vector2 contactPoint = v[0];
				Vector2 velPointA = bodyA.GetLinearVelocityFromWorldPoint(contactPoint);
				Vector2 velPointB = bodyB.GetLinearVelocityFromWorldPoint(contactPoint);
				Vector2 relativeVel = velPointB - velPointA;
				// For example, a relative velocity of (0, -3) and a normal of (0, 1) give -3.
				float relativeVelOnNormal = relativeVel.X * normal.X + relativeVel.Y * normal.Y;
				//dot product
				this.PhysicsBeginContactNotifier(FUnitConv.ToDispUnits(contactPoint), FUnitConv.ToDispUnits(relativeVelOnNormal), 
				                                 (Vector2D)normal, FUnitConv.ToDispUnits(velPointA), FUnitConv.ToDispUnits(velPointB), 
				                                 (Farseer_PhysicsBody)bodyA.WrapperOwner, (Farseer_PhysicsBody)bodyB.WrapperOwner);
			}
			// Always returns true, so the contact stays enabled whether or not anyone listens.
			return true;
		}

		void OnEndContact(Contact contact)
		{
			if (this.PhysicsEndContactNotifier != null)
			{
				this.PhysicsEndContactNotifier((Farseer_PhysicsBody)contact.FixtureA.Body.WrapperOwner, (Farseer_PhysicsBody)contact.FixtureB.Body.WrapperOwner);
			}
		}

		void OnPostSolve(Contact contact, ContactConstraint impulse)
		{
			if (this.PhysicsPostSolveNotifier != null)
			{
				float finalImpulse;
				// Reports the larger normal impulse of the first two manifold points, in
				// simulation units. For example, 0.4 and 1.2 give 1.2.
				if (contact.Manifold.PointCount == 1)
				{
					finalImpulse = contact.Manifold.Points[0].NormalImpulse;
				}
				else
				{
					finalImpulse = Math.Max(contact.Manifold.Points[0].NormalImpulse, contact.Manifold.Points[1].NormalImpulse);
				}
				this.PhysicsPostSolveNotifier((Farseer_PhysicsBody)contact.FixtureA.Body.WrapperOwner, (Farseer_PhysicsBody)contact.FixtureB.Body.WrapperOwner, finalImpulse);
			}
		}
		
		/// <summary>
		/// steps counts Update calls since the current world was last set.
		/// </summary>
		int steps, bc;
	}
	
	#endregion
}
