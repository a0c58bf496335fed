/*
 * Converts an object to and from one escaped string whose first line is the object's serializable
 * code name and whose remainder is its ClassSerializer data.
 */
namespace TE
{
	public static class TrueEngineSerializableEditableItemHelper
	{
		public static string Serialize(object data)
		{
			if (data != null)
			{
				string codeName = SerializationManager.GetSerializableObjectCodeName(data);
				// Null is returned when data is null or has no registered code name.
				if (codeName != null)
				{
					codeName += "\n" + ClassSerializer.Serialize(data);
					codeName = StringHelper.EncodeEscaped(codeName);
					return codeName;
				}
			}
			return null;
		}
		public static object DeSerialize(string s)
		{
			object toReturn = null;
			s = StringHelper.DecodeEscaped(s);
			int newLinePosition;
			string codeName = StringHelper.GetLine(s, 0, out newLinePosition);
			newLinePosition += 1;
			string dataSection = s.Substring(newLinePosition, s.Length - newLinePosition);
			System.Collections.Generic.Dictionary<string, SerializableObjectInfo> serializableObjectList = SerializationManager.GetSerializableObjectList();
			SerializableObjectInfo info;
			// An unknown code name leaves the result null; otherwise the type's parameterless
			// constructor makes an instance, which is filled from the data section.
			bool gotType = serializableObjectList.TryGetValue(codeName, out info);
			if (gotType)
			{
				System.Type type = info.Type;
				toReturn = System.Activator.CreateInstance(type);
				ClassSerializer.DeserializeFromString(dataSection, toReturn);
			}
			return toReturn;
		}
	}
}
