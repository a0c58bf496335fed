/*
 * Initializer callback that receives a ParticleSameZBucket.
 */
namespace TE
{
    public delegate void ParticleSameZBucketInitDelegate(ParticleSameZBucket bucket);
}
