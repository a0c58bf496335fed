/*
 * A value-type RGBA colour with float components. It converts to and from System.Drawing.Color and
 * a packed uint through the Matf byte helpers. It supports component-wise arithmetic and exact
 * equality, and serializes as invariant-culture text.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace TE
{
    /// <summary>
    /// An RGBA colour with float components, 0 to 1.
    /// </summary>
    public struct ColorF : ITrueEngineSerializableDataType
    {
        public float R;
        public float G;
        public float B;
        public float A;

        /// <summary>
        /// Alpha defaults to 1, fully opaque.
        /// </summary>
        public ColorF(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public ColorF(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Each named colour is built anew from System.Drawing.Color on every access.
        /// </summary>
        public static ColorF White { get { return FromColor(Color.White); } }
        public static ColorF Black { get { return FromColor(Color.Black); } }
        public static ColorF Transparent { get { return new ColorF(0f, 0f, 0f, 0f); } }
        public static ColorF Red { get { return FromColor(Color.Red); } }
        public static ColorF Blue { get { return FromColor(Color.Blue); } }
        public static ColorF LightBlue { get { return FromColor(Color.LightBlue); } }
        public static ColorF OrangeRed { get { return FromColor(Color.OrangeRed); } }
        public static ColorF ForestGreen { get { return FromColor(Color.ForestGreen); } }
        public static ColorF DarkRed { get { return FromColor(Color.DarkRed); } }

        /// <summary>
        /// True when the colour gives no light: red, green and blue are all zero.
        /// </summary>
        public bool IsPitchBlack
        {
            get { return R <= 0f && G <= 0f && B <= 0f; }
        }

        public static ColorF FromColor(Color color)
        {
            // Every byte, alpha included, is scaled by Matf.ColorbyteToFloatMultiplier.
            return new ColorF(color.R * Matf.ColorbyteToFloatMultiplier, color.G * Matf.ColorbyteToFloatMultiplier,
                color.B * Matf.ColorbyteToFloatMultiplier, color.A * Matf.ColorbyteToFloatMultiplier);
        }

        /// <summary>
        /// The colour as a System.Drawing.Color; components outside 0..1 are clamped.
        /// </summary>
        public Color ToColor()
        {
            // Color.FromArgb takes alpha first, hence the argument order.
            return Color.FromArgb(Matf.ColorFloatToByte(A), Matf.ColorFloatToByte(R), Matf.ColorFloatToByte(G), Matf.ColorFloatToByte(B));
        }

        /// <summary>
        /// The colour packed as 0xRRGGBBAA.
        /// </summary>
        public uint ToRGBAUint()
        {
            // R goes to the top byte and A to the lowest, each converted by Matf.ColorFloatToByte.
            return ((uint)Matf.ColorFloatToByte(R) << 24) | ((uint)Matf.ColorFloatToByte(G) << 16)
                | ((uint)Matf.ColorFloatToByte(B) << 8) | Matf.ColorFloatToByte(A);
        }

        /// <summary>
        /// Corrects the colour in place into the displayable range: every component is clamped to 0..1.
        /// </summary>
        public void ColorCorrect()
        {
            // This mutates the struct in place, so calling it on a copy returned by a property or
            // indexer changes only that copy.
            R = Matf.ClampToZeroOneRange(R);
            G = Matf.ClampToZeroOneRange(G);
            B = Matf.ClampToZeroOneRange(B);
            A = Matf.ClampToZeroOneRange(A);
        }

        public static ColorF operator +(ColorF left, ColorF right)
        {
            // The arithmetic operators do not clamp, so a sum can go above 1 until ColorCorrect is
            // called.
            return new ColorF(left.R + right.R, left.G + right.G, left.B + right.B, left.A + right.A);
        }

        public static ColorF operator -(ColorF left, ColorF right)
        {
            return new ColorF(left.R - right.R, left.G - right.G, left.B - right.B, left.A - right.A);
        }

        public static ColorF operator *(ColorF color, float scalar)
        {
            return new ColorF(color.R * scalar, color.G * scalar, color.B * scalar, color.A * scalar);
        }

        public static ColorF operator *(float scalar, ColorF color)
        {
            return color * scalar;
        }

        public static bool operator ==(ColorF left, ColorF right)
        {
            // This is exact float comparison; colours that differ by rounding are unequal.
            return left.R == right.R && left.G == right.G && left.B == right.B && left.A == right.A;
        }

        public static bool operator !=(ColorF left, ColorF right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is ColorF && this == (ColorF)obj;
        }

        public override int GetHashCode()
        {
            // The multipliers are powers of 31 (31, 31², 31³), which spreads the four component
            // hashes apart.
            return R.GetHashCode() ^ (G.GetHashCode() * 31) ^ (B.GetHashCode() * 961) ^ (A.GetHashCode() * 29791);
        }

        /// <summary>
        /// The colour as "R G B A" in invariant culture.
        /// </summary>
        public string Serialize()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", R, G, B, A);
        }

        public object DeSerialize(string s)
        {
            // Empty entries are dropped, so repeated spaces between components do no harm.
            string[] parts = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Alpha is optional and defaults to 1, so "1 0.5 0" gives (1, 0.5, 0, 1). Fewer than
            // three parts throws, and the result is a new boxed value that leaves this one
            // unchanged.
            return new ColorF(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture),
                float.Parse(parts[2], CultureInfo.InvariantCulture), parts.Length > 3 ? float.Parse(parts[3], CultureInfo.InvariantCulture) : 1f);
        }
    }
}
