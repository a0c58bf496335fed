/*
 * What SerializationManager knows of a [TrueEngineSerializable] class: the type, its serialized
 * properties by code name.
 */
using System;
using System.Collections.Generic;

namespace TE
{
    public class SerializableObjectInfo
    {
        public readonly Type Type;
        public readonly Dictionary<string, EditableProperty> properties;

        public SerializableObjectInfo(Type type, Dictionary<string, EditableProperty> properties, TrueEngineSerializableAttribute attribute)
        {
            this.Type = type;
            this.properties = properties;
        }
    }
}
