using System.Collections.Generic;
using System.Linq;

namespace TE
{
    /// <summary>
    /// Takes the average of mulitple value sources.
    /// </summary>
    public class ValueAverageCombiner : AbstractWeightedValueSource
    {
        private List<AbstractValueSource> values = new List<AbstractValueSource>();

        public ValueAverageCombiner(AbstractValueSource weightSource)
            : base(weightSource)
        {
        }

        public ValueAverageCombiner()
            : base(1.0f)
        {
        }

        /// <summary>
        /// Adds a source to the averaging
        /// </summary>
        /// <param name="source"></param>
        public void AddSource(AbstractValueSource source)
        {
            values.Add(source);
        }

        /// <summary>
        /// Removes a source from the averaging
        /// </summary>
        /// <param name="source"></param>
        public void RemoveSource(AbstractValueSource source)
        {
            values.Remove(source);
        }

        /// <summary>
        /// Removes all sources from the averaging
        /// </summary>
        public void ClearSources()
        {
            values.Clear();
        }

        /// <summary>
        /// Gets the average value.
        /// </summary>
        public override float Value
        {
            get { 
                float v =0;
                int count = values.Count;
                if(count > 0){
                    for (int i = 0; i < count; i++)
                    {
                        v += values[i].Value;
                    }
                    v = (v / count) * Weight.Value;
                }
                return v;
            }
        }
    }
}
