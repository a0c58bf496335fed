/*
 * Describes one reflected property for an editor: its type, getter and setter delegates, display
 * name, info text, image and attribute data. The delegates are built once in the constructor from
 * the PropertyInfo through FastDynamicPropertyAccess. Later reads and writes go through them
 * rather than through PropertyInfo.
 */
using System;
using System.Reflection;

namespace TE
{
    public class EditableProperty
    {
        public readonly Type Type;
        public readonly GenericGetter GetValue;
        public readonly GenericSetter SetValue;

        public readonly string EditorName;
        public readonly string Info;
        public readonly string EditorImage;
        public readonly EditableAttribute Data;
        /// <summary>
        /// The only field that is not readonly. The constructor does not set it, so it stays null
        /// until other code assigns it.
        /// </summary>
        public object DefaultValue;

        public EditableProperty(PropertyInfo property, string codeName, string info, string editorImage, EditableAttribute data)
        {
            Type = property.PropertyType;
            GetValue = FastDynamicPropertyAccess.CreateGetMethod(property);
            SetValue = FastDynamicPropertyAccess.CreateSetMethod(property);
            EditorName = codeName;
            Info = info;
            EditorImage = editorImage;
            Data = data;
        }
    }
}
