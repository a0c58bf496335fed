/*
 * Receives key press and release notifications, one Key per call.
 */
namespace TE
{
    public interface IKeyboardInputEventReceiver
    {
        void KeyDown(Key key);

        void KeyUp(Key key);
    }
}
