/*
 * Exercises the physics core behind PhysicsManager through xUnit facts. The constructor re-runs
 * the manager's non-public Init, drops old event handlers, installs a world with gravity (0, -10)
 * and lets walls and dynamic bodies collide with every group. Place, Box and Run are the shared
 * helpers: build a body, position it, choose static or dynamic, then advance the world in 1/60 s
 * frames before reading positions, velocities or joint values. Several facts cast to the Farseer_
 * wrapper classes for extra overloads and joints, and set a fresh current scene before creating
 * Physicalized objects or a ragdoll. The last three facts check PolygonMath and Polygon2D without
 * stepping the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AdvanceMath;
using Farseer;
using TE;
using TE.OpenGL;
using Xunit;

namespace TrueEngine.Tests
{
    /// <summary>
    /// Empty marker class that only names the "Physics" collection; xUnit runs the tests of classes
    /// tagged [Collection("Physics")] one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("Physics")]
    public class PhysicsCollection
    {
    }

    // Drives PhysicsManager.Core the way the program does: Init, a world with gravity, bodies from the
    // core, joints from the factory, Update once a frame. Display units: 200 = 1 metre.
    [Collection("Physics")]
    public class PhysicsTests
    {
        /// <summary>
        /// Short names for the two groups most bodies use; Dynamic is also Box's default group.
        /// </summary>
        const PhysicsCollisionGroup Dynamic = PhysicsCollisionGroup.DynamicBodies;
        const PhysicsCollisionGroup Walls = PhysicsCollisionGroup.Walls;

        /// <summary>
        /// Read from PhysicsManager.Core right after Init. xUnit builds a new PhysicsTests instance
        /// for every fact, so each fact gets its own constructor run and its own world.
        /// </summary>
        readonly IPhysicsCore core;

        public PhysicsTests()
        {
            // Init is static and non-public, so it is found and called through reflection with no
            // instance and no arguments.
            typeof(PhysicsManager).GetMethod("Init", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            core = PhysicsManager.Core;
            // Removes notifier handlers still attached to the core, so lambdas from an earlier
            // fact cannot count or record events in this one.
            core.ClearAllEventSubscriptions();
            // Y grows upwards in this world: gravity pulls towards negative Y, and the facts drop
            // bodies from positive heights onto ground lying below y = 0.
            core.CurrentWorld = core.CreateWorld(new Vector2D(0, -10));
            // Other groups, such as Items and Ragdolls0, are set up by the facts that use them.
            core.SetGroupCollidesWith(Walls, PhysicsCollisionGroup.All);
            core.SetGroupCollidesWith(Dynamic, PhysicsCollisionGroup.All);
        }

        /// <summary>
        /// Returns the same body it was given, so creation, placement and the static/dynamic choice
        /// fit in one expression.
        /// </summary>
        IPhysicsBody Place(IPhysicsBody body, float x, float y, bool dynamic)
        {
            body.Position = new Vector2D(x, y);
            body.BodyType = dynamic ? PhysicsBodyType.Dynamic : PhysicsBodyType.Static;
            return body;
        }

        /// <summary>
        /// x and y are the centre. With the ground built as Box(0, -50, 2000, 100), the box spans y
        /// -100 to 0, so its top lies at y = 0. The third argument to CreateBody2DRectangle is the
        /// density, here 1.
        /// </summary>
        IPhysicsBody Box(float x, float y, float width, float height, bool dynamic, PhysicsCollisionGroup group = Dynamic)
        {
            return Place(core.CreateBody2DRectangle(width, height, 1, group), x, y, dynamic);
        }

        /// <summary>
        /// Steps by whole 1/60 s frames until t reaches seconds. Because t accumulates float
        /// rounding, the loop can run one frame more than seconds * 60.
        /// </summary>
        void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += 1 / 60f)
                core.Update(1 / 60f);
        }

        static float Distance(Vector2D a, Vector2D b)
        {
            return (a - b).Magnitude;
        }

        [Fact]
        public void CircleFallsOntoStaticGroundAndRestsThereReportingTheContactPoint()
        {
            // Top face at y = 0, so a resting body's centre sits half its height above zero.
            IPhysicsBody ground = Box(0, -50, 2000, 100, false, Walls);
            // Radius 50, dropped from y = 400; at rest its centre should be about 50, which is
            // what the 48 to 53 range allows for.
            IPhysicsBody ball = Place(core.CreateBody2DCircle(50, 1, Dynamic), 0, 400, true);
            var points = new List<Vector2D>();
            var pairs = new List<IPhysicsBody>();
            // Records every begin-contact point and both bodies of each pair; the body order
            // within a pair is not relied on, only membership.
            core.PhysicsBeginContactNotifier += (point, velocity, normal, velA, velB, a, b) =>
            {
                points.Add(point);
                pairs.Add(a);
                pairs.Add(b);
            };

            Run(3);
            // Position is the interpolated value, so it is refreshed from the last physics steps
            // before it is read.
            ball.UpdateInterpolatedTransformation();

            Assert.InRange(ball.Position.Y, 48f, 53f);
            Assert.InRange(ball.Velocity.Magnitude, 0f, 1f);
            // One begin contact means the ball lands and stays touching, with no bounce that ends
            // the contact and starts a new one.
            Assert.Single(points);
            // The touch point lies under the ball's centre on the ground's top face, near (0, 0).
            Assert.InRange(points[0].X, -2f, 2f);
            Assert.InRange(points[0].Y, -3f, 3f);
            Assert.Contains(ground, pairs);
            Assert.Contains(ball, pairs);
        }

        [Fact]
        public void UpdateClampsLongFramesAndInterpolatesBetweenTheLastTwoSteps()
        {
            // Gravity is switched off so only the set velocity moves the body: 600 display units
            // per second, 3 m/s.
            core.Gravity = new Vector2D();
            IPhysicsBody body = Box(0, 0, 20, 20, true);
            body.Velocity = new Vector2D(600, 0);
            int steps = 0;
            // The sub-update notifier fires once for every physics step, so the counter counts
            // steps inside a single Update call.
            core.PhysicsSubUpdateNotifier += dt => steps++;

            // The steps of this first long frame are thrown away; only the second long frame is
            // measured.
            core.Update(1f);
            steps = 0;
            core.Update(1f);
            // A frame counts as at most 0.2 s: 24 steps of 1/120 s, not 120.
            Assert.InRange(steps, 24, 25);

            // 0.013 s is not a whole number of 1/120 s steps (about 1.56), so a remainder is left.
            // The interpolated X must then lie between the last two stepped positions, which only
            // works as an InRange bound because the body moves towards +X.
            core.Update(0.013f);
            body.UpdateInterpolatedTransformation();
            Assert.InRange(body.Position.X, body.PositionNonInterpolatedPrev.X, body.PositionNonInterpolated.X);

            // Deactivated and activated again, the body moves on with the world.
            body.Deactivate();
            body.Activate();
            // The raw stepped position, read before stepping, so the difference below is the
            // distance covered in 0.1 s.
            float x = body.PositionNonInterpolated.X;
            core.Update(0.1f);
            // 600 units/s for 0.1 s is 60 units, twelve 1/120 s steps; the range from 50 to 70
            // leaves room for step rounding.
            Assert.InRange(body.PositionNonInterpolated.X - x, 50f, 70f);
        }

        [Fact]
        public void BodiesTakeTheMassOfTheirShapes()
        {
            // 200 x 100 display units is 1 m x 0.5 m.
            Assert.Equal(1f, core.CreateBody2DRectangle(200, 100, 2, Dynamic).Mass, 3);
            // A circle of radius 100 is 0.5 m across its radius, so its area is π · 0.25 m², which
            // with density 1 gives the same mass.
            Assert.Equal((float)Math.PI * 0.25f, core.CreateBody2DCircle(100, 1, Dynamic).Mass, 3);
            // 200 by 100 gives half-axes of 1 m and 0.5 m, area π · 0.5. The lower bound lets the
            // body come out up to 3% lighter than a true ellipse.
            Assert.InRange(core.CreateBody2DEllipse(200, 100, 1, Dynamic).Mass, 0.97f * (float)Math.PI * 0.5f, (float)Math.PI * 0.5f);

            // A 400 x 400 square with a notch cut from its top edge: the notch triangle (400,400),
            // (200,200), (0,400) has base 400 and height 200, so 40000 of the 160000 square units
            // are missing.
            var concave = new[] { new Vector2D(0, 0), new Vector2D(400, 0), new Vector2D(400, 400), new Vector2D(200, 200), new Vector2D(0, 400) };
            // 120000 square display units is 3 m² (200 x 200 units per m²), hence mass 3 at
            // density 1.
            Assert.Equal(3f, core.CreateBody2DFromConcave(concave, 1, Dynamic).Mass, 3);
            float area = 0;
            // The decomposed parts are summed by absolute area, so parts wound either way count as
            // positive.
            foreach (Vector2D[] part in core.DecomposeConcave(concave))
                area += Math.Abs(PolygonMath.CalculateArea(part));
            Assert.Equal(120000f, area, 0);

            // Two right triangles with 200-unit legs, 20000 units² (0.5 m²) each, meeting along
            // the Y axis; together 1 m², so mass 1.
            var parts = new List<Vector2D[]> { new[] { new Vector2D(0, 0), new Vector2D(200, 0), new Vector2D(0, 200) }, new[] { new Vector2D(0, 0), new Vector2D(0, 200), new Vector2D(-200, 0) } };
            Assert.Equal(1f, core.CreateBody2D(parts, 1, Dynamic).Mass, 3);
        }

        [Fact]
        public void PointAabbAndRayQueriesFindBodiesOfTheGroupAsked()
        {
            core.Gravity = new Vector2D();
            // The wall spans -50 to 50 in both axes, the crate (line below) 250 to 350 in X,
            // leaving a gap from 50 to 250.
            IPhysicsBody wall = Box(0, 0, 100, 100, false, Walls);
            IPhysicsBody crate = Box(300, 0, 100, 100, true);
            // The owner is attached to the wall so the filters below can tell the wall apart by
            // its ParentEntity.
            var owner = new Entity(false);
            wall.ParentEntity = owner;

            // A point inside the crate finds it when every group is searched; the next point, at x
            // = 160, lies in the gap and finds nothing.
            Assert.Same(crate, core.CheckForCollisionsWithAll(new Vector2D(320, 10)));
            Assert.Null(core.CheckForCollisionsWithAll(new Vector2D(160, 0)));
            Assert.Same(wall, core.CheckForCollisions(new Vector2D(10, 10), Walls));
            // Searching only Walls skips the crate, even though the point lies inside it.
            Assert.Null(core.CheckForCollisions(new Vector2D(320, 10), Walls));
            // The cast reaches the concrete core's overload that also filters by body type; asking
            // for static bodies at the same point then finds nothing.
            Assert.Same(crate, ((Farseer_PhysicsCore)core).CheckForCollisions(new Vector2D(320, 10), Dynamic, PhysicsBodyType.Dynamic));
            Assert.Null(((Farseer_PhysicsCore)core).CheckForCollisions(new Vector2D(320, 10), Dynamic, PhysicsBodyType.Static));
            // The predicate rejects bodies whose ParentEntity is the owner, so the wall, though
            // hit, is not returned.
            Assert.Null(core.CheckForCollisions(new Vector2D(10, 10), Walls, b => b.ParentEntity != owner));
            // The box from x 200 to 260 overlaps the crate's left edge at 250 by 10 units.
            Assert.Same(crate, core.CheckForAABBCollisions(new Vector2D(200, -20), new Vector2D(260, 20), Dynamic));
            // The box from 120 to 200 lies wholly in the gap, so no group finds anything.
            Assert.Null(core.CheckForAABBCollisions(new Vector2D(120, -20), new Vector2D(200, 20), PhysicsCollisionGroup.All));

            Vector2D point, normal;
            // A ray from the left first meets the wall's left face at x = -50, and the normal
            // there points back towards the ray's start.
            Assert.Same(wall, core.CheckForRayCollisions(new Vector2D(-500, 0), new Vector2D(500, 0), PhysicsCollisionGroup.All, null, out point, out normal));
            Assert.Equal(-50f, point.X, 0);
            Assert.True(normal.X < 0);
            // The nearest hit wins, whichever order Aether reports them in.
            Assert.Same(crate, core.CheckForRayCollisions(new Vector2D(500, 0), new Vector2D(-500, 0), PhysicsCollisionGroup.All, null, out point, out normal));
            // From the right the first face met is the crate's right face at x = 350, although the
            // wall is also on the ray.
            Assert.Equal(350f, point.X, 0);
            // Passing the owner as the entity to ignore skips the wall, so the same left-to-right
            // ray now reaches the crate.
            Assert.Same(crate, core.CheckForRayCollisions(new Vector2D(-500, 0), new Vector2D(500, 0), PhysicsCollisionGroup.All, owner, out point, out normal));
            // A predicate that accepts no body leaves the ray with no result.
            Assert.Null(core.CheckForRayCollisions(new Vector2D(-500, 0), new Vector2D(500, 0), Dynamic, out point, out normal, b => false));
        }

        [Fact]
        public void ExplosionsAndImplosionsMoveBodiesInsideTheRadius()
        {
            core.Gravity = new Vector2D();
            var shooter = new Entity(false);
            // Inside the 400 radius: near at 100 units from the centre, own at 100 units on the
            // other side; far at 1000 is outside it.
            IPhysicsBody near = Box(100, 0, 20, 20, true);
            IPhysicsBody far = Box(1000, 0, 20, 20, true);
            IPhysicsBody own = Box(-100, 0, 20, 20, true);
            // own belongs to the shooter passed to the explosion, which keeps it still, as the
            // third assertion below expects.
            own.ParentEntity = shooter;

            core.CreateExplosion(new Vector2D(), 400, 10, Dynamic, shooter);
            Run(0.1f);
            // Pushed away from the centre at the origin, so towards +X.
            Assert.True(near.Velocity.X > 100);
            Assert.Equal(0f, far.Velocity.Magnitude);
            Assert.Equal(0f, own.Velocity.Magnitude);

            // An implosion's push grows with the fourth power of the distance; negative power pulls.
            IPhysicsBody rim = Box(0, 300, 20, 20, true);
            // rim is 300 units from the centre, inner 100; with the fourth-power rule rim gets 3⁴
            // = 81 times the effect, which is why it must exceed 100 units/s while inner stays
            // under 20.
            IPhysicsBody inner = Box(0, -100, 20, 20, true);
            core.CreateImplosion(new Vector2D(), 400, -10, Dynamic, shooter);
            Run(0.1f);
            Assert.True(rim.Velocity.Y < -100);
            // Positive Y is towards the centre for a body at y = -100, so the pull shows as a
            // small positive velocity.
            Assert.InRange(inner.Velocity.Y, 0.1f, 20f);
        }

        [Fact]
        public void GravityWellPullsBodiesTowardsItsPoint()
        {
            core.Gravity = new Vector2D();
            IPhysicsBody body = Box(0, 0, 20, 20, true);
            IGravityWellController well = core.CreateGravityWell(10, 2000, 5, PhysicsGravityType.Linear);
            ((Farseer_GravityWellController)well).AddPoint(new Vector2D(0, 1000));

            Run(0.5f);
            Assert.True(body.PositionNonInterpolated.Y > 50);

            // With the well disabled and world gravity zero, nothing acts on the body, so the
            // zeroed velocity must stay zero.
            well.IsEnabled = false;
            body.Velocity = new Vector2D();
            Run(0.2f);
            Assert.Equal(0f, body.Velocity.Magnitude);
        }

        [Fact]
        public void CollisionGroupsAndExcludedBodiesPassThrough()
        {
            // Items now collide only with Items. Walls still list every group, yet the item is
            // expected to fall through the floor, so a pair passes through when either group
            // leaves the other out.
            core.SetGroupCollidesWith(PhysicsCollisionGroup.Items, PhysicsCollisionGroup.Items);
            IPhysicsBody floor = Box(0, -50, 2000, 100, false, Walls);
            IPhysicsBody item = Box(-300, 100, 50, 50, true, PhysicsCollisionGroup.Items);
            IPhysicsBody crate = Box(300, 100, 50, 50, true);
            // Excludes this one pair only; the crate's group still collides with Walls.
            crate.SetCollidesWithBody(floor, false);

            // At 10 m/s² half a second drops a body 1.25 m, 250 units, from y 100 to about -150,
            // below the -100 checked here.
            Run(0.5f);
            Assert.True(item.PositionNonInterpolated.Y < -100);
            Assert.True(crate.PositionNonInterpolated.Y < -100);

            // Re-enabling the pair, then putting the crate back above the floor at rest, so it
            // lands on it this time.
            crate.SetCollidesWithBody(floor, true);
            crate.Position = new Vector2D(300, 100);
            crate.Velocity = new Vector2D();
            Run(1);
            // A 50-high box resting on the top at y = 0 has its centre at 25.
            Assert.InRange(crate.PositionNonInterpolated.Y, 20f, 30f);
        }

        [Fact]
        public void ContactsEndAndCollisionCallbacksCanCancelThem()
        {
            IPhysicsBody floor = Box(0, -50, 2000, 100, false, Walls);
            IPhysicsBody crate = Box(0, 100, 50, 50, true);
            IPhysicsBody ghost = Box(300, 100, 50, 50, true);
            int ends = 0;
            float impulse = 0;
            core.PhysicsEndContactNotifier += (a, b) =>
            {
                // Only ends involving the crate are counted; sticky and the floor produce their
                // own pairs.
                if (a == crate || b == crate)
                    ends++;
            };
            // Keeps the largest impulse reported by any solved contact, so any resting contact
            // makes it positive.
            core.PhysicsPostSolveNotifier += (a, b, i) => impulse = Math.Max(impulse, i);
            // A collision callback that returns false cancels the contact, so the ghost drops
            // through the floor.
            ghost.AddOnCollisionEvent((point, a, b) => false);
            IPhysicsBody sticky = Box(-300, 100, 50, 50, true);
            Vector2D hit = new Vector2D();
            // Returning true keeps the contact; the callback also records where it happened and
            // makes its own body static, which freezes it on the spot.
            sticky.AddOnCollisionEvent((point, a, b) =>
            {
                hit = point;
                sticky.BodyType = PhysicsBodyType.Static;
                return true;
            });

            Run(1);
            Assert.True(impulse > 0);
            Assert.InRange(crate.PositionNonInterpolated.Y, 20f, 30f);
            Assert.True(ghost.PositionNonInterpolated.Y < -100);
            Assert.Equal(PhysicsBodyType.Static, sticky.BodyType);
            // The hit lies under sticky, whose 50-wide box spans x -325 to -275, and on the floor
            // top near y = 0.
            Assert.InRange(hit.X, -330f, -270f);
            Assert.InRange(hit.Y, -5f, 5f);
            Assert.Equal(0f, sticky.Velocity.Magnitude);

            // 2000 units/s upwards lifts the crate off the floor within the next 0.1 s, ending its
            // one floor contact.
            crate.Velocity = new Vector2D(0, 2000);
            Run(0.1f);
            Assert.Equal(1, ends);
        }

        [Fact]
        public void FactoryJointsHoldTheirBodies()
        {
            IJointFactory factory = PhysicsManager.JointFactory;

            IPhysicsBody post = Box(0, 0, 100, 20, false);
            IPhysicsBody arm = Box(100, 0, 100, 20, true);
            // Local anchors (50, 0) on the post and (-50, 0) on the arm both sit at world (50, 0),
            // so the joint starts satisfied.
            IRevoluteJoint hinge = factory.RevoluteJoint(post, arm, new Vector2D(50, 0), new Vector2D(-50, 0));
            Run(1);
            Assert.True(Distance(hinge.WorldAnchorA, hinge.WorldAnchorB) < 2);
            // The arm turns about (50, 0) while its centre stays 50 units away, the distance from
            // that pivot to the arm's own anchor.
            Assert.InRange(Distance(arm.PositionNonInterpolated, new Vector2D(50, 0)), 48f, 52f);
            // After a second of gravity the arm has swung away from horizontal, so the angle has
            // grown.
            Assert.True(Math.Abs(hinge.JointAngle) > 10);

            IPhysicsBody beam = Box(1000, 0, 100, 20, false);
            IPhysicsBody welded = Box(1100, 0, 100, 20, true);
            factory.WeldJoint(beam, welded, new Vector2D(100, 0));
            Run(1);
            // Under gravity the welded box would fall; held by the static beam it stays within 5
            // units of its start and does not spin.
            Assert.True(Distance(welded.PositionNonInterpolated, new Vector2D(1100, 0)) < 5);
            Assert.True(Math.Abs(welded.AngularVelocity) < 0.1f);

            IPhysicsBody rail = Box(2000, 0, 100, 20, false);
            IPhysicsBody slider = Box(2000, 0, 50, 50, true);
            // The axis (0, 1) lets the slider move only vertically, so the X velocity set below
            // cannot move it sideways.
            IPrismaticJoint slide = factory.PrismaticJoint(rail, slider, new Vector2D(), new Vector2D(0, 1));
            slide.LimitEnabled = true;
            slide.LowerLimit = -100;
            slide.UpperLimit = 100;
            slider.Velocity = new Vector2D(300, 0);
            Run(1);
            Assert.Equal(2000f, slider.PositionNonInterpolated.X, 0);
            // Gravity slides it down the axis until it stops on the lower limit, which reads as a
            // negative translation of about -100.
            Assert.InRange(slide.JointTranslation, -103f, -97f);
        }

        [Fact]
        public void EveryJointWrapperKeepsItsConstraint()
        {
            // The underlying Farseer world, passed to the wrapper constructors, which build joints
            // directly rather than through the factory.
            var world = ((Farseer_PhysicsWorld)core.CurrentWorld).World;

            IPhysicsBody hanging = Box(0, -300, 50, 50, true);
            // Holds the hanging box at its starting distance of 300 from the origin.
            var rope = new Farseer_FixedDistanceJoint(hanging, new Vector2D(), new Vector2D(0, 0), world);
            IPhysicsBody pinned = Box(1000, 0, 100, 20, true);
            // Pinned at its own centre, the body can only turn, so the angular velocity set below
            // turns straight into joint angle.
            var pin = new Farseer_FixedRevoluteJoint(pinned, new Vector2D(1000, 0), world);
            pinned.AngularVelocity = 3;
            IPhysicsBody sled = Box(2000, 0, 50, 50, true);
            // The axis (1, 0) lets the sled move only along X, so gravity cannot pull its Y away
            // from 0.
            var track = new Farseer_FixedPrismaticJoint(sled, new Vector2D(2000, 0), new Vector2D(1, 0), world);
            IPhysicsBody wheel = Box(3000, 0, 50, 50, true);
            // The vertical axis holds X at 3000. In one second of free fall a body drops 0.5 · 10
            // · 1² = 5 m, 1000 units, which is why the translation should be near -1000.
            var strut = new Farseer_FixedLineJoint(wheel, new Vector2D(3000, 0), new Vector2D(0, 1), world);
            IPhysicsBody carA = Box(4000, 0, 50, 50, false);
            IPhysicsBody carB = Box(4000, -200, 50, 50, true);
            // Both anchors are at the body centres, 200 apart, and that spacing is what the joint
            // keeps.
            var link = new Farseer_DistanceJoint(carA, carB, new Vector2D(), new Vector2D(), world);
            IPhysicsBody baseBody = Box(5000, 0, 50, 50, false);
            IPhysicsBody piston = Box(5000, 0, 50, 50, true);
            // Vertical axis with limits ±150: the piston falls until the lower limit holds it.
            var line = new Farseer_LineJoint(baseBody, piston, new Vector2D(), new Vector2D(0, 1), world);
            line.EnableLimit = true;
            line.LowerLimit = -150;
            line.UpperLimit = 150;
            IPhysicsBody heavy = Box(6000, -200, 50, 50, true);
            IPhysicsBody light = Box(6400, -200, 50, 50, true);
            // Three times the density of light, so the pulley lowers heavy and raises light.
            heavy.Density = 3;
            new Farseer_PulleyJoint(heavy, light, new Vector2D(6000, 0), new Vector2D(6400, 0), new Vector2D(), new Vector2D(), 1, world);
            IPhysicsBody hub = Box(9000, 0, 50, 50, false);
            IPhysicsBody rotor = Box(9000, -100, 100, 20, true);
            // The anchor (0, -100) is where the rotor's centre stays; it only spins about it.
            var axle = new Farseer_DistanceRevoluteJoint(hub, rotor, new Vector2D(0, -100), world);
            rotor.AngularVelocity = 2;

            Run(1);
            Assert.InRange(Distance(hanging.PositionNonInterpolated, new Vector2D()), 297f, 303f);
            Assert.True(Distance(pinned.PositionNonInterpolated, new Vector2D(1000, 0)) < 2);
            Assert.True(Math.Abs(pin.JointAngle) > 90);
            Assert.Equal(0f, sled.PositionNonInterpolated.Y, 0);
            Assert.Equal(3000f, wheel.PositionNonInterpolated.X, 0);
            Assert.InRange(strut.JointTranslation, -1100f, -900f);
            Assert.InRange(Distance(carB.PositionNonInterpolated, carA.PositionNonInterpolated), 197f, 203f);
            Assert.Equal(5000f, piston.PositionNonInterpolated.X, 0);
            Assert.InRange(line.JointTranslation, -153f, -147f);
            Assert.True(heavy.PositionNonInterpolated.Y < -300 && light.PositionNonInterpolated.Y > -100);
            Assert.True(Distance(rotor.PositionNonInterpolated, new Vector2D(9000, -100)) < 2);
            Assert.True(Math.Abs(axle.JointAngle) > 90);

            // With the rope joint removed, the box is free to fall below -400.
            core.Remove(rope);
            Run(0.5f);
            Assert.True(hanging.PositionNonInterpolated.Y < -400);

            // Gravity off so the gears and puck move only from the velocities set below.
            core.Gravity = new Vector2D();
            IPhysicsBody gearA = Box(7000, 0, 50, 50, true);
            IPhysicsBody gearB = Box(7200, 0, 50, 50, true);
            var axleA = new Farseer_FixedRevoluteJoint(gearA, new Vector2D(7000, 0), world);
            var axleB = new Farseer_FixedRevoluteJoint(gearB, new Vector2D(7200, 0), world);
            // Ratio 2: the second gear's angle ends up half the first's, with opposite sign, which
            // the -0.5 check below confirms.
            new Farseer_GearJoint(axleA, axleB, 2, world);
            IPhysicsBody puck = Box(8000, 0, 50, 50, true);
            // A friction joint tying the puck to the static carA brakes its sliding; MaxForce
            // bounds the braking force.
            var brake = new Farseer_FrictionJoint(carA, puck, new Vector2D(), new Vector2D(), world);
            brake.MaxForce = 1000;
            gearA.AngularVelocity = 2;
            puck.Velocity = new Vector2D(500, 0);
            Run(0.5f);
            Assert.Equal(-0.5f, axleB.JointAngle / axleA.JointAngle, 2);
            Assert.True(Math.Abs(axleA.JointAngle) > 10);
            Assert.Equal(0f, puck.Velocity.Magnitude, 1);
        }

        [Fact]
        public void PhysicalizedFollowsItsBodyPlaysItsImpactSoundAndResetsToAPosition()
        {
            // Loads the sound data and removes earlier players, so the single player asserted
            // below can only be this impact.
            SoundTestData.EnsureLoaded();
            SoundTestData.RemoveAllPlayers();
            var scene = new Scene(new CullingSystemBruteForce());
            SceneManager.CurrentScene = scene;
            // Static ground 2000 x 100 centred at y -50, top at 0, as in the plain physics facts.
            new Physicalized(new Vector3D(0, -50, 0), 2000, 100, 1, Walls, false);
            var rock = new Physicalized(new Vector3D(0, 400, 0), 50, 50, 1, Dynamic, true);
            // Every speed band uses the same "beep", so the assertion does not depend on which
            // band the landing speed falls in.
            ISound[] thud = { SoundManager.Get("beep") };
            // Display units per second: soft below 100, then low, mid from 2000, hard from 5000.
            rock.SetAudioMaterial(new PhysicsMaterial(thud, thud, thud, null, null, null, null, 5000, 2000, 100, 1, 0, 0, false, false));

            // 120 frames of 1/60 s, two seconds. The world is stepped first and the entity
            // afterwards, so the entity reads the body after each step.
            for (int i = 0; i < 120; i++)
            {
                core.Update(1 / 60f);
                rock.Update(1 / 60f, 1 / 60f);
            }
            // A 50-high box at rest on the ground has its centre at about 25.
            Assert.InRange(rock.YPosition, 23f, 30f);
            // The entity mirrors its body: X from the body's position, ZAngle from its angle.
            Assert.Equal(rock.PhysicsBody.Position.X, rock.XPosition);
            Assert.Equal(rock.PhysicsBody.Angle, rock.ZAngle);
            ISoundPlayer impact = Assert.Single(SoundManager.Core.SoundPlayers);
            // The impact sound is placed between the floor top and the top of the resting rock.
            Assert.InRange(impact.Position.Y, 0f, 50f);

            // With PositionCanBeReseted still false the reset is ignored, so after the
            // interpolator update the rock has not moved.
            rock.ResetToPosition(new Vector2D(500, 300));
            scene.InterpolatorManager.Update(0.5f, 0.5f);
            Assert.Equal(0f, rock.XPosition, 1);
            // Once allowed, the reset moves the rock through the scene's InterpolatorManager,
            // which is why the interpolators are updated before the position is read.
            rock.PositionCanBeReseted = true;
            rock.ResetToPosition(new Vector2D(500, 300));
            scene.InterpolatorManager.Update(0.5f, 0.5f);
            Assert.Equal(500f, rock.XPosition, 1);
            Assert.Equal(300f, rock.YPosition, 1);
        }

        [Fact]
        public void ZeroGStartEffectLiftsPhysicalEntitiesAgainstTheOldGravity()
        {
            SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());
            core.Gravity = new Vector2D();
            // Created at rest while world gravity is already zero.
            var rock = new Physicalized(new Vector3D(), 50, 50, 1, Dynamic, true);

            new ZeroGStartEffect(new Vector2D(0, 10), false);
            Run(1);
            // The effect pushes the rock against the (0, 10) gravity it is given, towards -Y, with
            // no sideways drift.
            Assert.True(rock.PhysicsBody.Velocity.Y < -50);
            Assert.Equal(0f, rock.PhysicsBody.Velocity.X, 1);
        }

        [Fact]
        public void RagdollBuiltFromACharacterSkeletonFallsAndSettles()
        {
            SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());
            // Every limb takes the default texture: a 64 x 64 region of an atlas, built the way the
            // atlas loader builds one, with no GPU behind it.
            var settings = new TextureSettings { centerX = 32, centerY = 32 };
            // Creates the atlas object without running any constructor, so no OpenGL call is made.
            var atlas = (OpenGL_Texture)FormatterServices.GetUninitializedObject(typeof(OpenGL_Texture));
            // The region over the atlas that limbs draw with; the settings put its centre at (32,
            // 32), the middle of the 64 x 64 image.
            var region = new OpenGL_Texture(new TextureAtlasInfoSingleImage { ImageName = "default", WidthOriginal = 64, HeightOriginal = 64 }, atlas, ref settings);
            // defaultShaderTexture is a non-public static field, so it is set through reflection.
            typeof(GraphicsManager).GetField("defaultShaderTexture", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new OpenGL_ShaderTexture(region, null, null));
            var world = ((Farseer_PhysicsWorld)core.CurrentWorld).World;
            core.Gravity = new Vector2D();
            // Ragdoll parts collide with walls only, so the limbs do not push each other apart
            // while falling.
            core.SetGroupCollidesWith(PhysicsCollisionGroup.Ragdolls0, Walls);
            // This floor spans y 550 to 650; with the skeleton's downward Y its top face is at
            // 550.
            Box(0, 600, 3000, 100, false, Walls);
            // Bodies already in the world (the floor and any left over) are counted first, so the
            // ragdoll's bodies are the ones added after this index.
            int bodiesBefore = world.BodyList.Count;

            Skeleton skeleton = Skeleton.CreateBasicCharacterSkeleton();
            // Three joints are forced 40 degrees away from their rest angle, so the check below
            // also covers bones drawn turned.
            foreach (string turned in new[] { "body_armleftup", "armleftup_armleftdown", "body_head" })
            {
                skeleton.GetJoint(turned).ForcedAngle = 40;
                skeleton.GetJoint(turned).ForcedAngleInterpolation = 1;
            }
            // Applies the forced angles to the bones before the ragdoll reads their positions and
            // angles.
            skeleton.UpdateAnimations(0);
            var ragdoll = new SkeletonRagdoll(skeleton, new PhysicsCharacterManager(), PhysicsCollisionGroup.Ragdolls0, null);
            // One body per bone below the root, held together by revolute joints.
            Assert.Equal(12, world.BodyList.Count - bodiesBefore);

            // Without gravity, each part stays where and at the angle its bone was drawn: its joints are on their anchors.
            Run(0.2f);
            for (int i = bodiesBefore; i < world.BodyList.Count; i++)
            {
                // Each new world body points back to its wrapper, and the wrapper's ParentEntity
                // is the ragdoll part built for it.
                var part = (SkeletonRagdollPart)((Farseer_PhysicsBody)world.BodyList[i].WrapperOwner).ParentEntity;
                // Copies the body's transform into the part before its position and draw angle are
                // compared with a bone's.
                part.Update(0, 0);
                // Single throws unless exactly one bone lies within 2 units of the part, so this
                // also checks the parts start on distinct bones.
                Bone bone = skeleton.GetBones().Single(b => Distance(b.CurrentWorldPos.ToVector2D(), part.Position.ToVector2D()) < 2);
                Assert.InRange(part.NormalmappedDrawList[0].Angle - bone.NormalmappedDrawList[0].Angle, -2f, 2f);
            }
            // The skeleton's y grows downwards.
            core.Gravity = new Vector2D(0, 10);
            // Gravity now pulls towards +Y, so the root should move to larger Y.
            float startY = ragdoll.RootBody.PhysicsBody.PositionNonInterpolated.Y;

            Run(5);
            Assert.True(ragdoll.RootBody.PhysicsBody.PositionNonInterpolated.Y > startY + 100);
            for (int i = bodiesBefore; i < world.BodyList.Count; i++)
            {
                var part = (Farseer_PhysicsBody)world.BodyList[i].WrapperOwner;
                // No part should rise above the starting height of the root or pass the floor top
                // at 550 plus 5 units of slack.
                Assert.InRange(part.PositionNonInterpolated.Y, startY, 555f);
                Assert.InRange(part.Velocity.Magnitude, 0f, 5f);
            }
        }

        [Fact]
        public void PolygonMathIntersectsAndMeasuresPolygons()
        {
            var square = new[] { new Vector2D(0, 0), new Vector2D(100, 0), new Vector2D(100, 100), new Vector2D(0, 100) };
            var shifted = new[] { new Vector2D(50, 50), new Vector2D(150, 50), new Vector2D(150, 150), new Vector2D(50, 150) };
            // This winding gives a positive area; elsewhere in this class Math.Abs is used because
            // the winding of generated parts is not relied on.
            Assert.Equal(10000f, PolygonMath.CalculateArea(square));
            Vector2D inside = new Vector2D(10, 10), outside = new Vector2D(110, 10);
            Assert.True(PolygonMath.ContainsInclusive(square, ref inside));
            Assert.False(PolygonMath.ContainsInclusive(square, ref outside));
            var diamond = new[] { new Vector2D(50, 0), new Vector2D(100, 50), new Vector2D(50, 100), new Vector2D(0, 50) };
            // On the same row as the diamond's left corner (0, 50) and 25 units in from it, inside
            // the diamond.
            Vector2D besideCorner = new Vector2D(25, 50);
            Assert.True(PolygonMath.ContainsInclusive(diamond, ref besideCorner));

            // The overlap of the two squares is the 50 x 50 square from (50, 50) to (100, 100),
            // area 2500.
            List<Vector2D[]> overlap = PolygonMath.IntersectPolygons(square, shifted, null, "test");
            Assert.Single(overlap);
            float area = 0;
            Vector2D[] triangles = overlap[0];
            // The result is a flat triangle list: every three vertices form one triangle, measured
            // and summed.
            for (int i = 0; i < triangles.Length; i += 3)
                area += Math.Abs(PolygonMath.CalculateArea(new[] { triangles[i], triangles[i + 1], triangles[i + 2] }));
            Assert.Equal(2500f, area, 0);

            var apart = new[] { new Vector2D(500, 500), new Vector2D(600, 500), new Vector2D(600, 600) };
            // No overlap gives an empty list, not a list holding an empty polygon.
            Assert.Empty(PolygonMath.IntersectPolygons(square, apart, null, "test"));
        }

        [Fact]
        public void CombinedRoomPolygonLeavesOutSubtractedHolesAndAddsExtraParts()
        {
            var room = new[] { new Vector2D(0, 0), new Vector2D(200, 0), new Vector2D(200, 200), new Vector2D(0, 200) };
            // The hole lies inside the room, so it only takes its own 50 x 50 = 2500 out.
            var hole = new MapRoom.ExtraPoly { Substracted = true, Poly = new[] { new Vector2D(50, 50), new Vector2D(100, 50), new Vector2D(100, 100), new Vector2D(50, 100) } };
            // A 200 x 200 square beside the room with a notch: the triangle (400, 200), (300,
            // 100), (200, 200) has base 200 and height 100, 10000 units², leaving 30000.
            var wing = new MapRoom.ExtraPoly { Poly = new[] { new Vector2D(200, 0), new Vector2D(400, 0), new Vector2D(400, 200), new Vector2D(300, 100), new Vector2D(200, 200) } };

            List<Vector2D[]> parts = PolygonMath.CombinePolygons(room, new[] { hole, wing }, "test");
            // The first part is the room minus its holes, as a flat triangle list.
            Vector2D[] triangles = parts[0];
            float roomArea = 0;
            for (int i = 0; i < triangles.Length; i += 3)
                roomArea += Math.Abs(PolygonMath.CalculateArea(new[] { triangles[i], triangles[i + 1], triangles[i + 2] }));
            Assert.Equal(40000f - 2500f, roomArea, 0);
            float wingArea = 0;
            // The parts after the first are the added wing's pieces, measured as whole polygons
            // rather than triangle lists.
            for (int i = 1; i < parts.Count; i++)
                wingArea += Math.Abs(PolygonMath.CalculateArea(parts[i]));
            Assert.Equal(30000f, wingArea, 0);
            // With an empty room there is nothing to combine, and the extra part is not returned
            // on its own.
            Assert.Empty(PolygonMath.CombinePolygons(new Vector2D[0], new[] { wing }, "test"));
        }

        [Fact]
        public void Polygon2DSerializesAndParsesItsVertices()
        {
            var polygon = new Polygon2D();
            polygon.AddVertice(new Vector2D(0, 0));
            polygon.AddVertice(new Vector2D(2.5f, 0));
            // Inserted at index 1, giving (0,0), (1,-3), (2.5,0); the next line then replaces
            // (0,0).
            polygon.AddVertice(new Vector2D(1, -3), 1);
            polygon.SetVertice(0, new Vector2D(-1, 0.25f));
            // The format is the vertex count followed by each X and Y, separated by spaces.
            Assert.Equal("3 -1 0.25 1 -3 2.5 0", polygon.Serialize());

            Polygon2D parsed = Polygon2D.Parse(polygon.Serialize());
            Assert.Equal(polygon.ToArray(), parsed.ToArray());
            parsed.RemoveVertice(1);
            // Removing index 1 leaves (-1, 0.25) and (2.5, 0); flipping then negates each X and
            // keeps each Y.
            parsed.FlipAroundX();
            Assert.Equal(new[] { new Vector2D(1, 0.25f), new Vector2D(-2.5f, 0) }, parsed.ToArray());
            // An empty string parses to a polygon with no vertices rather than throwing.
            Assert.Empty(Polygon2D.Parse("").ToArray());
        }
    }
}
