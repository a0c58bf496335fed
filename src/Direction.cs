/*
 * Four screen directions plus None, which is zero and so the default.
 */
namespace TE
{
    public enum Direction : byte
    {
        None,
        Left,
        Right,
        Up,
        Down
    }
}
