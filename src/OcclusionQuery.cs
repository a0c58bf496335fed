using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Asks the renderer how much of a sphere is visible: the renderer draws the sphere once
    /// without and once with depth testing, and some frames later fills in the pixel counts and
    /// their ratio. A class, because the renderer changes the same instance from its lists.
    /// </summary>
    public class OcclusionQuery
    {
        public Vector3D Position;
        public float SphereRadius;
        public OcclusionQueryState State;
        public int VisiblePixelCount;
        public int MaxVisiblePixelCount;
        public float PixelVisiblityRatio;

        internal int framesAlive;
        internal int Renderer_MaxCoverageQueryId = -1;
        internal int Renderer_CoveredQueryId = -1;

        public OcclusionQuery(Vector3D position, float sphereRadius)
        {
            Position = position;
            SphereRadius = sphereRadius;
        }
    }
}
