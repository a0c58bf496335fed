using System;

namespace TE
{
    /// <summary>
    /// A timed callback handed out by the DelayManager: after Length of its TimeType has passed,
    /// Tick is called, then the delay either starts over (repeats) or ends.
    /// </summary>
    public sealed class Delay
    {
        float length;
        float elapsed;
        bool repeats;
        bool valid;
        Action<Delay> tick;

        /// <summary>
        /// Which clock advances the delay: real seconds, game seconds (pause, slow-mo) or update frames.
        /// </summary>
        public TimeType TimeType { get; set; }

        /// <summary>
        /// True until a non-repeating delay has ticked.
        /// </summary>
        public bool IsActive
        {
            get { return valid; }
        }

        internal Delay() { }

        internal void Reset(float tickLength, bool repeats, Action<Delay> tick)
        {
            this.length = tickLength;
            this.repeats = repeats;
            this.tick = tick;
            this.elapsed = 0;
            this.valid = true;
        }

        public void Update(float realDeltatime, float deltatime)
        {
            if (!valid)
                return;

            switch (TimeType)
            {
                case TimeType.RealTimeSeconds: elapsed += realDeltatime; break;
                case TimeType.GameTimeSeconds: elapsed += deltatime; break;
                case TimeType.GameFrames: elapsed += 1; break;
            }

            if (elapsed >= length)
            {
                if (repeats)
                {
                    elapsed -= length;
                }
                else
                {
                    valid = false;
                }

                if (tick != null)
                    tick(this);

                if (!valid)
                    tick = null;
            }
        }
    }
}
