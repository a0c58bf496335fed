/*
 * Receives mouse button presses and releases, moves to a Vector2i position, and scroll direction.
 */
using AdvanceMath;

namespace TE
{
    public interface IMouseInputEventReceiver
    {
        void MouseDown(MouseButton button);
        void MouseUp(MouseButton button);

        void MouseMove(Vector2i position);

        void MouseScroll(int direction);
    }
}
