/*
 * Makes the getter and setter delegates of a property for EditableProperty.
 */
using System.Reflection;

namespace TE
{
    public static class FastDynamicPropertyAccess
    {
        public static GenericGetter CreateGetMethod(PropertyInfo property)
        {
            return target => property.GetValue(target, null);
        }

        public static GenericSetter CreateSetMethod(PropertyInfo property)
        {
            return (target, value) => property.SetValue(target, value, null);
        }
    }
}
