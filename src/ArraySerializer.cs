/*
 * Turns float, Vector2D, Vector3D and ITrueEngineSerializableDataType arrays into a single string
 * and back again. Serialize writes a one-character type tag, then the element count, then the
 * elements. DeSerialize splits the string, reads the tag from the first field and the count from
 * the second, and parses the remaining fields starting at index 2. Numeric arrays use spaces
 * between fields. Serializable-type arrays use commas and CSV-escape each element, so a caller of
 * DeSerialize must pass the array type to switch to CSV splitting. Every Serialize call reuses one
 * static StringBuilder.
 */
using System;
using System.Text;
using System.Collections.Generic;
using AdvanceMath;
using System.Linq;

namespace TE
{
    /// <summary>
    /// Provides methods to serialize and deserialize 
    /// arrays to and from a string.
    /// </summary>
    public static class ArraySerializer
    {
        /// <summary>
        /// Split argument for the space-separated numeric formats. It can be declared above
        /// CHAR_SPLITTER because a const is fixed at compile time.
        /// </summary>
        static char[] CHAR_SPLITTER_ARRAY = new char[] { CHAR_SPLITTER };

        const char CHAR_SPLITTER = ' ';
        const char CHAR_SPLITTER_CSV = ',';
        const char CHAR_FLOAT = 'F';
        const char CHAR_VECTOR2D = '2';
        const char CHAR_VECTOR3D = '3';
        const char CHAR_TRUEENGINE_SERIALIZABLE_DATATYPE = 'S';

        static Type typeFloatArray = typeof(float[]);
        static Type typeVector2DArray = typeof(Vector2D[]);
        static Type typeVector3DArray = typeof(Vector3D[]);
        static Type typeTrueEngineSerializableDataTypeArray = typeof(ITrueEngineSerializableDataType[]);

        static StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Maps an exact array type to its tag. It is consulted only when the element type does not
        /// itself implement ITrueEngineSerializableDataType. A type missing here makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        static Dictionary<Type, char> typeChars = new Dictionary<Type, char>()
        {
            { typeFloatArray, CHAR_FLOAT },
            { typeVector2DArray, CHAR_VECTOR2D },
            { typeVector3DArray, CHAR_VECTOR3D },
            { typeTrueEngineSerializableDataTypeArray, CHAR_TRUEENGINE_SERIALIZABLE_DATATYPE }
        };

        public static string Serialize(Array array)
        {
            // sb is static and shared by all calls, so it is emptied first. The result is copied
            // out with ToString at the end.
            sb.Remove(0, sb.Length);
            int count = array.Length;

            var type = array.GetType();

            char typeChar;

            if (type.HasElementType)
            {
                // Any concrete element type that implements the interface is tagged 'S', even
                // though its array type is not a key in typeChars. An array declared as
                // ITrueEngineSerializableDataType[] does not match here, because GetInterfaces on
                // an interface does not return the interface itself. That array is found through
                // the dictionary entry instead.
                bool isITrueEngineSerializableDataType = type
                    .GetElementType()
                    .GetInterfaces()
                    .Contains(typeof(ITrueEngineSerializableDataType));

                if (isITrueEngineSerializableDataType)
                {
                    typeChar = CHAR_TRUEENGINE_SERIALIZABLE_DATATYPE;
                }
                else
                {
                    typeChar = typeChars[type];
                }
            }
            else
            {
                typeChar = typeChars[type];
            }

            sb.Append(typeChar);

            switch (typeChar)
            {
                // Example: a two-element float array gives F 2 a b, where a and b are the
                // invariant strings of the two values.
                case CHAR_FLOAT:
                    {
                        sb.Append(CHAR_SPLITTER);
                        sb.Append(count);

                        for (int i = 0; i < count; i++)
                        {
                            sb.Append(CHAR_SPLITTER);
                            sb.Append(ValueTypeStringConverter.ToStringInvariant((float)array.GetValue(i)));
                        }
                        break;
                    }
                // Each vector takes two fields, X then Y. Because the tag itself is '2', two
                // vectors give 2 2 x0 y0 x1 y1.
                case CHAR_VECTOR2D:
                    {
                        sb.Append(CHAR_SPLITTER);
                        sb.Append(count);

                        for (int i = 0; i < count; i++)
                        {
                            Vector2D v = (Vector2D)array.GetValue(i);

                            sb.Append(CHAR_SPLITTER);
                            sb.Append(ValueTypeStringConverter.ToStringInvariant(v.X));
                            sb.Append(CHAR_SPLITTER);
                            sb.Append(ValueTypeStringConverter.ToStringInvariant(v.Y));
                        }
                        break;
                    }
                // Same layout as the Vector2D case, with three fields per vector: X, Y and Z.
                case CHAR_VECTOR3D:
                    {
                        sb.Append(CHAR_SPLITTER);
                        sb.Append(count);

                        for (int i = 0; i < count; i++)
                        {
                            Vector3D v = (Vector3D)array.GetValue(i);

                            sb.Append(CHAR_SPLITTER);
                            sb.Append(ValueTypeStringConverter.ToStringInvariant(v.X));
                            sb.Append(CHAR_SPLITTER);
                            sb.Append(ValueTypeStringConverter.ToStringInvariant(v.Y));
                            sb.Append(CHAR_SPLITTER);
                            sb.Append(ValueTypeStringConverter.ToStringInvariant(v.Z));
                        }
                        break;
                    }
                // Commas separate the tag, the count and the elements here. Each element's own
                // Serialize text goes through Csv.Escape, so an element containing a comma, quote
                // or newline is quoted and stays one field when Csv.Split reads it back.
                case CHAR_TRUEENGINE_SERIALIZABLE_DATATYPE:
                    {
                        sb.Append(CHAR_SPLITTER_CSV);
                        sb.Append(count);

                        for (int i = 0; i < count; i++)
                        {
                            string serialized = Csv.Escape(((ITrueEngineSerializableDataType)array.GetValue(i)).Serialize());

                            sb.Append(CHAR_SPLITTER_CSV);
                            sb.Append(serialized);
                        }
                        break;
                    }
            }

            return sb.ToString();
        }

        public static Array DeSerialize(string s)
        {
            // With no type given the string is split on spaces, so this overload reads only the F,
            // 2 and 3 formats.
            return ArraySerializer.DeSerialize(s, null);
        }

        public static Array DeSerialize(string s, Type csvUnderlyingType)
        {
            // Fields 0 and 1 hold the tag and the count, so elements start at field 2.
            const int startOffset = 2;

            int Id;
            int count;

            // Null or empty input yields null rather than an empty array.
            if (string.IsNullOrEmpty(s)) return null;

            string[] sp;

            // The splitter is chosen by csvUnderlyingType, not by the tag, so the caller must know
            // which format the string holds.
            if (csvUnderlyingType == null)
                sp = s.Split(CHAR_SPLITTER_ARRAY);
            else
                sp = Csv.Split(s, StringSplitOptions.None);

            // The tag is the first character of field 0, widened to int so it can be matched
            // against the char constants.
            Id = sp[0][0];

            // Parsing reads exactly count elements and ignores any extra fields. Fewer fields than
            // count make the loops index past the end of sp and throw IndexOutOfRangeException.
            count = ValueTypeStringConverter.Int(sp[1]);

            object result = null;

            switch (Id)
            {
                case CHAR_FLOAT:
                    {
                        float[] nr = new float[count];
                        // count becomes the end index into sp. For count 3 the loop reads sp[2]
                        // through sp[4], while j fills nr from 0.
                        count += startOffset;
                        int j = 0;
                        for (int i = startOffset; i < count; i++)
                        {
                            nr[j] = ValueTypeStringConverter.Float(sp[i]);
                            j++;
                        }
                        result = nr;
                        break;
                    }

                case CHAR_VECTOR2D:
                    {
                        Vector2D[] nr = new Vector2D[count];
                        // For 2 vectors the end index becomes 2*2+2 = 6. So i takes 2 and 4,
                        // reading the pairs sp[2],sp[3] and sp[4],sp[5].
                        count *= 2;
                        count += startOffset;
                        int j = 0;
                        for (int i = startOffset; i < count; i += 2)
                        {
                            nr[j].X = ValueTypeStringConverter.Float(sp[i]);
                            nr[j].Y = ValueTypeStringConverter.Float(sp[i + 1]);
                            j++;
                        }
                        result = nr;
                        break;
                    }

                case CHAR_VECTOR3D:
                    {
                        Vector3D[] nr = new Vector3D[count];
                        // Three fields per vector: for 2 vectors the end index is 2*3+2 = 8, and i
                        // takes 2 and 5.
                        count *= 3;
                        count += startOffset;
                        int j = 0;
                        for (int i = startOffset; i < count; i += 3)
                        {
                            nr[j].X = ValueTypeStringConverter.Float(sp[i]);
                            nr[j].Y = ValueTypeStringConverter.Float(sp[i + 1]);
                            nr[j].Z = ValueTypeStringConverter.Float(sp[i + 2]);

                            j++;
                        }
                        result = nr;
                        break;
                    }
                case CHAR_TRUEENGINE_SERIALIZABLE_DATATYPE:
                    {
                        // csvUnderlyingType must be the array type, for example Foo[]. Its element
                        // type picks both the registered parser and the element type of the
                        // created array.
                        Type type = csvUnderlyingType.GetElementType();

                        ITrueEngineSerializableDataType serializableDataType;
                        // The element type is expected to have an entry in this list. The
                        // registered instance then parses every element.
                        SerializationManager.GetSerializableDataTypeList().TryGetValue(type, out serializableDataType);

                        // Array.CreateInstance builds an array of the runtime element type, so the
                        // caller can cast the result to that exact array type.
                        Array arr = Array.CreateInstance(type, count);

                        count += startOffset;
                        int j = 0;
                        for (int i = startOffset; i < count; i++)
                        {
                            // Csv.Unescape strips the surrounding quotes and doubled quotes that
                            // Csv.Escape added in Serialize.
                            arr.SetValue(serializableDataType.DeSerialize(Csv.Unescape(sp[i])), j);
                            j++;
                        }

                        result = arr;
                        break;
                    }
            }

            // An unknown tag leaves result null, so null is returned.
            return (Array)result;
        }
    }
}
