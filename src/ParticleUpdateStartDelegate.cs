/*
 * Receives the whole ParticleData array and the elapsed seconds, unlike the per-particle ref
 * update.
 */
namespace TE
{
    public delegate void ParticleUpdateStartDelegate(ParticleData[] particles, float deltatimeSeconds);
}
