/*
 * Three shape kinds; Sphere is 0, so it is the default.
 */
namespace TE
{
    public enum PhysicsShapeType
    {
        Sphere,
        Rectangle,
        Polygon
    }
}
