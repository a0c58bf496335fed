/*
 * Stand-in for HackFlipcodeDecomposer, the engine's patched copy of Farseer's flipcode polygon
 * decomposer that reports its failures through logCallback; no package serves it. Holds only what
 * PolygonMath calls. The decomposition itself is handed on to the served Aether.Physics2D package's
 * flipcode triangulation.
 */
using System;
using System.Collections.Generic;
using nkast.Aether.Physics2D.Common.Decomposition;

namespace HackFlipcodeDecomposer
{
    public class Vertices : List<FarseerPhysics331.Vector2>
    {
        public void ForceCounterClockWise()
        {
            float area = 0f;
            for (int i = 0; i < Count; i++)
            {
                FarseerPhysics331.Vector2 a = this[i];
                FarseerPhysics331.Vector2 b = this[(i + 1) % Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            if (area < 0f)
                Reverse();
        }
    }

    public static class FlipcodeDecomposer
    {
        public static Action<string> logCallback;

        public static List<Vertices> ConvexPartition(FarseerPhysics331.Common.Vertices vertices)
        {
            List<Vertices> result = new List<Vertices>();
            foreach (nkast.Aether.Physics2D.Common.Vertices part in Triangulate.ConvexPartition(vertices.ToAether(), TriangulationAlgorithm.Flipcode))
            {
                Vertices converted = new Vertices();
                foreach (nkast.Aether.Physics2D.Common.Vector2 v in part)
                    converted.Add(v);
                result.Add(converted);
            }

            if (result.Count == 0 && vertices.Count >= 3 && logCallback != null)
                logCallback("FlipcodeDecomposer: probable bad polygon, " + vertices.Count + " vertices gave no triangles.");

            return result;
        }
    }
}
