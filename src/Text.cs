using OpenTK;
using TE.Content;
using TE.Graphics;
using TE.Rendering;
using TE.Utility;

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
