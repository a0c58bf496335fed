/*
 * Loads an ITextStyle from a full file name, a key, a size and a TextRenderingStyle.
 */
using System;

namespace TE
{
    public interface ITextCore
    {
        ITextStyle Load(string fullFilename, String key, int size, TextRenderingStyle style);
    }
}
