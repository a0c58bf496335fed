// Stand-in for the PSD import library that TextureAtlasFileHelper names, which no package registry serves: it reads the
// layer names of a Photoshop (PSD) file, the one thing TextureAtlasFileHelper asks of it.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValraVel.ImageManipulation.Psd
{
    public class PsdLayer
    {
        public string Name { get; internal set; }
    }

    public class PsdFileImport
    {
        public List<PsdLayer> Layers { get; private set; }

        public PsdFileImport(string fileName)
        {
            Layers = new List<PsdLayer>();
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "8BPS")
                {
                    throw new InvalidDataException(fileName + " is not a PSD file.");
                }
                reader.ReadBytes(22);                   // version, reserved, channels, size, depth, mode
                Skip(reader, ReadInt32(reader));        // colour mode data
                Skip(reader, ReadInt32(reader));        // image resources
                if (ReadInt32(reader) == 0)             // layer and mask information
                {
                    return;
                }
                ReadInt32(reader);                      // layer information length
                int layerCount = System.Math.Abs((short)ReadInt16(reader));
                for (int i = 0; i < layerCount; i++)
                {
                    reader.ReadBytes(16);               // bounds
                    int channels = ReadInt16(reader);
                    reader.ReadBytes(channels * 6 + 12);// channel info, blend signature, key, opacity, flags
                    int extraLength = ReadInt32(reader);
                    long extraEnd = reader.BaseStream.Position + extraLength;
                    Skip(reader, ReadInt32(reader));    // layer mask data
                    Skip(reader, ReadInt32(reader));    // blending ranges
                    int nameLength = reader.ReadByte();
                    Layers.Add(new PsdLayer { Name = Encoding.Default.GetString(reader.ReadBytes(nameLength)) });
                    reader.BaseStream.Position = extraEnd;
                }
            }
        }

        private static int ReadInt32(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        private static int ReadInt16(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(2);
            return (b[0] << 8) | b[1];
        }

        private static void Skip(BinaryReader reader, int count)
        {
            reader.BaseStream.Position += count;
        }
    }
}
