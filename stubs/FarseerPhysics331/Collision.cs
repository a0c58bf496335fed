/*
 * Stand-in for the modified Farseer Physics 3.3.1 (namespace FarseerPhysics331), which no package
 * registry serves. This file: AABB, the contact manifold and the circle and polygon shapes, holding
 * only what the engine calls. Each shape wraps the served Aether.Physics2D shape that does the work.
 */
using FarseerPhysics331.Common;
using AShape = nkast.Aether.Physics2D.Collision.Shapes.Shape;
using ACircleShape = nkast.Aether.Physics2D.Collision.Shapes.CircleShape;
using APolygonShape = nkast.Aether.Physics2D.Collision.Shapes.PolygonShape;

namespace FarseerPhysics331.Collision
{
    public struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        public AABB(Vector2 min, Vector2 max)
        {
            LowerBound = min;
            UpperBound = max;
        }
    }

    public struct ManifoldPoint
    {
        public float NormalImpulse;
    }

    public struct Manifold
    {
        public int PointCount;
        public FixedArray2<ManifoldPoint> Points;
    }
}

namespace FarseerPhysics331.Collision.Shapes
{
    /// <summary>
    /// Polygon is 1 here, while Farseer's ShapeType also has Edge at 1 and puts Polygon at 2.
    /// </summary>
    public enum ShapeType
    {
        Circle,
        Polygon
    }

    public abstract class Shape
    {
        internal readonly AShape aether;

        internal Shape(AShape aether)
        {
            this.aether = aether;
        }

        public float Density
        {
            get { return aether.Density; }
            set { aether.Density = value; }
        }

        public abstract ShapeType ShapeType { get; }

        internal static Shape Wrap(AShape shape)
        {
            if (shape is ACircleShape)
                return new CircleShape((ACircleShape)shape);
            return new PolygonShape((APolygonShape)shape);
        }
    }

    public class CircleShape : Shape
    {
        public CircleShape(float radius, float density)
            : base(new ACircleShape(radius, density))
        {
        }

        internal CircleShape(ACircleShape shape)
            : base(shape)
        {
        }

        public float Radius
        {
            get { return aether.Radius; }
        }

        public override ShapeType ShapeType
        {
            get { return ShapeType.Circle; }
        }
    }

    public class PolygonShape : Shape
    {
        public PolygonShape(Vertices vertices, float density)
            : base(new APolygonShape(vertices.ToAether(), density))
        {
        }

        internal PolygonShape(APolygonShape shape)
            : base(shape)
        {
        }

        public Vertices Vertices
        {
            // Each read copies the vertices into a new list, so editing that list leaves the shape
            // unchanged; Farseer's PolygonShape hands out its own Vertices and also has a setter.
            get { return Vertices.FromAether(((APolygonShape)aether).Vertices); }
        }

        public override ShapeType ShapeType
        {
            get { return ShapeType.Polygon; }
        }
    }
}
