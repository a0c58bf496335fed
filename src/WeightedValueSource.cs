/*
 * A value source that reports its stored value scaled by the current Weight.Value; for example, 4
 * with weight 0.5 reads as 2. SetValue stores the unscaled value.
 */
namespace TE
{
    public class WeightedValueSource : AbstractWeightedValueSource
    {
        public WeightedValueSource(float value)
            : base(1f)
        {
            this.Value = value;
        }

        public WeightedValueSource(float value, AbstractValueSource weightProvider)
            : base(weightProvider)
        {
            this.Value = value;
        }

        public WeightedValueSource(float value, ValueSource weight)
            : base(weight)
        {
            this.Value = value;
        }

        public override float Value
        {
            get { return base.Value * this.Weight.Value; }
            protected set { base.Value = value; }
        }

        public void SetValue(float value)
        {
            this.Value = value;
        }
    }
}
