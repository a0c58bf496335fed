using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace TE
{
    /// <summary>
    /// Handles basic class-to-file one-way serialization and class deserialization from file.
    /// </summary>
    public static class ClassSerializer
    {
        private static string keyValueSeparator = " ";
        private static string[] keyValueSeparatorForSplit = new string[] { keyValueSeparator };
        public static string Serialize(object objectToSerialize)
        {
            bool dummy;
            return Serialize(objectToSerialize, out dummy);
        }

        public static string Serialize(object objectToSerialize, out bool isSerializable)
        {
            StringBuilder ret = new StringBuilder();
            isSerializable = false;
            System.Type t = objectToSerialize.GetType();
            object[] attributes = t.GetCustomAttributes(true);
            TrueEngineSerializableAttribute attr = new TrueEngineSerializableAttribute("");
            foreach (object o in attributes)
            {
                if (o is TrueEngineSerializableAttribute)
                {
                    attr = (TrueEngineSerializableAttribute)o;
                    isSerializable = true;
                    break;
                }
            }


            if (isSerializable)
            {
                try
                {
                    Dictionary<string, SerializableObjectInfo> objList = SerializationManager.GetSerializableObjectList();
                    string objName = attr.CodeName;
                    ret.AppendLine(objName);
                    SerializableObjectInfo soi = objList[objName];
                    foreach (KeyValuePair<string, EditableProperty> prop in soi.properties)
                    {
                        object valAsCSharpPrimitive = prop.Value.GetValue(objectToSerialize);
                        if (valAsCSharpPrimitive != null
                            && !valAsCSharpPrimitive.Equals(prop.Value.DefaultValue))
                        {
                            ret.Append(prop.Key);
                            ret.Append(keyValueSeparator);
                            string result = SerializationManager.ObjectToString(valAsCSharpPrimitive);
                            ret.AppendLine(result);
                        }
                    }
                }
                catch (Exception e)
                {
                    e.Handle();
                    isSerializable = false;
                    Log.Write("  Error serializing object: " + attr.CodeName + ".", DebugLevel.Warning);
                }
            }
            else
            {
                Log.Write("Class " + t.Name + " provided for serialization in ClassSerializer is not marked with [TrueEngineSerializableAttribute]. Not serializing.", DebugLevel.Warning);
            }
            return ret.ToString();
        }

        public static void Serialize(string fullFileName, object objectToSerialize)
        {
            bool isSerializable;
            string res = Serialize(objectToSerialize, out isSerializable);
            if (isSerializable)
            {
                FileStream ostrm = null;
                StreamWriter writer = null;

                File.Delete(fullFileName);

                try
                {
                    ostrm = new FileStream(fullFileName, FileMode.Create, FileAccess.ReadWrite);
                    writer = new StreamWriter(ostrm);

                    writer.WriteLine(res);
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
        }

        public static void Deserialize(string fullFileName, object targetObject)
        {
            bool isSerializable = false;
            System.Type t = targetObject.GetType();
            object[] attributes = t.GetCustomAttributes(true);
            foreach (object o in attributes)
            {
                if (o is TrueEngineSerializableAttribute)
                {
                    TrueEngineSerializableAttribute name = (TrueEngineSerializableAttribute)o;
                    isSerializable = true;
                    break;
                }
            }

            if (isSerializable)
            {
                string objectData = FileHandling.GetTextFileContent(fullFileName);

                if (objectData != null)
                    DeserializeFromString(objectData, targetObject);
            }
            else
            {
                Log.Write("Class " + t.Name + " provided for deserialization in ClassSerializer is not marked with [TrueEngineSerializableAttribute]. Not deserializing.", DebugLevel.Warning);
            }
        }

        public static void DeserializeFromString(string objectData, object targetObject)
        {
            TextReader textReader = null;
            try
            {
                textReader = new StringReader(objectData);
                string objectType = textReader.ReadLine();
                SerializableObjectInfo objInfo;
                bool success = SerializationManager.GetSerializableObjectList().TryGetValue(objectType, out objInfo);
                if (!success)
                {
                    Log.Write("Object '" + objectType + "' was not found in serialization dictionary.", DebugLevel.Warning);
                    return;
                }
                string thisLine = textReader.ReadLine();

                string[] thisLineSplit;
                while (!string.IsNullOrEmpty(thisLine))
                {
                    thisLineSplit = thisLine.Split(keyValueSeparatorForSplit, 2, StringSplitOptions.None);
                    EditableProperty prop;
                    success = objInfo.properties.TryGetValue(thisLineSplit[0], out prop);
                    if (success)
                    {
                        object value = SerializationManager.ParseToType(prop.Type, thisLineSplit[1]);
                        prop.SetValue(targetObject, value);
                    }

                    thisLine = textReader.ReadLine();
                }
            }
            catch (Exception ex)
            {
                Log.Write("Could not deserialize object: ", ex, DebugLevel.Warning);
            }
            finally
            {
                if (textReader != null)
                    textReader.Close();
            }
        }
    }
}
