/*
 * Names three ways to measure time, numbered 0 to 2: real seconds, game seconds and game frames.
 */
namespace TE
{
    public enum TimeType
    {
        RealTimeSeconds = 0,
        GameTimeSeconds = 1,
         GameFrames = 2
    }
}
