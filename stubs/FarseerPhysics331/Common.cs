/*
 * Stand-in for the modified Farseer Physics 3.3.1 (namespace FarseerPhysics331), which no package
 * registry serves. This file: Vertices, FixedArray2, PolygonTools, the ear-clip and CDT decomposers
 * and the YuPeng clipper, holding only what the engine calls. The geometry work is handed on to the
 * served Aether.Physics2D package (its PolygonTools, Triangulate and YuPengClipper).
 */
using System.Collections.Generic;
using AVertices = nkast.Aether.Physics2D.Common.Vertices;
using APolygonTools = nkast.Aether.Physics2D.Common.PolygonTools;

namespace FarseerPhysics331.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(int capacity)
            : base(capacity)
        {
        }

        internal AVertices ToAether()
        {
            AVertices result = new AVertices(Count);
            foreach (Vector2 v in this)
            {
                result.Add(v);
            }
            return result;
        }

        internal static Vertices FromAether(AVertices vertices)
        {
            Vertices result = new Vertices(vertices.Count);
            foreach (nkast.Aether.Physics2D.Common.Vector2 v in vertices)
            {
                result.Add(v);
            }
            return result;
        }

        internal static List<Vertices> FromAether(List<AVertices> list)
        {
            List<Vertices> result = new List<Vertices>(list.Count);
            foreach (AVertices v in list)
            {
                result.Add(FromAether(v));
            }
            return result;
        }
    }

    public struct FixedArray2<T>
    {
        T value0;
        T value1;

        /// <summary>
        /// Any index other than 0, such as 2 or -1, reads and writes the second element in this
        /// stub, while Farseer's FixedArray2 throws IndexOutOfRangeException; Farseer also makes
        /// the two fields public as Value0 and Value1, and they are private here.
        /// </summary>
        public T this[int index]
        {
            get { return index == 0 ? value0 : value1; }
            set
            {
                if (index == 0)
                    value0 = value;
                else
                    value1 = value;
            }
        }
    }

    public static class PolygonTools
    {
        public static Vertices CreateRectangle(float hx, float hy)
        {
            return Vertices.FromAether(APolygonTools.CreateRectangle(hx, hy));
        }

        public static Vertices CreateRectangle(float hx, float hy, Vector2 center, float angle)
        {
            return Vertices.FromAether(APolygonTools.CreateRectangle(hx, hy, center, angle));
        }

        public static Vertices CreateEllipse(float xRadius, float yRadius, int numberOfEdges)
        {
            return Vertices.FromAether(APolygonTools.CreateEllipse(xRadius, yRadius, numberOfEdges));
        }
    }
}

namespace FarseerPhysics331.Common.Decomposition
{
    using nkast.Aether.Physics2D.Common.Decomposition;

    public static class EarclipDecomposer
    {
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            return Vertices.FromAether(Triangulate.ConvexPartition(vertices.ToAether(), TriangulationAlgorithm.Earclip));
        }
    }

    public static class CDTDecomposer
    {
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            return Vertices.FromAether(Triangulate.ConvexPartition(vertices.ToAether(), TriangulationAlgorithm.Delauny));
        }
    }
}

namespace FarseerPhysics331.Common.PolygonManipulation
{
    using APolyClipError = nkast.Aether.Physics2D.Common.PolygonManipulation.PolyClipError;

    public enum PolyClipError
    {
        None,
        DegeneratedOutput,
        NonSimpleInput,
        BrokenResult
    }

    public static class YuPengClipper
    {
        public static List<Vertices> Intersect(Vertices polygon1, Vertices polygon2, out PolyClipError error)
        {
            APolyClipError aetherError;
            List<AVertices> result = nkast.Aether.Physics2D.Common.PolygonManipulation.YuPengClipper.Intersect(polygon1.ToAether(), polygon2.ToAether(), out aetherError);
            error = (PolyClipError)aetherError;
            return Vertices.FromAether(result);
        }
    }
}
