/*
 * Multiplies the current Value of every added source and scales the product by the weight; with no
 * sources the product is 1, so Value equals the weight alone.
 */
using System.Collections.Generic;

namespace TE
{
	public class ValueMultiplyCombiner : AbstractWeightedValueSource
	{
		List<AbstractValueSource> values = new List<AbstractValueSource>();

		public ValueMultiplyCombiner(AbstractValueSource weightSource)
			: base(weightSource)
		{ }

		public ValueMultiplyCombiner()
			: base(1f)
		{ }

		public void AddSource(AbstractValueSource source)
		{
			// Duplicates are allowed, so a source added twice counts twice in the product.
			this.values.Add(source);
		}
		
		public void RemoveSource(AbstractValueSource source)
		{
			// List.Remove drops only the first matching entry.
			this.values.Remove(source);
		}

		public void ClearSources()
		{
			this.values.Clear();
		}
		
		public override float Value
		{
			get
			{
				// For example, sources 0.5 and 4 with weight 0.25 give 0.5 × 4 × 0.25 = 0.5.
				float result = 1f;
				int numberOfValues = values.Count;
				for (int i = 0; i < numberOfValues; i++)
				{
					result *= values[i].Value;
				}

				return result * this.Weight.Value;
			}
		}
	}
}
