/*
 * Kinds of display mode change; WindowMaximized is zero and the default.
 */
namespace TE
{
    public enum DisplaymodeSwitchType
    {
        WindowMaximized,
        WindowMinimized,
        WindowScaled,
        WindowFullscreenWithMaxRes,
        WindowFullscreenWithSetRes,
        WindowRestoreModeBeforeMinimized
    }
}
