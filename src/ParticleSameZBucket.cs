/*
 * Holds a fixed-size pool of particles that share one Z value and runs one update pass over it
 * with the callbacks from ParticleSystemSettings.
 */
using AdvanceMath;
using TE.Graphics;

namespace TE
{
    public class ParticleSameZBucket
    {
        internal readonly ParticleData[] Particles;
        public float Z;
        public bool InUse;

        public ParticleSameZBucket(int size)
        {
            Particles = new ParticleData[size];
        }

        public void Update(float deltatimeSeconds, ref ParticleSystemSettings settings)
        {
            var initFunc = settings.particleInitFunc;

            // The start callback gets the whole pool before any per-particle update.
            if (settings.particleUpdateStartFunc != null)
                settings.particleUpdateStartFunc(Particles,deltatimeSeconds);

            var pSize = Particles.Length - 1;

            // Walks from the last slot down. A particle that the update callback marks Respawn is
            // reinitialized and made Alive in the same pass.
            for (int i = pSize; i > -1; i--)
            {
                if (Particles[i].state == ParticleState.Alive)
                    settings.particleUpdateFunc(ref Particles[i], deltatimeSeconds);

                if (Particles[i].state == ParticleState.Respawn)
                {
                    initFunc(ref Particles[i]);
                    Particles[i].state = ParticleState.Alive;
                }

            }
        }
    }

}
