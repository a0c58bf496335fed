/*
 * The 3D counterpart of Line2D, with start and end stored as Vector3D fields.
 */
using AdvanceMath;

namespace TE
{
    public struct Line3D
    {
        public Vector3D start;
        public Vector3D end;
    }
}
