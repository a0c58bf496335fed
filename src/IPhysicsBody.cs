using System;

using AdvanceMath;
using FarseerPhysics331.Dynamics.Contacts;

namespace TE
{
    public interface IPhysicsBody
    {
        float Friction { get; set; }
        float FrictionMultiplier { get; set; }
        float Restitution { get; set; }
        float Density { get; set; }
        float Mass { get; set; }


        /// <summary>
        /// position in PhysicsUnits - this class will do all the necessary conversions
        /// </summary>
        Vector2D Position { get; set; } //in physics units


        Vector2D PositionNonInterpolated { get; }
        Vector2D PositionNonInterpolatedPrev { get; }

        /// <summary>
        /// angle in radian - this class will do all the necessary conversions
        /// </summary>
        float Angle { get; set; }

        /// <summary>
        /// in physics units per second
        /// </summary>
        Vector2D Velocity { get; set; }

        /// <summary> "Limits" of how far the physics body can move before it needs to update - used in LevelEditor.ObjectMover </summary>f
        float PositionDiff { get; }

        ///<summary>
        /// in radians per second
        /// </summary>
        float AngularVelocity { get; set; }

        float AngularDamping { get; set; }
        float LinearDamping { get; set; }

        /// <summary>
        /// ConvertWorldToLocal(Vector2 worldPoint)
        /// </summary>
        Vector2D GetLocalPoint(Vector2D point);
        /// <summary>
        /// ConvertLocalToWorld(Vector2 localPoint)
        /// </summary>
        Vector2D GetWorldPoint(Vector2D point);

        /// <summary>
        /// angular mass (in MKS units)
        /// </summary>
        float Inertia { get; }

        /// <summary> determines whether body is immovable </summary>
        bool IsStatic { get; set; }

        bool ReverseGravity { get; set; }

        /// <summary> determines whether rotation occurs during physics calculations </summary>
        bool FixedRotation { get; set; }

        /// <summary>
        /// determines whether collisions are resolved on this body (so that it wont pass through rigidbodies)
        /// </summary>
        bool IsBullet { get; set; }

        bool IsAwake { get; set; }
        void Deactivate();
        void Activate();

        /// <summary> determines whether body is enabled in simulation </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// determines whether body collisions are resolved only against triggers or also against rigidbodies.
        /// note: changing this value requires to call FilterChanged()
        /// </summary>
        bool AffectsTriggers { get; set; }

        PhysicsBodyType BodyType { get; set; }

        void SetCollidesWithBody(IPhysicsBody body, bool doesCollide);

        PhysicsCollisionGroup CollisionGroup { get; set; }
        /// <summary>
        /// note: the .NET Compact Framework doesn't support bit operations. so this value is short to make it less confusing.
        /// </summary>
        PhysicsCollisionGroup CollidesWith { get; set; }
        short CollidesWithGroup { get; set; }

        bool IsSensor { get; set; }
        void FilterChanged();

        /// <summary>
        /// in PhysicsUnits * second
        /// </summary>
        void ApplyLinearImpulse(Vector2D impulse);

        /// <summary>
        /// use this for increased performance!
        /// </summary>
        void ApplyLinearImpulse(ref Vector2D impulse);

        /// <summary>
        /// in PhysicsUnits * second, angle in radians
        /// </summary>
        void ApplyLinearImpulse(float force, float radianAngle);


        /// <summary> force at point in PhysicsUnits * second </summary>
        /// <param name="point">in PhysicsUnits</param>
        void ApplyLinearImpulse(Vector2D impulse, Vector2D point);

        /// <summary>
        /// use this for increased performance!
        /// </summary>
        void ApplyLinearImpulse(ref Vector2D impulse, ref Vector2D point);

        void ApplyAngularImpulse(float impulse);

        /// <summary>
        /// in PhysicsUnits * second^2
        /// </summary>
        void ApplyForce(Vector2D force);

        /// <summary>
        /// use this for increased performance!
        /// </summary>
        void ApplyForce(ref Vector2D force);

        void ApplyForce(float force, float radianAngle);

        /// <summary> force at point </summary>
        /// <param name="point">in PhysicsUnits</param>
        void ApplyForce(Vector2D force, Vector2D point);

        /// <summary>
        /// use this for increased performance!
        /// </summary>
        void ApplyForce(ref Vector2D force, ref Vector2D point);

        /// <summary>
        /// torque is the dual of force http://www.thefreedictionary.com/Torque
        /// </summary>
        void ApplyTorque(float torque);

        IPhysicsBody CheckForCollisions(PhysicsCollisionGroup groupsToCheck);

        Entity ParentEntity { get; set; }

        int SpecialId { get; set; } //some hack for importing FarseerBodies to our Engine.

        PhysicsMaterial PhysicsMaterial { get; set; }

        void Remove();

        /// <summary>
        /// should be called whenever "position or angle" property is changed 
        /// in order to update "prev position and actual intepolated position" to new value,
        /// so that no "smoothing nor interpolation" happens in that tick,
        /// thus adjusting the actual position by hand doesnt get overwritten/smoothed by renderer.  
        /// This method is also called by renderer (GraphicsControllerBase.Update())
        /// </summary>
        void UpdateInterpolatedTransformation();

        void ClearOnCollisionEvent();
        void ClearOnSeparationEvent();
        void ClearOnContactCreatedEvent();
        void AddOnContactCreatedEvent(Action<IPhysicsBody, IPhysicsBody> onContactCreated);
        void AddOnCollisionEvent(Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> onCollision);
        void AddOnSeparationEvent(Action<IPhysicsBody, IPhysicsBody> onSeparation);

        void DebugRender(ColorF color);
        void DebugRender(ColorF color, float z);
    }
}
