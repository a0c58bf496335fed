/*
 * Stand-in for the modified Farseer Physics 3.3.1 (namespace FarseerPhysics331), which no package
 * registry serves. This file: the joints the engine builds, holding only what it calls. Each one wraps
 * the served Aether.Physics2D joint that does the work. Aether has no Fixed* joints: they are its
 * ordinary joints between the world's static ground body (at the origin) as body A and the given body
 * as body B, so the Fixed* joint's own BodyA and LocalAnchorA are Aether's BodyB and LocalAnchorB and
 * its world anchor is Aether's LocalAnchorA. Aether has no line joint either: it is a prismatic joint
 * to a light helper body and a revolute joint from that helper to body B.
 */
using System;
using AVector2 = nkast.Aether.Physics2D.Common.Vector2;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using AJoint = nkast.Aether.Physics2D.Dynamics.Joints.Joint;
using ARevoluteJoint = nkast.Aether.Physics2D.Dynamics.Joints.RevoluteJoint;
using APrismaticJoint = nkast.Aether.Physics2D.Dynamics.Joints.PrismaticJoint;
using ADistanceJoint = nkast.Aether.Physics2D.Dynamics.Joints.DistanceJoint;
using AFrictionJoint = nkast.Aether.Physics2D.Dynamics.Joints.FrictionJoint;
using AGearJoint = nkast.Aether.Physics2D.Dynamics.Joints.GearJoint;
using APulleyJoint = nkast.Aether.Physics2D.Dynamics.Joints.PulleyJoint;
using AWeldJoint = nkast.Aether.Physics2D.Dynamics.Joints.WeldJoint;
using AWheelJoint = nkast.Aether.Physics2D.Dynamics.Joints.WheelJoint;

namespace FarseerPhysics331.Dynamics.Joints
{
    public abstract class Joint
    {
        internal AJoint aether;

        public object UserData;

        public virtual Body BodyA
        {
            get { return (Body)aether.BodyA.Tag; }
            set { SetBody(aether, "BodyA", value); }
        }

        public virtual Body BodyB
        {
            get { return (Body)aether.BodyB.Tag; }
            set { SetBody(aether, "BodyB", value); }
        }

        public virtual bool CollideConnected
        {
            get { return aether.CollideConnected; }
            set { aether.CollideConnected = value; }
        }

        public virtual Vector2 WorldAnchorA
        {
            get { return aether.WorldAnchorA; }
        }

        public virtual Vector2 WorldAnchorB
        {
            get { return aether.WorldAnchorB; }
            set { aether.WorldAnchorB = value; }
        }

        public virtual Vector2 GetReactionForce(float invDt)
        {
            return aether.GetReactionForce(invDt);
        }

        public virtual float GetReactionTorque(float invDt)
        {
            return aether.GetReactionTorque(invDt);
        }

        internal virtual void AddTo(AWorld world)
        {
            world.Add(aether);
        }

        internal virtual void RemoveFrom(AWorld world)
        {
            if (aether.World == world)
                world.Remove(aether);
        }

        // Aether builds its joints with their bodies and keeps the setter to itself: the joint leaves
        // its world, takes the new body and comes back.
        internal static void SetBody(AJoint joint, string property, Body body)
        {
            // Unlike Farseer, where setting a joint's body only assigns it, a joint already in a
            // world is taken out and put back. The body is set on the Aether joint by reflection.
            // The stored local anchors are kept as they were, so they now refer to the new body.
            AWorld world = joint.World;
            if (world != null)
                world.Remove(joint);
            typeof(AJoint).GetProperty(property).SetValue(joint, body.aether, null);
            if (world != null)
                world.Add(joint);
        }
    }

    public class RevoluteJoint : Joint
    {
        readonly ARevoluteJoint revolute;

        public RevoluteJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
            : this(bodyA.aether, bodyB.aether, localAnchorA, localAnchorB)
        {
        }

        internal RevoluteJoint(ABody bodyA, ABody bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            aether = revolute = new ARevoluteJoint(bodyA, bodyB, localAnchorA, localAnchorB);
        }

        public virtual Vector2 LocalAnchorA
        {
            get { return revolute.LocalAnchorA; }
            set { revolute.LocalAnchorA = value; }
        }

        public virtual Vector2 LocalAnchorB
        {
            get { return revolute.LocalAnchorB; }
            set { revolute.LocalAnchorB = value; }
        }

        public float ReferenceAngle
        {
            get { return revolute.ReferenceAngle; }
            set { revolute.ReferenceAngle = value; }
        }

        public float JointAngle
        {
            get { return revolute.JointAngle; }
        }

        public float JointSpeed
        {
            get { return revolute.JointSpeed; }
        }

        public bool LimitEnabled
        {
            get { return revolute.LimitEnabled; }
            set { revolute.LimitEnabled = value; }
        }

        public float LowerLimit
        {
            get { return revolute.LowerLimit; }
            set { revolute.LowerLimit = value; }
        }

        public float UpperLimit
        {
            get { return revolute.UpperLimit; }
            set { revolute.UpperLimit = value; }
        }

        public bool MotorEnabled
        {
            get { return revolute.MotorEnabled; }
            set { revolute.MotorEnabled = value; }
        }

        public float MotorSpeed
        {
            get { return revolute.MotorSpeed; }
            set { revolute.MotorSpeed = value; }
        }

        public float MaxMotorTorque
        {
            get { return revolute.MaxMotorTorque; }
            set { revolute.MaxMotorTorque = value; }
        }

        public float MotorTorque
        {
            get { return revolute.MotorImpulse; }
            set { revolute.MotorImpulse = value; }
        }
    }

    public class FixedRevoluteJoint : RevoluteJoint
    {
        public FixedRevoluteJoint(Body body, Vector2 localAnchor, Vector2 worldAnchor)
            : base(body.World.Ground, body.aether, worldAnchor, localAnchor)
        {
        }

        public override Body BodyA
        {
            get { return base.BodyB; }
            set { base.BodyB = value; }
        }

        public override Vector2 LocalAnchorA
        {
            get { return base.LocalAnchorB; }
            set { base.LocalAnchorB = value; }
        }

        public override Vector2 WorldAnchorA
        {
            get { return aether.WorldAnchorB; }
        }

        public override Vector2 WorldAnchorB
        {
            get { return base.LocalAnchorA; }
            set { base.LocalAnchorA = value; }
        }
    }

    public class PrismaticJoint : Joint
    {
        readonly APrismaticJoint prismatic;

        public PrismaticJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB, Vector2 axis)
            : this(new APrismaticJoint(bodyA.aether, bodyB.aether, localAnchorA, localAnchorB, axis))
        {
        }

        internal PrismaticJoint(APrismaticJoint prismatic)
        {
            aether = this.prismatic = prismatic;
        }

        public virtual Vector2 LocalAnchorA
        {
            get { return prismatic.LocalAnchorA; }
            set { prismatic.LocalAnchorA = value; }
        }

        public virtual Vector2 LocalAnchorB
        {
            get { return prismatic.LocalAnchorB; }
            set { prismatic.LocalAnchorB = value; }
        }

        // The axis in body A's frame; Aether takes it in world coordinates.
        public Vector2 LocalXAxis1
        {
            get { return prismatic.LocalXAxis; }
            set { prismatic.Axis = prismatic.BodyA.GetWorldVector((AVector2)value); }
        }

        public float JointTranslation
        {
            get { return prismatic.JointTranslation; }
        }

        public float JointSpeed
        {
            get { return prismatic.JointSpeed; }
        }

        public bool LimitEnabled
        {
            get { return prismatic.LimitEnabled; }
            set { prismatic.LimitEnabled = value; }
        }

        public float LowerLimit
        {
            get { return prismatic.LowerLimit; }
            set { prismatic.LowerLimit = value; }
        }

        public float UpperLimit
        {
            get { return prismatic.UpperLimit; }
            set { prismatic.UpperLimit = value; }
        }

        public bool MotorEnabled
        {
            get { return prismatic.MotorEnabled; }
            set { prismatic.MotorEnabled = value; }
        }

        public float MotorSpeed
        {
            get { return prismatic.MotorSpeed; }
            set { prismatic.MotorSpeed = value; }
        }

        public float MaxMotorForce
        {
            get { return prismatic.MaxMotorForce; }
            set { prismatic.MaxMotorForce = value; }
        }

        public float MotorForce
        {
            get { return prismatic.MotorImpulse; }
            set { prismatic.MotorImpulse = value; }
        }
    }

    public class FixedPrismaticJoint : PrismaticJoint
    {
        public FixedPrismaticJoint(Body body, Vector2 worldAnchor, Vector2 axis)
            : base(new APrismaticJoint(body.World.Ground, body.aether, worldAnchor, axis, true))
        {
        }

        public override Body BodyA
        {
            get { return base.BodyB; }
            set { base.BodyB = value; }
        }

        public override Vector2 LocalAnchorA
        {
            get { return base.LocalAnchorB; }
            set { base.LocalAnchorB = value; }
        }

        public override Vector2 LocalAnchorB
        {
            get { return base.LocalAnchorA; }
            set { base.LocalAnchorA = value; }
        }

        public override Vector2 WorldAnchorA
        {
            get { return aether.WorldAnchorB; }
        }

        public override Vector2 WorldAnchorB
        {
            get { return base.LocalAnchorA; }
            set { base.LocalAnchorA = value; }
        }
    }

    public class DistanceJoint : Joint
    {
        readonly ADistanceJoint distance;

        public DistanceJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
            : this(bodyA.aether, bodyB.aether, localAnchorA, localAnchorB)
        {
        }

        internal DistanceJoint(ABody bodyA, ABody bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            aether = distance = new ADistanceJoint(bodyA, bodyB, localAnchorA, localAnchorB);
        }

        public virtual Vector2 LocalAnchorA
        {
            get { return distance.LocalAnchorA; }
            set { distance.LocalAnchorA = value; }
        }

        public virtual Vector2 LocalAnchorB
        {
            get { return distance.LocalAnchorB; }
            set { distance.LocalAnchorB = value; }
        }

        public float Length
        {
            get { return distance.Length; }
            set { distance.Length = value; }
        }

        public float Frequency
        {
            get { return distance.Frequency; }
            set { distance.Frequency = value; }
        }

        public float DampingRatio
        {
            get { return distance.DampingRatio; }
            set { distance.DampingRatio = value; }
        }
    }

    public class FixedDistanceJoint : DistanceJoint
    {
        public FixedDistanceJoint(Body body, Vector2 localAnchor, Vector2 worldAnchor)
            : base(body.World.Ground, body.aether, worldAnchor, localAnchor)
        {
        }

        public override Body BodyA
        {
            get { return base.BodyB; }
            set { base.BodyB = value; }
        }

        public override Vector2 LocalAnchorA
        {
            get { return base.LocalAnchorB; }
            set { base.LocalAnchorB = value; }
        }

        public override Vector2 WorldAnchorA
        {
            get { return aether.WorldAnchorB; }
        }

        public override Vector2 WorldAnchorB
        {
            get { return base.LocalAnchorA; }
            set { base.LocalAnchorA = value; }
        }
    }

    public class FixedLineJoint : Joint
    {
        readonly AWheelJoint wheel;

        public FixedLineJoint(Body body, Vector2 worldAnchor, Vector2 axis)
        {
            axis.Normalize();
            aether = wheel = new AWheelJoint(body.World.Ground, body.aether, worldAnchor, axis, true);
        }

        public override Body BodyA
        {
            get { return base.BodyB; }
            set { base.BodyB = value; }
        }

        public Vector2 LocalAnchorA
        {
            get { return wheel.LocalAnchorB; }
            set { wheel.LocalAnchorB = value; }
        }

        public Vector2 LocalAnchorB
        {
            get { return wheel.LocalAnchorA; }
            set { wheel.LocalAnchorA = value; }
        }

        public override Vector2 WorldAnchorA
        {
            get { return aether.WorldAnchorB; }
        }

        public override Vector2 WorldAnchorB
        {
            get { return wheel.LocalAnchorA; }
            set { wheel.LocalAnchorA = value; }
        }

        public Vector2 LocalXAxis1
        {
            get { return wheel.LocalXAxis; }
            set
            {
                value.Normalize();
                wheel.Axis = value;
            }
        }

        public float JointTranslation
        {
            get { return wheel.JointTranslation; }
        }

        public float JointSpeed
        {
            get { return wheel.JointSpeed; }
        }

        public bool MotorEnabled
        {
            get { return wheel.MotorEnabled; }
            set { wheel.MotorEnabled = value; }
        }

        public float MotorSpeed
        {
            get { return wheel.MotorSpeed; }
            set { wheel.MotorSpeed = value; }
        }

        public float MaxMotorTorque
        {
            get { return wheel.MaxMotorTorque; }
            set { wheel.MaxMotorTorque = value; }
        }
    }

    public class LineJoint : Joint
    {
        readonly APrismaticJoint slide;
        readonly ARevoluteJoint pivot;
        readonly ABody helper;

        public LineJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB, Vector2 axis)
        {
            // Unlike Farseer, whose joints never create bodies, building a line joint at once puts
            // a dynamic helper body into body A's world through Aether's CreateBody. The helper
            // sits at body B's anchor in world space, with body A's rotation, even if the joint is
            // never added. The constructor also calls IgnoreCollisionWith for the pair before any
            // AddTo.
            helper = bodyA.World.aether.CreateBody(bodyB.aether.GetWorldPoint(localAnchorB), bodyA.aether.Rotation, ABodyType.Dynamic);
            // A tenth of body B: much lighter and the limit makes it bounce.
            helper.Mass = Math.Max(0.1f * bodyB.aether.Mass, 0.001f);
            helper.Inertia = Math.Max(0.1f * bodyB.aether.Inertia, 0.0001f);
            aether = slide = new APrismaticJoint(bodyA.aether, helper, localAnchorA, new AVector2(), axis);
            pivot = new ARevoluteJoint(helper, bodyB.aether, new AVector2(), localAnchorB);
            bodyA.IgnoreCollisionWith(bodyB);
        }

        internal override void AddTo(AWorld world)
        {
            world.Add(slide);
            world.Add(pivot);
        }

        internal override void RemoveFrom(AWorld world)
        {
            // Farseer removes a line joint as one joint. Here, removing the helper body also makes
            // Aether drop the slide and pivot joints attached to it. The check on the helper's
            // world makes a second removal do nothing.
            if (helper.World == world)
            {
                BodyA.RestoreCollisionWith(BodyB);
                world.Remove(helper);
            }
        }

        public override Body BodyB
        {
            get { return (Body)pivot.BodyB.Tag; }
            set { SetBody(pivot, "BodyB", value); }
        }

        /// <summary>
        /// Unlike Farseer's flag on the joint, this goes through body A's ShouldCollide,
        /// IgnoreCollisionWith and RestoreCollisionWith for body B. Anything else that calls those
        /// changes what this reads, and RemoveFrom calls RestoreCollisionWith whatever was set
        /// here.
        /// </summary>
        public override bool CollideConnected
        {
            get { return BodyA.ShouldCollide(BodyB); }
            set
            {
                if (value)
                    BodyA.RestoreCollisionWith(BodyB);
                else
                    BodyA.IgnoreCollisionWith(BodyB);
            }
        }

        public Vector2 LocalAnchorA
        {
            get { return slide.LocalAnchorA; }
            set { slide.LocalAnchorA = value; }
        }

        public Vector2 LocalAnchorB
        {
            get { return pivot.LocalAnchorB; }
            set { pivot.LocalAnchorB = value; }
        }

        public override Vector2 WorldAnchorB
        {
            get { return pivot.WorldAnchorB; }
            set { pivot.WorldAnchorB = value; }
        }

        /// <summary>
        /// Only the pivot's reaction, between the helper and body B, is given. The slide's reaction
        /// on body A is left out.
        /// </summary>
        public override Vector2 GetReactionForce(float invDt)
        {
            return pivot.GetReactionForce(invDt);
        }

        public override float GetReactionTorque(float invDt)
        {
            return pivot.GetReactionTorque(invDt);
        }

        public float JointTranslation
        {
            get { return slide.JointTranslation; }
        }

        public float JointSpeed
        {
            get { return slide.JointSpeed; }
        }

        public bool EnableLimit
        {
            get { return slide.LimitEnabled; }
            set { slide.LimitEnabled = value; }
        }

        public float LowerLimit
        {
            get { return slide.LowerLimit; }
            set { slide.LowerLimit = value; }
        }

        public float UpperLimit
        {
            get { return slide.UpperLimit; }
            set { slide.UpperLimit = value; }
        }

        public bool MotorEnabled
        {
            get { return slide.MotorEnabled; }
            set { slide.MotorEnabled = value; }
        }

        public float MotorSpeed
        {
            get { return slide.MotorSpeed; }
            set { slide.MotorSpeed = value; }
        }

        public float MaxMotorForce
        {
            get { return slide.MaxMotorForce; }
            set { slide.MaxMotorForce = value; }
        }

        public float MotorForce
        {
            get { return slide.MotorImpulse; }
            set { slide.MotorImpulse = value; }
        }
    }

    public class FrictionJoint : Joint
    {
        readonly AFrictionJoint friction;

        public FrictionJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            aether = friction = new AFrictionJoint(bodyA.aether, bodyB.aether, localAnchorA);
            friction.LocalAnchorB = localAnchorB;
        }

        public Vector2 LocalAnchorA
        {
            get { return friction.LocalAnchorA; }
        }

        public Vector2 LocalAnchorB
        {
            get { return friction.LocalAnchorB; }
        }

        public float MaxForce
        {
            get { return friction.MaxForce; }
            set { friction.MaxForce = value; }
        }

        public float MaxTorque
        {
            get { return friction.MaxTorque; }
            set { friction.MaxTorque = value; }
        }
    }

    public class WeldJoint : Joint
    {
        readonly AWeldJoint weld;

        public WeldJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            aether = weld = new AWeldJoint(bodyA.aether, bodyB.aether, localAnchorA, localAnchorB);
        }

        public Vector2 LocalAnchorA
        {
            get { return weld.LocalAnchorA; }
        }

        public Vector2 LocalAnchorB
        {
            get { return weld.LocalAnchorB; }
        }

        public float ReferenceAngle
        {
            get { return weld.ReferenceAngle; }
        }
    }

    public class PulleyJoint : Joint
    {
        readonly APulleyJoint pulley;

        public PulleyJoint(Body bodyA, Body bodyB, Vector2 groundAnchorA, Vector2 groundAnchorB, Vector2 localAnchorA, Vector2 localAnchorB, float ratio)
        {
            aether = pulley = new APulleyJoint(bodyA.aether, bodyB.aether, localAnchorA, localAnchorB, groundAnchorA, groundAnchorB, ratio);
        }

        // Aether calls the pulley's ground anchors its world anchors.
        public Vector2 GroundAnchorA
        {
            get { return pulley.WorldAnchorA; }
            set { pulley.WorldAnchorA = value; }
        }

        public Vector2 GroundAnchorB
        {
            get { return pulley.WorldAnchorB; }
            set { pulley.WorldAnchorB = value; }
        }

        public override Vector2 WorldAnchorA
        {
            get { return pulley.BodyA.GetWorldPoint(pulley.LocalAnchorA); }
        }

        public override Vector2 WorldAnchorB
        {
            get { return pulley.BodyB.GetWorldPoint(pulley.LocalAnchorB); }
        }

        public Vector2 LocalAnchorA
        {
            get { return pulley.LocalAnchorA; }
        }

        public Vector2 LocalAnchorB
        {
            get { return pulley.LocalAnchorB; }
        }

        public float LengthA
        {
            get { return pulley.LengthA; }
            set { pulley.LengthA = value; }
        }

        public float LengthB
        {
            get { return pulley.LengthB; }
            set { pulley.LengthB = value; }
        }

        public float Ratio
        {
            get { return pulley.Ratio; }
            set { pulley.Ratio = value; }
        }
    }

    public class GearJoint : Joint
    {
        AGearJoint gear;
        Joint jointA;
        Joint jointB;

        public GearJoint(Joint jointA, Joint jointB, float ratio)
        {
            this.jointA = jointA;
            this.jointB = jointB;
            aether = gear = new AGearJoint(jointA.aether.BodyB, jointB.aether.BodyB, jointA.aether, jointB.aether, ratio);
        }

        public float Ratio
        {
            get { return gear.Ratio; }
            set { gear.Ratio = value; }
        }

        // Aether's gear joint takes its joints once, when built: a new one replaces it.
        public Joint JointA
        {
            get { return jointA; }
            set { Rebuild(value, jointB); }
        }

        public Joint JointB
        {
            get { return jointB; }
            set { Rebuild(jointA, value); }
        }

        void Rebuild(Joint newJointA, Joint newJointB)
        {
            AWorld world = gear.World;
            if (world != null)
                world.Remove(gear);
            AGearJoint old = gear;
            jointA = newJointA;
            jointB = newJointB;
            aether = gear = new AGearJoint(jointA.aether.BodyB, jointB.aether.BodyB, jointA.aether, jointB.aether, old.Ratio);
            gear.CollideConnected = old.CollideConnected;
            if (world != null)
                world.Add(gear);
        }

        // The anchors on the geared bodies, which are the joints' bodies B.
        public Vector2 LocalAnchor1
        {
            get { return jointA.aether.BodyB.GetLocalPoint(jointA.aether.WorldAnchorB); }
        }

        public Vector2 LocalAnchor2
        {
            get { return jointB.aether.BodyB.GetLocalPoint(jointB.aether.WorldAnchorB); }
        }
    }
}
