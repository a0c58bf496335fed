/*
 * Registers keyboard receivers, with a separate registration method for menu receivers.
 */
namespace TE
{
    public interface IKeyboardInputEventProvider
    {
        void RegisterKeyboardInputEventReceiver(IKeyboardInputEventReceiver receiver);
        void RegisterKeyboardInputEventReceiverMenu(IKeyboardInputEventReceiver receiver);
    }
}
