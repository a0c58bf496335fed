/*
 * Smooths a stream of floats by keeping the last few samples with per-sample weights and reporting
 * their weighted mean. Each sample's weight is the elapsed time divided by timeStep, so samples
 * covering longer frames count more.
 */
namespace TE
{
    public class WeightedLowPassFilter
    {
        float[] previousValues;
        float[] previousMultipliers;
        int valueCount;
        float timeStep;
        float timeAccumulator;

        public WeightedLowPassFilter(int previousValueCount, float timeStep)
            : this(previousValueCount, timeStep, 0)
        {
        }

        /// <summary>
        /// Every slot starts with initialValue and weight 1, so early readings are blended with
        /// initialValue. previousValueCount must be at least 1.
        /// </summary>
        public WeightedLowPassFilter(int previousValueCount, float timeStep, float initialValue)
        {
            this.valueCount = previousValueCount;
            this.timeStep = timeStep;
            this.previousValues = new float[previousValueCount];
            this.previousMultipliers = new float[previousValueCount];
            for (int i = 0; i < previousValueCount; ++i)
            {
                this.previousMultipliers[i] = 1;
                this.previousValues[i] = initialValue;
            }
        }

        public float Value { get; private set; }

        /// <summary>
        /// Calculates a weighted value based on how many previous ones and the multiplier
        /// to it they have.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="deltaTime"></param>
        public void AddValue(float value, float deltaTime)
        {
            float sum = 0;
            float multiplierSum = 0;
            float passed = deltaTime + this.timeAccumulator;
            this.timeAccumulator = passed - passed;
            // Example with 3 slots, timeStep 0.1 and initial value 0: AddValue(5, 0.2) gives
            // weight 2. The window becomes values 0, 0, 10 with weights 1, 1, 2, and Value = 10 /
            // 4 = 2.5.
            AddValue(value, passed / this.timeStep, ref sum, ref multiplierSum);

            Value = sum / multiplierSum;
            // If every weight is zero the division is 0/0, which gives NaN, and Value is reported
            // as 0.
            if (float.IsNaN(Value)) Value = 0f;
        }

        // Move the values down the list, adding them up
        private void AddValue(float value, float multiplier, ref float sum, ref float multiplierSum)
        {
            // Drops slot 0, shifts the rest down one place and sums the survivors. The new sample
            // goes into the last slot already multiplied by its weight, so sum divided by
            // multiplierSum is the weighted mean.
            int count = this.valueCount - 1;
            for (int i = 0; i < count; ++i)
            {
                float val = this.previousValues[i + 1];
                this.previousValues[i] = val;
                sum += val;
                val = this.previousMultipliers[i + 1];
                this.previousMultipliers[i] = val;
                multiplierSum += val;
            }

            this.previousValues[count] = value * multiplier;
            sum += value * multiplier;

            this.previousMultipliers[count] = multiplier;
            multiplierSum += multiplier;
        }
    }
}
