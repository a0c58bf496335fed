/*
 * Converts between a string and an array of structs by copying raw bytes with Buffer.BlockCopy,
 * using Marshal.SizeOf to get the struct size.
 */
using System;
using System.Runtime.InteropServices;

namespace TE
{
    public static class StructArraySerializer
    {
        public static T[] GetArray<T>(string str) where T : struct
        {
            int size = Marshal.SizeOf(default(T)); // The size of your struct type
            // Integer division drops any leftover, so 10 characters with a 4-byte struct give 2
            // elements.
            T[] chars = new T[str.Length / size];
            Buffer.BlockCopy(str.ToCharArray(), 0, chars, 0, chars.Length * size);
            return chars;
        }

        public static string GetString<T>(T[] array) where T : struct
        {
            int size = Marshal.SizeOf(default(T)); // The size of your struct type
            char[] chars = new char[array.Length * size];
            Buffer.BlockCopy(array, 0, chars, 0, array.Length * size);
            return new string(chars);
        }
    }
}
