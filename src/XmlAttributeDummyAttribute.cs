/*
 * Names a serialized attribute of a settings class. It only marks the member: the JSON files use
 * the member names.
 */
using System;

namespace TE
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class XmlAttributeDummyAttribute : Attribute
    {
        public XmlAttributeDummyAttribute(string name)
        {
        }
    }
}
