using System;
#if !MONOGAME
using SDL2;
#endif

namespace TE
{
    public class KeyboardState
    {
        private Array keys;
        internal KeyOrButtonState[] state;
        public readonly int KeyCount;
        #region "Constructor"

        public KeyboardState()
        {
            keys = EnumHelper.GetEnumValues(typeof(Key));
            KeyCount = keys.Length;
            state = new KeyOrButtonState[KeyCount];
            state.Initialize();
        }
        #endregion
        #region "Public method"
        public bool IsDown(Key key)
        {
            KeyOrButtonState k = state[(int)key];
            return k == KeyOrButtonState.Pressed || k == KeyOrButtonState.JustPressed;
        }

        public bool IsJustPressed(Key key)
        {
            return (state[(int)key] == KeyOrButtonState.JustPressed);
        }       

        public bool IsJustReleased(Key key)
        {
            return (state[(int)key] == KeyOrButtonState.JustUp);
        }

        public void CopyTo(ref KeyboardState stateToCopyTo)
        {
            Array.Copy(state, stateToCopyTo.state, state.Length);
        }

        #endregion

       
    }
}
