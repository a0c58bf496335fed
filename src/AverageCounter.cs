/*
 * Keeps a moving average over the last `length` values in a fixed window. AddValue shifts every
 * slot one place toward the end, which drops the oldest value, and stores the new value at index
 * 0. It then sums all slots and multiplies by the precomputed reciprocal. The second constructor
 * and ResetToValue fill every slot with one value, so the average starts there rather than at
 * zero.
 */
using System;
using AdvanceMath;

namespace TE
{
    public class AverageCounter
    {       
        private Int32 length;
        private Int32 lengthMinusOne;
        private Single onePerLength;
        
        private Single[] values;
        private Single average;

                /// <summary>
        /// Constructor of the AverageCounter class, performs the 
        /// initializing tasks.
        /// </summary>
        /// <param name="length">
        /// The length of the avergae count window.
        /// </param>
        public AverageCounter(Int32 length)
        {
            this.length = length;

            this.lengthMinusOne = length - 1;
            // The reciprocal is computed once, so AddValue multiplies instead of divides. A length
            // of 0 gives positive infinity here.
            this.onePerLength = 1.0f / length;

            // With this constructor all slots start at 0, so early averages are pulled toward
            // zero. For example, with length 4, a first AddValue(8) gives an Average of 2.
            this.values = new float[length];
        }

        public AverageCounter(Int32 length, Single initialValue)
        {
            this.length = length;

            this.lengthMinusOne = length - 1;
            this.onePerLength = 1.0f / length;

            this.values = new float[length];

            for (int i = 0; i < length; i++)
                this.values[i] = initialValue;

            average = initialValue;
        }


        public void AddValue(Single value)
        {
            // The loop walks backward so that each slot is copied before it is overwritten. The
            // value at index lengthMinusOne is the one discarded.
            for (int i = lengthMinusOne; i > 0; i--)
            {
                this.values[i] = this.values[i - 1];
            }

            this.values[0] = value;

            this.average = 0;

            for (int i = 0; i < length; i++)
            {
                this.average += values[i];
            }

            this.average *= onePerLength;
        }

        public Single Average
        {
            get{ return this.average; }
        }

        internal void ResetToValue(float value)
        {
            for (int i = lengthMinusOne; i > -1; i--)
            {
                this.values[i] = value;
            }

            average = value;
        }
    }
}
