using System;

namespace TE
{
    /// <summary>
    /// Low-pass filter for angles in degrees: the average of the last values added, each weighted by
    /// the time it was held, taken on the circle so that 350 and 10 average to 0.
    /// </summary>
    public class AverageAngleCounter
    {
        private readonly float[] sines;
        private readonly float[] cosines;
        private readonly float[] weights;
        private int next;

        public float Value { get; private set; }

        public AverageAngleCounter(int valueCount, float initialValue)
        {
            sines = new float[valueCount];
            cosines = new float[valueCount];
            weights = new float[valueCount];
            Value = initialValue;
        }

        public void AddValue(float angleDegrees, float deltaTime)
        {
            float radians = Matf.ToRadians(angleDegrees);
            sines[next] = (float)Math.Sin(radians);
            cosines[next] = (float)Math.Cos(radians);
            weights[next] = deltaTime;
            next = (next + 1) % weights.Length;

            float sin = 0, cos = 0, weightSum = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                sin += sines[i] * weights[i];
                cos += cosines[i] * weights[i];
                weightSum += weights[i];
            }
            Value = weightSum > 0 ? Matf.ToDegrees((float)Math.Atan2(sin, cos)) : angleDegrees;
        }
    }
}
