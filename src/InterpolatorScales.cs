using System;

namespace TE
{
    /// <summary>
    /// The easing curves of the Interpolator: each maps progress 0..1 to a scale 0..1.
    /// </summary>
    public static class InterpolatorScales
    {
        public static float Linear(float progress)
        {
            return progress;
        }

        public static float Quadratic(float progress)
        {
            return progress * progress;
        }

        public static float Cubic(float progress)
        {
            return progress * progress * progress;
        }

        public static float Quartic(float progress)
        {
            return progress * progress * progress * progress;
        }

        /// <summary>
        /// Eases in and out along half a cosine wave.
        /// </summary>
        public static float Cosine(float progress)
        {
            return (1f - (float)Math.Cos(progress * Math.PI)) * 0.5f;
        }

        /// <summary>
        /// The cosine curve applied twice, for a steeper middle.
        /// </summary>
        public static float DoubleCosine(float progress)
        {
            return Cosine(Cosine(progress));
        }

        public static InterpolatorScaleDelegate GetScaleDelegate(InterpolatorScale scale)
        {
            switch (scale)
            {
                case InterpolatorScale.Quadratic: return Quadratic;
                case InterpolatorScale.Cubic: return Cubic;
                case InterpolatorScale.Quartic: return Quartic;
                case InterpolatorScale.Cosine: return Cosine;
                case InterpolatorScale.DoubleCosine: return DoubleCosine;
                default: return Linear;
            }
        }
    }
}
