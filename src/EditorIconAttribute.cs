/*
 * Attribute for classes that carries an icon key name, fixed at construction, and a Scale that
 * starts at 4 and can be changed through the property, for example as a named argument on the
 * attribute.
 */
using System;
using System.Linq;

namespace TE
{
    /// <summary>
    /// Reads icon-id from classname 
    /// for assiging visual icon
    /// in editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EditorIconAttribute : Attribute
    {
        private string editorIconName;
        /// <summary>
        /// Stays 4 unless Scale is set when the attribute is applied.
        /// </summary>
        private float scale = 4f;

        public EditorIconAttribute(string editorIconKeyName)
        {
            this.editorIconName = editorIconKeyName;
        }

        public string EditorIconKeyName
        {
            get
            {
                return editorIconName;
            }
        }

        public float Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }
    }
}
