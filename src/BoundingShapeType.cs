/*
 * Kinds reported by IBoundingShape.ShapeType; three of them match the concrete CollidesWith
 * overloads.
 */
namespace TE
{
    public enum BoundingShapeType
    {
        AABCube3D,
        OBRect2D,
        Sphere3D,
        UndefinedDebugShape
    }
}
