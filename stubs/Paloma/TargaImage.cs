/*
 * Stand-in for the Paloma TargaImage library the engine loaded .tga textures with. Only the one
 * call the engine makes is here: LoadTargaImage(path, ref width, ref height), which decodes a TGA
 * file into 32-bit BGRA pixels, rows top first (the layout OpenGL_Texture wraps in an SDL surface
 * with an ARGB8888 mask). It reads true-colour (24 or 32 bit) and greyscale (8 bit) images, raw or
 * run-length encoded, in any of the four origin corners.
 */
using System;
using System.IO;

namespace Paloma
{
    public static class TargaImage
    {
        const int HeaderSize = 18;

        const int TypeTrueColor = 2;
        const int TypeGreyscale = 3;
        const int TypeTrueColorRle = 10;
        const int TypeGreyscaleRle = 11;

        public static byte[] LoadTargaImage(string fileName, ref int width, ref int height)
        {
            byte[] file = File.ReadAllBytes(fileName);
            if (file.Length < HeaderSize)
            {
                throw new InvalidDataException("TGA file '" + fileName + "' is shorter than its header.");
            }

            int idLength = file[0];
            int colorMapType = file[1];
            int imageType = file[2];
            int colorMapLength = file[5] | (file[6] << 8);
            int colorMapEntryBits = file[7];
            width = file[12] | (file[13] << 8);
            height = file[14] | (file[15] << 8);
            int pixelBits = file[16];
            int descriptor = file[17];

            bool greyscale = imageType == TypeGreyscale || imageType == TypeGreyscaleRle;
            bool rle = imageType == TypeTrueColorRle || imageType == TypeGreyscaleRle;
            // Colour-mapped images (types 1 and 9) and 16-bit true colour throw
            // NotSupportedException here, whereas the Paloma TargaImage library also decodes those
            // formats.
            bool supported = (imageType == TypeTrueColor || imageType == TypeTrueColorRle) ? (pixelBits == 24 || pixelBits == 32) : (greyscale && pixelBits == 8);
            if (!supported)
            {
                throw new NotSupportedException("TGA file '" + fileName + "' has image type " + imageType + " with " + pixelBits + " bits per pixel; only 24/32-bit true colour and 8-bit greyscale are read.");
            }

            int bytesPerPixel = pixelBits / 8;
            int position = HeaderSize + idLength + (colorMapType == 1 ? colorMapLength * ((colorMapEntryBits + 7) / 8) : 0);
            int pixelCount = width * height;

            // Pixels as stored: in file order, bytesPerPixel each.
            byte[] stored = new byte[pixelCount * bytesPerPixel];
            if (rle)
            {
                int written = 0;
                while (written < stored.Length)
                {
                    int packet = ReadByte(file, position++, fileName);
                    int count = (packet & 0x7f) + 1;
                    if (written + count * bytesPerPixel > stored.Length)
                    {
                        throw new InvalidDataException("TGA file '" + fileName + "' has a run past the end of the image.");
                    }
                    if ((packet & 0x80) != 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            CopyBytes(file, position, stored, written, bytesPerPixel, fileName);
                            written += bytesPerPixel;
                        }
                        position += bytesPerPixel;
                    }
                    else
                    {
                        CopyBytes(file, position, stored, written, count * bytesPerPixel, fileName);
                        written += count * bytesPerPixel;
                        position += count * bytesPerPixel;
                    }
                }
            }
            else
            {
                CopyBytes(file, position, stored, 0, stored.Length, fileName);
            }

            // Descriptor bit 5 set: the first stored row is the top one; bit 4 set: rows run right to left.
            bool topFirst = (descriptor & 0x20) != 0;
            bool rightToLeft = (descriptor & 0x10) != 0;

            byte[] bgra = new byte[pixelCount * 4];
            for (int storedRow = 0; storedRow < height; storedRow++)
            {
                int row = topFirst ? storedRow : height - 1 - storedRow;
                for (int storedColumn = 0; storedColumn < width; storedColumn++)
                {
                    int column = rightToLeft ? width - 1 - storedColumn : storedColumn;
                    int source = (storedRow * width + storedColumn) * bytesPerPixel;
                    int target = (row * width + column) * 4;
                    if (greyscale)
                    {
                        bgra[target] = bgra[target + 1] = bgra[target + 2] = stored[source];
                        bgra[target + 3] = 255;
                    }
                    else
                    {
                        bgra[target] = stored[source];
                        bgra[target + 1] = stored[source + 1];
                        bgra[target + 2] = stored[source + 2];
                        bgra[target + 3] = bytesPerPixel == 4 ? stored[source + 3] : (byte)255;
                    }
                }
            }

            return bgra;
        }

        static byte ReadByte(byte[] file, int position, string fileName)
        {
            if (position >= file.Length)
            {
                throw new InvalidDataException("TGA file '" + fileName + "' ends inside its pixel data.");
            }
            return file[position];
        }

        static void CopyBytes(byte[] file, int position, byte[] target, int targetPosition, int count, string fileName)
        {
            if (position + count > file.Length)
            {
                throw new InvalidDataException("TGA file '" + fileName + "' ends inside its pixel data.");
            }
            Buffer.BlockCopy(file, position, target, targetPosition, count);
        }
    }
}
