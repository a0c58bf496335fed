/*
 * A CollectionBase that raises events after items are inserted, removed or replaced, and that
 * serializes itself as Base64 text. The decoded text is a count line, then the type code name of
 * the first item, then for each item a length line followed by that item's serialized text.
 * DeSerialize reads the same layout back and builds every item as the first item's type.
 * GetDeepCopy is a round trip through Serialize and DeSerialize.
 */
using System;
using System.Text;
using System.Collections;
using System.ComponentModel;

namespace TE
{
    /// <summary>
    /// Class for a collection that has both editors (Can edit the collection via the generic Collection Editor) and are serialized.
    /// </summary>
    public class TrueEngineSerializableEditableCollection : CollectionBase, ITrueEngineSerializableDataType
    {
        /// <summary>
        /// Each event is raised only after the base class finishes the change. OnItemChanged
        /// receives the new value, not the old one.
        /// </summary>
        public event Action<int, object> OnItemAdded;
        public event Action<int, object> OnItemRemoved;
        public event Action<int, object> OnItemChanged;

        /// <summary>
        /// Goes through List, so OnInsertComplete runs and OnItemAdded is raised.
        /// </summary>
        public void AddObj(object obj)
        {
            List.Add(obj);
        }

        public object Get(int index)
        {
            return List[index];
        }

        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            if(OnItemAdded != null)
            {
                OnItemAdded(index, value);
            }
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);
            if(OnItemRemoved != null)
            {
                OnItemRemoved(index, value);
            }
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            base.OnSetComplete(index, oldValue, newValue);
            if (OnItemChanged != null)
            {
                OnItemChanged(index, newValue);
            }
        }

        /// <summary>
        /// The copy is a new collection holding freshly built items, with no event handlers
        /// attached.
        /// </summary>
        public TrueEngineSerializableEditableCollection GetDeepCopy()
        {
            string str = Serialize();
            return (TrueEngineSerializableEditableCollection)DeSerialize(str);
        }

        /// <summary>
        /// Example decoded layout for two items: "2", the type code name, "5", "abcde", then a
        /// length line and text for the second item, each ending with a newline.
        /// </summary>
        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(ValueTypeStringConverter.ToStringInvariant(Count));
            if(Count > 0)
            {
                sb.AppendLine(SerializationManager.GetSerializableObjectCodeName(List[0]));
                foreach(var item in this)
                {
                    string serializedData = ClassSerializer.Serialize(item);
                    sb.AppendLine(ValueTypeStringConverter.ToStringInvariant(serializedData.Length));
                    sb.AppendLine(serializedData);
                }
            }
            return StringHelper.EncodeToBase64(sb.ToString());
        }

        public object DeSerialize(string s)
        {
            s = StringHelper.DecodeFromBase64(s);
            int pos = 0;
            int nextPos;
            int length = ValueTypeStringConverter.Int(StringHelper.GetLine(s, pos, out nextPos));
            pos = nextPos + 1; // + 1 to get past the newline char
            TrueEngineSerializableEditableCollection retVal = new TrueEngineSerializableEditableCollection();
            if (length > 0)
            {
                string typeCodeName = StringHelper.GetLine(s, pos, out nextPos);
                pos = nextPos + 1; // + 1 to get past the newline char
                SerializableObjectInfo obj;
                // If the type code name is not registered, the items are skipped and an empty
                // collection is returned.
                bool b = SerializationManager.GetSerializableObjectList().TryGetValue(typeCodeName, out obj);
                if (b)
                {
                    Type type = obj.Type;
                    for (int i = 0; i < length; i++)
                    {
                        int strLength = ValueTypeStringConverter.Int(StringHelper.GetLine(s, pos, out nextPos));
                        pos = nextPos + 1; // + 1 to get past the newline char
                        // The length prefix lets serialized item text contain newlines, because
                        // the text is read by count rather than line by line.
                        string serializedData = s.Substring(pos, strLength);
                        pos += strLength;
                        pos += (pos < s.Length && s[pos] == '\r') ? 2 : 1; // get past the "\r\n" or "\n" newline
                        object item = Activator.CreateInstance(type);
                        ClassSerializer.DeserializeFromString(serializedData, item);
                        retVal.AddObj(item);
                    }
                }
            }
            return retVal;
        }
    }

    public class TrueEngineSerializableEditableCollectionEditor<T>
    {
        public TrueEngineSerializableEditableCollectionEditor(Type type)
        {
        }
    }
}
