using System.IO;

namespace TE
{
    public partial class ImageFileHeaderReader
    {
        /// <summary>
        /// A TGA header keeps the width and height as little-endian 16-bit values at bytes 12 to 15.
        /// </summary>
        private static Vector2i GetTgaInfo(FileStream fileStream)
        {
            byte[] header = new byte[18];
            fileStream.Read(header, 0, header.Length);

            return new Vector2i(header[12] | (header[13] << 8), header[14] | (header[15] << 8));
        }
    }
}
