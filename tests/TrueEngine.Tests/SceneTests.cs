/*
 * Tests scene-level services of the engine: culling into draw, update and light lists, delays,
 * tweens, trigger groups, transformation attachments, bounding-shape collisions, the frustum
 * culler, camera coordinate conversions and spot-light reach. The constructor installs a
 * fixed-size TestWindow as the render window, puts a camera 1000 units in front of Z = 0 into
 * GraphicsManager through reflection, and makes a new Scene with a brute-force culler current.
 * Entities, lights and triggables created afterwards show up in that scene's lists, which the
 * culler refreshes only when Update is called on it. RecordingTriggable turns each trigger call
 * into a string, so a fact can compare the exact sequence received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AdvanceMath;
using TE;
using Xunit;

// The engine keeps its scene, camera and window in statics that several test classes set.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrueEngine.Tests
{
    /// <summary>
    /// A 1280 x 800 projection shown letterboxed in a 1280 x 900 window (50 pixels above and below).
    /// </summary>
    internal class TestWindow : IDisplayWindow
    {
        public string TitleText { get; set; }
        public int Width { get { return 1280; } }
        public int Height { get { return 900; } }
        public bool VSync { get; set; }
        public bool VsyncSwitchedSuccesfully { get { return true; } }
        /// <summary>
        /// The on-screen viewport is 100 pixels shorter than the 900-pixel window, and the 50-pixel
        /// offset centres it vertically.
        /// </summary>
        public Vector2D ViewportSizeOnScreenpixels { get { return new Vector2D(1280, 800); } }
        public Vector2D ViewportOffsetOnScreenpixels { get { return new Vector2D(0, 50); } }
        public Vector2D ViewportSize { get { return new Vector2D(1280, 800); } }
        public Vector2D ViewportOffset { get { return new Vector2D(0, 50); } }
        /// <summary>
        /// 16:10 is the 1280:800 ratio of the projection.
        /// </summary>
        public Vector2D ViewportAspectratio { get; set; } = new Vector2D(16, 10);
        public Vector2D ProjectionSize { get { return new Vector2D(1280, 800); } }
        public float ProjectionWidth { get; set; } = 1280;
        public WindowState stateCurrent { get { return WindowState.Windowed; } }
        /// <summary>
        /// (640, 450) is the middle of the 1280 x 900 window; the camera fact uses it as the mouse
        /// point that maps to the camera's own X and Y.
        /// </summary>
        public Vector2i WindowCenterOnScreen { get { return new Vector2i(640, 450); } }
        public Vector2i ClientCenterOnScreen { get { return new Vector2i(640, 450); } }
        public Vector2i WindowCenterFromTopLeftWindowCorner { get { return new Vector2i(640, 450); } }
        public Vector2i WindowTopLeft { get { return new Vector2i(0, 0); } }
        public Vector2i ClientTopLeft { get { return new Vector2i(0, 0); } }
        public bool IsFocused { get { return true; } }
        public bool IsMouseInWindow { get { return true; } }
        public void Run() { }
        public void ResizeViewportNow() { }
        public void Close() { }
        public void GoWindowed(int width, int height, int xpos, int ypos) { }
        public void Maximize() { }
        public void Minimize() { }
        public void GoFullscreenWithSetRes(int width, int height, int bitsperpixel, float retfreshrate) { }
        public void GoFullscreenWithMaxRes() { }
        public void OnStartFrame() { }
        public void ShowMessagebox(string title, string message) { }
        public float AverageFps { get { return 60; } }
        public float RenderTime { get { return 0; } }
    }

    /// <summary>
    /// A scene object that records the triggers it receives.
    /// </summary>
    internal class RecordingTriggable : Entity, ITriggable
    {
        /// <summary>
        /// Plain triggers add "true" or "false"; triggers with a message add that word, a colon and
        /// the message type, such as "true:LiftGoUp".
        /// </summary>
        public readonly List<string> Received = new List<string>();
        public string TriggableGroupName { get; set; }
        public void OnTriggerTrue() { Received.Add("true"); }
        public void OnTriggerFalse() { Received.Add("false"); }
        public void OnTriggerTrue(TriggerMessage msg) { Received.Add("true:" + msg.Type); }
        public void OnTriggerFalse(TriggerMessage msg) { Received.Add("false:" + msg.Type); }
    }

    public class SceneTests
    {
        readonly Scene scene;
        /// <summary>
        /// Kept in a field because the facts call its Update themselves; the scene's lists change
        /// only after that call.
        /// </summary>
        readonly CullingSystemBruteForce culler = new CullingSystemBruteForce();
        readonly Camera camera;

        /// <summary>
        /// A fresh current scene, seen by a camera 1000 units in front of the Z = 0 plane, looking
        /// at (0, 0): with the 90 degree field of view that plane shows X from -1000 to 1000.
        /// </summary>
        public SceneTests()
        {
            // Set before the camera and scene exist, so anything they read from the window sees
            // the 1280 x 800 projection.
            Globals.RenderWindow = new TestWindow();
            camera = new Camera();
            camera.Position = new Vector3D(0, 0, -1000);
            // Camera is a static property of GraphicsManager, so it is set through reflection with
            // a null instance.
            typeof(GraphicsManager).GetProperty("Camera").SetValue(null, camera);
            scene = new Scene(culler);
            SceneManager.CurrentScene = scene;
        }

        /// <summary>
        /// Creates the entity with no arguments and then places it, so it joins the current scene
        /// at the given position.
        /// </summary>
        static Entity EntityAt(float x, float y, float z)
        {
            var entity = new Entity();
            entity.Position = new Vector3D(x, y, z);
            return entity;
        }

        [Fact]
        public void CullingSortsTheVisibleByDepthAndListsTheLightsInReach()
        {
            // With the camera at z -1000, smaller Z is closer: near (z -200) must come last in the
            // draw list and far (z 500) first.
            Entity near = EntityAt(0, 0, -200);
            Entity middle = EntityAt(300, 0, 0);
            Entity far = EntityAt(-300, 100, 500);
            // Far beyond the X range -1000 to 1000 that the camera shows at Z = 0.
            Entity outside = EntityAt(50000, 0, 0);
            Entity disabled = EntityAt(0, 0, 0);
            disabled.Enabled = false;
            // Out of view like outside, but flagged to be updated anyway.
            Entity alwaysUpdated = EntityAt(-50000, 0, 0);
            alwaysUpdated.IsUpdatedAlways = true;
            // Not drawn, yet still in view, so it stays in the update list.
            Entity hidden = EntityAt(0, 0, 0);
            hidden.IsVisible = false;

            var inView = new LightPoint(new Vector3D(100, 100, 0), 200, ColorF.White, 1);
            // The centre at x 1500 is out of view, but its 800 reach extends to x 700, inside the
            // view, so the light is listed.
            var reachesIn = new LightPoint(new Vector3D(1500, 0, 0), 800, ColorF.White, 1);
            // Its reach only extends to x 4200, so it stays out of the light list.
            var outOfReach = new LightPoint(new Vector3D(5000, 0, 0), 800, ColorF.White, 1);
            culler.Update();

            // Deepest first, and an entity at equal depth is kept beside the others.
            Entity[] drawn = scene.GetDrawList().ToArray();
            // Reads the list the culler has just built, with the entities and lights in view and
            // the excluded ones left out.
            Assert.Equal(5, drawn.Length);
            Assert.Equal(far, drawn[0]);
            Assert.Equal(near, drawn[drawn.Length - 1]);
            for (int i = 1; i < drawn.Length; i++)
                Assert.True(drawn[i - 1].ZPosition >= drawn[i].ZPosition);
            Assert.DoesNotContain(outside, drawn);
            Assert.DoesNotContain(disabled, drawn);
            Assert.DoesNotContain(hidden, drawn);

            // Disabled entities are left out of updates too, while hidden and always-updated ones
            // stay in.
            Entity[] updated = scene.GetUpdateList().ToArray();
            Assert.Contains(alwaysUpdated, updated);
            Assert.Contains(hidden, updated);
            Assert.Contains(middle, updated);
            Assert.DoesNotContain(disabled, updated);

            Light[] lights = scene.GetLightList().ToArray();
            Assert.Equal(2, lights.Length);
            Assert.Contains(inView, lights);
            Assert.Contains(reachesIn, lights);

            // A removed entity leaves the lists on the next culling.
            far.Remove();
            Assert.Contains(far, scene.GetDrawList().ToArray());
            culler.Update();
            Assert.DoesNotContain(far, scene.GetDrawList().ToArray());
            Assert.DoesNotContain(far, scene.GetEntityList());
        }

        [Fact]
        public void DelaysRunOnTheirOwnClock()
        {
            DelayManager delays = scene.DelayManager;
            var ticks = new List<string>();
            // Game-time delay of 1 s; the second argument of Update is the game time.
            Delay game = delays.Create(1f, true, d => ticks.Add("game"));
            // Real-time delay of 1 s, driven by the first argument of Update.
            Delay real = delays.Create(1f, TimeType.RealTimeSeconds, d => ticks.Add("real"));
            Delay repeating = delays.Create(0.5f, true, TimeType.RealTimeSeconds, d => ticks.Add("repeat"));
            // Counts Update calls instead of time, and fires on the third.
            Delay frames = delays.Create(3f, TimeType.GameFrames, d => ticks.Add("frames"));

            // Paused game time: only the real-time delays advance.
            delays.Update(0.6f, 0f);
            // After 0.6 s real time the 0.5 s repeat fired once; after 1.2 s the 1 s real delay
            // fires, then the repeat again at its 1.0 s mark, giving the order checked below.
            delays.Update(0.6f, 0f);
            Assert.Equal(new[] { "repeat", "real", "repeat" }, ticks);
            Assert.False(real.IsActive);
            Assert.True(game.IsActive);
            Assert.True(repeating.IsActive);

            ticks.Clear();
            // One second of game time fires the game delay. The frames delay fires too because
            // this is the third Update call; the two calls with zero game time still counted as
            // frames.
            delays.Update(0.1f, 1f);
            // Real time is now 1.3 s, short of the repeat's next mark at 1.5 s, so it does not
            // fire here.
            Assert.Equal(new[] { "game", "frames" }, ticks);
            Assert.False(game.IsActive);
            Assert.False(frames.IsActive);

            // A zero duration and a null callback are both rejected when the delay is created.
            Assert.Throws<ArgumentException>(() => delays.Create(0f, TimeType.RealTimeSeconds, d => { }));
            Assert.Throws<ArgumentNullException>(() => delays.Create(1f, TimeType.RealTimeSeconds, null));
        }

        [Fact]
        public void TweensFollowTheirCurveAndFinishOnce()
        {
            InterpolatorManager tweens = scene.InterpolatorManager;
            var values = new List<float>();
            int completed = 0;
            // Runs from 10 to 20 over 2 s of game time on the cosine curve, calling back on every
            // update and once on completion.
            Interpolator cosine = tweens.Create(10f, 20f, 2f, true, i => values.Add(i.Value), i => completed++, InterpolatorScales.Cosine);
            var realValues = new List<float>();
            // Runs on real time, the first argument of Update, on the quadratic curve.
            tweens.Create(0f, 1f, 1f, false, i => realValues.Add(i.Value), null, InterpolatorScales.GetScaleDelegate(InterpolatorScale.Quadratic));

            tweens.Update(0.5f, 0.5f);
            tweens.Update(0.5f, 0.5f);
            // After 0.5 s of 2 s the progress is 0.25, and the cosine curve maps it to (1 -
            // cos(π/4)) / 2 ≈ 0.146, so the value is about 11.46.
            Assert.Equal(10f + 10f * (1f - (float)Math.Cos(Math.PI / 4)) / 2f, values[0], 4);
            // At half time the cosine curve gives 0.5, halfway between 10 and 20.
            Assert.Equal(15f, values[1], 4);
            // Quadratic progress squares the fraction: 0.5² = 0.25 after half a second, then 1 at
            // the end.
            Assert.Equal(new[] { 0.25f, 1f }, realValues);

            // Game time at a standstill holds the game-time tween.
            tweens.Update(5f, 0f);
            Assert.Equal(15f, values[2], 4);
            // Five more seconds of game time overrun the remaining 1 s; the tween stops at 20 and
            // the second call neither moves it nor completes it again.
            tweens.Update(0f, 5f);
            tweens.Update(0f, 5f);
            Assert.Equal(20f, values.Last(), 4);
            Assert.Equal(1, completed);
            Assert.False(cosine.IsActive);

            // Stopped before any update, so neither its update callback nor its completion
            // callback ever runs.
            Interpolator stopped = tweens.Create(0f, 1f, 1f, true, i => values.Add(-1f), i => completed++, InterpolatorScales.Linear);
            stopped.Stop();
            tweens.Update(1f, 1f);
            Assert.DoesNotContain(-1f, values);
            Assert.Equal(1, completed);
            // Double cosine also gives 0.5 at the midpoint; the cubic curve gives 0.5³ = 0.125.
            Assert.Equal(0.5f, InterpolatorScales.GetScaleDelegate(InterpolatorScale.DoubleCosine)(0.5f), 4);
            Assert.Equal(0.125f, InterpolatorScales.GetScaleDelegate(InterpolatorScale.Cubic)(0.5f), 4);
        }

        [Fact]
        public void TriggersReachOnlyTheirGroup()
        {
            var doorA = new RecordingTriggable { TriggableGroupName = "doors" };
            var doorB = new RecordingTriggable { TriggableGroupName = "doors" };
            var lift = new RecordingTriggable { TriggableGroupName = "lift" };
            // A light can also be a triggable; this one shares the doors group with the two
            // recorders.
            var lamp = new LightPoint(new Vector3D(0, 0, 0), 100, ColorF.White, 1);
            lamp.TriggableGroupName = "doors";
            // The lamp starts dark, so the first trigger to the doors group turns it on and the
            // fade starts from 0.
            lamp.IsTurnedOnOnLevelStart = false;

            TriggerHelper.TriggerTrueOnTriggerGroup("doors");
            TriggerHelper.TriggerFalseOnTriggerGroup("lift");
            TriggerHelper.TriggerAnimatedSkeleton("lift");
            TriggerHelper.TriggerTrueOnTriggerGroup("doors", new TriggerMessage(TriggerMessageType.LiftGoUp));
            // An empty group name reaches none of these objects, so every list stays as checked
            // below.
            TriggerHelper.TriggerTrueOnTriggerGroup("");

            Assert.Equal(new[] { "true", "true:LiftGoUp" }, doorA.Received);
            Assert.Equal(doorA.Received, doorB.Received);
            // TriggerAnimatedSkeleton delivers a message of type AnimatedSkeletonStart to the
            // group.
            Assert.Equal(new[] { "false", "true:AnimatedSkeletonStart" }, lift.Received);

            // The light that started dark fades in once triggered, at its fade speed of 4 per second.
            PropertyInfo lit = typeof(Light).GetProperty("ClampedRealColorMultipliedByFadeIntensity", BindingFlags.Instance | BindingFlags.NonPublic);
            // 0.125 s at a fade speed of 4 per second brings the intensity to 0.5, read through
            // the non-public property.
            lamp.Update(0.125f, 0.125f);
            Assert.Equal(0.5f, ((ColorF)lit.GetValue(lamp)).R, 4);
            lamp.Update(0.125f, 0.125f);
            // Another 0.125 s reaches 1; the fully lit value of the white light.
            Assert.Equal(1f, ((ColorF)lit.GetValue(lamp)).R, 4);
            TriggerHelper.TriggerFalseOnTriggerGroup("doors");
            lamp.Update(0.25f, 0.25f);
            // Turned off by the group, it fades down by 4 · 0.25 = 1 in a quarter second, back to
            // 0.
            Assert.Equal(0f, ((ColorF)lit.GetValue(lamp)).R, 4);
        }

        [Fact]
        public void AttachedEntityFollowsItsWeightedTargets()
        {
            Entity platformA = EntityAt(100, 0, 0);
            platformA.EntityGroup = "platforms";
            Entity platformB = EntityAt(300, 200, 0);
            platformB.EntityGroup = "platforms";
            Entity rider = EntityAt(0, 0, 0);

            var handler = new TransformationAttachmentHandler(rider);
            // Both platforms are in the group and count equally: their mean (100 + 300) / 2, (0 +
            // 200) / 2 is (200, 100), and the offset (0, -10) gives (200, 90).
            handler.Attach("platforms", new Vector3D(0, -10, 0), 0f, 1f, false, false, false);
            handler.Update(0.1f, 0.1f);
            Assert.Equal(new Vector3D(200, 90, 0), rider.Position);

            platformB.Position = new Vector3D(500, 200, 0);
            handler.Update(0.1f, 0.1f);
            // With B moved to x 500 the mean X becomes (100 + 500) / 2 = 300; Y is unchanged.
            Assert.Equal(new Vector3D(300, 90, 0), rider.Position);

            // A relative attachment keeps the rider where it is, also when the target is turned,
            // and then carries the rider round as the target turns.
            Entity wheel = EntityAt(1000, 0, 0);
            wheel.EntityGroup = "wheel";
            // The target is already turned 90 degrees when the attachment starts, and the seat
            // must not jump or turn because of it.
            wheel.ZAngle = 90f;
            Entity seat = EntityAt(1000, 50, 0);
            var seatHandler = new TransformationAttachmentHandler(seat);
            seatHandler.Attach("wheel", Vector3D.Zero, 0f, 1f, true, false, true);
            seatHandler.Update(0.1f, 0.1f);
            Assert.Equal(1000f, seat.XPosition, 3);
            Assert.Equal(50f, seat.YPosition, 3);
            Assert.Equal(0f, seat.ZAngle, 3);
            // 180 more degrees about the wheel at (1000, 0) carries the seat from 50 units above
            // the centre to 50 below.
            wheel.ZAngle = 270f;
            seatHandler.Update(0.1f, 0.1f);
            Assert.Equal(1000f, seat.XPosition, 3);
            Assert.Equal(-50f, seat.YPosition, 3);

            // After detaching, moving the wheel no longer moves the seat, which keeps y -50.
            seatHandler.UnAttach();
            wheel.Position = new Vector3D(0, 0, 0);
            seatHandler.Update(0.1f, 0.1f);
            Assert.Equal(-50f, seat.YPosition, 3);

            // The handler leaves the scene with the entity it moves.
            rider.Remove();
            // The handler marks itself removed on its first update after its entity left the
            // scene.
            handler.Update(0.1f, 0.1f);
            Assert.True(handler.IsRemoved);
        }

        [Fact]
        public void EachBoundingShapeCollidesWithTheOthers()
        {
            // Rectangles: a 100 x 20 bar turned 90 degrees reaches a box above it that the unturned bar misses.
            var bar = new OBRect2D(0, 0, 100, 20, 50, 10, 0, 0);
            // With the centre point (50, 10) the bar spans x -50 to 50 and y -10 to 10; the box
            // spans y -50 to -40, out of reach until the bar turns.
            var box = new OBRect2D(0, -45, 10, 10, 5, 5, 0, 0);
            Assert.False(bar.CollidesWith(box));
            // Turned 90 degrees, the bar spans y -50 to 50 and x -10 to 10, so it overlaps the
            // box.
            bar.Angle = 90;
            Assert.True(bar.CollidesWith(box));
            Assert.True(box.CollidesWith((IBoundingShape)bar));
            // Same X and Y but another depth: rectangles at different Z never collide.
            box.ZPos = 50;
            Assert.False(bar.CollidesWith(box));
            Assert.True(bar.CollidesWith(new Vector3D(0, 40, 0)));
            // After the turn the bar is only 20 wide in X, so x = 40 lies outside.
            Assert.False(bar.CollidesWith(new Vector3D(40, 0, 0)));
            // A point 5 units off the rectangle's plane misses it, even above its area.
            Assert.False(bar.CollidesWith(new Vector3D(0, 40, 5)));

            // Spheres: a sphere reaches a rectangle at another depth only within its slice there.
            var ball = new Sphere3D(new Vector3D(0, 0, 30), 50);
            // The sphere's centre is 30 in front of Z = 0, so its slice there has radius √(50² -
            // 30²) = 40; this rectangle spans x 25 to 35, inside it.
            Assert.True(ball.CollidesWith(new OBRect2D(30, 0, 10, 10, 5, 5, 0, 0)));
            // This one spans x 45 to 55, beyond the slice radius of 40.
            Assert.False(ball.CollidesWith(new OBRect2D(45, 0, 10, 10, 0, 5, 0, 0)));
            // The seventh argument places this rectangle at depth 90, beyond the sphere's reach to
            // z 80.
            Assert.False(ball.CollidesWith(new OBRect2D(0, 0, 10, 10, 5, 5, 90, 0)));
            // The centres are 90 apart; radii 50 + 41 overlap, but 50 + 40 only touch, which
            // counts as no collision.
            Assert.True(ball.CollidesWith(new Sphere3D(new Vector3D(0, 90, 30), 41)));
            Assert.False(ball.CollidesWith(new Sphere3D(new Vector3D(0, 90, 30), 40)));
            Assert.True(ball.CollidesWith(new Vector3D(0, 0, 79)));
            // A point exactly on the sphere's surface, 50 from the centre, is outside; the test at
            // 79 is inside.
            Assert.False(ball.CollidesWith(new Vector3D(0, 0, 80)));

            // Cubes: Size is half the edge; the surface counts.
            var cube = new AABCube3D(new Vector3D(0, 0, 0), 10);
            Assert.True(cube.CollidesWith(new Vector3D(10, -10, 10)));
            Assert.False(cube.CollidesWith(new Vector3D(10.5f, 0, 0)));
            // The cube corner nearest (13, 14, 0) is (10, 10, 0), at distance √(9 + 16) = 5,
            // exactly the radius; from (14, 14, 0) it is about 5.66, more than 5.
            Assert.True(cube.CollidesWith(new Sphere3D(new Vector3D(13, 14, 0), 5)));
            Assert.False(cube.CollidesWith(new Sphere3D(new Vector3D(14, 14, 0), 5)));
            // Faces at x 10 and 25 - 15 = 10 touch and count as a collision; with half-edge 14 the
            // second cube's face is at 11.
            Assert.True(cube.CollidesWith(new AABCube3D(new Vector3D(25, 0, 0), 15)));
            Assert.False(cube.CollidesWith(new AABCube3D(new Vector3D(25, 0, 0), 14)));
            // This rectangle spans x 5 to 15 and overlaps the cube, which ends at 10; moved to x
            // 15 it starts beyond the face.
            Assert.True(cube.CollidesWith(new OBRect2D(5, 0, 10, 10, 0, 5, 0, 0)));
            Assert.False(cube.CollidesWith(new OBRect2D(15, 0, 10, 10, 0, 5, 0, 0)));
            // The rectangle at depth 20 lies outside the cube's Z range of -10 to 10.
            Assert.False(cube.CollidesWith(new OBRect2D(5, 0, 10, 10, 0, 5, 20, 0)));
            // The cast routes the call through the IBoundingShape overload rather than the
            // cube-specific one.
            Assert.True(((IBoundingShape)new Sphere3D(new Vector3D(0, 0, 0), 1)).CollidesWith(cube));

            // A cube as an entity's bounds moves with the entity.
            Entity crate = EntityAt(0, 0, 0);
            // The shape is given at the origin; placing the entity then carries it to x 500.
            crate.BoundingShape = new AABCube3D(Vector3D.Zero, 10);
            crate.Position = new Vector3D(500, 0, 0);
            Assert.True(crate.BoundingShape.CollidesWith(new Vector3D(505, 0, 0)));
            Assert.False(crate.BoundingShape.CollidesWith(new Vector3D(5, 0, 0)));

            Vector2D p1, p2;
            // Two radius-5 circles 6 apart meet at x = 3, where y = ±√(25 - 9) = ±4; p1 is the
            // point with positive Y.
            Assert.Equal(2, Collision.FindCircleIntersectionPoints(Vector2D.Zero, 5, new Vector2D(6, 0), 5, out p1, out p2));
            Assert.Equal(new Vector2D(3, 4), p1);
            // The rectangle spans -5 to 5, so the point (10, 0) is 5 from its nearest edge.
            Assert.Equal(5f, Collision.DistanceToRectangle(new OBRect2D(0, 0, 10, 10, 5, 5, 0, 0), new Vector2D(10, 0)), 4);
        }

        [Fact]
        public void FrustumHoldsWhatTheCameraSees()
        {
            var frustum = new FrustumCullerRadar();
            // A 90 degree field of view and aspect ratio 1.6: at 1000 units the view spans x ±1000
            // and y ±1000 / 1.6 = ±625. 65 and 12800 bound the depth range.
            frustum.SetCamInternals((float)Math.PI / 2, 1.6f, 65, 12800);
            frustum.SetCamDef(new Vector3D(0, 0, -1000), 0);

            // Within ±1000 in X and ±625 in Y at depth 1000.
            var inside = new Vector3D(900, 600, 0);
            var beside = new Vector3D(1100, 0, 0);
            // 650 is beyond the 625 half-height.
            var tooHigh = new Vector3D(0, 650, 0);
            // Behind the camera at z -1000.
            var behind = new Vector3D(0, 0, -1100);
            Assert.True(frustum.IsPointInFrustum(ref inside));
            Assert.False(frustum.IsPointInFrustum(ref beside));
            Assert.False(frustum.IsPointInFrustum(ref tooHigh));
            Assert.False(frustum.IsPointInFrustum(ref behind));

            Assert.Equal(Intersection.Complete, frustum.IsSphereInFrustum(new Sphere3D(Vector3D.Zero, 100)));
            // Centred on the right edge at x 1000, half the sphere lies inside.
            Assert.Equal(Intersection.Partial, frustum.IsSphereInFrustum(new Sphere3D(new Vector3D(1000, 0, 0), 100)));
            // The sphere spans x 1100 to 1300; the edge plane lies about 141 units away (200 /
            // √2), more than the radius.
            Assert.Equal(Intersection.False, frustum.IsSphereInFrustum(new Sphere3D(new Vector3D(1200, 0, 0), 100)));

            Assert.Equal(Intersection.Complete, frustum.IsCubeInFrustum(new AABCube3D(Vector3D.Zero, 100)));
            Assert.Equal(Intersection.Partial, frustum.IsCubeInFrustum(new AABCube3D(new Vector3D(1000, 0, 0), 100)));
            // Behind the camera and above the view top, both fully outside.
            Assert.Equal(Intersection.False, frustum.IsCubeInFrustum(new AABCube3D(new Vector3D(0, 0, -2000), 100)));
            Assert.Equal(Intersection.False, frustum.IsCubeInFrustum(new AABCube3D(new Vector3D(0, 2000, 0), 100)));

            // Spanning x -1050 to -950, the rectangle crosses the left edge at -1000; shifted to
            // -1150 to -1050 it lies wholly outside.
            Assert.Equal(Intersection.Partial, frustum.IsRectFInFrustum(new OBRect2D(-1050, 0, 100, 100, 0, 50, 0, 0)));
            Assert.Equal(Intersection.False, frustum.IsRectFInFrustum(new OBRect2D(-1150, 0, 100, 100, 0, 50, 0, 0)));

            // Turned half round about its axis, the camera moved right sees the same region.
            frustum.SetCamDef(new Vector3D(1000, 0, -1000), 180);
            // With the camera now over x 1000 the view spans x 0 to 2000; this point and tooLow
            // test the ±625 height limit there.
            var low = new Vector3D(1000, -600, 0);
            var tooLow = new Vector3D(1000, 650, 0);
            Assert.True(frustum.IsPointInFrustum(ref beside));
            Assert.True(frustum.IsPointInFrustum(ref low));
            Assert.False(frustum.IsPointInFrustum(ref tooLow));
            // The cube spans x -400 to -200, left of the new view.
            Assert.Equal(Intersection.False, frustum.IsCubeInFrustum(new AABCube3D(new Vector3D(-300, 0, 0), 100)));
        }

        [Fact]
        public void CameraConvertsBetweenMouseWorldAndHud()
        {
            camera.Position = new Vector3D(100, 50, -1000);

            // The window shows the view from X -1000 to 1000 about the camera at depth 1000, with
            // the projection letterboxed 50 pixels down.
            AssertNear(new Vector2D(100, 50), camera.MouseToWorldPoint(new Vector2D(640, 450)));
            // The right window edge is 1000 world units right of the camera at this depth: 100 +
            // 1000 = 1100.
            AssertNear(new Vector2D(1100, 50), camera.MouseToWorldPoint(new Vector2D(1280, 450)));
            // The third argument is the world Z of the plane: at z 500 the distance is 1500, so
            // the edge is 100 + 1500 = 1600.
            AssertNear(new Vector2D(1600, 50), camera.MouseToWorldPoint(new Vector2D(1280, 450), 500));
            // Mouse y 50 is the top of the letterboxed viewport, which is HUD y 0.
            Assert.Equal(new Vector2D(640, 0), camera.MouseToHudPoint(new Vector2D(640, 50)));
            // Going back adds the 50-pixel offset: HUD y 800 is window pixel 850.
            Assert.Equal(new Vector2D(320, 850), camera.HudPointToViewportPixelCoords(new Vector2D(320, 800)));

            // 500 units right of the camera out of the 1000 half-width gives 0.5.
            Vector2D relative = camera.WorldPointToRelativeScreenCoordinates(new Vector3D(600, 50, 0));
            Assert.Equal(0.5f, relative.X, 4);
            Assert.Equal(0f, relative.Y, 4);
            // 250 units above the camera out of a 625 half-height gives 0.4 = 0.25 · 1.6; the HUD
            // Y is 400 + 400 · 0.4 = 560.
            Vector2D hud = camera.WorldPointToHudProjectionCoordinates(new Vector3D(100, 300, 0));
            Assert.Equal(640f, hud.X, 3);
            Assert.Equal(400f + 400f * 0.25f * 1.6f, hud.Y, 3);

            // Turned half round, the picture is upside down.
            camera.Angle = new Vector3D(0, 0, 180);
            // Rolled 180 degrees, the right window edge now maps 1000 units left of the camera:
            // 100 - 1000 = -900.
            AssertNear(new Vector2D(-900, 50), camera.MouseToWorldPoint(new Vector2D(1280, 450)));
            // The point 1000 right of the camera lands on the left edge, -1.
            Assert.Equal(-1f, camera.WorldPointToRelativeScreenCoordinates(new Vector3D(1100, 50, 0)).X, 4);
        }

        /// <summary>
        /// Compares to two decimal places, enough to absorb float rounding in the projection round
        /// trip.
        /// </summary>
        static void AssertNear(Vector2D expected, Vector2D actual)
        {
            Assert.Equal(expected.X, actual.X, 2);
            Assert.Equal(expected.Y, actual.Y, 2);
        }

        [Fact]
        public void SpotLightMightIlluminateOnlyWhatIsAhead()
        {
            var spot = new LightSpot(new Vector3D(0, 0, 0), 500, Vector3D.Zero, 30, 60, ColorF.White, 1);
            // With the spot at ZAngle 0, the rectangle at +Y is within its reach and the one at -Y
            // is not.
            var below = new OBRect2D(0, 200, 100, 100, 50, 50, 0, 0);
            var above = new OBRect2D(0, -200, 100, 100, 50, 50, 0, 0);
            // Centred at x 300, spanning 250 to 350 and y -50 to 50, on the line through the
            // light.
            var straddling = new OBRect2D(300, 0, 100, 100, 50, 50, 0, 0);

            Assert.True(spot.MightIlluminate(below));
            Assert.False(spot.MightIlluminate(above));
            // The cast goes through the IBoundingShape overload of MightIlluminate.
            Assert.True(spot.MightIlluminate((IBoundingShape)straddling));

            // A half turn swaps the two sides: +Y is now out of reach and -Y within it.
            spot.ZAngle = 180;
            Assert.False(spot.MightIlluminate(below));
            Assert.True(spot.MightIlluminate(above));
        }
    }
}
