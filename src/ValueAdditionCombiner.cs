/*
 * Sums the current values of all its sources and scales the total by the weight; an empty list
 * yields 0.
 */
using System.Collections.Generic;

namespace TE
{
    /// <summary>
    /// Value source that adds all its source-values together.
    /// </summary>
    public class ValueAdditionCombiner : AbstractWeightedValueSource
    {
        public ValueAdditionCombiner(AbstractValueSource weightSource) : base(weightSource) { }
        public ValueAdditionCombiner() : base(1) { }

        List<AbstractValueSource> values = new List<AbstractValueSource>();
        public void AddSource(AbstractValueSource source)
        {
            values.Add(source);
        }

        public void RemoveSource(AbstractValueSource source)
        {
            // List.Remove takes out only the first match, so a source added twice is still counted
            // once.
            values.Remove(source);
        }

        public void ClearSources()
        {
            values.Clear();
        }

        public override float Value
        {
            get 
            {
                float result = 0;
                int count = values.Count;
                for (int i = 0; i < count; i++)
                {
                    result += values[i].Value;
                }
                // Example: sources 0.2 and 0.5 with weight 2 give 1.4.
                return Weight.Value * result;
            }
        }
    }
}
