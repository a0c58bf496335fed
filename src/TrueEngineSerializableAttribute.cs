/*
 * Marks a class, and its properties, that SerializationManager registers and ClassSerializer
 * writes as "CodeName" then "property value" lines; a property equal to DefaultValue is left out.
 */
using System;

namespace TE
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class TrueEngineSerializableAttribute : Attribute
    {
        public TrueEngineSerializableAttribute(string codeName)
        {
            this.CodeName = codeName;
        }

        public string CodeName { get; private set; }

        public object DefaultValue { get; set; }
    }
}
