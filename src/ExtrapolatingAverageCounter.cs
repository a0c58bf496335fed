namespace TE
{
    /// <summary>
    /// Counter that does linear extrapolation.
    /// Used to estimate framerate in a split-second (more accurate) fashion.
    /// </summary>
    /// <example>
    /// Example usage:
    /// 
    /// ExtrapolatingAverageCounter counter = new ExtrapolatingAverageCounter(10); // set a higher length for more accuracy, but longer calculation delay
    /// loop:
    /// counter.AddValue(framerate);
    /// drawString(counter.Average.ToString(), 0, 0); // console or whatever
    /// </example>
    public class ExtrapolatingAverageCounter
    {
        int length, lengthMinusOne;
        float onePerLength;
        float[] values;
        float average;

        /// <summary>
        /// Create a new extrapolating average counter.
        /// </summary>
        /// <param name="length">Number of values that the dynamic array to keep track of should have.
        /// A longer length causes more accurate extrapolation, but also makes the calculation time longer.
        /// </param>
        public ExtrapolatingAverageCounter(int length)
        {
            this.length = length;
            this.lengthMinusOne = length - 1;
            this.onePerLength = 1f / length;
            this.values = new float[length];
        }

        /// <summary>
        /// Add a new value to be taken in the average. Does not return the average, use the Average property for that.
        /// </summary>
        /// <param name="value">The value to push and be taken in the average.</param>
        public void AddValue(float value)
        {
            // shift all values up one
            for (int i = lengthMinusOne; i > 0; i -= 1)
            {
                values[i] = values[i - 1];
            }
            // set the first value to value
            values[0] = value;

            this.average = 0;
            float average2 = 0;

            // calculate average difference between values
            for (int i = 0; i < length; i += 1)
            {
                average += values[i];
                if (i < length - 1)
                {
                    average2 += (values[0] * 2) - values[i];
                }
            }

            average *= onePerLength;
            average2 /= length - 1;

            float factor = 0.5f;

            // return the average extrapolated one frame into the future
            average = (1 - factor) * average + factor * average2;
        }

        /// <summary>
        /// The average of all the stored values. Extrapolated one frame into the future.
        /// </summary>
        public float Average { get { return average; } }


    }
}
