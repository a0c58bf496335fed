/*
 * Packs a keyboard key, a mouse button or a gamepad button into one comparable binding value. It
 * stores the enum as an int, plus flags that say which kind it is. Implicit conversions let a Key
 * or MouseButton be passed wherever a binding is expected, and Serialize and DeSerialize carry the
 * value as text.
 */
using System;
namespace TE
{
    public struct KeyOrButton
        : ITrueEngineSerializableDataType
    {
        const char CHAR_SEPARATOR = '|';

        public readonly int Value;
        public readonly bool IsKey;
        public readonly bool IsGamepadButton;

        /// <summary>
        /// Only the constructors set this, so default(KeyOrButton) is the one unassigned value and
        /// prints as "Not assigned."
        /// </summary>
        public readonly bool IsAssigned;

        internal KeyOrButton(int value, bool isKey)
        {
            Value =  value;
            IsKey = isKey;
            IsAssigned = true;
            IsGamepadButton = false;
        }

        public KeyOrButton(Key key)
        {
            Value = (int)key;
            IsKey = true;
            IsAssigned = true;
            IsGamepadButton = false;
        }

        public KeyOrButton(MouseButton button)
        {
            Value = (int)button;
            IsKey = false;
            IsAssigned = true;
            IsGamepadButton = false;
        }

        public KeyOrButton(GamepadButton button)
        {
            Value = (int)button;
            IsKey = false;
            IsAssigned = true;
            IsGamepadButton = true;
        }

        /// <summary>
        /// Non-keys are offset by 10000 so that a key and a button with the same number hash apart:
        /// Key value 3 hashes to 3, and mouse button value 3 hashes to 10003.
        /// </summary>
        public override int GetHashCode()
        {
            if (IsKey) return Value;
            else return Value + 10000;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            if (obj is KeyOrButton == false) return false;

            KeyOrButton kb = (KeyOrButton)obj;
            // Equality compares the two fields that decide the hash plus the kind and assigned flags,
            // so equal values always hash alike.
            return (IsKey == kb.IsKey && Value == kb.Value && IsGamepadButton == kb.IsGamepadButton && IsAssigned == kb.IsAssigned);
        }

        public static implicit operator KeyOrButton(Key x)
        {
            return new KeyOrButton(x);
        }

        public static implicit operator KeyOrButton(MouseButton x)
        {
            return new KeyOrButton(x);
        }

        public override string ToString()
        {
            if (IsAssigned == false) return "Not assigned.";

            // The gamepad flag is tested before IsKey because gamepad buttons also have IsKey
            // false.
            if(IsGamepadButton)
            {
                return ((GamepadButton)Value).ToString();
            }
            else if (IsKey)
            {
                return ((Key)Value).ToString();
            }
            else
            {
                return ((MouseButton)Value).ToString();
            }
        }

        public string Serialize()
        {
            // Writes the invariant text of Value, IsKey, IsGamepadButton and IsAssigned, with the
            // separator between them, so the output does not depend on the current culture.
            return ValueTypeStringConverter.ToStringInvariant(Value) + CHAR_SEPARATOR + ValueTypeStringConverter.ToStringInvariant(IsKey) + CHAR_SEPARATOR + ValueTypeStringConverter.ToStringInvariant(IsGamepadButton) + CHAR_SEPARATOR + ValueTypeStringConverter.ToStringInvariant(IsAssigned);
        }

        public object DeSerialize(string s)
        {
            // The text must contain at least two parts; text without the separator makes
            // strings[1] throw IndexOutOfRangeException. Text written before the gamepad and
            // assigned flags has only two parts and reads as an assigned key or mouse button. The
            // result is a new value returned as object, and this instance is left unchanged.
            string[] strings = s.Split(CHAR_SEPARATOR);
            if (strings.Length > 3 && !ValueTypeStringConverter.Bool(strings[3]))
                return default(KeyOrButton);
            KeyOrButton data = strings.Length > 2 && ValueTypeStringConverter.Bool(strings[2])
                ? new KeyOrButton((GamepadButton)ValueTypeStringConverter.Int(strings[0]))
                : new KeyOrButton(ValueTypeStringConverter.Int(strings[0]), ValueTypeStringConverter.Bool(strings[1]));
            return data;
        }
    }
}
