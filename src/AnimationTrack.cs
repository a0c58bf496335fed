namespace TE
{
    /// <summary>
    /// One animated value of a SkeletonAnimation: keyframes kept sorted by their position on the
    /// timeline in the circular list that Keyframe.next and previous form, starting at FirstKeyframe.
    /// </summary>
    public class AnimationTrack
    {
        public string Name;
        public float Length = SkeletonAnimation.ANIMATION_TIMELINE_LENGTH_DEFAULT;

        /// <summary>
        /// Frames advanced in a second.
        /// </summary>
        public int Speed;

        public Keyframe FirstKeyframe { get; private set; }

        /// <summary>
        /// Inserts the keyframe before the first one that lies further on the timeline; a keyframe at
        /// the position of an existing one goes after it.
        /// </summary>
        public void AddKeyFrameToPosition(Keyframe keyframe, float position)
        {
            keyframe.PositionOnTimeline = position;

            if (FirstKeyframe == null)
            {
                keyframe.next = keyframe;
                keyframe.previous = keyframe;
                FirstKeyframe = keyframe;
                return;
            }

            Keyframe before = FirstKeyframe.previous;
            Keyframe k = FirstKeyframe;
            do
            {
                if (k.PositionOnTimeline > position)
                {
                    before = k.previous;
                    break;
                }
                k = k.next;
            }
            while (k != FirstKeyframe);

            keyframe.previous = before;
            keyframe.next = before.next;
            before.next.previous = keyframe;
            before.next = keyframe;

            if (position < FirstKeyframe.PositionOnTimeline)
            {
                FirstKeyframe = keyframe;
            }
        }

        /// <summary>
        /// Mirrors every keyframe on the timeline: position p moves to Length - p.
        /// </summary>
        public void Reverse()
        {
            Keyframe first = FirstKeyframe;
            if (first == null)
            {
                return;
            }

            var keyframes = new System.Collections.Generic.List<Keyframe>();
            Keyframe k = first;
            do
            {
                keyframes.Add(k);
                k = k.next;
            }
            while (k != first);

            FirstKeyframe = null;
            for (int i = keyframes.Count - 1; i >= 0; i--)
            {
                AddKeyFrameToPosition(keyframes[i], Length - keyframes[i].PositionOnTimeline);
            }
        }

        /// <summary>
        /// A copy with keyframes of its own.
        /// </summary>
        public AnimationTrack GetCopy()
        {
            var copy = new AnimationTrack();
            copy.Name = Name;
            copy.Length = Length;
            copy.Speed = Speed;

            Keyframe k = FirstKeyframe;
            if (k != null)
            {
                do
                {
                    copy.AddKeyFrameToPosition(new Keyframe(k.value), k.PositionOnTimeline);
                    k = k.next;
                }
                while (k != FirstKeyframe);
            }
            return copy;
        }
    }
}
