/*
 * Interpolation kinds; CatmullRom is zero, so it is the default for an unset value.
 */
namespace TE
{
    public enum AnimationInterpolation
    {
        CatmullRom,
        Linear,
        Cosine
    }
}
