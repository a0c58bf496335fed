using System;
using AdvanceMath;
using Microsoft.Xna.FrameworkMono;
using Microsoft.Xna.FrameworkMono.Input;

namespace TE
{
    /// <summary>
    /// The state of one gamepad, read from the device once a frame: connection, the states of its buttons
    /// (Up, JustPressed, Pressed, JustUp, as for keys), its thumbsticks and its rumble.
    /// </summary>
    public class GamepadInput
    {
        /// <summary>
        /// How far a trigger or the left stick must travel to count as a pressed button.
        /// </summary>
        const float PressThreshold = 0.5f;

        readonly PlayerIndex playerIndex;
        internal readonly KeyOrButtonState[] buttonsStates;
        public readonly int ButtonCount;

        bool justConnectedSeen, justDisconnectedSeen;
        float rumble;

        public GamepadInput(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
            ButtonCount = (int)GamepadButton.None;
            buttonsStates = new KeyOrButtonState[ButtonCount];
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Set by GamepadInputManager on the device's connect event; true for that frame.
        /// </summary>
        public bool IsJustConnected { get; internal set; }

        /// <summary>
        /// Set by GamepadInputManager on the device's disconnect event; true for that frame.
        /// </summary>
        public bool IsJustDisconnected { get; internal set; }

        public GamepadThumbstickState StickLeft { get; internal set; }
        public GamepadThumbstickState StickRight { get; internal set; }

        /// <summary>
        /// True in a frame where the pad moved the cursor.
        /// </summary>
        public bool CursorJustMoved { get; internal set; }

        public KeyOrButtonState GetButtonState(GamepadButton button)
        {
            return buttonsStates[(int)button];
        }

        /// <summary>
        /// Sets the rumble power (0 to 1; below 0 means no rumble). The device is told only when it changes.
        /// </summary>
        public void SetRumble(float power)
        {
            power = Math.Max(power, 0);
            if (power != rumble)
            {
                rumble = power;
                GamePad.SetVibration(playerIndex, power, power);
            }
        }

        internal void Update(float deltatime)
        {
            // The connect flags are set before this update and last until the next one.
            if (justConnectedSeen) IsJustConnected = false;
            if (justDisconnectedSeen) IsJustDisconnected = false;
            justConnectedSeen = IsJustConnected;
            justDisconnectedSeen = IsJustDisconnected;

            GamePadState state = GamePad.GetState(playerIndex);
            IsConnected = state.IsConnected;

            Vector2D left = state.ThumbStickLeft;
            StickLeft = new GamepadThumbstickState(new Vector2D(left.X, -left.Y));
            StickRight = new GamepadThumbstickState(new Vector2D(state.ThumbStickRight.X, -state.ThumbStickRight.Y));

            for (int n = 0; n < ButtonCount; n++)
            {
                bool isDown = IsConnected && IsButtonDown(state, (GamepadButton)n);
                bool wasDown = buttonsStates[n] == KeyOrButtonState.Pressed || buttonsStates[n] == KeyOrButtonState.JustPressed;
                if (isDown)
                    buttonsStates[n] = wasDown ? KeyOrButtonState.Pressed : KeyOrButtonState.JustPressed;
                else
                    buttonsStates[n] = wasDown ? KeyOrButtonState.JustUp : KeyOrButtonState.Up;
            }
        }

        static bool IsButtonDown(GamePadState state, GamepadButton button)
        {
            switch (button)
            {
                case GamepadButton.DPadLeft: return state.IsButtonDown(Buttons.DPadLeft);
                case GamepadButton.DPadRight: return state.IsButtonDown(Buttons.DPadRight);
                case GamepadButton.DPadUp: return state.IsButtonDown(Buttons.DPadUp);
                case GamepadButton.DPadDown: return state.IsButtonDown(Buttons.DPadDown);
                case GamepadButton.A: return state.IsButtonDown(Buttons.A);
                case GamepadButton.B: return state.IsButtonDown(Buttons.B);
                case GamepadButton.X: return state.IsButtonDown(Buttons.X);
                case GamepadButton.Y: return state.IsButtonDown(Buttons.Y);
                case GamepadButton.ShoulderLeft: return state.IsButtonDown(Buttons.LeftShoulder);
                case GamepadButton.ShoulderRight: return state.IsButtonDown(Buttons.RightShoulder);
                case GamepadButton.Start: return state.IsButtonDown(Buttons.Start);
                case GamepadButton.Back: return state.IsButtonDown(Buttons.Back);
                case GamepadButton.TriggerLeft: return state.TriggerLeft > PressThreshold;
                case GamepadButton.TriggerRight: return state.TriggerRight > PressThreshold;
                case GamepadButton.StickLeft: return state.IsButtonDown(Buttons.LeftStick);
                case GamepadButton.StickRight: return state.IsButtonDown(Buttons.RightStick);
                case GamepadButton.ThumbstickLeft: return state.ThumbStickLeft.X < -PressThreshold;
                case GamepadButton.ThumbstickRight: return state.ThumbStickLeft.X > PressThreshold;
                case GamepadButton.ThumbstickUp: return state.ThumbStickLeft.Y > PressThreshold;
                case GamepadButton.ThumbstickDown: return state.ThumbStickLeft.Y < -PressThreshold;
                default: return false;
            }
        }
    }
}
