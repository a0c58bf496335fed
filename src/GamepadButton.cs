/*
 * Byte-sized gamepad button identifiers, numbered in declaration order from DPadLeft at zero, so
 * an unset value reads as DPadLeft, not None.
 */
namespace TE
{
    /// <summary>
    /// Physical gamepad buttons. Digital buttons DPad* and Thumbstick* are fired on pressing and releasing.
    /// </summary>
    public enum GamepadButton : byte
    {
        // ControlPadButton
        DPadLeft,
        DPadRight,
        DPadUp,
        DPadDown,

        // ControllerButtons
        A,
        B,
        X,
        Y,
        ShoulderLeft,
        ShoulderRight,
        Start,
        Back,

        // ControllerTriggers
        TriggerLeft,
        TriggerRight,

        // ThumbstickClicker
        StickLeft,
        StickRight,

        // ControlStickButtonLeft/Right
        ThumbstickLeft,
        ThumbstickRight,
        ThumbstickUp,
        ThumbstickDown,

        /// <summary>
        /// None is last, with value 20, so it must be assigned explicitly to mean no button.
        /// </summary>
        None
    }
}
