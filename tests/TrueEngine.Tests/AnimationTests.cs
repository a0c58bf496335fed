/*
 * Exercises the animation system: keyframe tracks kept as sorted circular lists, timelines that
 * interpolate and loop, a blender that crossfades timelines, saving and loading of animations and
 * skeletons, bones turning about joints, and a two-bone IK solver. Track and Positions build and
 * read the tracks most tests use. Leg and Pose build the hip-and-knee skeleton and the constant
 * poses that AnimationIKTests shares. Those IK tests first set up PhysicsManager with a current
 * world, then alternate animation and IK updates.
 */
using System.IO;
using AdvanceMath;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    public class AnimationTests
    {
        /// <summary>
        /// Builds a track 10 long at speed 10 from (position, value) pairs, so Track(0, 0, 5, 10)
        /// puts value 0 at 0 and value 10 at 5; an odd count of arguments throws on the missing
        /// value.
        /// </summary>
        private static AnimationTrack Track(params float[] positionsAndValues)
        {
            var track = new AnimationTrack { Length = 10, Speed = 10 };
            for (int i = 0; i < positionsAndValues.Length; i += 2)
            {
                track.AddKeyFrameToPosition(new Keyframe(positionsAndValues[i + 1]), positionsAndValues[i]);
            }
            return track;
        }

        /// <summary>
        /// Follows next links from FirstKeyframe until it comes back round. The do-while lists a
        /// lone keyframe once, and a track with no first keyframe would throw.
        /// </summary>
        private static float[] Positions(AnimationTrack track)
        {
            var list = new System.Collections.Generic.List<float>();
            Keyframe k = track.FirstKeyframe;
            do { list.Add(k.PositionOnTimeline); k = k.next; } while (k != track.FirstKeyframe);
            return list.ToArray();
        }

        [Fact]
        public void KeyframesStaySortedInACircularListAndReverseAndCopyKeepThem()
        {
            // The keyframes go in out of order (5, 0, 8, 2), and the sorted positions asserted
            // next show that insertion keeps them in order.
            AnimationTrack track = Track(5, 50, 0, 0, 8, 80, 2, 20);
            Assert.Equal(new float[] { 0, 2, 5, 8 }, Positions(track));
            // previous.next leading back to the first keyframe shows the list is closed in both
            // directions.
            Assert.Same(track.FirstKeyframe, track.FirstKeyframe.previous.next);

            // The copy is taken before Reverse and keeps the old order, so it holds its own
            // keyframes.
            AnimationTrack copy = track.GetCopy();
            // Reverse maps each position p to Length − p: 8, 5, 2 and 0 become 2, 5, 8 and 10, so
            // the keyframe from 8, with value 80, comes first.
            track.Reverse();
            Assert.Equal(new float[] { 2, 5, 8, 10 }, Positions(track));
            Assert.Equal(80, track.FirstKeyframe.value);
            Assert.Equal(new float[] { 0, 2, 5, 8 }, Positions(copy));
            Assert.NotSame(copy.FirstKeyframe, track.FirstKeyframe);
        }

        [Fact]
        public void TimelineInterpolatesLoopsAndRunsItsFinishedActionOnce()
        {
            var timeline = new Timeline { Interpolation = AnimationInterpolation.Linear };
            // With Speed 10, each second passed to AdvanceAnimation moves the position 10 units.
            timeline.SetAnimation(Track(0, 0, 5, 10), 0);
            timeline.FadeIn(0);
            int finished = 0;
            timeline.AddAnimationFinishedAction(() => finished++);

            timeline.AdvanceAnimation(0.25f);               // position 2.5, between 0 and 5
            Assert.Equal(5, timeline.CurrentValue, 3);
            // From value 10 at 5 towards value 0 at 10 (the first keyframe again), halfway gives
            // 5.
            timeline.AdvanceAnimation(0.5f);                // position 7.5, wrapping from 10 back to 0
            Assert.Equal(5, timeline.CurrentValue, 3);
            timeline.AdvanceAnimation(0.5f);                // past the end: loops to 2.5
            Assert.Equal(2.5f, timeline.Position, 3);
            // Another 10 units wraps the track a second time, yet the action has run once in all.
            timeline.AdvanceAnimation(1f);
            Assert.Equal(1, finished);
            Assert.Equal(1, timeline.FadeWeight);

            timeline.Interpolation = AnimationInterpolation.Cosine;
            // 1.25 is a quarter of the 0-to-5 span, hence the 0.25 weight given to
            // CosineInterpolate.
            timeline.SetPositionOnTimeline(1.25f);
            Assert.Equal(Matf.CosineInterpolate(0, 10, 0.25f), timeline.CurrentValue, 3);
        }

        [Fact]
        public void BlenderFadesFromOneAnimationToAnotherAndDropsTheFadedOne()
        {
            var joint = new TimelineBlender();
            AnimationTrack a = Track(0, 10), b = Track(0, 30);
            a.Name = "a";
            b.Name = "b";
            // With a fade time of 0, a carries the whole weight at once, and its single keyframe
            // holds the value at 10.
            joint.AddAnimationFadingOutOthers(a, 0, 0);
            joint.AdvanceAnimations(0.1f);
            Assert.Equal(10, joint.CurrentValue, 3);

            // b fades in over 1 second while a fades out, so halfway through, 10 × 0.5 + 30 × 0.5
            // = 20.
            joint.AddAnimationFadingOutOthers(b, 0, 1);
            joint.AdvanceAnimations(0.5f);                  // weights 0.5 and 0.5
            Assert.Equal(20, joint.CurrentValue, 3);
            joint.AdvanceAnimations(0.5f);
            // After the full second, a has no weight left and is dropped, so a lookup by its name
            // finds nothing.
            Assert.Null(joint.GetTimeline("a"));
            Assert.NotNull(joint.GetTimeline("b"));
            joint.AdvanceAnimations(0.1f);
            Assert.Equal(30, joint.CurrentValue, 3);
        }

        [Fact]
        public void SkeletonAnimationFileSavesAndLoadsBack()
        {
            // A fresh directory per run lets the file be named walk.anim, and the loaded name is
            // taken from that file name, as asserted.
            string dir = Path.Combine(Path.GetTempPath(), "te-anim-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "walk.anim");
            var animation = new SkeletonAnimation { Length = 40, Speed = 20 };
            animation.AddTrack("knee", Track(0, 1.5f, 20, -3), true);
            // angleTrack is saved with the other tracks and loads back under the name "angle".
            animation.angleTrack.AddKeyFrameToPosition(new Keyframe(7), 10);
            animation.SaveToFile(file);

            SkeletonAnimation loaded = SkeletonAnimation.LoadFromFile(file);
            Assert.Equal("walk", loaded.name);
            Assert.Equal(40, loaded.Length);
            Assert.Equal(20, loaded.Speed);
            AnimationTrack knee = loaded.GetAnimationTrackByName("knee");
            Assert.Equal(new float[] { 0, 20 }, Positions(knee));
            Assert.Equal(-3, knee.FirstKeyframe.next.value);
            Assert.Equal(7, loaded.GetAnimationTrackByName("angle").FirstKeyframe.value);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void IniAnimationSavesAndLoadsBack()
        {
            string file = Path.GetTempFileName();
            // The second argument, 3, comes back as frameNum.
            var animation = new Animation(2, 3) { speed = 2, force = 0.5f };
            animation.isKeyframe[1] = true;
            animation.rotationsFrameJoint[1, 1] = 0.75f;
            animation.yoffsetFrame[1] = 4;
            animation.SaveToFile(file);

            Animation loaded = Animation.LoadFromFile(file);
            Assert.Equal(3, loaded.frameNum);
            Assert.Equal(2, loaded.speed);
            Assert.True(loaded.isKeyframe[1]);
            // A frame left unset still loads as not a keyframe.
            Assert.False(loaded.isKeyframe[0]);
            Assert.Equal(0.75f, loaded.rotationsFrameJoint[1, 1]);
            Assert.Equal(4, loaded.yoffsetFrame[1]);
            File.Delete(file);
        }

        // Root bone, joint "hip" (at (0, 10) of the root, (0, -25) of the thigh), thigh, joint "knee", shin.
        internal static Skeleton Leg()
        {
            // The knee sits 25 + 25 = 50 from the hip along the thigh, and the shin end a further
            // 50 beyond it, matching the IKLength of 50 on each bone, so the limb reaches 100 at
            // most.
            var s = new Skeleton();
            Bone root = new Bone(), thigh = new Bone(), shin = new Bone();
            s.AddBone(root);
            s.AddBone(thigh);
            s.AddBone(shin);
            root.Name = "root";
            shin.Name = "shin";
            var hip = new AnimationJoint("hip") { OffsetFromParentBoneCenter = new Vector2D(0, 10), OffsetFromChildBoneCenter = new Vector2D(0, -25), MinAngle = -45, MaxAngle = 120 };
            var knee = new AnimationJoint("knee") { OffsetFromParentBoneCenter = new Vector2D(0, 25), OffsetFromChildBoneCenter = new Vector2D(0, -25) };
            s.AddJoint(hip);
            s.AddJoint(knee);
            root.AddChildJoint(hip);
            hip.ChildBone = thigh;
            thigh.AddChildJoint(knee);
            knee.ChildBone = shin;
            root.BindPhysicsBody(30, 20, 1.5f);
            thigh.BindPhysicsBody(12, 0.7f);
            thigh.IsPhysicsRoot = true;
            shin.EndOffsetFromCenter = new Vector2D(0, 25);
            thigh.IKLength = shin.IKLength = 50;
            s.RootBone = root;
            return s;
        }

        /// <summary>
        /// Each track has one keyframe, so the pose holds constant hip and knee angles in degrees.
        /// </summary>
        internal static SkeletonAnimation Pose(string name, float hip, float knee)
        {
            var animation = new SkeletonAnimation { name = name, Speed = 10 };
            animation.AddTrack("hip", Track(0, hip), true);
            animation.AddTrack("knee", Track(0, knee), true);
            return animation;
        }

        [Fact]
        public void SkeletonFileSavesAndLoadsBackItsBonesJointsAndBodies()
        {
            string file = Path.GetTempFileName();
            Skeleton skeleton = Leg();
            skeleton.SaveToFile(file);

            Skeleton loaded = Skeleton.LoadSkeleton(file);
            Assert.Equal(skeleton.Serialize(), loaded.Serialize());
            Assert.Equal(3, loaded.GetBones().Count);
            Assert.Same(loaded.GetBone("shin"), loaded.GetJoint("knee").ChildBone);
            Assert.Same(loaded.GetBone("root"), loaded.RootBone);
            Assert.Equal(0.7f, loaded.GetJoint("hip").ChildBone.PhysicsDensity);
            Assert.Equal(120, loaded.GetJoint("hip").MaxAngle);
            File.Delete(file);
        }

        [Fact]
        public void AnimationsPlayedOnASkeletonBlendAndTurnItsBonesAboutTheirJoints()
        {
            Skeleton skeleton = Leg();
            AnimationJoint hip = skeleton.GetJoint("hip");
            // Moving the hip to −64 from the thigh's centre puts it at the top of the 128-square
            // bounds. Hip to knee is then 64 + 25 = 89, and 89 × sin 60° ≈ 77.1, the knee's shift
            // in x asserted below.
            hip.OffsetFromChildBoneCenter = new Vector2D(0, -64);
            skeleton.AddAnim(Pose("a", 60, 0));
            skeleton.UpdateAnimations(0.1f);
            Assert.Equal(60, hip.LocalAngleDegrees, 3);
            // The thigh's bounds (128 square, as its texture would) turn with it: their top middle stays on the hip.
            var bounds = (OBRect2D)hip.ChildBone.BoundingShape;
            Vector2D top = (bounds.UpperLeftCorner + bounds.UpperRightCorner) * 0.5f;
            Assert.Equal(hip.WorldPosition.X, top.X, 2);
            Assert.Equal(hip.WorldPosition.Y, top.Y, 2);
            // Facing right, a positive angle turns a bone counter-clockwise on screen (y grows downwards): the knee goes forward.
            Assert.Equal(hip.WorldPosition.X + 77.1f, skeleton.GetJoint("knee").WorldPosition.X, 1);

            // Turning round (an update by no time) right after a fading animation is added keeps it.
            skeleton.AddAnim(Pose("b", -20, 0), 1);
            skeleton.FacingDirection = FacingDirection.Left;
            skeleton.UpdateAnimations(0.5f);
            // Halfway through b's 1-second fade: 60 × 0.5 + (−20) × 0.5 = 20. Facing left leaves
            // the local angle unmirrored.
            Assert.Equal(20, hip.LocalAngleDegrees, 2);
            skeleton.UpdateAnimations(0.6f);
            // After 1.1 seconds, b alone sets the angle.
            Assert.Equal(-20, hip.LocalAngleDegrees, 3);

            // Faded out and in again, the bones show again, still facing left.
            skeleton.SetFade(0);
            skeleton.UpdateFade(0);
            skeleton.SetFade(1);
            skeleton.UpdateFade(0);
            // An XScale of −1 is the left-facing mirror.
            Assert.Equal(-1, hip.ChildBone.XScale, 3);
        }

        [Fact]
        public void IKReachesATargetWithinReachAndStretchesTowardsOneOutOfReach()
        {
            // The target (12, 5) lies 13 from the origin, within the 20 that the two bones span.
            // Each endPosition is an offset, so their sum is the end of the chain.
            var upper = new IKBone(new Vector2D(0, 0), 10, 0);
            var lower = new IKBone(new Vector2D(0, 0), 10, 0);
            var target = new Vector2D(12, 5);
            IKSolver.Solve(upper, lower, target, 1);
            Vector2D end = upper.endPosition + lower.endPosition;
            Assert.Equal(target.X, end.X, 2);
            Assert.Equal(target.Y, end.Y, 2);

            // (−100, 0) is beyond the reach of 20, so both bones point straight at it, each 10
            // long.
            IKSolver.Solve(upper, lower, new Vector2D(-100, 0), 1);
            Assert.Equal(-10, upper.endPosition.X, 2);
            Assert.Equal(-10, lower.endPosition.X, 2);
        }
    }

    // AnimationJoint.UpdateIK casts rays through PhysicsManager.Core, so it runs with the physics tests.
    [Collection("Physics")]
    public class AnimationIKTests
    {
        static Vector2D End(Bone shin)
        {
            // The radians are negated to match the y-down screen rotation described in
            // AnimationTests.
            return shin.CurrentWorldPos.ToVector2D() + shin.EndOffsetFromCenter.Rotated(-Matf.ToRadians(shin.CurrentWorldAngle));
        }

        static void Run(Skeleton skeleton)
        {
            // Sixty steps of 1/60 simulate one second, with the animation updated before the IK in
            // each step.
            for (int i = 0; i < 60; i++)
            {
                skeleton.UpdateAnimations(1 / 60f);
                skeleton.UpdateIK(1 / 60f);
            }
        }

        [Fact]
        public void IKBonesKeepTheAnimatedPoseReachATargetAndStretchTowardsOneOutOfReach()
        {
            PhysicsManager.Init();
            // A current world with gravity (0, −10) is in place before UpdateIK casts its rays.
            PhysicsManager.Core.CurrentWorld = PhysicsManager.Core.CreateWorld(new Vector2D(0, -10));
            Skeleton skeleton = AnimationTests.Leg();
            AnimationJoint hip = skeleton.GetJoint("hip"), knee = skeleton.GetJoint("knee");
            Bone shin = knee.ChildBone;
            skeleton.AddAnim(AnimationTests.Pose("bent", 30, 40));
            skeleton.UpdateAnimations(0.1f);
            // These are recorded before IK is enabled, giving the pose that the IK must reproduce.
            Vector2D animatedKnee = knee.WorldPosition.ToVector2D(), animatedEnd = End(shin);
            hip.IKEnabled = true;

            Run(skeleton);                                   // the animated limb end as the target
            Vector2D shinTop = shin.CurrentWorldPos.ToVector2D() + knee.OffsetFromChildBoneCenter.Rotated(-Matf.ToRadians(shin.CurrentWorldAngle));
            Assert.True((shinTop - animatedKnee).Magnitude < 0.5f, "knee " + shinTop + ", animated " + animatedKnee);
            Assert.True((End(shin) - animatedEnd).Magnitude < 0.5f, "end " + End(shin) + ", animated " + animatedEnd);

            // A weight of 1 takes the custom target alone, ignoring the animated one.
            hip.AnimationIKTargetVsCustomIKTargetInterpolation = 1;
            hip.CustomIKTarget = new Vector2D(40, 60);
            Run(skeleton);
            Assert.True((End(shin) - hip.CustomIKTarget).Magnitude < 0.5f, "end " + End(shin));

            hip.CustomIKTarget = new Vector2D(200, 150);
            Run(skeleton);
            Vector2D reach = End(shin) - hip.WorldPosition.ToVector2D(), wanted = hip.CustomIKTarget - hip.WorldPosition.ToVector2D();
            // 100 is the sum of the two IKLengths; a precision of 0 compares the values rounded to
            // whole units.
            Assert.Equal(100, reach.Magnitude, 0);
            Assert.Equal(wanted.Angle, reach.Angle, 2);
        }
    }
}
