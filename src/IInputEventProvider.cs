using System.Collections.Generic;

namespace TE
{
    /// <summary>
    /// NOTE: this interface is too easily confused with KeyboardInputEventProvider and MouseInputEventProvider, which both use events and not a static cached buffer.
    /// </summary>
    public interface IInputEventProvider
    {
        List<InputEvent> CurrentStaticBuffer { get; }
    }
}
