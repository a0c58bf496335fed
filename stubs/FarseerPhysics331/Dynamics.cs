/*
 * Stand-in for the modified Farseer Physics 3.3.1 (namespace FarseerPhysics331), which no package
 * registry serves. This file: World, Body (with the fork's WrapperOwner and OnContactCreated), Fixture,
 * ContactManager, Contact and the enums and delegates around them, holding only what the engine calls.
 * Each object wraps the served Aether.Physics2D object that does the simulation; the Aether objects
 * point back at their wrappers through their Tag.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics331.Collision;
using FarseerPhysics331.Collision.Shapes;
using FarseerPhysics331.Common;
using FarseerPhysics331.Controllers;
using FarseerPhysics331.Dynamics.Contacts;
using FarseerPhysics331.Dynamics.Joints;
using AVector2 = nkast.Aether.Physics2D.Common.Vector2;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using ACategory = nkast.Aether.Physics2D.Dynamics.Category;
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using AContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;
using AAABB = nkast.Aether.Physics2D.Collision.AABB;

namespace FarseerPhysics331.Dynamics
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    [Flags]
    public enum Category
    {
        /// <summary>
        /// Only None and All are named here, while Farseer's Category also names Cat1 to Cat31, one
        /// bit each; such a bit can still be passed here as a cast number.
        /// </summary>
        None = 0,
        All = int.MaxValue
    }

    public delegate bool BeginContactDelegate(Contact contact);

    public delegate void EndContactDelegate(Contact contact);

    public delegate void PostSolveDelegate(Contact contact, ContactConstraint impulse);

    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    public class ContactManager
    {
        public BeginContactDelegate BeginContact;
        public EndContactDelegate EndContact;
        public PostSolveDelegate PostSolve;

        internal ContactManager()
        {
        }
    }

    public class World
    {
        internal readonly AWorld aether;

        // Fixed joints are Aether joints to this fixture-less static body at the origin, so its local
        // points are world points.
        internal readonly ABody Ground;

        // Aether refuses some changes while it steps (in contact callbacks); Farseer took them. They
        // are applied after the step.
        readonly List<Action> changesDuringStep = new List<Action>();

        public readonly ContactManager ContactManager = new ContactManager();
        public readonly List<Body> BodyList = new List<Body>();

        public World(Vector2 gravity)
        {
            aether = new AWorld(gravity);
            Ground = aether.CreateBody(new AVector2(), 0f, ABodyType.Static);
            aether.ContactManager.ContactFilter = (a, b) => ((Body)a.Body.Tag).ShouldCollide((Body)b.Body.Tag);
            aether.ContactManager.BeginContact = OnBeginContact;
            aether.ContactManager.EndContact = c =>
            {
                if (ContactManager.EndContact != null)
                    ContactManager.EndContact(new Contact(c));
            };
            aether.ContactManager.PostSolve = (c, impulse) =>
            {
                if (ContactManager.PostSolve != null)
                    ContactManager.PostSolve(new Contact(c), new ContactConstraint(impulse));
            };
        }

        bool OnBeginContact(AContact c)
        {
            // Each callback wraps the Aether contact in a new Contact, so BeginContact, PostSolve
            // and EndContact of one touch get different objects; Farseer passes its own pooled
            // Contact each time, so reference comparisons and Contact keys in a dictionary do not
            // match here.
            Contact contact = new Contact(c);
            contact.FixtureA.Body.ContactCreated(contact);
            contact.FixtureB.Body.ContactCreated(contact);
            return ContactManager.BeginContact == null || ContactManager.BeginContact(contact);
        }

        public Vector2 Gravity
        {
            get { return aether.Gravity; }
            set { aether.Gravity = value; }
        }

        public void Step(float dt)
        {
            aether.Step(dt);
            Action[] changes = changesDuringStep.ToArray();
            changesDuringStep.Clear();
            foreach (Action change in changes)
            {
                change();
            }
        }

        internal void Change(Action change)
        {
            if (aether.IsLocked)
                changesDuringStep.Add(change);
            else
                change();
        }

        internal void AddBody(Body body)
        {
            BodyList.Add(body);
            Change(() => aether.Add(body.aether));
        }

        public void RemoveBody(Body body)
        {
            BodyList.Remove(body);
            Change(() =>
            {
                if (body.aether.World == aether)
                    aether.Remove(body.aether);
            });
        }

        public void AddJoint(Joint joint)
        {
            Change(() => joint.AddTo(aether));
        }

        public void RemoveJoint(Joint joint)
        {
            Change(() => joint.RemoveFrom(aether));
        }

        public void AddController(GravityController controller)
        {
            controller.world = aether;
            if (controller.Enabled)
                aether.Add(controller.aether);
        }

        public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
        {
            AAABB box = new AAABB(aabb.LowerBound, aabb.UpperBound);
            aether.QueryAABB(f => callback((Fixture)f.Tag), ref box);
        }

        public void RayCast(Func<Fixture, Vector2, Vector2, float, float> callback, Vector2 point1, Vector2 point2)
        {
            aether.RayCast((f, p, n, fraction) => callback((Fixture)f.Tag, p, n, fraction), point1, point2);
        }
    }

    public class Body
    {
        internal readonly ABody aether;
        internal readonly World World;
        readonly HashSet<Body> ignoredBodies = new HashSet<Body>();

        public object WrapperOwner;
        public readonly List<Fixture> FixtureList = new List<Fixture>();

        public event OnCollisionEventHandler OnCollision;
        public event OnSeparationEventHandler OnSeparation;
        public event Action<Contact> OnContactCreated;

        public Body(World world)
        {
            World = world;
            aether = new ABody();
            aether.Tag = this;
            aether.OnCollision += (sender, other, contact) =>
                OnCollision == null || OnCollision((Fixture)sender.Tag, (Fixture)other.Tag, new Contact(contact));
            aether.OnSeparation += (sender, other, contact) =>
            {
                if (OnSeparation != null)
                    OnSeparation((Fixture)sender.Tag, (Fixture)other.Tag);
            };
            world.AddBody(this);
        }

        // The fork's event: a contact of this body begins.
        internal void ContactCreated(Contact contact)
        {
            if (OnContactCreated != null)
                OnContactCreated(contact);
        }

        public Fixture CreateFixture(Shape shape)
        {
            AFixture created = new AFixture(shape.aether);
            Fixture fixture = new Fixture(this, created);
            FixtureList.Add(fixture);
            World.Change(() => aether.Add(created));
            return fixture;
        }

        public BodyType BodyType
        {
            get { return (BodyType)aether.BodyType; }
            // A type set inside a contact callback waits until Step returns, so BodyType still
            // reads the old type until then; Farseer's setter applies it at once.
            set { World.Change(() => aether.BodyType = (ABodyType)value); }
        }

        public bool IsStatic
        {
            get { return aether.BodyType == ABodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        public Vector2 Position
        {
            get { return aether.Position; }
            set { SetTransform(value, aether.Rotation); }
        }

        public float Rotation
        {
            get { return aether.Rotation; }
        }

        public void SetTransform(Vector2 position, float rotation)
        {
            // During Step, for example inside a contact callback, the move waits until Step
            // returns, so Position reads the old value until then; Farseer's SetTransform moves
            // the body at once.
            World.Change(() =>
            {
                if (aether.World != null)
                    aether.SetTransform(position, rotation);
            });
        }

        public Vector2 LinearVelocity
        {
            get { return aether.LinearVelocity; }
            set { aether.LinearVelocity = value; }
        }

        public float AngularVelocity
        {
            get { return aether.AngularVelocity; }
            set { aether.AngularVelocity = value; }
        }

        public float LinearDamping
        {
            get { return aether.LinearDamping; }
            set { aether.LinearDamping = value; }
        }

        public float AngularDamping
        {
            get { return aether.AngularDamping; }
            set { aether.AngularDamping = value; }
        }

        public float Mass
        {
            get { return aether.Mass; }
            set { World.Change(() => aether.Mass = value); }
        }

        public float Inertia
        {
            get { return aether.Inertia; }
        }

        public bool IgnoreGravity
        {
            get { return aether.IgnoreGravity; }
            set { aether.IgnoreGravity = value; }
        }

        public bool FixedRotation
        {
            get { return aether.FixedRotation; }
            set { aether.FixedRotation = value; }
        }

        public bool IsBullet
        {
            get { return aether.IsBullet; }
            set { aether.IsBullet = value; }
        }

        public bool Awake
        {
            get { return aether.Awake; }
            set { aether.Awake = value; }
        }

        public bool Enabled
        {
            get { return aether.Enabled; }
            // During Step the change waits until Step returns, so Enabled reads the old value
            // meanwhile; Farseer's setter creates or destroys the body's proxies at once.
            set { World.Change(() => aether.Enabled = value); }
        }

        public Category CollisionCategories
        {
            set
            {
                foreach (Fixture fixture in FixtureList)
                    fixture.CollisionCategories = value;
            }
        }

        public Category CollidesWith
        {
            set
            {
                foreach (Fixture fixture in FixtureList)
                    fixture.CollidesWith = value;
            }
        }

        public short CollisionGroup
        {
            set
            {
                foreach (Fixture fixture in FixtureList)
                    fixture.CollisionGroup = value;
            }
        }

        public bool IsSensor
        {
            set
            {
                foreach (Fixture fixture in FixtureList)
                    fixture.IsSensor = value;
            }
        }

        public void IgnoreCollisionWith(Body other)
        {
            ignoredBodies.Add(other);
            Refilter();
        }

        public void RestoreCollisionWith(Body other)
        {
            ignoredBodies.Remove(other);
            Refilter();
        }

        internal bool ShouldCollide(Body other)
        {
            return !ignoredBodies.Contains(other) && !other.ignoredBodies.Contains(this);
        }

        // Aether re-runs the filter on a fixture's contacts when its filter data changes.
        void Refilter()
        {
            foreach (Fixture fixture in FixtureList)
            {
                short group = fixture.CollisionGroup;
                fixture.CollisionGroup = (short)(group + 1);
                fixture.CollisionGroup = group;
            }
        }

        public void ResetMassData()
        {
            aether.ResetMassData();
        }

        public Vector2 GetLocalPoint(Vector2 worldPoint)
        {
            return aether.GetLocalPoint(worldPoint);
        }

        public Vector2 GetLinearVelocityFromWorldPoint(Vector2 worldPoint)
        {
            return aether.GetLinearVelocityFromWorldPoint(worldPoint);
        }

        public void ApplyForce(Vector2 force)
        {
            aether.ApplyForce(force);
        }

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            aether.ApplyForce(force, point);
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            aether.ApplyLinearImpulse(impulse);
        }

        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            aether.ApplyLinearImpulse(impulse, point);
        }

        public void ApplyAngularImpulse(float impulse)
        {
            aether.ApplyAngularImpulse(impulse);
        }

        public void ApplyTorque(float torque)
        {
            aether.ApplyTorque(torque);
        }
    }

    public class Fixture
    {
        internal readonly AFixture aether;

        internal Fixture(Body body, AFixture aether)
        {
            Body = body;
            Shape = Shape.Wrap(aether.Shape);
            this.aether = aether;
            aether.Tag = this;
        }

        public Body Body { get; private set; }

        public Shape Shape { get; private set; }

        public Category CollisionCategories
        {
            get { return (Category)aether.CollisionCategories; }
            // Categories set inside a contact callback are stored only after Step returns, so the
            // getter reads the old ones until then; Farseer's Fixture stores them at once.
            set { Body.World.Change(() => aether.CollisionCategories = (ACategory)value); }
        }

        public Category CollidesWith
        {
            get { return (Category)aether.CollidesWith; }
            set { Body.World.Change(() => aether.CollidesWith = (ACategory)value); }
        }

        public short CollisionGroup
        {
            get { return aether.CollisionGroup; }
            set { Body.World.Change(() => aether.CollisionGroup = value); }
        }

        public bool IsSensor
        {
            get { return aether.IsSensor; }
            set { aether.IsSensor = value; }
        }

        public float Friction
        {
            get { return aether.Friction; }
            set { aether.Friction = value; }
        }

        public float Restitution
        {
            get { return aether.Restitution; }
            set { aether.Restitution = value; }
        }

        public bool TestPoint(ref Vector2 point)
        {
            AVector2 p = point;
            return aether.TestPoint(ref p);
        }
    }
}

namespace FarseerPhysics331.Dynamics.Contacts
{
    using AFixedArray2 = nkast.Aether.Physics2D.Common.FixedArray2<nkast.Aether.Physics2D.Common.Vector2>;
    using AContactVelocityConstraint = nkast.Aether.Physics2D.Dynamics.Contacts.ContactVelocityConstraint;

    public class Contact
    {
        readonly AContact aether;

        internal Contact(AContact aether)
        {
            this.aether = aether;
        }

        public Fixture FixtureA
        {
            get { return (Fixture)aether.FixtureA.Tag; }
        }

        public Fixture FixtureB
        {
            get { return (Fixture)aether.FixtureB.Tag; }
        }

        /// <summary>
        /// Each read builds a new Manifold with only the point count and both normal impulses;
        /// Farseer's Contact holds its Manifold as a field, with local points, normal, type and
        /// tangent impulses that callers can read and change.
        /// </summary>
        public Manifold Manifold
        {
            get
            {
                Manifold manifold = new Manifold();
                manifold.PointCount = aether.Manifold.PointCount;
                for (int i = 0; i < 2; i++)
                {
                    ManifoldPoint point = new ManifoldPoint();
                    point.NormalImpulse = aether.Manifold.Points[i].NormalImpulse;
                    manifold.Points[i] = point;
                }
                return manifold;
            }
        }

        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            AVector2 n;
            AFixedArray2 p;
            aether.GetWorldManifold(out n, out p);
            normal = n;
            points = new FixedArray2<Vector2>();
            points[0] = p[0];
            points[1] = p[1];
        }
    }

    public class ContactConstraint
    {
        internal readonly AContactVelocityConstraint aether;

        internal ContactConstraint(AContactVelocityConstraint aether)
        {
            this.aether = aether;
        }
    }
}
