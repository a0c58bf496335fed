/*
 * Plays a sound by key at x, y, z with a volume and speed, all passed as double.
 */
namespace TE
{
    public delegate void PlaySoundAtDelegate(string key, double volume, double speed, double x, double y, double z);
}
