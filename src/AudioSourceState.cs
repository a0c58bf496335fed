/*
 * Playback state of an audio source; Playing is zero, so an unset state means Playing.
 */
namespace TE
{
    /// <summary>
    /// Represents the state of the AudioSource.
    /// </summary>
    internal enum AudioSourceState
    {
        Playing,
        Finished,
        Paused,
        Waiting
    }
}
