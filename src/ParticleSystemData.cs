namespace TE
{
    using AdvanceMath;

    public class ParticleSystemData
    {
        //For now, using a vector with only x and y values
        public Vector3D OriginPosition;
        public ParticleSystemSettings settings;
    }
}
