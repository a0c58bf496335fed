/*
 * Turns a value into a String and back; DeSerialize returns object, so callers must cast the
 * result.
 */
using System;

namespace TE
{
    public interface ITrueEngineSerializableDataType
    {
        String Serialize();
        object DeSerialize(String s);
    }
}
