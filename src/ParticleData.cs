/*
 * Per-particle simulation state: velocity, transformation, energy, alpha, life state and two
 * custom data slots.
 */
#region Using Directives

using AdvanceMath;

#endregion

namespace TE
{
    public struct ParticleData
    {
        #region Instance Fields
        public Vector3D velocity;
        public OBRect2DStruct transformation;
        /// <summary>
        /// Depending on usage, maybe represents seconds left for particle life.
        /// </summary>
        public float energy;
        public float alpha;
        public ParticleState state;
        public float customData;
        public Vector3D customData2;
        #endregion

        #region Constructors
        /// <summary>
        /// The bool argument is never read; the constructor yields a fully set particle with zero
        /// velocity, alpha 1 and state Alive.
        /// </summary>
        public ParticleData(bool nothing)
        {
            this.velocity = Vector3D.Zero;
            this.transformation = new OBRect2DStruct(0, 0, 1, 1, 0.5f, 0.5f, 0, 0);
            this.energy = 0;
            this.alpha = 1;
            this.state = ParticleState.Alive;
            this.customData = 0;
            this.customData2 = Vector3D.Zero;
        }
        #endregion
    }
}
