/*
 * Per-particle update that takes the particle by ref and the elapsed time in seconds.
 */
namespace TE
{
    public delegate void ParticleUpdateDelegate(ref ParticleData particle, float deltatimeSeconds);
}
