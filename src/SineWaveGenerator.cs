using System;
using AdvanceMath;

namespace TE{
    /// <summary>
    /// Generates a sine wave value.
    /// </summary>
    public class SineWaveGenerator : AbstractWeightedValueSource{
        /// <summary>
        /// The progression of the generator.
        /// </summary>
        float seed;

        /// <summary>
        /// The speed of progression of the generator.
        /// </summary>
        public float Speed = 1.0f;

        /// <summary>
        /// Initializes a new instance of SineWaveGenerator.
        /// </summary>
        public SineWaveGenerator() : base(1.0f) {}

        /// <summary>
        /// Initializes a new instance of SineWaveGenerator with the specified speed.
        /// </summary>
        /// <param name="speed">The speed of progression</param>
        public SineWaveGenerator(float speed) : base(1.0f){
            Speed = speed;
        }

        /// <summary>
        /// Initializes a new instance of SineWaveGenerator with the specified speed and weight.
        /// </summary>
        /// <param name="speed">The speed of progression</param>
        public SineWaveGenerator(float speed, WeightedValueSource weight) : base(weight){
            Speed = speed;
        }
        
        /// <summary>
        /// Ticks the wave generator forward, by the specified amount.
        /// </summary>
        /// <param name="delta">The amount of time to be added to progression</param>
        public void AddToSeed(float delta){
            seed += delta * Speed;            
            if(seed > 2*(float)Math.PI)
                seed -= 2*(float)Math.PI;
        }

        /// <summary>
        /// Gets or sets the inner phase of the wave generator.
        /// </summary>
        public float Seed{
            get{return seed;}
            set{seed = value;}
        }

        /// <summary>
        /// Gets the current value of the generator.
        /// </summary>
        public override float Value{
            get{
                return (float)Math.Sin(seed) * Weight.Value;
            }
        }
        
    }

    
}
