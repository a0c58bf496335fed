/*
 * Two small state holders. EntityState keeps a target code name plus a map of property names to
 * string values, and SetEntityStateFromThis writes each stored pair onto an entity through
 * SerializationManager.SetPropertyValue. HttpRequestState bundles an HTTP request and its response
 * stream with a 1024-byte read buffer and a StringBuilder for the data collected.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using AdvanceMath;
namespace TE
{
    public class EntityState
    {
        public string CodeName;
        public string Group;
        private string targetCodeName;
        /// <summary>
        /// AddPropertyValue uses Dictionary.Add, so adding a name that is already stored, or a null
        /// name, throws instead of overwriting.
        /// </summary>
        private Dictionary<string, string> propertyNamesValues = new Dictionary<string, string>();
        public EntityState(string targetCodeName)
        {
            this.targetCodeName = targetCodeName;
        }
        public string TargetCodeName { get { return targetCodeName; } }
        public void AddPropertyValue(string propertyName, string propertyValue)
        {
            this.propertyNamesValues.Add(propertyName, propertyValue);
        }
        public string TryGetPropertyValue(string propertyName)
        {
            // An absent name yields null, because TryGetValue leaves the out string at its
            // default.
            string value; this.propertyNamesValues.TryGetValue(propertyName, out value);
            return value;
        }
        public void SetEntityStateFromThis(Entity ent, EntityInvokationInfo info)
        {
            // info.EditableAttribute.CodeName is read only inside the loop, so with no stored
            // pairs info is never dereferenced.
            foreach (KeyValuePair<string, string> pair in this.propertyNamesValues)
            {
                SerializationManager.SetPropertyValue(ent, info.EditableAttribute.CodeName, pair.Key, pair.Value);
            }
        }
    }
    public class HttpRequestState
    {
        const int BUFFER_SIZE = 1024;

        public StringBuilder requestData;

        public byte[] BufferRead;
        public System.Net.HttpWebRequest request;
        public System.Net.HttpWebResponse response;

        public System.IO.Stream streamResponse;
        public HttpRequestState()
        {
            BufferRead = new byte[BUFFER_SIZE];
            requestData = new StringBuilder("");
            request = null;
            streamResponse = null;

        }
    }
}
