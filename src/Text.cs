/*
 * Declares text rendering options: the single OpenGL_Gdi implementation, six font styles and three
 * horizontal alignments.
 */
using OpenTK;
using TE.Graphics;

namespace TE
{
    public enum TextImplementations
    {
        OpenGL_Gdi
    }

    public enum TextRenderingStyle
    {
        Normal,
        Italic,
        Bold,
        BoldItalic,
        Strikeout,
        Underline
    }

    public enum TextAlignment
    {
        Left,
        Right,
        Center
    }
}
