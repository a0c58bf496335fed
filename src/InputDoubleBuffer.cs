using System.Collections.Generic;

namespace TE {
    /// <summary>
    /// Maintains two buffers of input events, that can be swapped.
    /// Helps serve input events to dependant objects that are updated at a different rate than the main update loop.
    /// </summary>
    public class InputDoubleBuffer {
        /// <summary>
        /// Keeps the index of the buffer containing all input events that have took place in the current cycle.
        /// </summary>
        int currentStaticBufferId = 0;

        /// <summary>
        /// Keeps the index of the event list that is currently being filled by events from current update.
        /// </summary>
        int currentUpdatedBufferId = 1;

        /// <summary>
        /// Keeps references to the two event buffers;
        /// </summary>
        List<InputEvent>[] eventBuffers = new List<InputEvent>[2];

        public InputDoubleBuffer() {
            eventBuffers[0] = new List<InputEvent>();
            eventBuffers[1] = new List<InputEvent>();
        }

        /// <summary>
        /// Gets a reference to the static input event buffer.
        /// </summary>
        public List<InputEvent> CurrentStaticBuffer { get { return eventBuffers[currentStaticBufferId]; } }

        /// <summary>
        /// Gets a reference to the currently updated input event buffer.
        /// </summary>
        public List<InputEvent> CurrentUpdatedBuffer { get { return eventBuffers[currentUpdatedBufferId]; } }

        /// <summary>
        /// Swaps the two buffers and clears the static buffer so it can be filled by events from the new updated buffer.
        /// </summary>
        public void SwapBuffers() {
            CurrentStaticBuffer.Clear();

            int newIndex = currentUpdatedBufferId;
            currentUpdatedBufferId = currentStaticBufferId;
            currentStaticBufferId = newIndex;
        }

        /// <summary>
        /// Adds a new input event to the current buffer. (Normally this should be only done while the sceneStateController is being
        /// updated).
        /// </summary>
        /// <param name="key"></param>
        /// <param name="state"></param>
        public void AddEvent(Key key, KeyState state) {
            eventBuffers[currentUpdatedBufferId].Add(new InputEvent(key, state));
        }

        /// <summary>
        /// Adds a new input event to the current buffer. (Normally this should be only done while the sceneStateController is being
        /// updated).
        /// </summary>
        /// <param name="inputEvent"></param>
        public void AddEvent(InputEvent inputEvent) {
            eventBuffers[currentUpdatedBufferId].Add(inputEvent);
        }


    }
}
