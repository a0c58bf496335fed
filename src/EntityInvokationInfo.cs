/*
 * What SerializationManager knows of an [Editable] entity type: the type, its editable properties
 * by code name and its attribute. Invoke creates a new entity of the type.
 */
using System;
using System.Collections.Generic;

namespace TE
{
    public class EntityInvokationInfo
    {
        public readonly Type Type;
        public readonly Dictionary<string, EditableProperty> properties;
        public readonly EditableAttribute EditableAttribute;

        public EntityInvokationInfo(Type type, Dictionary<string, EditableProperty> properties, EditableAttribute editableAttribute)
        {
            this.Type = type;
            this.properties = properties;
            this.EditableAttribute = editableAttribute;
        }

        public Entity Invoke()
        {
            return (Entity)Activator.CreateInstance(Type);
        }
    }
}
