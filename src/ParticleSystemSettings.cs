/*
 * Holds the settings for one particle system: textures, bucket and particle counts, origin, init
 * and update callbacks, blending and when in the frame it is drawn.
 */
using System;
using AdvanceMath;

namespace TE
{
	public class ParticleSystemSettings
	{
		public ITexture texture;
		public ITexture textureBlurred;
		public int zBucketCount;
		public int particleCount;
		public Vector3D originPosition;
		public ParticleSameZBucketInitDelegate bucketInitFunc;
		public ParticleInitDelegate particleInitFunc;
		public ParticleUpdateStartDelegate particleUpdateStartFunc;
		public ParticleUpdateDelegate particleUpdateFunc;
		public BlendSrc blendSrc;
		public BlendDest blendDest;
		public ParticleRenderMoment renderMoment = ParticleRenderMoment.AfterBlurPostfx;

		public bool useBucketZ;

		/// <summary>
		/// Each settings object gets its own Randomizer, seeded from the shared Matf.Random.
		/// </summary>
		internal Randomizer random = new Randomizer(Matf.Random.Next());
	}
}
