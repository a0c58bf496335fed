/*
 * Saves objects to JSON text files and loads them back with Newtonsoft.Json; the overload with a
 * namespaces parameter also creates missing folders before saving.
 */
namespace TE
{
	using System;
	using System.Linq;
	using System.Xml.Serialization;
	using Newtonsoft.Json;
	
	public static class JsonSerializing
	{
		/// <summary>
		/// Serializes to json.
		/// </summary>
		public static void SerializeToJson<T> (T t, string outFilename, XmlSerializerNamespaces inNameSpaces = null)
		{
			if (outFilename.Contains("\\")) {
				string[] folders = outFilename.Split("\\".ToCharArray());
				string currentFolder = "";
				for (int i = 0; i < folders.Length-1; i++)
				{
					currentFolder += folders[i] + "\\";
					if (!System.IO.Directory.Exists(currentFolder)) {
						System.IO.Directory.CreateDirectory(currentFolder);
					}
				}
			}
			// Overload resolution picks the two-parameter overload here, because it needs no
			// omitted optional argument. So this call doesn't recurse into itself.
			SerializeToJson<T>(t, outFilename);
		}

		public static void SerializeToJson<T> (T t, string outFilename)
		{
			var jsonString = JsonConvert.SerializeObject(t);
			FileHandling.SaveTextFileContent(outFilename, jsonString);
		}
		
		/// <summary>
		/// Deserializes from json.
		/// </summary>
		public static T DeserializeFromJson<T> (string filename)
		{
			string jsonString = FileHandling.GetTextFileContent(filename);
			// Null file content returns default(T), which is null for reference types, instead of
			// throwing.
			if (jsonString == null)
				return default(T);
			T t = JsonConvert.DeserializeObject<T>(jsonString);
			return t;
		}
	}
}
