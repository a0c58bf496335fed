/*
 * Supplies the String displayed for an item through a single method.
 */
using System;

namespace TE
{
    public interface ITrueEngineSerializableEditableCollectionItem
    {
        String GetDisplayText();
    }
}
