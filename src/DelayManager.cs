using AdvanceMath;

namespace TE
{
    public sealed class DelayManager
    {
        /// <summary>
        /// Creates a new <see cref="Delay"/>.
        /// </summary>
        /// <param name="tickLength">The length of the delay</param>
        /// <param name="usesGameTime">Should game time be used (pause, slow-mo)?</param>
        /// <param name="tick">The action that is called when delay is updated</param>
        /// <exception cref="T:System.ArgumentException"><paramref name="tickLength"/> should be greater than zero.</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="tick"/> must not be null.</exception>
        public Delay Create(float tickLength, bool usesGameTime, System.Action<Delay> tick)
        {
            return Create(tickLength, false, usesGameTime ? TimeType.GameTimeSeconds : TimeType.RealTimeSeconds, tick);
        }

        /// <summary>
        /// Creates a new <see cref="Delay"/>.
        /// </summary>
        /// <param name="tickLength">The length of the delay</param>
        /// <param name="timeType">What timetype is used (realtime, gametime, owner)?</param>
        /// <param name="tick">The action that is called when delay is updated</param>
        /// <exception cref="T:System.ArgumentException"><paramref name="tickLength"/> should be greater than zero.</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="tick"/> must not be null.</exception>
        public Delay Create(float tickLength, TimeType timeType, System.Action<Delay> tick)
        {
            return Create(tickLength, false, timeType, tick);
        }

        /// <summary>
        /// Creates a new <see cref="Delay"/>.
        /// </summary>
        /// <param name="tickLength">The length of the delay</param>
        /// <param name="repeats">Should the Delay repeat itself or only tick once?</param>
        /// <param name="timeType">What timetype is used (realtime, gametime, owner)?</param>
        /// <param name="tick">The action that is called when delay is updated</param>
        /// <exception cref="T:System.ArgumentException"><paramref name="tickLength"/> should be greater than zero.</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="tick"/> must not be null.</exception>
        public Delay Create(float tickLength, bool repeats, TimeType timeType, System.Action<Delay> tick)
        {
            if (tickLength <= 0)
            {
                throw new System.ArgumentException("tickLength must be greater than zero.");
            }

            if (tick == null)
            {
                throw new System.ArgumentNullException("tick");
            }

            lock (delays)
            {
                Delay d = delays.New();
                d.Reset(tickLength, repeats, tick);
                d.TimeType = timeType;
                return d;
            }
        }

        /// <summary>
        /// Updates all Active <see cref="Delay"/>s
        /// </summary>
        /// <param name="realDeltatime">The real delta time elapsed this frame</param>
        /// <param name="deltatime">The time elapsed, scaled by the engine</param>
        public void Update(float realDeltatime, float deltatime)
        {
            lock (delays)
            {
                for (int i = 0; i < delays.ValidCount; i++)
                {
                    delays[i].Update(realDeltatime, deltatime);
                }
                delays.CleanUp();
            }
        }

        /// <summary>
        /// Individual <see cref="Delay"/>s.
        /// </summary>
        private readonly Pool<Delay> delays = new Pool<Delay>(30, new System.Predicate<Delay>(t => t.IsActive), "Delays");


        #region OBSOLETE
        [System.Obsolete("Use overload with TimeType instead of bool usesGameTime.")]
        public Delay Create(float tickLength, bool repeats, bool usesGameTime, System.Action<Delay> tick)
        {
            if (tickLength <= 0)
            {
                tickLength = 0.001f;
            }

            if (tick == null)
            {
                Log.Write("Interpolator tick action can't be null", DebugLevel.Warning);
            }

            lock (delays)
            {
                Delay d = Create(tickLength, repeats, usesGameTime ? TimeType.GameTimeSeconds : TimeType.RealTimeSeconds, tick);

                return d;
            }
        }
        #endregion
    }
}
