/*
 * Translates SDL keyboard scancodes into the engine's own Key values through one lookup table. The
 * static constructor fills the table once, before the first call to ToKey, and ToKey then only
 * reads it. Scancodes name physical key positions rather than the characters a layout produces, so
 * the mapping is by position. Any scancode missing from the table comes back as Key.Unknown, and
 * so do several that are listed, so callers see one value for every key the engine does not tell
 * apart.
 */
using System.Collections.Generic;
using TE;

namespace SDL2
{
    /// <summary>
    /// Static and internal, so one table is shared by the whole assembly and is built only once.
    /// </summary>
    static internal class SDL2_KeyboardUtil
    {
        /// <summary>
        /// Keyed by scancode: many scancodes may share one Key value, but each scancode may appear
        /// only once.
        /// </summary>
        static Dictionary<SDL.SDL_Scancode, Key> keyMap;

        /// <summary>
        /// The runtime runs this once, before ToKey is first used. Dictionary.Add throws on a
        /// duplicate scancode, and an exception here makes every later ToKey call throw
        /// TypeInitializationException. Each new entry must therefore use a scancode not already
        /// listed.
        /// </summary>
        static SDL2_KeyboardUtil()
        {
            keyMap = new Dictionary<SDL.SDL_Scancode, Key>();
            // Letters map one to one by position: the A scancode gives Key.A whatever letter the
            // active layout prints on that key.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_A,               Key.A);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_B,               Key.B);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_C,               Key.C);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_D,               Key.D);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_E,               Key.E);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F,               Key.F);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_G,               Key.G);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_H,               Key.H);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_I,               Key.I);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_J,               Key.J);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_K,               Key.K);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_L,               Key.L);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_M,               Key.M);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_N,               Key.N);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_O,               Key.O);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_P,               Key.P);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_Q,               Key.Q);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_R,               Key.R);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_S,               Key.S);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_T,               Key.T);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_U,               Key.U);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_V,               Key.V);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_W,               Key.W);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_X,               Key.X);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_Y,               Key.Y);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_Z,               Key.Z);

            // Top-row digits get the Number keys, which are kept apart from the keypad digits
            // below.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_0,               Key.Number0);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_1,               Key.Number1);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_2,               Key.Number2);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_3,               Key.Number3);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_4,               Key.Number4);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_5,               Key.Number5);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_6,               Key.Number6);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_7,               Key.Number7);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_8,               Key.Number8);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_9,               Key.Number9);

            // Keypad digits get their own Numpad values, so a binding on Number5 is not triggered
            // by keypad 5.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_0,            Key.Numpad0);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_1,            Key.Numpad1);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_2,            Key.Numpad2);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_3,            Key.Numpad3);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_4,            Key.Numpad4);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_5,            Key.Numpad5);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_6,            Key.Numpad6);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_7,            Key.Numpad7);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_8,            Key.Numpad8);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_9,            Key.Numpad9);
            // Keypad clear maps to the shared Key.Clear rather than to a Numpad value.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_CLEAR,        Key.Clear);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_DECIMAL,      Key.NumpadDecimal);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_DIVIDE,       Key.NumpadDivide);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_ENTER,        Key.NumpadEnter);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_MINUS,        Key.NumpadMinus);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_MULTIPLY,     Key.NumpadMultiply);
            // The keypad period shares NumpadDecimal with the keypad decimal above, so either
            // scancode yields NumpadDecimal.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_PERIOD,       Key.NumpadDecimal);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_KP_PLUS,         Key.NumpadPlus);

            // Function keys run from F1 to F24 with no gaps.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F1,              Key.F1);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F2,              Key.F2);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F3,              Key.F3);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F4,              Key.F4);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F5,              Key.F5);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F6,              Key.F6);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F7,              Key.F7);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F8,              Key.F8);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F9,              Key.F9);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F10,             Key.F10);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F11,             Key.F11);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F12,             Key.F12);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F13,             Key.F13);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F14,             Key.F14);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F15,             Key.F15);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F16,             Key.F16);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F17,             Key.F17);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F18,             Key.F18);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F19,             Key.F19);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F20,             Key.F20);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F21,             Key.F21);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F22,             Key.F22);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F23,             Key.F23);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_F24,             Key.F24);

            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_SPACE,           Key.Space);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_UP,              Key.Up);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_DOWN,            Key.Down);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_LEFT,            Key.Left);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_RIGHT,           Key.Right);

            // Modifiers keep their side: left and right Alt, Control, GUI and Shift each give a
            // distinct Key, so code that accepts either side must test both.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_LALT,            Key.AltLeft);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_RALT,            Key.AltRight);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_LCTRL,           Key.ControlLeft);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_RCTRL,           Key.ControlRight);

            // The left and right GUI keys become WinLeft and WinRight.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_LGUI,            Key.WinLeft);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_RGUI,            Key.WinRight);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_LSHIFT,          Key.ShiftLeft);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_RSHIFT,          Key.ShiftRight);

           // Application and slash resolve to Key.Unknown.
           keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_APPLICATION,     Key.Unknown);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_SLASH,           Key.Unknown);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_BACKSLASH,       Key.BackSlash);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_LEFTBRACKET,     Key.BracketLeft);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_RIGHTBRACKET,    Key.BracketRight);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_CAPSLOCK,        Key.CapsLock);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_COMMA,           Key.Comma);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_DELETE,          Key.Delete);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_END,             Key.End);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_BACKSPACE,       Key.BackSpace);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_RETURN,          Key.Enter);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_ESCAPE,          Key.Escape);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_HOME,            Key.Home);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_INSERT,          Key.Insert);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_MINUS,           Key.Minus);
            // The NUMLOCKCLEAR scancode maps to Key.NumLock, which is separate from the keypad
            // clear entry above.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_NUMLOCKCLEAR,    Key.NumLock);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_PAGEUP,          Key.PageUp);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_PAGEDOWN,        Key.PageDown);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_PAUSE,           Key.Pause);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_PERIOD,          Key.Period);
            // The EQUALS position is reported as Key.Plus, and no listed scancode gives a separate
            // equals key.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_EQUALS,          Key.Plus);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_PRINTSCREEN,     Key.PrintScreen);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_APOSTROPHE,      Key.Quote);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_SCROLLLOCK,      Key.ScrollLock);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_SEMICOLON,       Key.Semicolon);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_SLEEP,           Key.Sleep);
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_TAB,             Key.Tab);
            // The grave position becomes Key.Tilde.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_GRAVE,           Key.Tilde);
            // Listing UNKNOWN explicitly gives the same Key.Unknown that the fallback in ToKey
            // would, so this entry changes no result.
            keyMap.Add(SDL.SDL_Scancode.SDL_SCANCODE_UNKNOWN,         Key.Unknown);
        }


        /// <summary>
        /// Returns the engine key for a scancode with one dictionary lookup. It does not throw for
        /// an unlisted scancode, and it returns only values from the table or Key.Unknown.
        /// </summary>
        public static Key ToKey(this SDL.SDL_Scancode key)
        {
            Key keyOut;
            // TryGetValue does the lookup once, with no separate ContainsKey call and no
            // KeyNotFoundException for a missing entry.
            if (keyMap.TryGetValue(key, out keyOut))
            {
                return keyOut;
            }
            else
            {
                // Fallback for scancodes with no entry, such as the volume keys, which are not
                // listed.
                return Key.Unknown;
            }
        }
    }
}
