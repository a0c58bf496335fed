/*
 * Stand-in for the gamepad part of Microsoft.Xna.FrameworkMono (the MonoGame fork the engine was
 * built against): PlayerIndex and GamePad (mappings, state and vibration). The machine has no
 * gamepad device, so no pad is attached until a caller sets one with GamePad.SetState; attaching or
 * detaching a pad posts SDL's joystick device event, as the device itself would, so the window hands
 * it to GamepadInputManager. Mappings are kept one per controller GUID, as SDL keeps them.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace Microsoft.Xna.FrameworkMono
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }
}

namespace Microsoft.Xna.FrameworkMono.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        LeftStick = 64,
        RightStick = 128,
        LeftShoulder = 256,
        RightShoulder = 512,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = 32768
    }

    /// <summary>
    /// One reading of a pad. Sticks run from -1 to 1 with Y up, triggers from 0 to 1.
    /// </summary>
    public struct GamePadState
    {
        public bool IsConnected;
        public Buttons Buttons;
        public Vector2D ThumbStickLeft;
        public Vector2D ThumbStickRight;
        public float TriggerLeft;
        public float TriggerRight;

        public bool IsButtonDown(Buttons button)
        {
            return (Buttons & button) == button;
        }
    }

    public static class GamePad
    {
        static readonly object padLock = new object();
        static readonly GamePadState[] states = new GamePadState[4];
        static readonly Dictionary<string, string> mappings = new Dictionary<string, string>();

        /// <summary>
        /// Adds an SDL game controller mapping ("GUID,name,bindings"); a later mapping for the same GUID replaces the earlier one.
        /// </summary>
        public static void AddGamePadMapping(string mapping)
        {
            lock (padLock)
            {
                mappings[mapping.Split(',')[0]] = mapping;
            }
        }

        /// <summary>
        /// The mappings added so far, one per GUID.
        /// </summary>
        public static ICollection<string> Mappings
        {
            get { lock (padLock) { return new List<string>(mappings.Values); } }
        }

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            lock (padLock)
            {
                return states[(int)playerIndex];
            }
        }

        /// <summary>
        /// Sets what the pad at playerIndex reads (a state with IsConnected attaches it, one without detaches it).
        /// </summary>
        public static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            bool wasConnected;
            lock (padLock)
            {
                wasConnected = states[(int)playerIndex].IsConnected;
                states[(int)playerIndex] = state;
            }

            if (wasConnected != state.IsConnected)
            {
                global::SDL2.SDL.SDL_Event e = new global::SDL2.SDL.SDL_Event();
                e.jdevice.type = state.IsConnected ? global::SDL2.SDL.SDL_EventType.SDL_JOYDEVICEADDED : global::SDL2.SDL.SDL_EventType.SDL_JOYDEVICEREMOVED;
                e.jdevice.which = (int)playerIndex;
                global::SDL2.SDL.SDL_PushEvent(ref e);
            }
        }

        /// <summary>
        /// Sets the motor speeds (0 to 1); false when no pad is attached at playerIndex.
        /// </summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return GetState(playerIndex).IsConnected;
        }
    }
}
