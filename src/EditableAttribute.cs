/*
 * Marks a class or property with a code name and editor metadata, namely group, info text, image
 * name and default value, with UserAddable true unless set otherwise.
 */
using System;

namespace TE
{
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Property)]
    public class EditableAttribute : Attribute
    {
        public EditableAttribute(string codeName)
        {
            this.CodeName = codeName;
            this.UserAddable = true;
        }

        public string CodeName { get; private set; }

        public string Group { get; set; }

        public string Info { get; set; }

        public string EditorImageName { get; set; }

        public object DefaultValue { get; set; }

        public bool UserAddable { get; set; }

        public bool IsNotSerialized { get; set; }

        /// <summary>
        /// Produces a member-by-member copy; DefaultValue is copied as a reference, so a mutable
        /// default object is shared between the original and the copy.
        /// </summary>
        public EditableAttribute GetCopy()
        {
            var copy = new EditableAttribute(this.CodeName)
            { Group = this.Group, Info = this.Info, EditorImageName = this.EditorImageName, DefaultValue = this.DefaultValue,
              UserAddable = this.UserAddable, IsNotSerialized = this.IsNotSerialized };
            return copy;
        }
    }
}
