/*
 * Holds a list of strings and turns it into a single comma-separated line and back, escaping each
 * item through Csv. DeSerialize builds and returns a new list and leaves this instance untouched.
 */
using System.Collections.Generic;
using System.Text;

namespace TE
{
    public class SerializableStringList : ITrueEngineSerializableDataType
    {
        private const char CHAR_SEPARATOR = ',';

        public readonly List<string> Items = new List<string>();

        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var s in this.Items)
            {
                sb.Append(Csv.Escape(s));
                // Every item, including the last, is followed by a separator, so a non-empty list
                // always ends with a comma.
                sb.Append(CHAR_SEPARATOR);
            }

            return sb.ToString();
        }

        public object DeSerialize(string s)
        {
            var list = new SerializableStringList();

            // Asks Csv.Split to drop empty entries, which removes the empty piece after the
            // trailing separator.
            string[] sArray = Csv.Split(s, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in sArray)
            {
                list.Items.Add(Csv.Unescape(item));
            }

            return list;
        }
    }
}
