/*
 * A disposable font style that measures text width and height, reports a line height, toggles a
 * correction flag, and draws strings. The DrawString overloads build up step by step: first scale
 * and angle, then an alignment or a blending mode, then a character range.
 */
using System;

namespace TE
{
    public interface ITextStyle : IDisposable
    {
        string AssetName { get; }

        float GetWidth(string text);
        float GetHeight(string text);
        float LineHeight { get; }  

        void SetCorrection(bool on);
        
        /// <summary>
        /// The shortest overload has only a position, a z value and a color; each longer overload
        /// adds parameters to the end of that list.
        /// </summary>
        void DrawString(string text, float x, float y, float z, ColorF color);
        void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle);
        void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, BlendingMode blending);
        void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format);
        void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format, BlendingMode blending);
        /// <summary>
        /// startIndex and endIndex pick part of the text. The contract does not say whether
        /// endIndex is inclusive, so check callers before changing how the range is handled.
        /// </summary>
        void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format, int startIndex, int endIndex);
        void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format, int startIndex, int endIndex, BlendingMode blending);
    }
}
