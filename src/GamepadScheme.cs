/*
 * Gamepad layout schemes; X360 is zero, so it is the default.
 */
namespace TE
{
    public enum GamepadScheme
    {
        X360,
        PS3
    }
}
