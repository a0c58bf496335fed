/*
 * Holds a motion snapshot of one object: time, angle, position, velocity and acceleration.
 */
using AdvanceMath;

namespace TE
{
    public class LagCompensatedObjectState
    {
        long time;
        internal float angle;
        internal Vector2D position;
        internal Vector2D velocity;
        internal Vector2D acceleration;
    }
}
