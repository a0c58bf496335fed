namespace TE {
    /// <summary>
    /// A class representing rules for representing gamepad input in various ways.
    /// </summary>
    public class GamepadSettings {
        public bool FlipThumbsticks;
        public bool UseBothThumbsticksForMouse;
        public bool UseDpadForMouse;
        public float CursorSpeedMultiplier;
        public bool DisableDPadBindings;
        public bool UseMenuBindings;

        /// <summary>
        /// Creates settings with the given thumbstick flipping and cursor speed.
        /// </summary>
        public GamepadSettings(bool flipThumbSticks, float cursorSpeedModifier) {
            this.FlipThumbsticks = flipThumbSticks;
            this.CursorSpeedMultiplier = cursorSpeedModifier;
            this.UseBothThumbsticksForMouse = false;
            this.UseDpadForMouse = false;
        }
    }

}
