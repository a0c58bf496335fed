namespace TE
{
    /// <summary>
    /// One key event held in an InputDoubleBuffer: the key and what happened to it.
    /// </summary>
    public struct InputEvent
    {
        public readonly Key Key;
        public readonly KeyState State;

        public InputEvent(Key key, KeyState state)
        {
            Key = key;
            State = state;
        }
    }
}
