// Stand-in for the FMOD Ex managed wrapper's Sound class (the native fmodex library and its
// decoders are not available here), written from the engine's callers. Opening a sound reads only
// the file's header: a WAV file's fmt/fact/data chunks or an Ogg Vorbis file's identification
// header and last page, which give the sample rate and the length. A missing file answers
// ERR_FILE_NOTFOUND, another format ERR_FORMAT. No audio data is decoded or played.
using System;
using System.IO;
using System.Text;

namespace FMOD
{
    public class Sound
    {
        private System system;
        private IntPtr raw;
        internal MODE mode;
        internal int sampleRate;
        internal uint lengthPcm;
        internal long dataBytes;
        internal float frequency;
        internal float volume = 1f;
        internal float pan;
        internal int priority = 128;
        internal int loopCount = -1;
        internal uint loopStart, loopEnd;

        internal RESULT Open(System system, string name, MODE mode)
        {
            if (!File.Exists(name))
                return RESULT.ERR_FILE_NOTFOUND;
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(name)))
                {
                    string tag = ReadTag(reader);
                    if (tag == "RIFF")
                    {
                        if (!this.ReadWave(reader))
                            return RESULT.ERR_FORMAT;
                    }
                    else if (tag == "OggS")
                    {
                        if (!this.ReadOggVorbis(reader))
                            return RESULT.ERR_FORMAT;
                    }
                    else
                    {
                        return RESULT.ERR_FORMAT;
                    }
                }
            }
            catch (IOException)
            {
                return RESULT.ERR_FILE_BAD;
            }
            if (this.sampleRate <= 0)
                return RESULT.ERR_FORMAT;
            this.system = system;
            this.mode = mode;
            this.frequency = this.sampleRate;
            this.loopStart = 0;
            this.loopEnd = this.lengthPcm > 0 ? this.lengthPcm - 1 : 0;
            this.raw = Handles.Next();
            return RESULT.OK;
        }

        private static string ReadTag(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        /// <summary>
        /// Walks the RIFF chunks. The length is the fact chunk's sample count when there is one
        /// (compressed data), else the data bytes over the block size.
        /// </summary>
        private bool ReadWave(BinaryReader reader)
        {
            Stream stream = reader.BaseStream;
            reader.ReadUInt32();
            if (ReadTag(reader) != "WAVE")
                return false;
            int blockAlign = 0;
            long factSamples = -1;
            long dataSize = -1;
            while (stream.Position + 8 <= stream.Length)
            {
                string id = ReadTag(reader);
                uint size = reader.ReadUInt32();
                long next = stream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    reader.ReadUInt16();
                    reader.ReadUInt16();
                    this.sampleRate = reader.ReadInt32();
                    reader.ReadInt32();
                    blockAlign = reader.ReadUInt16();
                }
                else if (id == "fact")
                {
                    factSamples = reader.ReadUInt32();
                }
                else if (id == "data")
                {
                    dataSize = Math.Min(size, stream.Length - stream.Position);
                }
                stream.Position = Math.Min(next, stream.Length);
            }
            if (blockAlign <= 0 || dataSize < 0)
                return false;
            this.dataBytes = dataSize;
            this.lengthPcm = (uint)(factSamples >= 0 ? factSamples : dataSize / blockAlign);
            return true;
        }

        /// <summary>
        /// The first packet is the Vorbis identification header (its sample rate at byte 12);
        /// the granule position of the last page is the number of samples.
        /// </summary>
        private bool ReadOggVorbis(BinaryReader reader)
        {
            Stream stream = reader.BaseStream;
            stream.Position = 26;
            int segments = reader.ReadByte();
            stream.Position = 27 + segments;
            byte[] id = reader.ReadBytes(16);
            if (id.Length < 16 || id[0] != 1 || Encoding.ASCII.GetString(id, 1, 6) != "vorbis")
                return false;
            this.sampleRate = BitConverter.ToInt32(id, 12);
            int tailLength = (int)Math.Min(stream.Length, 65536);
            stream.Position = stream.Length - tailLength;
            byte[] tail = reader.ReadBytes(tailLength);
            for (int i = tail.Length - 14; i >= 0; i--)
            {
                if (tail[i] == 'O' && tail[i + 1] == 'g' && tail[i + 2] == 'g' && tail[i + 3] == 'S')
                {
                    long granule = BitConverter.ToInt64(tail, i + 6);
                    this.lengthPcm = (uint)Math.Max(0, granule);
                    this.dataBytes = stream.Length;
                    return true;
                }
            }
            return false;
        }

        internal double ToPcm(uint value, TIMEUNIT unit)
        {
            return unit == TIMEUNIT.MS ? value * (double)this.sampleRate / 1000.0 : value;
        }

        internal uint FromPcm(double pcm, TIMEUNIT unit)
        {
            return (uint)(unit == TIMEUNIT.MS ? pcm * 1000.0 / this.sampleRate : pcm);
        }

        public IntPtr getRaw()
        {
            return this.raw;
        }

        public RESULT getLength(ref uint length, TIMEUNIT lengthtype)
        {
            if (this.raw == IntPtr.Zero)
                return RESULT.ERR_INVALID_HANDLE;
            length = this.FromPcm(this.lengthPcm, lengthtype);
            return RESULT.OK;
        }

        public RESULT getDefaults(ref float frequency, ref float volume, ref float pan, ref int priority)
        {
            if (this.raw == IntPtr.Zero)
                return RESULT.ERR_INVALID_HANDLE;
            frequency = this.frequency;
            volume = this.volume;
            pan = this.pan;
            priority = this.priority;
            return RESULT.OK;
        }

        public RESULT setDefaults(float frequency, float volume, float pan, int priority)
        {
            if (this.raw == IntPtr.Zero)
                return RESULT.ERR_INVALID_HANDLE;
            this.frequency = frequency;
            this.volume = volume;
            this.pan = pan;
            this.priority = priority;
            return RESULT.OK;
        }

        public RESULT setLoopCount(int loopcount)
        {
            if (this.raw == IntPtr.Zero)
                return RESULT.ERR_INVALID_HANDLE;
            this.loopCount = loopcount;
            return RESULT.OK;
        }

        /// <summary>
        /// New channels of this sound take these points; the end point is the last sample of
        /// the range.
        /// </summary>
        public RESULT setLoopPoints(uint loopstart, TIMEUNIT loopstarttype, uint loopend, TIMEUNIT loopendtype)
        {
            if (this.raw == IntPtr.Zero)
                return RESULT.ERR_INVALID_HANDLE;
            uint start = (uint)this.ToPcm(loopstart, loopstarttype);
            uint end = (uint)this.ToPcm(loopend, loopendtype);
            if (start >= end || end >= this.lengthPcm)
                return RESULT.ERR_INVALID_PARAM;
            this.loopStart = start;
            this.loopEnd = end;
            return RESULT.OK;
        }

        /// <summary>
        /// Stops the channels that play this sound and makes the handle invalid.
        /// </summary>
        public RESULT release()
        {
            if (this.raw == IntPtr.Zero)
                return RESULT.ERR_INVALID_HANDLE;
            this.raw = IntPtr.Zero;
            this.system.Forget(this);
            return RESULT.OK;
        }
    }
}
