/*
 * Wraps a Farseer world created with the given gravity and starts a collision-group table in which
 * every PhysicsCollisionGroup value is mapped to itself.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using FarseerPhysics331;
using TE;

namespace Farseer
{
	public class Farseer_PhysicsWorld : IPhysicsWorld
	{
		#region Instance Fields
		public readonly FarseerPhysics331.Dynamics.World World;
		public Dictionary<PhysicsCollisionGroup, PhysicsCollisionGroup> groupCollisionDefinitions = new Dictionary<PhysicsCollisionGroup, PhysicsCollisionGroup>();
		internal float TimeStep;
		#endregion

		#region Constructors
		public Farseer_PhysicsWorld(Vector2D gravity)
		{
			this.World = new FarseerPhysics331.Dynamics.World((FarseerPhysics331.Vector2)gravity);

			Array groups = EnumHelper.GetEnumValues(typeof(PhysicsCollisionGroup));
			foreach (PhysicsCollisionGroup curGroup in groups)
			{
				// Each group starts out paired only with itself; the public dictionary lets other
				// code change these pairings later.
				this.groupCollisionDefinitions.Add(curGroup, curGroup);
			}
		}
		#endregion
	}
}
