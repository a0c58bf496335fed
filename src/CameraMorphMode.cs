/*
 * Relative is zero, so an unset mode treats morph targets as relative.
 */
namespace TE
{
    public enum CameraMorphMode
    {
        Relative,
        Absolute
    }
}
