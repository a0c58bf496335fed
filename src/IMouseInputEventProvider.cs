/*
 * Registers mouse receivers, with a separate registration method for menu receivers.
 */
namespace TE
{
    public interface IMouseInputEventProvider
    {
        void RegisterMouseInputEventReceiver(IMouseInputEventReceiver receiver);
        void RegisterMouseInputEventReceiverMenu(IMouseInputEventReceiver receiver);
    }
}
