/*
 * Represents one timeline keyframe that holds a float value, links to its neighbours and two
 * optional callbacks.
 */
using System;
using AdvanceMath;

namespace TE
{
    public class Keyframe
    {
        public System.Action OnIsNextKeyframe;
        public System.Action OnReached;

        public Keyframe next;
        public Keyframe previous;

        public float value;
        
        private float positionOnTimeline;

        /// <summary>
        /// A new keyframe links to itself in both directions, forming a one-element circular list.
        /// </summary>
        public Keyframe()
        {
            next = this;
            previous = this;
        }

        public Keyframe(float value)
        {
            next = this;
            previous = this;
            this.value = value;
        }

        /// <summary>
        /// Assigns rather than combines, so a second call replaces the earlier action;
        /// AddOnReachedAction behaves the same way.
        /// </summary>
        public void AddOnIsNextKeyframeAction(System.Action action)
        {
            OnIsNextKeyframe = action;
        }

        public void AddOnReachedAction(System.Action action)
        {
            OnReached = action;
        }

        public void ClearActions()
        {
            OnIsNextKeyframe = null;
            OnReached = null;
        }

        public float PositionOnTimeline
        {
            get { return positionOnTimeline; }
            // Only code in the same assembly can move a keyframe on the timeline.
            internal set { positionOnTimeline = value; }
        }

        public override string ToString()
        {
            return "Keyframe - Pos: " + positionOnTimeline + "  Value: " + value;
        }

        /// <summary>
        /// Shallow copy: the copy shares next, previous and both action delegates with the
        /// original.
        /// </summary>
        public Keyframe GetCopy()
        {
            return (Keyframe)this.MemberwiseClone();
        }
    }
}
