/*
 * Input source refreshed by Update with the elapsed time. It exposes mouse, keyboard and combined
 * gamepad state, gamepad settings and rumble, and a MousePriority flag. It can also place the
 * mouse by normalised viewport coordinates.
 */
using AdvanceMath;

namespace TE
{
    public interface IInputStream
    {
        /// <summary>
        /// gets current input cache of inputs
        /// </summary>
        void Update(float deltatime);

        MouseState MouseState { get; }

        KeyboardState KeyboardState { get; }

        GamepadInput GamepadStateCombined { get; }

        GamepadSettings GamepadSettings { get; set; }

        GamepadRumbler GamepadRumbler { get; }
        bool MousePriority { get; set; }

        void SetMousePositionOnNormalizedViewportCoordinates(Vector2D position);
        void UpdateMousePos();
    }
}
