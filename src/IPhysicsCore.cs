/*
 * Declares the physics backend. It holds a current world, steps it with Update, and creates bodies
 * from circles, ellipses, rectangles and polygons. It also applies area effects such as
 * explosions, gravity wells and wind, and answers point, box and ray queries. Subscribers can hook
 * into sub-updates, post-updates and contacts through its events, and ClearAllEventSubscriptions
 * removes those hooks.
 */
using AdvanceMath;
using System;
using System.Collections.Generic;

namespace TE
{
    public interface IPhysicsCore
    {
        /// <summary>
        /// Builds an outline from a texture; alphaTolerance is a byte, so it ranges from 0 to 255.
        /// </summary>
        Vector2D[] PolygonFromTexture(ITexture texture, int precision, byte alphaTolerance);

        //all this might not be necessary, i might be only using 1 world anyway (?)
        IPhysicsWorld CreateWorld(Vector2D gravity);
        IPhysicsWorld CurrentWorld { get; set; }

        /// <summary>
        /// Update takes the elapsed time, while SetPhysicsTimeStep sets the step length as a
        /// separate setting.
        /// </summary>
        void Update(float deltaTime);

        /// <summary>
        /// Circle bodies come from a Sphere3D or from a radius; every creator also takes a density
        /// and a collision group.
        /// </summary>
        IPhysicsBody CreateBody2DCircle(Sphere3D sphere, float density, PhysicsCollisionGroup collisionGroup);

        IPhysicsBody CreateBody2DCircle(float radius, float density, PhysicsCollisionGroup collisionGroup);

        IPhysicsBody CreateBody2DEllipse(float xRadius, float yRadius, float density, PhysicsCollisionGroup collisionGroup);

        /// <summary>
        /// Rectangle bodies come from an OBRect2D or from a width and height.
        /// </summary>
        IPhysicsBody CreateBody2DRectangle(OBRect2D rect, float density, PhysicsCollisionGroup collisionGroup);

        IPhysicsBody CreateBody2DRectangle(float width, float height, float density, PhysicsCollisionGroup collisionGroup);

        /// <summary>
        /// automatically decomposes polygon to the AABB, if its concave
        /// </summary>
        IPhysicsBody CreateBody2D(Vector2D[] polygon, float density, PhysicsCollisionGroup collisionGroup);

        /// <summary>
        /// Builds one body from polygon parts supplied by the caller, for example the list that
        /// DecomposeConcave returns.
        /// </summary>
        IPhysicsBody CreateBody2D(List<Vector2D[]> polygonParts, float density, PhysicsCollisionGroup collisionGroup);

        IPhysicsBody CreateBody2DFromConcave(Vector2D[] polygon, float density, PhysicsCollisionGroup collisionGroup);

        /// <summary>
        /// Returns the pieces of a concave polygon as a list of vertex arrays, matching the input
        /// of the list-based CreateBody2D.
        /// </summary>
        List<Vector2D[]> DecomposeConcave(Vector2D[] polygon);

        Vector2D Gravity { get; set; }

        /// <summary>
        /// Explosion and implosion share one signature; parentEntityToExclude leaves one entity out
        /// of the effect.
        /// </summary>
        void CreateExplosion(Vector2D position, float radius, float power, PhysicsCollisionGroup groupToAffect, Entity parentEntityToExclude);

        void CreateImplosion(Vector2D position, float radius, float power, PhysicsCollisionGroup groupToAffect, Entity parentEntityToExclude);

        /// <summary>
        /// Returns an IGravityWellController, so bodies and points can be added to the well
        /// afterwards.
        /// </summary>
        IGravityWellController CreateGravityWell(float minRadius, float maxRadius, float force, PhysicsGravityType gravityType);

        void CreateWind(Vector2D direction, float power);

        /// <summary>
        /// Sets, for one group, the groups it collides with.
        /// </summary>
        void SetGroupCollidesWith(PhysicsCollisionGroup group, PhysicsCollisionGroup groupsToCollideWith);

        /// <summary>
        /// Point queries: against all bodies, against one group, or against one group filtered by a
        /// predicate on IPhysicsBody.
        /// </summary>
        IPhysicsBody CheckForCollisionsWithAll(Vector2D point);

        IPhysicsBody CheckForCollisions(Vector2D point, PhysicsCollisionGroup groupToCheck);

        IPhysicsBody CheckForCollisions(Vector2D point, PhysicsCollisionGroup groupToCheck, Func<IPhysicsBody, bool> isParentEntityCollided);

        /// <summary>
        /// Box query defined by its upper-left and lower-right corners.
        /// </summary>
        IPhysicsBody CheckForAABBCollisions(Vector2D upperLeft, Vector2D lowerRight, PhysicsCollisionGroup groupToCheck);

        /// <summary>
        /// Ray query that returns the hit body and must assign the hit point and normal through out
        /// parameters. One overload takes an Entity, the other a predicate over bodies.
        /// </summary>
        IPhysicsBody CheckForRayCollisions(Vector2D rayStart, Vector2D rayEnd, PhysicsCollisionGroup groupToCheck, Entity parentEntityToExcludeout, out Vector2D collisionPoint, out Vector2D collisionNormal);
        IPhysicsBody CheckForRayCollisions(Vector2D rayStart, Vector2D rayEnd, PhysicsCollisionGroup groupToCheck, out Vector2D collisionPoint, out Vector2D collisionNormal,
                                                Func<IPhysicsBody, bool> isParentEntityCollided);

        /// <summary>
        /// Sub-update and after-update events share PhysicsSubUpdateDelegate.
        /// </summary>
        event PhysicsSubUpdateDelegate PhysicsSubUpdateNotifier;
        event PhysicsSubUpdateDelegate PhysicsAfterUpdateNotifier;

        event PhysicsBeginContactDelegate PhysicsBeginContactNotifier;
        event PhysicsEndContactDelegate PhysicsEndContactNotifier;
        event PhysicsPostSolveDelegate PhysicsPostSolveNotifier;

        void ClearAllEventSubscriptions();

        /// <summary>
        /// Only IJoint implementations can be passed here, so joint contracts that do not extend
        /// IJoint are excluded.
        /// </summary>
        void Remove(IJoint joint);

        void SetPhysicsTimeStep(float timeStep);
    }
}
