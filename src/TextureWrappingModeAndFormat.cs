/*
 * Two texture enums: how sampling outside a texture wraps, kept as fixed numeric values, and the
 * pixel format, stored in one byte.
 */
using System.Drawing.Imaging;
using AdvanceMath.Geometry2D;
using TE.Graphics;
using AdvanceMath;

namespace TE
{
    public enum TextureWrappingMode
    {
        Clamp = 0x2900,
        Repeat = 0x2901,
        ClampToBorder = 0x812D,
        ClampToEdge = 0x812F,
        MirroredRepeat = 0x8370
    }
    
    public enum TextureFormat : byte
    {
        Rgba,
        RgbaS3tcDxt1,
        RgbaS3tcDxt3,
        RgbaS3tcDxt5,
        Luminance
    }
}
