/*
 * Reports any gamepad button whose underlying byte value is below 4 as a D-pad button.
 */
using AdvanceMath;
using AdvanceMath.Geometry2D;

namespace TE
{
    public static class GamepadButtonExtensions
    {
        public static bool IsDPadButton(this GamepadButton button)
        {
            return (byte)button < 4;
        }
    }
}
