/*
 * Internal, byte-backed light kinds where None is 0 and the others count up from 1 to Path at 4.
 */
namespace TE
{
    internal enum LightType : byte
    {
        None = 0,
        Directional,
        Point,
        Spot,
        Path
    }
}
