/*
 * Converts entities to line-based text records and back, and builds EntityState objects from live
 * entities. An entity's record type comes from the first EditableAttribute on its class.
 * SerializeEntityState walks the properties registered for that codename in SerializationManager,
 * while GenerateStateFromEntity reflects over the class's own properties. Only non-null values
 * that differ from the declared default are written, so readers rely on fresh entities already
 * holding those defaults. The old format marks a record header with "n " and property lines with a
 * leading space; the new format marks the header with a single space and writes property lines
 * bare.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace TE
{
    #region EntityState
    /// <summary>
    /// Serializes and deserializes engine entity states (position, velocity etc).
    /// </summary>
    public class EntityStateSerializer
    {
        /// <summary>
        /// Empty index list for PropertyInfo.GetValue on non-indexed properties.
        /// </summary>
        static readonly object[] nullObjectList = new object[] { };
        /// <summary>
        /// Captured once from the current culture when the type initializes; used only by the
        /// prefix tests in DeserializeEntity.
        /// </summary>
        static readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public EntityStateSerializer()
        {
        }

        // Save in format: n <classname>
        // Followed by lines in the following format: codename propertycodename propertyvalue

        // For instance:
        // n Watercolor
        // codename Watercolor
        // position 116,202
        // speed 43

        public static void SerializeEntityStateWithCustomName(Entity entity, string customEntityName, StreamWriter writer)
        {
            // The custom name line comes first, then the record in the old "n " format.
            writer.WriteLine(customEntityName);
            SerializeEntityState(entity, writer);
        }

        /// <summary>
        /// Generates a state from any value in the engine, so it can be serialized, saved to disk exported etc.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static EntityState GenerateStateFromEntity(Entity entity)
        {
            // Stays null when the class carries no EditableAttribute, and null is then returned.
            EntityState iterState = null;

            Type typeOfEntity = entity.GetType();
            // Passing true also picks up attributes declared on base classes.
            object[] entityAttributes = typeOfEntity.GetCustomAttributes(true);

            foreach (object attribute in entityAttributes)
            {
                EditableAttribute editableAttribute = attribute as EditableAttribute;

                // The largest part of the serialization process happens here, where all the properties are analyzed
                if (editableAttribute != null)
                {
                    // Establish which type of entity this is
                    iterState = new EntityState(editableAttribute.CodeName);

                    // Go through all fields and properties
                    PropertyInfo[] propertyInfoArray = typeOfEntity.GetProperties();

                    foreach (PropertyInfo propertyInfo in propertyInfoArray)
                    {
                        // Search for a codename attribute
                        object[] propertyAttributes = propertyInfo.GetCustomAttributes(true);

                        // The analysis of every property
                        foreach (object attribute2 in propertyAttributes)
                        {
                            if (attribute2 is EditableAttribute)
                            {
                                EditableAttribute editablePropertyAttributes = (EditableAttribute)attribute2;

                                object value = propertyInfo.GetValue(entity, nullObjectList);
                                // Equals runs on the boxed runtime value, so for numbers the
                                // default must have the same type: a float 0 compared with an int
                                // 0 default is not equal and gets written.
                                if (value != null && !value.Equals(editablePropertyAttributes.DefaultValue))
                                {
                                    string dataToWrite = SerializationManager.ObjectToString(value);
                                    if (dataToWrite != null)
                                    {
                                        // Properties are keyed by their attribute codename, not by
                                        // the property name.
                                        iterState.AddPropertyValue(((EditableAttribute)attribute2).CodeName, dataToWrite);
                                    }
                                    else
                                        Log.Write("Could not serialize a property with the codename \n" + ((EditableAttribute)attribute2).CodeName + ".", DebugLevel.Warning);
                                }
                            }
                        }
                    }
                    // Only the first EditableAttribute found on the class is used.
                    break;
                }
            }

            return iterState;
        }

        public static void SerializeEntityState(Entity entity, TextWriter writer)
        {
            SerializeEntityState(entity, writer, false);
        }

        public static void SerializeEntityState(Entity entity, TextWriter writer, bool useNewEntityFormat)
        {
            // Maps entity codenames to the registered property sets that drive the loop below.
            Dictionary<string,EntityInvokationInfo> invokationDictionary = SerializationManager.GetEntityInvokationInfoList();

            Type typeOfEntity = entity.GetType();
            object[] entityAttributes = typeOfEntity.GetCustomAttributes(true);

            foreach (object attribute in entityAttributes)
            {
                EditableAttribute editableAttribute = attribute as EditableAttribute;

                // The largest part of the serialization process happens here, where all the properties are analyzed
                if (editableAttribute != null)
                {
                    // Establish which type of entity this is
                    if (useNewEntityFormat)
                    {
                        // New-format header: a single leading space before the codename, which the
                        // version 2 and 3 loaders take as the start of a new entity.
                        writer.Write(" ");
                    }
                    else
                    {
                        // Old-format header, as read by DeserializeEntity and the version 0 and 1
                        // loaders.
                        writer.Write("n ");
                    }
                    writer.WriteLine(editableAttribute.CodeName);

                    // Read the entityinvokationinfo to find which properties this entity has
                    EntityInvokationInfo editablePropertiesDictionary;
                    // An unregistered codename leaves this null, so only the header line is
                    // written.
                    invokationDictionary.TryGetValue(editableAttribute.CodeName, out editablePropertiesDictionary);

                    if (editablePropertiesDictionary != null)
                    {
                        // Go through all fields and properties
                        foreach (KeyValuePair<string, EditableProperty> pair in editablePropertiesDictionary.properties)
                        {
                            EditableProperty editableProperty = pair.Value;

                            // Properties flagged as not serialized are left out even when they
                            // differ from their default.
                            if (editableProperty.Data.IsNotSerialized)
                            {
                                continue;
                            }

                            object value = editableProperty.GetValue(entity);
                            if (value != null && !value.Equals(editableProperty.Data.DefaultValue))
                            {
                                string dataToWrite = SerializationManager.ObjectToString(value);
                                // ObjectToString gives null for a value it cannot convert; that
                                // property is then dropped with a warning and the record
                                // continues.
                                if (dataToWrite != null)
                                {
                                    if (useNewEntityFormat)
                                    {
                                        // <propertyCodename> <propertyValue>
                                        writer.WriteLine(editableProperty.Data.CodeName + " " + dataToWrite);
                                    }
                                    else
                                    {
                                        // {space}<propertyCodename> <propertyValue>
                                        writer.WriteLine(" " + editableProperty.Data.CodeName + " " + dataToWrite);
                                    }
                                }
                                else
                                    Log.Write("Could not serialize a property with the codename \n" + editableProperty.Data.CodeName + ".", DebugLevel.Warning);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes an entitystate from disk
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static EntityState DeserializeEntityState(TextReader reader)
        {
            EntityState tempState = null;
            // Property lines start with one space, and this is how many characters are stripped
            // before the name is split from the value.
            int keywordEntityNormalLength = " ".Length;

            // The first line holds "group:codename" and is parsed only after all records are read.
            string group = reader.ReadLine();

            string textLine = reader.ReadLine();
            while (textLine != null)
            {
                // Each "n " line starts a fresh state, so with several records only the last one
                // is returned, and property lines before any header are dropped.
                if (textLine.StartsWith("n ", StringComparison.Ordinal))
                {
                    tempState = new EntityState(textLine.Remove(0, "n ".Length));
                }
                else if (textLine.StartsWith(" ", StringComparison.Ordinal))
                {
                    textLine = textLine.Remove(0, keywordEntityNormalLength);
                    // Splitting into at most two parts keeps spaces inside the value: "name a b"
                    // gives "name" and "a b". A line with no space after the name throws on
                    // stringArray[1].
                    string[] stringArray = textLine.Split(new char[] { ' ' }, 2);
                    if (tempState != null)
                    {
                        tempState.AddPropertyValue(stringArray[0], stringArray[1]);
                    }
                }
                textLine = reader.ReadLine();
            }

            if (tempState != null)
            {
                // Splitting at the last colon lets the group contain colons: "a:b:Door" gives
                // group "a:b" and codename "Door", overwriting the codename from the header line.
                // A group line with no colon makes Substring throw.
                int lastIndexOfGroupSplitter = group.LastIndexOf(":");
                tempState.Group = group.Substring(0, lastIndexOfGroupSplitter);
                tempState.CodeName = group.Substring(lastIndexOfGroupSplitter + 1, group.Length - lastIndexOfGroupSplitter - 1);
            }

            return tempState;
        }

        public static Entity DeserializeEntity(TextReader reader, bool isPartOfLevel)
        {
            EntityInvokationInfo _EntityInvokationInfo = null;
            string textLine = reader.ReadLine();
            Entity tempEntity = null;
            int keywordEntityLength = "n ".Length;
            int keywordEntityNormalLength = " ".Length;
            
            while (textLine != null)
            {
                // Reads only the old "n " header format, and the prefix tests use the captured
                // culture rather than ordinal comparison.
                if (textLine.StartsWith("n ", false, culture))
                {
                    string codeName = textLine.Remove(0, keywordEntityLength);
                    // The invocation info is kept for the property lines that follow, and
                    // SetPropertyValue resolves them against it.
                    SerializationManager.GetEntityInvokationInfo(codeName, out _EntityInvokationInfo);

                    tempEntity = SerializationManager.CreateEntity(codeName);

                    // CreateEntity can return null, and the record's property lines are then
                    // skipped until the next header.
                    if (tempEntity != null)
                    {
                        tempEntity.IsPartOfLevel = isPartOfLevel;
                    }
                }

                else if (textLine.StartsWith(" ", false, culture))
                {
                    textLine = textLine.Remove(0, keywordEntityNormalLength);
                    string[] stringArray = textLine.Split(new char[] { ' ' }, 2);
                    if (tempEntity != null)
                    {
                        SerializationManager.SetPropertyValue(tempEntity, _EntityInvokationInfo, stringArray[0], stringArray[1]);
                    }
                }

                textLine = reader.ReadLine();
            }

            // Returns the entity from the last header in the stream, or null when none was
            // created.
            return tempEntity;
        }
    }
    #endregion
}
