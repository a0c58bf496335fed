using AdvanceMath;

namespace TE
{
    /// <summary>
    /// One thumbstick: its position from -1 to 1 on each axis (Y down, as on screen), and whether it is
    /// out of its rest position this frame.
    /// </summary>
    public struct GamepadThumbstickState
    {
        public Vector2D Position;
        public bool StickJustMoved;

        public GamepadThumbstickState(Vector2D position)
        {
            Position = position;
            StickJustMoved = position.MagnitudeSq > 0;
        }
    }
}
