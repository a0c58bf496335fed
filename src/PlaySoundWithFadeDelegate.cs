/*
 * Sound call that takes a key, a position, a volume, a fade-in time and a pitch, all as doubles.
 */
namespace TE
{
    public delegate void PlaySoundWithFadeDelegate(string soundKey, double x, double y, double z, double volume, double fadeInTime, double pitch);
}
