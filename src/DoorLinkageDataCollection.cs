/*
 * Holds door links keyed by id and converts them to a slash-separated string and back. Serialize
 * writes the entry count, then each link's own string. DeSerialize reads the count, parses that
 * many tokens into a new collection and leaves the instance it is called on unchanged. GetCopy
 * builds a deep copy through each link's GetCopy.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text;

namespace TE
{
    public class DoorLinkageDataCollection : ITrueEngineSerializableDataType
    {
        public static readonly char[] separator = new char[] { '/' };

        public Dictionary<int, DoorLinkageData> doorLinks = new Dictionary<int, DoorLinkageData>();

        public DoorLinkageDataCollection()
        {
        }

        public DoorLinkageDataCollection GetCopy()
        {
            DoorLinkageDataCollection copy = new DoorLinkageDataCollection();

            foreach (KeyValuePair<int, DoorLinkageData> pair in this.doorLinks)
            {
                copy.doorLinks.Add(pair.Key, pair.Value.GetCopy());
            }

            return copy;
        }

        public string Serialize()
        {
            int doorLinksCount = this.doorLinks.Count;
            // The capacity is only a starting size, and the builder grows as needed. Two links
            // give "2/<first>/<second>" and no links give "0".
            StringBuilder builder = new StringBuilder((doorLinksCount * 2) + 1);
            builder.Append(ValueTypeStringConverter.ToStringInvariant(doorLinksCount));

            foreach (var pair in this.doorLinks)
            {
                builder.Append(separator);
                builder.Append(pair.Value.Serialize());
            }

            return builder.ToString();
        }

        public object DeSerialize(string s)
        {
            DoorLinkageDataCollection collection = new DoorLinkageDataCollection();

            // An empty string gives an empty collection. Otherwise the first token must be the
            // count, and a count larger than the number of tokens throws IndexOutOfRangeException.
            if (s == "")
            {
                return collection;
            }

            string[] stringArray = s.Split(separator);

            int doorCount = ValueTypeStringConverter.Int(stringArray[0]);

            for (int doorIndex = 1; doorIndex < (doorCount + 1); doorIndex++)
            {
                DoorLinkageData door = DoorLinkageData.Parse(stringArray[doorIndex]);
                // Keys come from each parsed link's ownDoorId, so a repeated id makes
                // Dictionary.Add throw.
                collection.doorLinks.Add(door.ownDoorId, door);
            }

            return collection;
        }
    }
}
