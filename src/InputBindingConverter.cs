/*
 * Redirects each key and mouse button to a replacement key or mouse button, using four int tables
 * indexed by the source's enum value. Per-source flags pick which table applies. The constructor
 * fills identity bindings, SetBinding overloads rewrite one table entry and flip the flag, and
 * GetBindingForKeyOrButton resolves a KeyOrButton through them. Newtonsoft serializes the fields,
 * so the tables, counts and flags are the persisted state.
 */
using System;
using Newtonsoft.Json;

namespace TE
{
    /// <summary>
    /// The Input Binding system wrapps the Keys and Mouse Buttons of the "Unityfied" real buttons to a pure "Unityfied" input system.
    /// The bindings describes if a key, should be converted to another key of to a mouse button,
    /// in that case the second key is pressed artificaially too, or the button is pressed.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class InputBindingConverter
    {
        /// <summary>
        /// Each table holds the target's enum value as an int: KeyKey and KeyMouse are indexed by
        /// Key, MouseMouse and MouseKey by MouseButton.
        /// </summary>
        internal int[]
            KeyKeyBindings, KeyMouseBindings, MouseMouseBindings, MouseKeyBindings;
        /// <summary>
        /// Tables are sized by the number of enum values, so any source or target cast to an int at
        /// or above these counts indexes past the tables and throws.
        /// </summary>
        private int keyCount, mouseButtonCount;

        /// <summary>
        /// True selects KeyKeyBindings for that key, false selects KeyMouseBindings; both entries
        /// are kept, so flipping the flag back restores the earlier target.
        /// </summary>
        internal bool[] isKeyBindedToKey;
        /// <summary>
        /// True selects MouseMouseBindings for that button, false selects MouseKeyBindings.
        /// </summary>
        internal bool[] isMouseButtonBindedToMouse;

        public InputBindingConverter()
        {
            //Do Default bindings:
            Array keys = EnumHelper.GetEnumValues(typeof(Key));
            keyCount = keys.Length;
            KeyKeyBindings = new int[keyCount];
            KeyMouseBindings = new int[keyCount];
            isKeyBindedToKey = new bool[keyCount];
            for (int i = 0; i < keyCount; i++)
            {
                // Identity default: key i maps to itself.
                KeyKeyBindings[i] = i;
                // The mouse target is consulted only when the flag is false or the key target is
                // Key.Unknown.
                KeyMouseBindings[i] = 3;
                isKeyBindedToKey[i] = true;
            }

            Array buttons = EnumHelper.GetEnumValues(typeof(MouseButton));
            mouseButtonCount = buttons.Length;
            MouseMouseBindings = new int[mouseButtonCount];
            MouseKeyBindings = new int[mouseButtonCount];
            isMouseButtonBindedToMouse = new bool[mouseButtonCount];
            for (int i = 0; i < mouseButtonCount; i++)
            {
                MouseMouseBindings[i] = i;
                // As with keys, this key target is read only when the button's flag is false.
                MouseKeyBindings[i] = 83;
                isMouseButtonBindedToMouse[i] = true;
            }
        }

        /// <summary>
        /// No bounds check; the int is used directly as the index.
        /// </summary>
        public bool IsKeyBindedToKey(int key)
        {
            return isKeyBindedToKey[key];
        }

        public bool IsMouseButtonBindedToMouse(int mb)
        {
            return isMouseButtonBindedToMouse[mb];
        }

        /// <summary>
        /// A key bound to a key returns that key unless it is Key.Unknown, otherwise the mouse
        /// table is tried; a button unbound from mouse tries its key first. If both candidates are
        /// the "none" values, Key.Unknown is returned as the no-binding marker. Example: after
        /// SetBinding(Key.A, MouseButton.Left), A's flag is false, so Left is returned.
        /// </summary>
        public KeyOrButton GetBindingForKeyOrButton(KeyOrButton keyOrButton)
        {
            if (keyOrButton.IsKey){
                //To Key:
                if (isKeyBindedToKey[keyOrButton.Value] && KeyKeyBindings[keyOrButton.Value] != (int)Key.Unknown)
                    return new KeyOrButton((Key)KeyKeyBindings[keyOrButton.Value]);
                //To Mouse:
                if (KeyMouseBindings[keyOrButton.Value] != (int)MouseButton.Undefined)
                    return new KeyOrButton((MouseButton)KeyMouseBindings[keyOrButton.Value]);
            }
            else{
                //To Key:
                if (!isMouseButtonBindedToMouse[keyOrButton.Value] && MouseKeyBindings[keyOrButton.Value] != (int)Key.Unknown)
                    return new KeyOrButton((Key)MouseKeyBindings[keyOrButton.Value]);
                //To Mouse:
                if (MouseMouseBindings[keyOrButton.Value] != (int)MouseButton.Undefined)
                    return new KeyOrButton((MouseButton)MouseMouseBindings[keyOrButton.Value]);
            }
            //No Binding:
            return new KeyOrButton(Key.Unknown);
        }

        public int GetKeyKeyBinding(int key)
        {
            return KeyKeyBindings[key];
        }

        public int GetKeyMouseBinding(int key)
        {
            return KeyMouseBindings[key];
        }

        public int GetMouseKeyBinding(int mb)
        {
            return MouseKeyBindings[mb];
        }

        public int GetMouseMouseBinding(int mb)
        {
            return MouseMouseBindings[mb];
        }

        /// <summary>
        /// Writing one table leaves the other table's entry untouched; only the flag decides which
        /// is used.
        /// </summary>
        public void SetBinding(Key key, Key bindTo)
        {
            KeyKeyBindings[(int)key] = (int)bindTo;
            isKeyBindedToKey[(int)key] = true;
        }
        public void SetBinding(Key key, MouseButton bindTo)
        {
            KeyMouseBindings[(int)key] = (int)bindTo;
            isKeyBindedToKey[(int)key] = false;
        }

        public void SetBinding(MouseButton button, MouseButton bindTo)
        {
            MouseMouseBindings[(int)button] = (int)bindTo;
            isMouseButtonBindedToMouse[(int)button] = true;
        }
        public void SetBinding(MouseButton button, Key bindTo)
        {
            MouseKeyBindings[(int)button] = (int)bindTo;
            isMouseButtonBindedToMouse[(int)button] = false;
        }
    }
}
