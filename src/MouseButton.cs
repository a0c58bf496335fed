namespace TE
{
    /// <summary>
    /// Mouse buttons, numbered contiguously from 0 (MouseState and the binding tables index arrays by them).
    /// Undefined is 3, the number InputBindingConverter's default tables write for "bound to no button".
    /// </summary>
    public enum MouseButton
    {
        Left,
        Right,
        Middle,
        Undefined
    }
}
