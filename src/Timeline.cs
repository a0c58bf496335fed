using System;

namespace TE
{
    /// <summary>
    /// Plays one AnimationTrack: moves a position along the track's keyframes, Speed frames a second
    /// times AnimationSpeedMultiplier, looping at the track's Length, and gives the interpolated
    /// keyframe value there as CurrentValue. FadeWeight fades in and out for TimelineBlender.
    /// </summary>
    public class Timeline
    {
        private const float MinimumFadeInWeight = 0.000001f;
        private float fadeSpeed;
        private float slowdownStartPosition = -1;
        private Action animationFinishedActions;

        public bool IsActive { get; set; }
        public AnimationTrack CurrentAnimation { get; private set; }
        public AnimationInterpolation Interpolation { get; set; }
        public float AnimationSpeedMultiplier { get; set; } = 1.0f;
        public float Position { get; private set; }
        public float FadeWeight { get; private set; }
        public float CurrentValue { get; private set; }

        public void SetAnimation(AnimationTrack track, int startFrame)
        {
            CurrentAnimation = track;
            SetPositionOnTimeline(startFrame);
        }

        /// <summary>
        /// FadeWeight rises to 1 over fadeTime seconds (at once when fadeTime is 0).
        /// </summary>
        public void FadeIn(float fadeTime)
        {
            fadeSpeed = fadeTime > 0 ? 1.0f / fadeTime : float.PositiveInfinity;
            // A timeline fading in counts from the start, so that an advance by no time (Skeleton.Flip
            // updates with 0) doesn't leave it at weight 0, which TimelineBlender drops.
            FadeWeight = Math.Max(FadeWeight, MinimumFadeInWeight);
        }

        public void FadeOut(float fadeTime)
        {
            fadeSpeed = fadeTime > 0 ? -1.0f / fadeTime : float.NegativeInfinity;
        }

        /// <summary>
        /// From this share of the track's length on, the speed falls towards the end, where the
        /// timeline then stays instead of looping.
        /// </summary>
        public void SlowDownOnEnd(float slowdownStartPosPercentageOfAnimationLength)
        {
            if (CurrentAnimation != null)
            {
                slowdownStartPosition = CurrentAnimation.Length * slowdownStartPosPercentageOfAnimationLength;
            }
        }

        /// <summary>
        /// The actions run once, when the timeline next reaches the end of its track.
        /// </summary>
        public void AddAnimationFinishedAction(Action action)
        {
            animationFinishedActions += action;
        }

        public void AdvanceAnimation(float deltaTime)
        {
            FadeWeight = Matf.ClampToZeroOneRange(FadeWeight + (float.IsInfinity(fadeSpeed) ? Math.Sign(fadeSpeed) : fadeSpeed * deltaTime));

            AnimationTrack track = CurrentAnimation;
            if (track == null || track.Length <= 0)
            {
                return;
            }

            float speed = track.Speed * AnimationSpeedMultiplier;
            bool slowingDown = slowdownStartPosition >= 0 && slowdownStartPosition < track.Length;
            if (slowingDown && Position > slowdownStartPosition)
            {
                speed *= Math.Max(0.1f, (track.Length - Position) / (track.Length - slowdownStartPosition));
            }

            float position = Position + deltaTime * speed;
            if (position >= track.Length)
            {
                position = slowingDown ? track.Length : position % track.Length;

                Action finished = animationFinishedActions;
                animationFinishedActions = null;
                if (finished != null)
                {
                    finished();
                }
            }
            Position = position;
            CurrentValue = GetValue(track, position);
        }

        public void SetPositionOnTimeline(float position)
        {
            if (CurrentAnimation == null)
            {
                return;
            }
            Position = CurrentAnimation.Length > 0 && position > CurrentAnimation.Length ? position % CurrentAnimation.Length : position;
            CurrentValue = GetValue(CurrentAnimation, Position);
        }

        public void Reset()
        {
            CurrentAnimation = null;
            Position = 0;
            FadeWeight = 0;
            fadeSpeed = 0;
            CurrentValue = 0;
            slowdownStartPosition = -1;
            animationFinishedActions = null;
            AnimationSpeedMultiplier = 1.0f;
        }

        /// <summary>
        /// The value between the last keyframe at or before the position and the one after it; after
        /// the last keyframe the track wraps to the first.
        /// </summary>
        private float GetValue(AnimationTrack track, float position)
        {
            Keyframe first = track.FirstKeyframe;
            if (first == null)
            {
                return 0;
            }

            Keyframe from = first.previous;
            Keyframe k = first;
            do
            {
                if (k.PositionOnTimeline > position)
                {
                    break;
                }
                from = k;
                k = k.next;
            }
            while (k != first);

            Keyframe to = from.next;
            float fromPosition = from.PositionOnTimeline;
            float toPosition = to.PositionOnTimeline;
            if (position < fromPosition)
            {
                fromPosition -= track.Length;
            }
            if (toPosition <= fromPosition)
            {
                toPosition += track.Length;
            }
            float t = toPosition > fromPosition ? Matf.ClampToZeroOneRange((position - fromPosition) / (toPosition - fromPosition)) : 0;

            switch (Interpolation)
            {
                case AnimationInterpolation.Linear:
                    return Matf.LinearInterpolate(from.value, to.value, t);
                case AnimationInterpolation.Cosine:
                    return Matf.CosineInterpolate(from.value, to.value, t);
                default:
                    float p0 = from.previous.value, p1 = from.value, p2 = to.value, p3 = to.next.value;
                    float t2 = t * t, t3 = t2 * t;
                    return 0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (3 * p1 - p0 - 3 * p2 + p3) * t3);
            }
        }
    }
}
