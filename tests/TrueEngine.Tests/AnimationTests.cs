using System.IO;
using AdvanceMath;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    public class AnimationTests
    {
        private static AnimationTrack Track(params float[] positionsAndValues)
        {
            var track = new AnimationTrack { Length = 10, Speed = 10 };
            for (int i = 0; i < positionsAndValues.Length; i += 2)
            {
                track.AddKeyFrameToPosition(new Keyframe(positionsAndValues[i + 1]), positionsAndValues[i]);
            }
            return track;
        }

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
            AnimationTrack track = Track(5, 50, 0, 0, 8, 80, 2, 20);
            Assert.Equal(new float[] { 0, 2, 5, 8 }, Positions(track));
            Assert.Same(track.FirstKeyframe, track.FirstKeyframe.previous.next);

            AnimationTrack copy = track.GetCopy();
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
            timeline.SetAnimation(Track(0, 0, 5, 10), 0);
            timeline.FadeIn(0);
            int finished = 0;
            timeline.AddAnimationFinishedAction(() => finished++);

            timeline.AdvanceAnimation(0.25f);               // position 2.5, between 0 and 5
            Assert.Equal(5, timeline.CurrentValue, 3);
            timeline.AdvanceAnimation(0.5f);                // position 7.5, wrapping from 10 back to 0
            Assert.Equal(5, timeline.CurrentValue, 3);
            timeline.AdvanceAnimation(0.5f);                // past the end: loops to 2.5
            Assert.Equal(2.5f, timeline.Position, 3);
            timeline.AdvanceAnimation(1f);
            Assert.Equal(1, finished);
            Assert.Equal(1, timeline.FadeWeight);

            timeline.Interpolation = AnimationInterpolation.Cosine;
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
            joint.AddAnimationFadingOutOthers(a, 0, 0);
            joint.AdvanceAnimations(0.1f);
            Assert.Equal(10, joint.CurrentValue, 3);

            joint.AddAnimationFadingOutOthers(b, 0, 1);
            joint.AdvanceAnimations(0.5f);                  // weights 0.5 and 0.5
            Assert.Equal(20, joint.CurrentValue, 3);
            joint.AdvanceAnimations(0.5f);
            Assert.Null(joint.GetTimeline("a"));
            Assert.NotNull(joint.GetTimeline("b"));
            joint.AdvanceAnimations(0.1f);
            Assert.Equal(30, joint.CurrentValue, 3);
        }

        [Fact]
        public void SkeletonAnimationFileSavesAndLoadsBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "te-anim-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "walk.anim");
            var animation = new SkeletonAnimation { Length = 40, Speed = 20 };
            animation.AddTrack("knee", Track(0, 1.5f, 20, -3), true);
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
            var animation = new Animation(2, 3) { speed = 2, force = 0.5f };
            animation.isKeyframe[1] = true;
            animation.rotationsFrameJoint[1, 1] = 0.75f;
            animation.yoffsetFrame[1] = 4;
            animation.SaveToFile(file);

            Animation loaded = Animation.LoadFromFile(file);
            Assert.Equal(3, loaded.frameNum);
            Assert.Equal(2, loaded.speed);
            Assert.True(loaded.isKeyframe[1]);
            Assert.False(loaded.isKeyframe[0]);
            Assert.Equal(0.75f, loaded.rotationsFrameJoint[1, 1]);
            Assert.Equal(4, loaded.yoffsetFrame[1]);
            File.Delete(file);
        }

        [Fact]
        public void IKReachesATargetWithinReachAndStretchesTowardsOneOutOfReach()
        {
            var upper = new IKBone(new Vector2D(0, 0), 10, 0);
            var lower = new IKBone(new Vector2D(0, 0), 10, 0);
            var target = new Vector2D(12, 5);
            IKSolver.Solve(upper, lower, target, 1);
            Vector2D end = upper.endPosition + lower.endPosition;
            Assert.Equal(target.X, end.X, 2);
            Assert.Equal(target.Y, end.Y, 2);

            IKSolver.Solve(upper, lower, new Vector2D(-100, 0), 1);
            Assert.Equal(-10, upper.endPosition.X, 2);
            Assert.Equal(-10, lower.endPosition.X, 2);
        }
    }
}
