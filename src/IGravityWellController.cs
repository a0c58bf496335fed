using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Extends IPhysicsController with a gravity well that has a settable radius range, strength
    /// and gravity type. It holds bodies and points added to it, and each list has its own Clear
    /// method.
    /// </summary>
    public interface IGravityWellController : IPhysicsController
    {
        float MinRadius { get; set; }

        float MaxRadius { get; set; }

        float Strength { get; set; }

        PhysicsGravityType GravityType { get; set; }

        void AddBody(IPhysicsBody body);

        void AddPoint(Vector2D point);

        void ClearBodies();

        void ClearPoints();
    }
}
