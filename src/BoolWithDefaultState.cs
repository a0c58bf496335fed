/*
 * Zero is Default rather than False, so a freshly zeroed setting defers to the default.
 */
namespace TE
{
    /// <summary>
    /// This enum stores 3 values (no, yes and default) to allow the setting
    /// of boolean values that can also have the value "take default"
    /// </summary>
    public enum BoolWithDefaultState : byte
    {
        Default = 0,
        True = 1,
        False = 2
    }
}
