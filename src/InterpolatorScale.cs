/*
 * Lists byte-backed curve choices numbered from Linear as 0 to DoubleCosine as 5, and declares a
 * delegate that maps a progress float to a float.
 */
namespace TE
{
    public enum InterpolatorScale : byte
    {
        Linear,
        Quadratic,
        Cubic,
        Quartic,
        Cosine,
        DoubleCosine
    }

    public delegate float InterpolatorScaleDelegate(float progress);
}
