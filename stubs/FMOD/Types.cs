// Stand-in for the FMOD Ex managed wrapper (fmodex.cs with the native fmodex library; no package
// registry serves it and there is no sound device here): the result codes, mode and unit
// enumerations, the reverb property struct and preset, Error and Factory, written from the
// engine's callers. Only the members that src/ uses are here. Nothing is played aloud.
using System;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_FILE_BAD,
        ERR_FORMAT,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM
    }

    [Flags]
    public enum MODE : uint
    {
        LOOP_OFF = 0x1,
        LOOP_NORMAL = 0x2,
        _2D = 0x4,
        _3D = 0x8,
        SOFTWARE = 0x10,
        CREATESTREAM = 0x20,
        CREATECOMPRESSEDSAMPLE = 0x40,
        _3D_CUSTOMROLLOFF = 0x80
    }

    public enum TIMEUNIT
    {
        MS,
        PCM
    }

    public enum DSP_TYPE
    {
        COMPRESSOR,
        NORMALIZE,
        LOWPASS
    }

    /// <summary>
    /// Reverb settings of one reverb instance, in the units of the engine's EnvironmentPreset
    /// (levels in millibels, times in seconds).
    /// </summary>
    public struct REVERB_PROPERTIES
    {
        public int Environment;
        public float EnvDiffusion;
        public int Room;
        public int RoomHF;
        public int RoomLF;
        public float DecayTime;
        public float DecayHFRatio;
        public float DecayLFRatio;
        public int Reflections;
        public float ReflectionsDelay;
        public int Reverb;
        public float ReverbDelay;
        public float ModulationTime;
        public float ModulationDepth;
        public float HFReference;
        public float LFReference;
        public float Diffusion;
        public float Density;
        public uint Flags;
    }

    public class PRESET
    {
        /// <summary>
        /// A reverb that adds nothing: the room, reflection and late reverb levels are at the
        /// -10000 mB floor, ratios are neutral.
        /// </summary>
        public REVERB_PROPERTIES OFF()
        {
            REVERB_PROPERTIES p = new REVERB_PROPERTIES();
            p.Environment = -1;
            p.EnvDiffusion = 1f;
            p.Room = -10000;
            p.DecayTime = 1f;
            p.DecayHFRatio = 1f;
            p.DecayLFRatio = 1f;
            p.Reflections = -10000;
            p.Reverb = -10000;
            p.HFReference = 5000f;
            p.LFReference = 250f;
            return p;
        }
    }

    public struct MEMORY_USAGE_DETAILS
    {
    }

    public class Error
    {
        public static string String(RESULT errcode)
        {
            switch (errcode)
            {
                case RESULT.OK: return "No errors.";
                case RESULT.ERR_FILE_NOTFOUND: return "File not found.";
                case RESULT.ERR_FILE_BAD: return "Error loading file.";
                case RESULT.ERR_FORMAT: return "Unsupported file or audio format.";
                case RESULT.ERR_INVALID_HANDLE: return "An invalid object handle was used.";
                case RESULT.ERR_INVALID_PARAM: return "An invalid parameter was passed to this function.";
                default: return "Unknown error.";
            }
        }
    }

    public class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    /// <summary>
    /// Hands out the distinct non-zero handles that getRaw returns.
    /// </summary>
    internal static class Handles
    {
        private static long last;

        internal static IntPtr Next()
        {
            return new IntPtr(global::System.Threading.Interlocked.Increment(ref last));
        }
    }
}
