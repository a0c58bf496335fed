/*
 * Builds reflection lookup tables of entity types, serializable object types and self-serializing
 * data types found in the engine and game assemblies, then uses those tables to create entities by
 * codename and to turn level-file strings into typed property values and back. Init fills the
 * serializable object and data type tables, which ParseToType and CallStaticInitializers read.
 * InitEntities then fills the entity table and runs static initializers for both entity and object
 * types, so Init should come first. Both passes share the cached type array, so the assemblies are
 * scanned only once. The getters hand out the static dictionaries themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace TE
{
    /// <summary>
    /// Serialize and deserializes TrueEngine entities so they can be stored in level file.
    /// </summary>
    public static class SerializationManager
    {
        #region Fields

        /// <summary>
        /// Invariant culture keeps numeric text in level files machine-independent: "1.5" parses as
        /// one and a half even on a system whose locale uses a comma as the decimal separator.
        /// </summary>
        static readonly CultureInfo culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Entity codename to construction and property data, filled only by InitEntities; read by
        /// CreateEntity, every SetPropertyValue overload taking a codename, and
        /// CallStaticInitializers.
        /// </summary>
        static Dictionary<string, EntityInvokationInfo> invokableEntities = new Dictionary<string, EntityInvokationInfo>();

        /// <summary>
        /// Object codename to type and property data, filled only by the Init pass. Dictionary.Add
        /// is used on it, so a second Init or two types sharing a codename make Add throw.
        /// </summary>
        static Dictionary<string, SerializableObjectInfo> serializableObjects = new Dictionary<string, SerializableObjectInfo>();
        /// <summary>
        /// One live instance per type that first introduces ITrueEngineSerializableDataType in its
        /// hierarchy; ParseToType calls DeSerialize on that instance for values of the matching
        /// type.
        /// </summary>
        static Dictionary<Type, ITrueEngineSerializableDataType> serializableDataTypes = new Dictionary<Type, ITrueEngineSerializableDataType>();

        /// Base types cache.
        static readonly Type typeBool = typeof(bool);
        /// <summary>
        /// The cached Type objects are compared with == in ParseToType; runtime Type objects are
        /// unique per type, so this is an exact-type test that does not match derived types.
        /// </summary>
        static readonly Type typeByte = typeof(byte);
        static readonly Type typeFloat = typeof(float);
        static readonly Type typeDouble = typeof(double);
        static readonly Type typeInt16 = typeof(Int16);
        static readonly Type typeInt32 = typeof(Int32);
        static readonly Type typeInt64 = typeof(Int64);
        static readonly Type typeLong = typeof(long);
        static readonly Type typeString = typeof(string);

        /// Special types cache.
        static readonly Type typeColorF = typeof(ColorF);
        static readonly Type typePolygon2D = typeof(Polygon2D);
        static readonly Type typeTextureAtlasInfo = typeof(TextureAtlasInfo);

        /// Interfaces
        static readonly Type typeITrueEngineSerializable = typeof(ITrueEngineSerializableDataType);

        /// <summary>
        /// These three array types go to the one-argument ArraySerializer.DeSerialize, while every
        /// other array type goes to the overload that also receives the target type.
        /// </summary>
        static readonly Type typeFloatArray = typeof(float[]);
        static readonly Type typeVector2DArray = typeof(AdvanceMath.Vector2D[]);
        static readonly Type typeVector3DArray = typeof(AdvanceMath.Vector3D[]);

        #endregion

        #region Initialisation

        /// <summary>
        /// Initializes the manager.
        /// </summary>
        public static void Init()
        {
            // The false flag selects the serializable-object and data-type pass; entity tables
            // stay untouched here.
            InitializeLists(false);
            Log.Write("Serialization manager init OK!", DebugLevel.Info);
        }

        /// <summary>
        /// Initializes entity data.
        /// </summary>
        public static void InitEntities()
        {
            // The true flag fills only the entity table; the object and data-type tables from Init
            // are left as they are.
            InitializeLists(true);

            Log.Write("Serialization manager entities init OK!", DebugLevel.Info);

            // Must follow the table fill above, because the initializers are found by iterating
            // invokableEntities and serializableObjects.
            CallStaticInitializers();

            // call garbage collector to free up some memory
            System.GC.Collect();
        }

        #endregion

        #region Creation

        /// <summary>
        /// Creates an instance of an entity that has specified cached unique code name.
        /// </summary>
        /// <param name="codeName"></param>
        /// <returns></returns>
        public static Entity CreateEntity(string codeName)
        {
            // An unknown codename logs an Error and returns null, so callers loading a level must
            // handle a null entity.
            if (invokableEntities.ContainsKey(codeName) == true)
                return invokableEntities[codeName].Invoke();
            else
            {
                Log.Write("Error in level data: The entity type codename \"" + codeName + "\" could not be found in game assembly.", DebugLevel.Error);
                return null;
            }
        }

        /// <summary>
        /// Returns entity cache data that has the specified codename key.
        /// </summary>
        public static bool GetEntityInvokationInfo(string codeName, out EntityInvokationInfo targetInfo)
        {
            // TryGetValue sets targetInfo to null when the codename is missing; the method still
            // returns false and logs in that case.
            var result = invokableEntities.TryGetValue(codeName, out targetInfo);

            if (result == false)
                Log.Write("The entity type codename \"" + codeName + "\" could not be found in game assembly.", DebugLevel.Error);

            return result;
        }

        /// <summary>
        /// Sets the target objects property value by searching the type it's codename key in cache. 
        /// </summary>
        public static void SetPropertyValue(object target, EntityInvokationInfo targetInfo, string propertyCodeName, string value)
        {
            // Used when the caller already holds the cached info. A property codename missing from
            // info.properties is skipped without any log.
            EditableProperty property;

            if (targetInfo.properties.TryGetValue(propertyCodeName, out property) == true)
            {
                // call set property
                var castedValue = ParseToType(property.Type, value);
                // The string has been converted by ParseToType first. For an unsupported type that
                // call returns the raw string, which is what gets passed on here.
                property.SetValue(target, castedValue);
            }
        }

        /// <summary>
        /// Sets the specified objects property value.
        /// </summary>
        public static void SetPropertyValue(object target, string targetCodeName, string propertyCodeName, object value)
        {
            // Unlike the string overload, this one passes value through unconverted, so it must
            // already be of the property's type.
            EntityInvokationInfo info;

            if (invokableEntities.TryGetValue(targetCodeName, out info) == true)
            {
                EditableProperty property;

                if (info.properties.TryGetValue(propertyCodeName, out property) == true)
                {
                    // call set property
                    property.SetValue(target, value);
                }
                else
                {
                    // property was not found
                    return;
                }
            }
            else
            {
                // An unknown entity codename logs only a Warning here, whereas CreateEntity
                // reports the same case as an Error.
                Log.Write("Error in level data: The entity type codename \"" + targetCodeName + "\" could not be found in game assembly.", DebugLevel.Warning);
                return;
            }
        }

        /// <summary>
        /// Sets the value of the property of the specified object, which belongs to serializable type and 
        /// is found in cache by it's targetCodeName.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="targetCodeName"></param>
        /// <param name="propertyCodeName"></param>
        /// <param name="value"></param>
        public static void SetPropertyValue(object target, string targetCodeName, string propertyCodeName, string value)
        {
            // Looks up the entity codename, then the property codename, then converts the text
            // with ParseToType. An unknown property codename is ignored silently; an unknown
            // entity codename is logged.
            EntityInvokationInfo info;

            if (invokableEntities.TryGetValue(targetCodeName, out info) == true)
            {
                EditableProperty property;

                if (info.properties.TryGetValue(propertyCodeName, out property) == true)
                {
                    // call set property
                    var castvalue = ParseToType(property.Type, value);
                    property.SetValue(target, castvalue);
                }
                else
                {
                    // property was not found
                    return;
                }
            }
            else
            {
                Log.Write("Error in level data: The entity type codename \"" + targetCodeName + "\" could not be found in game assembly.", DebugLevel.Warning);
                return;
            }
        }

        #endregion

        #region Getters

        
        /// <summary>
        /// Returns cached list of types that have ITrueEngineSerializable interface in game code.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<Type, ITrueEngineSerializableDataType> GetSerializableDataTypeList()
        {
            // Returns the cache instance itself, not a copy; changes made by a caller alter what
            // ParseToType sees.
            return serializableDataTypes;
        }

        /// <summary>
        /// Returns cached list of types with entity attribute in game code.
        /// </summary>
        public static Dictionary<string, EntityInvokationInfo> GetEntityInvokationInfoList()
        {
            // Same live instance that CreateEntity and CallStaticInitializers use.
            return invokableEntities;
        }

        /// <summary>
        /// Returns cached list of serializable objects.
        /// </summary>
        public static Dictionary<string, SerializableObjectInfo> GetSerializableObjectList()
        {
            // Same live instance that CallStaticInitializers iterates.
            return serializableObjects;
        }

        /// <summary>
        /// Converts an object to a string using an alternative way than ToString().
        /// Only used for editable entity properties.
        /// </summary>
        public static string ObjectToString(object currentValue)
        {
            // A null input falls through every branch and returns null.
            string result = null;

            // Enums are tested before IFormattable because enums also implement IFormattable and
            // would otherwise be written as names. Here an enum whose underlying value is 2
            // becomes "2", which ParseToType reads back through the same underlying type.
            if (currentValue is Enum)
                result = System.Convert.ChangeType(currentValue, Enum.GetUnderlyingType(currentValue.GetType())).ToString();
            else if (currentValue is IFormattable)
                result = ((IFormattable)currentValue).ToString(null, CultureInfo.InvariantCulture);
            else if (currentValue is ITrueEngineSerializableDataType)
                result = ((ITrueEngineSerializableDataType)currentValue).Serialize();
            else if (currentValue is Array)
                result = ArraySerializer.Serialize((Array)currentValue);
            else if (currentValue != null)
                result = currentValue.ToString();

            return result;
        }

        #endregion

        #region Parsers

        /// <summary>
        /// Tries to parse the specified string into specified type.
        /// </summary>
        public static object ParseToType(Type typeToParseTo, string value)
        {
            // The checks run in order and return at the first matching type. Strings pass through
            // unchanged, enums are rebuilt from their underlying numeric text, and other
            // primitives use culture-bound Parse, which throws on malformed input.
            if (typeToParseTo == typeFloat)
                return float.Parse(value, culture);
            else if (typeToParseTo == typeBool)
                return bool.Parse(value);
            else if (typeToParseTo == typeString)
                return value;
            else if (typeToParseTo.IsEnum == true)
                return Enum.ToObject(typeToParseTo, System.Convert.ChangeType(value, Enum.GetUnderlyingType(typeToParseTo)));
            else if (typeToParseTo == typeInt32)
                return int.Parse(value, culture);
            else if (typeToParseTo == typeInt16)
                return short.Parse(value, culture);
            else if (typeToParseTo == typeInt64)
                return long.Parse(value, culture);
            else if (typeToParseTo == typeDouble)
                return double.Parse(value, culture);
            else if (typeToParseTo == typeLong)
                return long.Parse(value, culture);
            else if (typeToParseTo == typeByte)
                return byte.Parse(value, culture);

            // special arrays
            else if (typeToParseTo == typeFloatArray || typeToParseTo == typeVector2DArray || typeToParseTo == typeVector3DArray)
                return ArraySerializer.DeSerialize(value);

            // normal array
            else if (typeToParseTo.IsArray == true)
            {
                // array
                return ArraySerializer.DeSerialize(value, typeToParseTo);
            }
            else
            {
                // data types -- if are to be added, add in InitializeLists aswell.             
                ITrueEngineSerializableDataType dataType;

                // Only types registered during Init are found here. A miss logs an Error, and the
                // method then falls through to return the original string.
                if (serializableDataTypes.TryGetValue(typeToParseTo, out dataType) == true)
                    return dataType.DeSerialize(value);
                else
                    Log.Write("Couldn't parse level data property \"" + value + "\".", DebugLevel.Error);
            }

            // Reached only by the unmatched-type path; the caller receives the untouched input
            // string.
            return value;
        }


        /// <summary>
        /// Tries to find EditableAttribute's codename parameter from object.
        /// </summary>
        public static string GetEntityCodeName(Entity obj)
        {
            // Scans every attribute without stopping, so if several EditableAttribute instances
            // are returned, the last one's CodeName wins. Returns null when there is none.
            string result = null;

            var type = obj.GetType();

            foreach (var customAttribute in type.GetCustomAttributes(true))
            {
                if (customAttribute is EditableAttribute)
                    result = ((EditableAttribute)customAttribute).CodeName;
            }

            return result;
        }

        /// <summary>
        /// Attempts to find TrueEngineSerializable attributes's codename parameter from object.
        /// </summary>
        public static string GetSerializableObjectCodeName(object obj)
        {
            // Stops at the first TrueEngineSerializableAttribute found and returns null when the
            // type has none.
            string result = null;

            var type = obj.GetType();

            foreach (var customAttribute in type.GetCustomAttributes(true))
            {
                if (customAttribute is TrueEngineSerializableAttribute)
                {
                    result = ((TrueEngineSerializableAttribute)customAttribute).CodeName;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns EntityInvokationInfo by comparing Editables CodeName to cached data.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static EntityInvokationInfo GetEntityInvokationInfo(Entity obj)
        {
            // Returns null either when the type has no EditableAttribute or when its codename is
            // not cached; only the second case writes a log entry.
            var codename = GetEntityCodeName(obj);

            EntityInvokationInfo result = null;

            if (codename != null)
                GetEntityInvokationInfo(codename, out result);

            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes entity and serialization attribute data for the 
        /// serialization classes lookup tables.
        /// </summary>
        static void InitializeLists(bool initEntityLists)
        {
            // counter, classCounter, propertyCounter and customCounter are only incremented in
            // this method; none of them changes what goes into the tables.
            int counter = 0;
            int classCounter = 0;

            // use reflection to go through all types of classes
            if (types == null)
                types = GetTypes();

            // Each type is checked for class attributes first. Then, on the non-entity pass only,
            // its interfaces are checked, so one type can land in both the object table and the
            // data-type table.
            for (Int32 i = 0, l = types.Length; i < l; i++)
            {
                Type type = types[i];

                object[] customAttributes = type.GetCustomAttributes(true);
                int customAttrCount = customAttributes.Length;

                if (customAttrCount > 0)
                {
                    for (int index = 0; index < customAttrCount; index++)
                    {
                        var attr = customAttributes[index];
                        // parse custom attributes of type EditableAttribute from the class

                        // entities
                        if (initEntityLists == true)
                        {
                            // Properties of an entity type are included only when they carry an
                            // EditableAttribute, and they are keyed by that attribute's CodeName,
                            // not by the property name.
                            var entityAttribute = attr as EditableAttribute;
                            if (entityAttribute != null)
                            {
                                classCounter++;

                                // get properties of the type

                                // add to table as key type kind of :DD
                                var properties = new Dictionary<string, EditableProperty>();

                                int propertyCounter = 0;
                                int customCounter = 0;

                                var propertyInfoList = type.GetProperties();
                                foreach (var p in propertyInfoList)
                                {
                                    propertyCounter++;

                                    var customPropertyAttributes = p.GetCustomAttributes(true);
                                    foreach (var c in customPropertyAttributes)
                                    {
                                        if (c is EditableAttribute)
                                        {
                                            counter++;
                                            var editablePropertyAttribute = (EditableAttribute)c;

                                            customCounter++;

                                            // A duplicate property codename on the same entity is
                                            // logged, and the first property keeps the key;
                                            // continue moves on to the property's next attribute.
                                            if (properties.ContainsKey(editablePropertyAttribute.CodeName) == true)
                                            {
                                                // something is wrong
                                                Log.Write("An property with the key \"" + editablePropertyAttribute.CodeName +
                                                    "\" has already been added for the entity \"" + entityAttribute.CodeName + "\" in EntityAttributeManager.",
                                                    DebugLevel.Error);

                                                continue;
                                            }

                                            properties.Add(editablePropertyAttribute.CodeName, 
                                                new EditableProperty(p, editablePropertyAttribute.CodeName, editablePropertyAttribute.Info, editablePropertyAttribute.EditorImageName, editablePropertyAttribute));
                                        }
                                    }
                                }


                                // add to editable entity lookup table
                                var entityCodeName = entityAttribute.CodeName;

                                // When two entity types share a codename, the first one scanned
                                // keeps it and the later one is skipped without a log. Engine
                                // types come before game types in the array.
                                if (invokableEntities.ContainsKey(entityCodeName) == true)
                                {
                                    // something is wrong
                                }
                                else
                                    invokableEntities.Add(entityCodeName, new EntityInvokationInfo(type, properties, entityAttribute));

                                // Only the first EditableAttribute on a class is used; other
                                // attributes on that class are not examined on this pass.
                                break;
                            }
                        }
                        else
                        {
                            // objects
                            var serializableAttribute = attr as TrueEngineSerializableAttribute;
                            if (serializableAttribute != null)
                            {
                                // Same scheme as for entities, but keyed by
                                // TrueEngineSerializableAttribute codenames, and each property
                                // also stores the attribute's DefaultValue.
                                var serializableObjectProperties = new Dictionary<string, EditableProperty>();
                                var propertyInfoList = type.GetProperties();
                                foreach (var p in propertyInfoList)
                                {
                                    var customPropertyAttributes = p.GetCustomAttributes(true);
                                    foreach (var c in customPropertyAttributes)
                                    {
                                        if (c is TrueEngineSerializableAttribute)
                                        {
                                            var info = (TrueEngineSerializableAttribute)c;
                                            if (serializableObjectProperties.ContainsKey(info.CodeName) == true)
                                            {
                                                // something is wrong
                                                Log.Write("An property with the serialization key \"" + info.CodeName
                                                    + "\" has already been added for the object \"" + serializableAttribute.CodeName
                                                    + "\" in SerializationManager.", DebugLevel.Error);

                                                continue;
                                            }

                                            var prop = new EditableProperty(p, info.CodeName, null, null, null);
                                            prop.DefaultValue = info.DefaultValue;
                                            serializableObjectProperties.Add(info.CodeName, prop);
                                        }
                                    }
                                }

                                // Add throws if another type already registered this codename, and
                                // this pass has no duplicate check.
                                serializableObjects.Add(serializableAttribute.CodeName, new SerializableObjectInfo(type, serializableObjectProperties, serializableAttribute));

                                // Only the first TrueEngineSerializableAttribute on a class
                                // registers it.
                                break;
                            }
                        }
                    }
                }

                if (initEntityLists == false)
                {
                    // check if serializable data is present
                    var interfaces = type.GetInterfaces();
                    for (int f = 0, fl = interfaces.Length; f < fl; f++)
                    {
                        var iface = interfaces[f];

                        // add data types to serialization manager
                        if (iface == typeITrueEngineSerializable && iface.IsAssignableFrom(type.BaseType) == false)
                        {
                            // make sure the same interface isn't implemented in the inherited classes
                            var data = (ITrueEngineSerializableDataType)Activator. CreateInstance(type);
                            serializableDataTypes.Add(type, data);
                            break; // implemented interface so stop search
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls static methods that have been flagged with EntityStaticInitializerAttribute.
        /// </summary>
        static void CallStaticInitializers()
        {
            // Runs only NonPublic static methods tagged EntityStaticInitializerAttribute. They are
            // invoked with no arguments, so a tagged method that declares parameters makes Invoke
            // throw.
            foreach (var info in invokableEntities)
            {
                var methods = info.Value.Type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic);

                foreach (var m in methods)
                {
                    var customAttributes = m.GetCustomAttributes(typeof(EntityStaticInitializerAttribute), true);
                    if (customAttributes.Length > 0)
                        m.Invoke(null, null);
                }

                // populate shared fields that have key
                var fields = info.Value.Type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                foreach (var field in fields)
                {
                    var keyAttrs = field.GetCustomAttributes(typeof(FieldStaticInitAttribute), true);
                    if (keyAttrs.Length > 0)
                    {
                        // Only the first FieldStaticInitAttribute on a field is read. A null key,
                        // or a lookup that returns null, leaves the field as it was.
                        var key = ((FieldStaticInitAttribute)keyAttrs[0]).Key;

                        object obj = null;
                        if (key != null)
                        {
                            // Field types are matched exactly, so a field declared with any other
                            // type, including a subtype of these, is not populated.
                            if (field.FieldType == typeof(IShaderTexture))
                                obj = GraphicsManager.GetShaderTexture(key);
                            else if (field.FieldType == typeof(ITexture))
                                obj = GraphicsManager.GetTexture(key);
                            else if (field.FieldType == typeof(ISound))
                                obj = SoundManager.Get(key);
                            else if (field.FieldType == typeof(string))
                                obj = TranslationManager.Get(key);
                            else if (field.FieldType == typeof(TranslatedString))
                                obj = TranslationManager.GetWrapped(key);
                        }

                        if (obj != null)
                            field.SetValue(null, obj);
                    }
                }
            }

            // Serializable object types get only their tagged static methods invoked; their static
            // fields are not populated.
            foreach (var info in serializableObjects)
            {
                var methods = info.Value.Type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic);

                foreach (var m in methods)
                {
                    var customAttributes = m.GetCustomAttributes(typeof(EntityStaticInitializerAttribute), true);
                    if (customAttributes.Length > 0)
                        m.Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// Returns game code types from referred external assembly cached name.
        /// </summary>
        /// <returns></returns>
        static Type[] GetTypes()
        {
            Log.Write("Getting engine assembly types.", DebugLevel.Info);

            Type[] result = null;

            try
            {
                // Engine types fill the start of the array and game types are appended after them.
                // For example, 100 engine types and 40 game types give a 140-slot array with the
                // game types at indices 100 to 139.
                var engineAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                result = engineAssembly.GetTypes();

                Log.Write("Getting game assembly types.", DebugLevel.Info);

                // Assembly.Load resolves the configured game assembly name.
                var assembly = System.Reflection.Assembly.Load(PrivateConfig.GameCodeName);
                var types = assembly == engineAssembly ? new Type[0] : assembly.GetTypes(); // a program that is its own game has its types once
                int totalSize = result.Length;
                System.Array.Resize(ref result, totalSize + types.Length);
                types.CopyTo(result, totalSize);
            }
            catch (Exception ex)
            {
                // After an exception the partial result is returned: engine types alone if the
                // game assembly step failed, or null if reading the engine types failed.
                Log.Write("An exception occured while loading types: ", ex, DebugLevel.Error);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Filled by the first InitializeLists call and reused by the second, so both passes see
        /// the same type order.
        /// </summary>
        static Type[] types;
    }
}
