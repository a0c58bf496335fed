/*
 * Casting to int gives a sign: -1 for left, +1 for right, 0 for none.
 */
namespace TE
{
    public enum FacingDirection
    {
        Left = -1,
        Right = 1,
        None = 0
    }
}
