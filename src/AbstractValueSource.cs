namespace TE{
    /// <summary>
    /// All sources of changing values whether they be time based wave functions, or a simple a -> b animation.
    /// </summary>
    public abstract class AbstractValueSource{
        protected AbstractValueSource(){}

        /// <summary>
        /// The current value this source is representing.
        /// </summary>
        public virtual float Value{get;protected set;}
    }

    /// <summary>
    /// A value source that can have its value modified by another value source.
    /// </summary>
    public abstract class AbstractWeightedValueSource : AbstractValueSource{
        /// <summary>
        /// The value source that modifies the value of this wave generator.
        /// </summary>
        public AbstractValueSource Weight;

        public AbstractWeightedValueSource(AbstractValueSource weight){
            Weight = weight;
        }

        public AbstractWeightedValueSource(float weight){
            Weight = new ValueSource(weight);
        }

    }

    
}
