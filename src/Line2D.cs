/*
 * A 2D segment stored as mutable public start and end vectors.
 */
using AdvanceMath;

namespace TE
{
    public struct Line2D
    {
        public Vector2D start;
        public Vector2D end;
    }
}
