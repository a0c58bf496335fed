using AdvanceMath;

namespace TE
{
    public sealed class InterpolatorManager
    {
        /// <summary>
        /// Creates a new <see cref="Interpolator"/>.
        /// </summary>
        /// <param name="start">The value to start at v(0.0f)</param>
        /// <param name="end">The value to end at v(1.0f)</param>
        /// <param name="usesGameTime">Should game time be used (pause, slow-mo)?</param>
        /// <param name="step">The action that is called when the interpolator's value is updated</param>
        /// <param name="completed">The action that is called when the interpolator has completed</param>
        public Interpolator Create(float start, float end, bool usesGameTime, System.Action<Interpolator> step, System.Action<Interpolator> completed)
        {
            return Create(start, end, 1.0f, usesGameTime, step, completed, InterpolatorScales.Linear);
        }

        /// <summary>
        /// Creates a new <see cref="Interpolator"/>.
        /// </summary>
        /// <param name="start">The value to start at v(0.0f)</param>
        /// <param name="end">The value to end at v(1.0f)</param>
        /// <param name="length">The time this interpolator should take (in seconds)</param>
        /// <param name="usesGameTime">Should game time be used (pause, slow-mo)?</param>
        /// <param name="step">The action that is called when the interpolator's value is updated</param>
        /// <param name="completed">The action that is called when the interpolator has completed</param>
        public Interpolator Create(float start, float end, float length, bool usesGameTime, System.Action<Interpolator> step, System.Action<Interpolator> completed)
        {
            return Create(start, end, length, usesGameTime, step, completed, InterpolatorScales.Linear);
        }

        /// <summary>
        /// Creates a new <see cref="Interpolator"/>.
        /// </summary>
        /// <param name="start">The value to start at v(0.0f)</param>
        /// <param name="end">The value to end at v(1.0f)</param>
        /// <param name="length">The time this interpolator should take (in seconds)</param>
        /// <param name="usesGameTime">Should game time be used (pause, slow-mo)?</param>
        /// <param name="step">The action that is called when the interpolator's value is updated</param>
        /// <param name="completed">The action that is called when the interpolator has completed</param>
        /// <param name="scale">The scaling function to use (values 0f - 1f)</param>
        public Interpolator Create(float start, float end, float length, bool usesGameTime, System.Action<Interpolator> step, System.Action<Interpolator> completed, InterpolatorScaleDelegate scale)
        {
            lock (interpolators)
            {
                Interpolator i = interpolators.New();
                i.Reset(start, end, length, usesGameTime, scale, step, completed);
                return i;
            }
        }

        /// <summary>
        /// Updates all Active <see cref="Interpolator"/>s
        /// </summary>
        /// <param name="realDeltaTime">The real delta time elapsed this frame</param>
        /// <param name="deltatime">The time elapsed, scaled by the engine</param>
        public void Update(float realDeltaTime, float deltatime)
        {
            lock (interpolators)
            {
                for (int i = 0; i < interpolators.ValidCount; i++)
                {
                    interpolators[i].Update(realDeltaTime, deltatime);
                }
            }
            interpolators.CleanUp();
        }

        /// <summary>
        /// Individual <see cref="Interpolator"/>s.
        /// </summary>
        private readonly Pool<Interpolator> interpolators = new Pool<Interpolator>(30, new System.Predicate<Interpolator>(i => i.IsActive), "Interpolators");
    }
}
