// Stand-in for the AdvanceMath library (no package registry serves it): the Geometry2D.LineSegment
// helpers, written from the engine's callers. Only the members that src/ uses are here.
using System;

namespace AdvanceMath.Geometry2D
{
    public static class LineSegment
    {
        /// <summary>
        /// Distance from point to the segment from vertex1 to vertex2.
        /// </summary>
        public static void GetDistance(ref Vector2D vertex1, ref Vector2D vertex2, ref Vector2D point, out float result)
        {
            Vector2D edge = vertex2 - vertex1;
            Vector2D toPoint = point - vertex1;
            float lengthSq = edge.MagnitudeSq;
            float t = lengthSq > 0 ? (toPoint * edge) / lengthSq : 0;
            if (t < 0)
            {
                t = 0;
            }
            else if (t > 1)
            {
                t = 1;
            }
            result = (toPoint - edge * t).Magnitude;
        }

        /// <summary>
        /// Tells whether segment a (a1 to a2) crosses segment b (b1 to b2); when they do, result is set
        /// to the crossing point.
        /// </summary>
        public static bool Intersects(ref Vector2D a1, ref Vector2D a2, ref Vector2D b1, ref Vector2D b2, ref Vector2D result)
        {
            Vector2D da = a2 - a1;
            Vector2D db = b2 - b1;
            float denominator = da.X * db.Y - da.Y * db.X;
            if (denominator == 0)
            {
                return false;
            }
            Vector2D d = b1 - a1;
            float ta = (d.X * db.Y - d.Y * db.X) / denominator;
            float tb = (d.X * da.Y - d.Y * da.X) / denominator;
            if (ta < 0 || ta > 1 || tb < 0 || tb > 1)
            {
                return false;
            }
            result = a1 + da * ta;
            return true;
        }
    }
}
