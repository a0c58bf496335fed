/*
 * Simulates particles in Z buckets and turns each live particle into a four-vertex quad for
 * drawing. Init builds the buckets from the settings, Update advances them and writes quads into
 * one vertex array, SwapBuffers exchanges that array with a second one, and UpdateOnGPU sends the
 * second array and its count to the render batch. The two arrays therefore alternate roles, each
 * paired with its own particle count. A pre-render task registered in the constructor bakes the
 * array that Update writes into.
 */
#region Using Directives

using System.Collections.Generic;

using AdvanceMath;

#endregion

namespace TE
{
    public class ParticleSystem
    {
        #region Constants
        /// <summary>
        /// Capacity in quads; at four vertices per particle each vertex array holds 8192 vertices.
        /// </summary>
        const int MAX_PARTICLES_PER_SYSTEM = 2048;
        #endregion
        #region Instance Fields
        bool isDisposed;
        bool usingDisposedWarningGiven;
        VertexPositionTexcoordNormalScale[] particleVBODataUpdated;
        VertexPositionTexcoordNormalScale[] particleVBODataRendered;
        int particleCountUpdated;
        int particleCountRendered;
        internal IModelRenderBatch particleVBO;
        /// <summary>
        /// Next free vertex slot while Update writes; it always grows by four, so dividing it by
        /// four gives the particle count.
        /// </summary>
        int vboDataIndex;
        /// <summary>
        /// Scratch storage that GetCorners fills for the particle currently being written.
        /// </summary>
        Vector2D corner0;
        Vector2D corner1;
        Vector2D corner2;
        Vector2D corner3;
        public ParticleSystemSettings Settings;
        public Vector3D OriginPosition;
        public bool Active;
        internal bool CanBeReleased;
        List<ParticleSameZBucket> buckets = new List<ParticleSameZBucket>();
        #endregion
        #region Constructors
        internal ParticleSystem()
        {
            particleVBODataUpdated = new VertexPositionTexcoordNormalScale[MAX_PARTICLES_PER_SYSTEM * 4];
            particleVBODataRendered = new VertexPositionTexcoordNormalScale[MAX_PARTICLES_PER_SYSTEM * 4];

            particleVBO = GraphicsManager.Core.CreateModelRenderBatch(true);
            GraphicsManager.Renderer.AddPreRenderTask(new PreRenderTask(Upload, UploadCompleted));
        }
        #endregion

        #region Instance Methods

        #region Public Methods

        public void RespawnParticles()
        {
            foreach (ParticleSameZBucket curBucket in buckets)
            {
                // Reruns the settings' bucket init function on every existing bucket without
                // recreating any of them.
                Settings.bucketInitFunc(curBucket);
            }
        }
        #endregion

        #region Internal Methods

        internal bool IsInUse { get { return !CanBeReleased; } }

        internal int ParticleCountUpdateThread { get { return particleCountUpdated; } }
        internal int ParticleCountRendererThread { get { return particleCountRendered; } }

        /// <summary>
        /// Sorting is skipped only for SrcAlpha/One blending, which is additive and so gives the
        /// same image in any draw order.
        /// </summary>
        bool NeedsSorting { get { return this.Settings.blendDest != BlendDest.One || this.Settings.blendSrc != BlendSrc.SrcAlpha; } }

        internal void Init(ParticleSystemSettings settings)
        {
            Active = true;
            Settings = settings;
            buckets.Clear();
            buckets = new List<ParticleSameZBucket>(settings.zBucketCount);
            for (int i = 0; i < settings.zBucketCount; i++)
            {
                // Each bucket gets an equal share of capacity by integer division: 4 buckets get
                // 512 slots each, while 3 get 682 each, 2046 in all.
                ParticleSameZBucket newBucket = new ParticleSameZBucket(MAX_PARTICLES_PER_SYSTEM / settings.zBucketCount);
                newBucket.InUse = true;
                settings.bucketInitFunc(newBucket);
                buckets.Add(newBucket);
            }

            // Updating with zero elapsed time fills the vertex array with the freshly initialised
            // particles before any frame passes.
            Update(0);

            // Both arrays get quad UVs because they swap roles; Update writes only positions and
            // alpha, so these UVs survive every later update.
            this.InitVBOData(particleVBODataUpdated);
            this.InitVBOData(particleVBODataRendered);
        }
        internal void Update(float deltatimeSeconds)
        {
            for (int i = Settings.zBucketCount - 1; i > -1; i--)
            {
                ParticleSameZBucket bucket = this.buckets[i];
                bucket.Update(deltatimeSeconds, ref this.Settings);
            }

            if (this.NeedsSorting)
            {
                this.SortBuckets();
            }

            this.vboDataIndex = 0;
            int length = this.particleVBODataUpdated.Length;
            for (int i = 0; i < Settings.zBucketCount; i++)
            {
                ParticleSameZBucket bucket = this.buckets[i];
                float z = bucket.Z;
                ParticleData[] particles = bucket.Particles;

                for (int j = 0, len = particles.Length; j < len; j++)
                {
                    // A full array ends only the current bucket's loop; later buckets hit this
                    // check at once, so particles beyond capacity are dropped rather than wrapped.
                    if (this.vboDataIndex + 4 > length) break; //not enough space to add this new particle into VBO
                    ref ParticleData particle = ref particles[j];
                    this.UpdateParticleOnVBO(ref particle, z);
                }
            }
            // Example: 300 live particles write 1200 vertices, giving a count of 300; dead
            // particles write nothing and are not counted.
            this.particleCountUpdated = this.vboDataIndex / 4;
        }
        internal void UpdateOnGPU()
        {
            if (!isDisposed)
            {
                particleVBO.Bind();
                // Only the counted particles' vertices, four per particle, are sent.
                particleVBO.UpdateVertices(particleVBODataRendered, particleCountRendered * 4);
            }
            else
            {
                if (!usingDisposedWarningGiven)
                {
                    Log.Write("Tring to update a disposed particle system.", DebugLevel.Warning);
                    usingDisposedWarningGiven = true;
                }
            }
        }

        internal void Dispose()
        {
            if (!isDisposed)
            {
                particleVBO.Dispose();
                isDisposed = true;
            }
        }
        internal void SwapBuffers()
        {
            //swap particle data

            VertexPositionTexcoordNormalScale[] swapTemp = this.particleVBODataUpdated;
            this.particleVBODataUpdated = this.particleVBODataRendered;
            this.particleVBODataRendered = swapTemp;

            // The count moves with the data, so it describes the array now held in
            // particleVBODataRendered.
            this.particleCountRendered = this.particleCountUpdated;
        }
        #endregion
        #region Private Methods
        void UpdateParticleOnVBO(ref ParticleData particle, float z)
        {
            if (particle.state != ParticleState.Dead)
            {
                float alpha = particle.alpha;

                // With useBucketZ off, each particle's own Z replaces the bucket's shared Z.
                if (!this.Settings.useBucketZ)
                    z = particle.transformation.ZPosition;

                (particle.transformation).GetCorners(out this.corner0, out this.corner1, out this.corner3, out this.corner2);

                // GetCorners' third and fourth outputs go to corner3 and corner2, so those two
                // corners are written in reverse of their output order; each vertex also carries
                // the particle alpha in NormalXYAndScaleY.X.
                this.particleVBODataUpdated[this.vboDataIndex].Position = this.corner0.ToVector3D(z);
                this.particleVBODataUpdated[this.vboDataIndex++].NormalXYAndScaleY.X = alpha;

                this.particleVBODataUpdated[this.vboDataIndex].Position = this.corner1.ToVector3D(z);
                this.particleVBODataUpdated[this.vboDataIndex++].NormalXYAndScaleY.X = alpha;

                this.particleVBODataUpdated[this.vboDataIndex].Position = this.corner2.ToVector3D(z);
                this.particleVBODataUpdated[this.vboDataIndex++].NormalXYAndScaleY.X = alpha;

                this.particleVBODataUpdated[this.vboDataIndex].Position = this.corner3.ToVector3D(z);
                this.particleVBODataUpdated[this.vboDataIndex++].NormalXYAndScaleY.X = alpha;
            }
        }
        void SortBuckets()
        {
            this.buckets.Sort(
                delegate(ParticleSameZBucket x, ParticleSameZBucket y)
                {
                    return x.Z.CompareTo(y.Z);
                });
        }
        void InitVBOData(VertexPositionTexcoordNormalScale[] data)
        {
            // Each quad's four vertices get UVs (0,0), (1,0), (1,1), (0,1) in that order.
            for (int i = 0, length = data.Length; i < length; i += 4)
            {
                data[i].UVAndScaleX.X = 0;
                data[i].UVAndScaleX.Y = 0;
                data[i + 1].UVAndScaleX.X = 1;
                data[i + 1].UVAndScaleX.Y = 0;
                data[i + 2].UVAndScaleX.X = 1;
                data[i + 2].UVAndScaleX.Y = 1;
                data[i + 3].UVAndScaleX.X = 0;
                data[i + 3].UVAndScaleX.Y = 1;
            }
        }

        void Upload()
        {
            this.particleVBO.Bake(true, this.particleVBODataUpdated);
        }
        void UploadCompleted()
        {

        }
        #endregion
        #endregion
    }
}
