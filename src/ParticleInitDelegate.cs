/*
 * Initializer that receives a ParticleData by ref, so it edits the caller's value in place.
 */
namespace TE
{
    public delegate void ParticleInitDelegate(ref ParticleData particle);
}
