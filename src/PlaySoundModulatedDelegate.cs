/*
 * Sound call that takes a key, a position, a target volume, three phase times and three pitches,
 * all passed as double.
 */
namespace TE
{
    public delegate void PlaySoundModulatedDelegate(string soundKey, double x, double y, double z, double targetVol, double fadeInTime, double defaultVolTime, double fadeOutTime, double startPitch, double defaultPitch, double endPitch);
}
