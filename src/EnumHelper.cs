using System;

namespace TE
{
    public static class EnumHelper
    {
        /// <summary>
        /// All values of the enum type, in the order of their numbers.
        /// </summary>
        public static Array GetEnumValues(Type enumType)
        {
            return Enum.GetValues(enumType);
        }
    }
}
