/*
 * Static 2D polygon helpers for Vector2D arrays: point containment, bounds, signed area, in-place
 * transforms, and conversions to and from Poly2Tri and Farseer vertex types. The combining
 * routines build on those conversions. CombinePolygons triangulates a room polygon with its
 * subtracted extra polygons as holes, then appends convex pieces of the added ones.
 * IntersectPolygons clips one polygon against another and splits each result into convex parts.
 * Both return lists of flat Vector2D arrays.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using Poly2Tri;

namespace TE
{
    public static class PolygonMath
    {
        /// <summary>
        /// Determine whether a point is within a two-dimensional polygon.
        /// </summary>
        /// <see cref="http://geomalgorithms.com/a03-_inclusion.html"/>
        /// <param name="polygon">The polygon.</param>
        /// <param name="point">The point.</param>
        /// <returns>True if the point is within the polygon.</returns>
        public static bool ContainsInclusive(Vector2D[] polygon, ref Vector2D point)
        {
            if (polygon == null)
                throw new ArgumentNullException("vertexes");
            if (polygon.Length < 3)
            {
                Log.Write("Polygon can't contain under 3 vertices.", DebugLevel.Warning);
                return false;
            }

            // Counts edge crossings of a ray from the point toward +X; an odd count means inside
            // (even-odd rule).
            int w = 0;
            Vector2D pntLast = polygon[polygon.Length - 1];
            Vector2D pntCur;
            for (int i = 0; i < polygon.Length; i++)
            {
                pntCur = polygon[i];
                // True only when the edge straddles the horizontal line through the point. Because
                // one end compares with <= and the other does not, a vertex lying exactly on that
                // line is counted once, not twice, and the two Y values always differ, so the
                // division below cannot be by zero.
                if ((pntLast.Y <= point.Y) != (pntCur.Y <= point.Y))
                {
                    // X where the edge meets the point's Y. For edge (0,0)-(2,2) and point
                    // (0.5,1): x = 0 + (1/2)*2 = 1, and 0.5 < 1 counts one crossing.
                    float x = pntLast.X + ((point.Y - pntLast.Y) / (pntCur.Y - pntLast.Y)) * (pntCur.X - pntLast.X);
                    if (point.X < x)
                        w++;
                    else if (x == point.X)
                        return true;
                }

                pntLast = pntCur;
            }

            return (w & 1) != 0;
        }

        public static void GenerateProjectiveTexcoordsFromTriangles(Vector2D[] triangles, Vector2D[] outputTexcoords, float scale)
        {
            // Each vertex is multiplied by scale and written at the same index, so outputTexcoords
            // must be at least as long as triangles.
            for (int i = 0; i < triangles.Length; i++)
            {
                //unless the texture size happens to be equal to the poly size, then we have to scale our texturing
                Vector2D tc = triangles[i] * scale;

                outputTexcoords[i] = tc;
            }
        }

        public static void ExpandBounds(Bounds bounds, Vector2D[] polygon)
        {
            int length = polygon.Length;
            for (int i = 0; i < length; i++)
            {
                Vector2D vertex = polygon[i];
                float x = vertex.X;
                float y = vertex.Y;

                // Top is treated as the minimum Y and Bottom as the maximum Y. The bounds are only
                // ever widened, never shrunk.
                if (y < bounds.Top) bounds.Top = y;
                if (y > bounds.Bottom) bounds.Bottom = y;
                if (x > bounds.Right) bounds.Right = x;
                if (x < bounds.Left) bounds.Left = x;
            }
        }

        public static List<Vector2D[]> CombinePolygons(MapRoomRenderData room)
        {
            return CombinePolygons(room.Poly, room.Extrapolys, room.RoomKey);
        }

        /// <summary>
        /// Returns convex polygons that compose the original 
        /// given a room polygon and multiple clipper polygons.
        /// This is used for rooms with clipping polygons in 
        /// order to properly set animations.
        /// </summary>
        /// <param name="origPoly">first vertices</param>
        /// <param name="clippers">second vertices</param>
        /// <returns></returns>
        public static List<Vector2D[]> CombinePolygons(Vector2D[] origPoly, IEnumerable<MapRoom.ExtraPoly> clippers, string dataNameForDebug)
        {
            // An empty room polygon gives an empty list, and the clippers are not examined.
            if (origPoly.Length == 0)
                return new List<Vector2D[]>();

            PolygonPoint[] pp = new PolygonPoint[origPoly.Length];
            for (int i = 0; i < origPoly.Length; i++)
                pp[i] = origPoly[i].ToPolygonPoint();

            Polygon set = new Polygon(pp);

            foreach (MapRoom.ExtraPoly clipper in clippers)
            {
                // Only subtracted extra polygons become holes in the triangulated set.
                if (clipper.Substracted)
                {
                    pp = new PolygonPoint[clipper.Poly.Length];

                    for (int i = 0; i < clipper.Poly.Length; i++)
                        pp[i] = clipper.Poly[i].ToPolygonPoint();

                    Polygon hole = new Polygon(pp);

                    set.AddHole(hole);
                }
            }

            // Triangulation fills set.Triangles in place.
            P2T.Triangulate(set);

            List<Vector2D[]> ret = new List<Vector2D[]>();

            // The first entry is always the room triangulation as a flat array, three vertices per
            // triangle, not a single polygon outline.
            ret.Add(ToTriangleArray(set.Triangles));

            // A second pass over the same clippers appends convex pieces of each non-subtracted
            // polygon after the triangulation.
            foreach (MapRoom.ExtraPoly clipper in clippers)
            {
                if (!clipper.Substracted)
                {
                    List<FarseerPhysics331.Common.Vertices> decomposed = FarseerPhysics331.Common.Decomposition.CDTDecomposer.ConvexPartition(clipper.Poly.ToVertices32());

                    foreach (FarseerPhysics331.Common.Vertices d in decomposed)
                    {
                        ret.Add(d.ToVector2DArray());
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns a series of convex polygons, composed by the intersections between origPoly and intersectors.
        /// </summary>
        /// <param name="origPoly">The original polygon.</param>
        /// <param name="intersectors">The list of intersectors.</param>
        /// <returns>A list of convex polygons</returns>
        public static List<Vector2D[]> IntersectPolygons(Vector2D[] origPoly, Vector2D[] intersected0, List<MapRoom.ExtraPoly> intersectors, string dataNameForDebug)
        {
            // Routes decomposer messages to the log while this call runs; the callback is cleared
            // again before returning.
            HackFlipcodeDecomposer.FlipcodeDecomposer.logCallback = (msg) => Log.Write(msg);

            List<FarseerPhysics331.Common.Vertices> vec = new List<FarseerPhysics331.Common.Vertices>();

            FarseerPhysics331.Common.PolygonManipulation.PolyClipError err;

            List<FarseerPhysics331.Common.Vertices> inter = FarseerPhysics331.Common.PolygonManipulation.YuPengClipper.Intersect(origPoly.ToVertices32(), intersected0.ToVertices32(), out err);
            // On any clip error, vec stays empty and the method returns an empty list.
            if (err == FarseerPhysics331.Common.PolygonManipulation.PolyClipError.None)
            {
                foreach (FarseerPhysics331.Common.Vertices v in inter)
                {
                    vec.Add(v);
                }
            }

            List<Vector2D[]> ret = new List<Vector2D[]>();
            foreach (FarseerPhysics331.Common.Vertices rv in vec)
            {
                if (rv == null)
                    continue;

                List<HackFlipcodeDecomposer.Vertices> dec = HackFlipcodeDecomposer.FlipcodeDecomposer.ConvexPartition(rv);

                // Sums the vertex counts of all convex parts so that each clipped polygon maps to
                // one array. The parts are stored back to back, and the boundaries between parts
                // are not kept in the result.
                int count = 0;
                foreach (HackFlipcodeDecomposer.Vertices v in dec)
                {
                    count += v.Count;
                }
                Vector2D[] pol = new Vector2D[count];
                ret.Add(pol);

                int j = 0;
                foreach (HackFlipcodeDecomposer.Vertices cv in dec)
                {
                    // Each part is made counter-clockwise before its vertices are copied.
                    cv.ForceCounterClockWise();
                    for (int i = 0; i < cv.Count; i++)
                    {
                        pol[j].X = cv[i].X;
                        pol[j++].Y = cv[i].Y;
                    }
                }
            }

            HackFlipcodeDecomposer.FlipcodeDecomposer.logCallback = null;

            return ret;
        }

        public static float CalculateArea(Vector2D[] polygon)
        {
            int n = polygon.Length;

            if (n < 3)
                return 0f;

            // Shoelace formula. The sum starts with the closing edge from the last vertex back to
            // the first.
            float A = GetDeterminant(polygon[n - 1], polygon[0]);
            for (int i = 1; i < n; i++)
                A += GetDeterminant(polygon[i - 1], polygon[i]);

            // Signed area, so winding sets the sign. For the square (0,0),(1,0),(1,1),(0,1), the
            // determinants are 0, 0, 1 and 1, which sum to 2 and give an area of 1.
            return A * 0.5f;
        }

        public static void ScaleVertices(ref Vector2D[] vertices, ref Vector2D scale)
        {
            // Modifies the array elements in place, scaling each axis separately.
            for (int i = 0, e = vertices.Length; i < e; ++i)
            {
                vertices[i].X *= scale.X;
                vertices[i].Y *= scale.Y;
            }
        }

        public static void RotateVertices(ref Vector2D[] vertices, float radianAngle)
        {
            for (int i = 0, e = vertices.Length; i < e; ++i)
                vertices[i].Rotate(radianAngle);
        }

        public static void TranslateVertices(ref Vector2D[] vertices, Vector2D vec)
        {
            for (int i = 0, e = vertices.Length; i < e; ++i)
                vertices[i] += vec;
        }

        public static Polygon ToPoly2TriPolygon(this Vector2D[] vecs)
        {
            // Starts from an empty point array and adds the vertices one at a time, in order.
            Polygon poly = new Polygon(new PolygonPoint[0]);
            for (int i = 0, j = vecs.Length; i < j; i++)
                poly.AddPoint(ToPolygonPoint(vecs[i]));

            return poly;
        }

        public static Vector2D[] ToVector2DArray(this Polygon poly)
        {
            Vector2D[] arr = new Vector2D[poly.Points.Count];
            for (int i = 0, j = poly.Points.Count; i < j; i++)
                arr[i] = ToVector2D(poly.Points[i]);

            return arr;
        }

        public static Vector2D ToVector2D(this TriangulationPoint point)
        {
            return new Vector2D((float)point.X, (float)point.Y);
        }

        public static PolygonPoint ToPolygonPoint(this Vector2D vector)
        {
            return new PolygonPoint(vector.X, vector.Y);
        }

        public static FarseerPhysics331.Common.Vertices ToVertices32(this Vector2D[] poly)
        {
            FarseerPhysics331.Common.Vertices vertices = new FarseerPhysics331.Common.Vertices(poly.Length);
            for (int i = 0; i < poly.Length; i++)
            {
                Vector2D v = poly[i];
                vertices.Add(new FarseerPhysics331.Vector2(v.X, v.Y));
            }
            return vertices;
        }

        public static Vector2D[] ToVector2DArray(this FarseerPhysics331.Common.Vertices poly)
        {
            Vector2D[] vec = new Vector2D[poly.Count];
            for (int i = 0; i < vec.Length; i++)
            {
                FarseerPhysics331.Vector2 v = poly[i];
                vec[i] = new Vector2D(v.X, v.Y);
            }
            return vec;
        }

        public static Vector2D[] ToTriangleArray(IList<DelaunayTriangle> triangles)
        {
            // Three output entries per triangle, in the triangle's own point order.
            Vector2D[] arr = new Vector2D[triangles.Count * 3];
            int holycrap = 0;
            foreach (DelaunayTriangle tri in triangles)
            {
                arr[holycrap++] = tri.Points[0].ToVector2D();
                arr[holycrap++] = tri.Points[1].ToVector2D();
                arr[holycrap++] = tri.Points[2].ToVector2D();
            }

            return arr;
        }

        private static float GetDeterminant(Vector2D a, Vector2D b)
        {
            // The 2D cross product of a and b.
            return a.X * b.Y - b.X * a.Y;
        }
    }
}
