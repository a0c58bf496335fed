using System;

namespace TE
{
    /// <summary>
    /// A helper class for serializing entity initializable static fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EntityStaticInitializerAttribute : System.Attribute
    {
    }


    [AttributeUsage(AttributeTargets.Field)]
    public class FieldStaticInitAttribute : System.Attribute
    {
        public readonly string Key;

        public FieldStaticInitAttribute (string key)
        {
            this.Key = key;
        }
    }
}
