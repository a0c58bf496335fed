/*
 * Public fields only, with no behaviour: a snap position, two attractor positions, a strength, an
 * owner object and a flag.
 */
using AdvanceMath;

namespace TE
{
    public class Magnet
    {
        public Vector2D SnapPosition;
        public Vector2D AttractorPositionEnter;
        public Vector2D AttractorPositionLeave;
        public float Strength;
        public object ParentObject;
        public bool CanSnapLeftAndRight;
    }
}
