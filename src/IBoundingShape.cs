/*
 * Placement comes from position, two scales and an angle. Typed CollidesWith overloads test
 * against a cube, a rectangle, a sphere or a point, while the IBoundingShape overload takes a
 * shape known only at run time, whose ShapeType names its kind.
 */
using AdvanceMath;
using TE.Graphics;

namespace TE
{
    /// <summary>
    /// A shape used for collision tests and frustum culling
    /// </summary>
    public interface IBoundingShape
    {
        float XPos { get; set; }
        float YPos { get; set; }
        float ZPos { get; set; }
        float XScale { get; set; }
        float YScale { get; set; }
        float Angle { get; set; }

        BoundingShapeType ShapeType { get; }

        bool CollidesWith(AABCube3D cube);
        bool CollidesWith(OBRect2D box);
        bool CollidesWith(Sphere3D sphere);
        bool CollidesWith(Vector3D point);
        bool CollidesWith(IBoundingShape shape);

        Intersection IsInsideFrustum(FrustumCullerRadar culler);

        void DebugRender(ColorF color);
        void DebugRenderHighlighted(ColorF color);
    }
}
