using Microsoft.Xna.FrameworkMono;
using TE.SDL2;

namespace TE
{
    /// <summary>
    /// Owns the input core (cursor warping and visibility) and two input streams: the game's, read through the
    /// profile's bindings, and the menus', read through the default bindings. Init registers both streams
    /// with the window; Update refreshes them once a frame. The streams and their states are created once
    /// and updated in place, so callers may keep them.
    /// </summary>
    public static class InputManager
    {
        static SDL2_InputStream input;
        static SDL2_InputStream menuInput;

        public static IInputCore Core { get; private set; }

        public static void Init()
        {
            SDL2_OpenGL_DisplayWindow window = (SDL2_OpenGL_DisplayWindow)Globals.RenderWindow;
            Core = new SDL2_InputCore(window.RawSDLWindowPointer);

            input = new SDL2_InputStream(false, true);
            menuInput = new SDL2_InputStream(true, false);
            window.RegisterKeyboardInputEventReceiver(input);
            window.RegisterMouseInputEventReceiver(input);
            window.RegisterKeyboardInputEventReceiverMenu(menuInput);
            window.RegisterMouseInputEventReceiverMenu(menuInput);

            if (PrivateConfig.GamePadEnabled)
            {
                menuInput.GamepadSettings.UseMenuBindings = true;
                GamepadConfigManager.Init();
            }
        }

        /// <summary>
        /// The game's input (one local player: every index gives the same stream).
        /// </summary>
        public static IInputStream GetInput(PlayerIndex playerIndex)
        {
            return input;
        }

        public static IInputStream GetMenuInput()
        {
            return menuInput;
        }

        /// <summary>
        /// Called on the render thread once a frame. The game stream goes first: the menu stream takes its
        /// mouse position from it.
        /// </summary>
        public static void Update(float deltatime)
        {
            input.GamepadRumbler.Update(deltatime);
            input.Update(deltatime);
            menuInput.Update(deltatime);
        }

        /// <summary>
        /// Called when what the bindings stand for changes (a gamepad was connected or the last one removed).
        /// </summary>
        public static void OnInputBindingsChanged()
        {
            Log.Write("Input bindings changed: gamepad connected = " + GamepadInputManager.IsAnyGamepadConnected + ".");
        }

        /// <summary>
        /// The text a key types or names on the keyboard: the digit for a number key, else the key's name.
        /// </summary>
        public static string ConvertInputToStringAlwaysKeyboard(Key key)
        {
            if (key >= Key.Number0 && key <= Key.Number9)
                return ((int)(key - Key.Number0)).ToString();
            return key.ToString();
        }
    }
}
