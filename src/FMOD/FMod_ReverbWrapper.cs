using FMOD;

namespace TE.Fmod
{
    /// <summary>
    /// One reverb area of FMod_SoundCore: the FMOD reverb with the place it was created for and a
    /// weight that eases towards TargetWeight (1 when created, 0 once cleared). The core places the
    /// reverb by the weight each frame and releases it when a cleared area has faded out.
    /// </summary>
    public class FMod_ReverbWrapper
    {
        const float weightSpeed = 2f;

        public Reverb reverb;
        public float MinDistance;
        public float MaxDistance;
        public VECTOR Position;

        public float Weight { get; private set; }
        public float TargetWeight { get; set; }

        public FMod_ReverbWrapper(Reverb reverb, float minDistance, float maxDistance, VECTOR position)
        {
            this.reverb = reverb;
            this.MinDistance = minDistance;
            this.MaxDistance = maxDistance;
            this.Position = position;
            this.TargetWeight = 1f;
        }

        public void Update(float deltaTime)
        {
            this.Weight = Matf.InterpolateTowardsValue(this.Weight, this.TargetWeight, deltaTime, weightSpeed);
        }
    }
}
