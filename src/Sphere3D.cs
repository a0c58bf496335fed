using System;
using System.Linq;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// 3D sphere bounding shape.
    /// </summary>
    public class Sphere3D : IBoundingShape
    {
        /// <summary>
        /// Position of the sphere
        /// </summary>
        public Vector3D Position;

        /// <summary>
        /// Radius of the sphere
        /// </summary>
        public float Radius;

        /// <summary>
        /// Position that equals to Position.X
        /// </summary>
        public float XPos { get { return Position.X; } set { Position.X = value; } }

        /// <summary>
        /// Position that equals to Position.Y
        /// </summary>
        public float YPos { get { return Position.Y; } set { Position.Y = value; } }

        /// <summary>
        /// Position that equals to Position.Z
        /// </summary>
        public float ZPos { get { return Position.Z; } set { Position.Z = value; } }

        private float origRadius; // Tähän arvioidaan Radius jolla sphere luotiin, jotta xScalea tai yScalea muuttaessa sphere voidaan skaalata samaksi kun radius

        /// <summary>
        /// Scale that corresponds to the X size of the sphere
        /// </summary>
        public float XScale { get { return xScale; }  set { xScale = value; Radius = origRadius * Math.Max(Math.Abs(xScale), Math.Abs(yScale)); } }


        private float xScale = 1, yScale = 1;

        /// <summary>
        /// Scale that corresponds to the Y size of the sphere
        /// </summary>
        public float YScale { get { return yScale; } set { yScale = value; Radius = origRadius * Math.Max(Math.Abs(xScale), Math.Abs(yScale)); } }

        /// <summary>
        /// Angle that corresponds to the Z angle of the sphere
        /// </summary>
        public float Angle { get; set; }

        /// <summary>
        /// Constructs a new Sphere3D.
        /// </summary>
        /// <param name="position">the position of this Sphere</param>
        /// <param name="radius">the radius of this Sphere</param>
        public Sphere3D(Vector3D position, float radius)
        {
            Position = position;
            this.origRadius = radius;
            Radius = radius;
        }

        public BoundingShapeType ShapeType { get { return BoundingShapeType.Sphere3D; } }

        public bool CollidesWith(AABCube3D cube)
        {
            return Collision.CollidesWith(cube, this);
        }

        public bool CollidesWith(OBRect2D box)
        {
            return Collision.CollidesWith(box, this);
        }


        public bool CollidesWith(Sphere3D sphere)
        {
            return Collision.CollidesWith(this, sphere);
        }

        public bool CollidesWith(Vector3D point)
        {
            return Collision.CollidesWith(this, point);
        }

        public bool CollidesWith(IBoundingShape shape)
        {
            return Collision.CollidesWith(this, shape);
        }

        public Intersection IsInsideFrustum(FrustumCullerRadar culler)
        {
            return culler.IsSphereInFrustum(this);
        }


        /// <summary>
        /// Renders this Sphere as a circle.
        /// </summary>
        /// <param name="color">the color of the sphere</param>
        public void DebugRender(ColorF color)
        {
            GraphicsManager.Core.DrawCircle(Position, Radius, color);
        }

        public void DebugRenderHighlighted(ColorF color)
        {
            var col = color;
            GraphicsManager.Core.DrawCircle(Position, Radius, col);

            Vector2D v = new Vector2D(Radius, 0);
            v.Rotate(0.7853982f); // 45 degrees
            GraphicsManager.Core.DrawLine3D(v.ToVector3D(0) + Position, -(v.ToVector3D(0)) + Position, 1, col);

            v.Rotate(1.5707964f); // 90 degrees
            GraphicsManager.Core.DrawLine3D(v.ToVector3D(0) + Position, -(v.ToVector3D(0)) + Position, 1, col);
        }
    }
}
