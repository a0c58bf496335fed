/*
 * Reads per-texture settings from an ini-style file, reads image dimensions from file headers
 * without decoding pixels, and stores texture atlas layouts as pipe-separated text.
 * FindSettingFile searches for a settings file near the image and then up the directory tree; the
 * TextureSettings constructor parses such a file. GetImageSize picks a header parser by file
 * extension and returns whatever size that parser reads. Serialize and Parse must keep the same
 * twelve-field order per image, and LoadFrom goes through ClassSerializer and then records the
 * source file name.
 */
using AdvanceMath;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace TE
{
    /// <summary>
    /// Per-texture options read from the TextureSettings section of a settings file. Keys missing
    /// from the file take the defaults passed in the constructor.
    /// </summary>
    public struct TextureSettings
    {
        public bool centerAuto;
        public float centerX;
        public float centerY;

        public bool generatePoly;
        public int polyPrecision;
        public byte polyGenerationAlphaTolerance;

        public bool correctCenterOffset;

        public TextureWrappingMode wrappingMode;

        public bool dontPreload;

        public TextureFormat format;

        internal bool dontTryLoadingMips;

        public TextureSettings(string fullFileName)
        {
            IniParser parser = new IniParser(fullFileName, false);
            // Turned off so that absent keys simply take the listed defaults.
            parser.ReportUnfoundSettings = false;

            this.centerAuto = parser.GetSettingBool("TextureSettings", "centerAuto", true);
            this.centerX = parser.GetSettingFloat("TextureSettings", "centerX", 0);
            this.centerY = parser.GetSettingFloat("TextureSettings", "centerY", 0);

            // generatePoly is not read from the file and always starts false; the polygon
            // precision and alpha tolerance are still read.
            this.generatePoly = false;
            this.polyPrecision = parser.GetSettingInt("TextureSettings", "polyPrecision", 10);
            this.polyGenerationAlphaTolerance = parser.GetSettingByte("TextureSettings", "polyAlphaTolerance", 20);

            this.correctCenterOffset = parser.GetSettingBool("TextureSettings", "correctCenterOffset", false);

            // The wrapping mode is matched by exact, case-sensitive name. Any unrecognised string
            // falls back to ClampToEdge, as does a missing key.
            string wrappingModeAsString = parser.GetSettingString("TextureSettings", "wrappingMode", "ClampToEdge");
            switch (wrappingModeAsString)
            {
                case "Clamp":
                    this.wrappingMode = TextureWrappingMode.Clamp;
                    break;
                case "ClampToEdge":
                    this.wrappingMode = TextureWrappingMode.ClampToEdge;
                    break;
                case "ClampToBorder":
                    this.wrappingMode = TextureWrappingMode.ClampToBorder;
                    break;
                case "Repeat":
                    this.wrappingMode = TextureWrappingMode.Repeat;
                    break;
                case "MirroredRepeat":
                    this.wrappingMode = TextureWrappingMode.MirroredRepeat;
                    break;
                default:
                    this.wrappingMode = TextureWrappingMode.ClampToEdge;
                    break;
            }

            this.dontPreload = parser.GetSettingBool("TextureSettings", "dontPreload", false);
            // The byte read from the file is cast straight to TextureFormat, with 0 as the
            // default.
            this.format = (TextureFormat)parser.GetSettingByte("TextureSettings", "format", 0);

            this.dontTryLoadingMips = false;
        }

        /// <summary>
        /// Removes the #normal and #gloss markers so that variant images share their base image's
        /// settings. It looks in the image's folder for a settings file named after the image, then
        /// for the default settings file. If neither exists, it moves up the tree and repeats. When
        /// the next step up would reach the Data directory, it logs an error and returns the last
        /// path tried, which does not exist.
        /// </summary>
        public static string FindSettingFile(string fullPathAndName)
        {
            string normalIdent = "#normal";
            string glossIdent = "#gloss";

            fullPathAndName = fullPathAndName.Replace(normalIdent, "").Replace(glossIdent, "");

            // The settings file keeps the image's base name with the texture-settings extension:
            // for example, rock#normal.png and rock.png both look for rock with that extension.
            string settingsFileName = Path.ChangeExtension(Path.GetFileName(fullPathAndName), FileHandling.FileExtensionTextureAssetSettings);
            string fullPath = Path.GetDirectoryName(fullPathAndName) + FileHandling.DirectorySeparator;
            string testFilePath = fullPath + settingsFileName;
            while (!File.Exists(testFilePath)) //Config file could not be found in same directory as image. Traverse up directory tree to find config file.
            {
                testFilePath = fullPath + FileHandling.DirectorySeparator + FileHandling.DefaultSettingFileName;
                if (!File.Exists(testFilePath))
                {
                    // Moves the search up the directory tree before trying the image-named file
                    // again.
                    fullPath = Path.GetDirectoryName(fullPath);
                    if (fullPath + FileHandling.DirectorySeparator == FileHandling.PathData) //Upper most traversion should stop at the "Data" directory.
                    {
                        Log.Write("Could not find config file for the texture " + fullPathAndName, DebugLevel.Error);
                        break;
                    }
                    testFilePath = fullPath + FileHandling.DirectorySeparator + settingsFileName;
                }
            }
            return testFilePath;
        }
    }


    /// <summary>
    /// Helps reading of image files were only the header is needed.
    /// </summary>
    public partial class ImageFileHeaderReader
    {
        /// <summary>
        /// Chooses a parser by lowercased extension; only .gif, .png, .jpg, .tga and .mips are
        /// handled. For any other extension, or when a parser throws, size keeps its
        /// default-constructed value. Exceptions are logged rather than rethrown, and the stream is
        /// closed in every case.
        /// </summary>
        public static Vector2i GetImageSize(string fullFilename)
        {
            Vector2i size = new Vector2i();
            string extension = Path.GetExtension(fullFilename).ToLowerInvariant();
            FileHandling.WaitForFileAccess(fullFilename, false, false, 5000, (fileStream) =>
                                                       {
                                                           try
                                                           {
                                                               switch (extension)
                                                               {
                                                                   case ".gif":
                                                                       size = GetGifInfo(fileStream);
                                                                       break;
                                                                   case ".png":
                                                                       size = GetPngInfo(fileStream);
                                                                       break;
                                                                   case ".jpg":
                                                                       size = GetJpgInfo(fileStream);
                                                                       break;
                                                                   case ".tga":
                                                                       size = GetTgaInfo(fileStream);
                                                                       break;
                                                                   case ".mips":
                                                                       size = GetMipsInfo(fileStream);
                                                                       break;
                                                               }
                                                           }
                                                           catch (Exception ex)
                                                           {
                                                               Log.Write("Error getting image size for file \"" + fullFilename + "\"", ex, DebugLevel.Error);
                                                           }
                                                           finally
                                                           {
                                                               if (fileStream != null)
                                                               {
                                                                   fileStream.Close();
                                                                   fileStream.Dispose();
                                                               }
                                                           }
                                                           return;
                                                       });


            // size is captured by the lambda, so this returns whatever the chosen parser assigned
            // inside it.
            return size;
        }

        /// <summary>
        /// Reads the GIF header: six signature and version bytes, then the logical screen width and
        /// height as 16-bit little-endian values.
        /// </summary>
        private static Vector2i GetGifInfo(FileStream fileStream)
        {
            //Obviously, these are 8 bit, or 1-byte integers
            string sig1 = ((char)fileStream.ReadByte()).ToString();
            sig1 += ((char)fileStream.ReadByte()).ToString();
            sig1 += ((char)fileStream.ReadByte()).ToString();
            char c = (char)fileStream.ReadByte();
            string sig2 = c.ToString();
            sig2 += ((char)fileStream.ReadByte()).ToString();
            sig2 += ((char)fileStream.ReadByte()).ToString();

            int width = fileStream.ReadByte();
            int width_second = fileStream.ReadByte();

            //Notice that width_second is shifted by 8 bits, that's because
            //WORD is a 16-bit integer, or 2 bytes. We then union using the |
            //operator, or simply add it
            int screenWidth = width | (width_second << 8);


            int height = fileStream.ReadByte();
            int height_second = fileStream.ReadByte();
            int screenHeight = height | (height_second << 8);


            return new Vector2i(screenWidth, screenHeight);
        }
        /// <summary>
        /// A PNG file starts with an 8-byte signature, followed by the IHDR chunk's length and
        /// type. This puts the width at bytes 16 to 19 and the height at bytes 20 to 23, both
        /// big-endian.
        /// </summary>
        private static Vector2i GetPngInfo(FileStream fileStream)
        {
            int headerLength = 24;
            byte[] headerData = new byte[headerLength];
            fileStream.Read(headerData, 0, headerLength);

            // The bytes are assembled most-significant first. For example, bytes 00 00 02 80 give
            // 0x280 = 640.
            long w = (((((headerData[16] << 8) | headerData[17]) << 8) | headerData[18]) << 8) | headerData[19];
            long h = (((((headerData[20] << 8) | headerData[21]) << 8) | headerData[22]) << 8) | headerData[23];

            return new Vector2i((int)w, (int)h);
        }
        /// <summary>
        /// Walks the JPEG marker segments until a start-of-frame segment supplies the size or the
        /// end-of-image marker is reached. Reading past the end of the stream throws, and
        /// GetImageSize catches and logs that.
        /// </summary>
        private static Vector2i GetJpgInfo(FileStream fileStream)
        {
            Vector2i size = new Vector2i();

            bool found = false;
            bool eof = false;

            System.IO.BinaryReader r = new System.IO.BinaryReader(fileStream);
            while (!found && !eof)
            {
                // read 0xFF and the type
                r.ReadByte();
                byte type = r.ReadByte();

                // get length
                int len = 0;
                switch (type)
                {
                    // start and end of the image
                    case 0xd8: case 0xd9: len = 0; break;
                    // restart
                    case 0xdd: len = 4; break;
                    // the rest
                    default:
                        int lenhi = r.ReadByte();
                        int lenlo = r.ReadByte();
                        // The stored segment length counts its own two bytes, so they are
                        // subtracted. Length bytes 00 11 give 17 - 2 = 15 payload bytes.
                        len = (lenhi << 8 | lenlo) - 2;
                        break;
                };

                // end of file?
                if (type == 0xD9) eof = true;

                // process the data
                if (len > 0)
                {
                    // Reading the payload skips over every non-frame segment, so the loop lands on
                    // the next marker.
                    byte[] data = r.ReadBytes(len);

                    // this is what we are looking for
                    // an SOF (Start Of Frame) marker: C0 to CF apart from DHT (C4), JPG (C8) and DAC (CC)
                    if (type >= 0xc0 && type <= 0xcf && type != 0xc4 && type != 0xc8 && type != 0xcc)
                    {
                        size.X = data[3] << 8 | data[4]; // width
                        size.Y = data[1] << 8 | data[2]; // height

                        found = true;
                    }
                }
            }

            return size;
        }
        /// <summary>
        /// Reads the header of the engine's .mips files: a format byte, a 32-bit mip level count,
        /// then the width and height as 32-bit values. BinaryReader reads them little-endian.
        /// </summary>
        private static Vector2i GetMipsInfo(FileStream fileStream)
        {
            Vector2i size = new Vector2i();

            System.IO.BinaryReader r = new System.IO.BinaryReader(fileStream);
            r.ReadByte(); //skip the format byte
            r.ReadInt32(); //skip the mip level count
            size.X = r.ReadInt32();
            size.Y = r.ReadInt32();

            return size;
        }
    }

    /// <summary>
    /// Describes how images are placed in texture atlases. Each entry holds the image name, atlas
    /// id, original size, visible top-left offset, the left, top, right and bottom bounds, and
    /// normal and gloss flags.
    /// </summary>
    public class TextureAtlasInfo : ITrueEngineSerializableDataType
    {
        private const char CHAR_SEPARATOR = '|';

        private const string STR_TRUE = "1";
        private const string STR_FALSE = "0";

        public TextureAtlasInfo()
        {
            this.ImageInfoList = new List<TextureAtlasInfoSingleImage>();
        }

        public string FileName { get; private set; }

        public List<TextureAtlasInfoSingleImage> ImageInfoList { get; private set; }

        /// <summary>
        /// Writes the count followed by twelve '|'-separated fields per image, in this order: name,
        /// atlas id, original height, original width, visible X, visible Y, left, top, right,
        /// bottom, normal flag, gloss flag. Parse reads them back in the same order, so the two
        /// must change together.
        /// </summary>
        public string Serialize()
        {
            int count = this.ImageInfoList.Count;
            // The capacity is only an initial size estimate; StringBuilder grows beyond it as
            // needed.
            StringBuilder strBuilder = new StringBuilder(count * 24 + 1);
            strBuilder.Append(count);
            for (int i = 0; i < count; i++)
            {
                TextureAtlasInfoSingleImage ATextureAtlasInfoSingleImage = this.ImageInfoList[i];
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ATextureAtlasInfoSingleImage.ImageName);
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.AtlasId));
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.HeightOriginal));
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.WidthOriginal));
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.VisibleTopLeftX));
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.VisibleTopLeftY));
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.Left));
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.Top));
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.Right));
                strBuilder.Append(CHAR_SEPARATOR);
                strBuilder.Append(ValueTypeStringConverter.ToStringInvariant(ATextureAtlasInfoSingleImage.Bottom));
                strBuilder.Append(CHAR_SEPARATOR);
                // Flags are written as 1 and 0, and Parse treats only 1 as true.
                if (ATextureAtlasInfoSingleImage.HasNormal)
                    strBuilder.Append(TextureAtlasInfo.STR_TRUE);
                else
                    strBuilder.Append(TextureAtlasInfo.STR_FALSE);
                strBuilder.Append(CHAR_SEPARATOR);
                if (ATextureAtlasInfoSingleImage.HasGloss)
                    strBuilder.Append(TextureAtlasInfo.STR_TRUE);
                else
                    strBuilder.Append(TextureAtlasInfo.STR_FALSE);
            }
            return strBuilder.ToString();
        }

        public object DeSerialize(string s)
        {
            return TextureAtlasInfo.Parse(s);
        }

        /// <summary>
        /// Rebuilds the entries written by Serialize. A null or empty string is logged and yields
        /// an empty list. FileName stays unset here; only LoadFrom assigns it.
        /// </summary>
        public static TextureAtlasInfo Parse(string s)
        {
            TextureAtlasInfo info = new TextureAtlasInfo();
            if (string.IsNullOrEmpty(s))
            {
                Log.Write("Could not parse a TextureAtlasInfo. The given string contains no data.");
                return info;
            }
            string[] splitString = s.Split(CHAR_SEPARATOR);
            // The leading count decides how many entries are read. The count is parsed with the
            // invariant culture, and a non-numeric value throws.
            int count = int.Parse(splitString[0], System.Globalization.CultureInfo.InvariantCulture);
            int i = 1;
            // Entries start at indexes 1, 13, 25 and so on, and the loop runs while that start is
            // below count times 12. With count 2, it reads fields 1 to 12 and 13 to 24, then stops
            // at 25.
            while (i < count * 12)
            {
                TextureAtlasInfoSingleImage textureAtlasInfo = new TextureAtlasInfoSingleImage();
                textureAtlasInfo.ImageName = splitString[i++];
                textureAtlasInfo.AtlasId = ValueTypeStringConverter.Int(splitString[i++]);
                textureAtlasInfo.HeightOriginal = ValueTypeStringConverter.Int(splitString[i++]);
                textureAtlasInfo.WidthOriginal = ValueTypeStringConverter.Int(splitString[i++]);
                textureAtlasInfo.VisibleTopLeftX = ValueTypeStringConverter.Int(splitString[i++]);
                textureAtlasInfo.VisibleTopLeftY = ValueTypeStringConverter.Int(splitString[i++]);
                textureAtlasInfo.Left = ValueTypeStringConverter.Double(splitString[i++]);
                textureAtlasInfo.Top = ValueTypeStringConverter.Double(splitString[i++]);
                textureAtlasInfo.Right = ValueTypeStringConverter.Double(splitString[i++]);
                textureAtlasInfo.Bottom = ValueTypeStringConverter.Double(splitString[i++]);
                textureAtlasInfo.HasNormal = splitString[i++] == STR_TRUE ? true : false;
                textureAtlasInfo.HasGloss = splitString[i++] == STR_TRUE ? true : false;
                info.ImageInfoList.Add(textureAtlasInfo);
            }
            return info;
        }

        /// <summary>
        /// Deserialises the file into a TextureAtlasSerializableInfo wrapper, takes its atlas info
        /// and records the file it came from.
        /// </summary>
        public static TextureAtlasInfo LoadFrom(string fullFileName)
        {
            TextureAtlasSerializableInfo serializableInfo = new TextureAtlasSerializableInfo();
            ClassSerializer.Deserialize(fullFileName, serializableInfo);
            TextureAtlasInfo info = serializableInfo.TextureAtlasInfo;
            info.FileName = fullFileName;
            return info;
        }
    }
}
