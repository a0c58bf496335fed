/*
 * Declares interop enums, structs and callback delegates whose layout and values must match the
 * native FMOD library, so members and field order cannot be reordered or renumbered. Each DSP_*
 * enum lists the parameter indexes of one built-in effect, passed as the index when getting or
 * setting that effect's parameters. Enum members named MAX give the count of valid values, not a
 * value to pass. Any delegate instance handed to native code must stay referenced from managed
 * code while it can be called, or the garbage collector may free it.
 */
using System;
using System.Runtime.InteropServices;
using FMOD;
using System.Text;

namespace FMOD
{
    public enum DELAYTYPE : int
    {
        END_MS = 0,
        DSPCLOCK_START = 1,
        DSPCLOCK_END = 2,
        DSPCLOCK_PAUSE = 3,

        MAX = 4,
    }

    /// <summary>
    /// Fields are marshalled in declaration order, which is the default sequential layout of a C#
    /// struct, so this order mirrors the native struct.
    /// </summary>
    public struct ASYNCREADINFO
    {
        public IntPtr        handle;
        public UInt32        offset;
        public UInt32        sizebytes;
        public Int32         priority;
       
        public IntPtr        buffer;
        public UInt32        bytesread;
        public RESULT        result;

        public IntPtr        userdata;
    }

    /// <summary>
    /// Values are bit flags and may be combined with bitwise OR; NONE means no flag is set.
    /// </summary>
    public enum CAPS : int
    {
        NONE                = 0x00000000,
        HARDWARE            = 0x00000001,   
        HARDWARE_EMULATED   = 0x00000002,   
        OUTPUT_MULTICHANNEL = 0x00000004,   
        OUTPUT_FORMAT_PCM8  = 0x00000008,   
        OUTPUT_FORMAT_PCM16 = 0x00000010,   
        OUTPUT_FORMAT_PCM24 = 0x00000020,   
        OUTPUT_FORMAT_PCM32 = 0x00000040,   
        OUTPUT_FORMAT_PCMFLOAT = 0x00000080,
        REVERB_LIMITED     = 0x00002000, 
    }

    public delegate float CB_3D_ROLLOFFCALLBACK(IntPtr channelraw, float distance);

    /// <summary>
    /// Each array is marshalled inline as exactly 100 Int32 entries, so a managed array passed in
    /// must hold that many.
    /// </summary>
    public struct CDTOC
    {
        public Int32		numtracks;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public Int32[]		min;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public Int32[]		sec;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public Int32[]		frame;
    }
    

    /// <summary>
    /// Negative sentinels passed where a channel index is expected; they cannot collide with real
    /// indexes, which start at 0.
    /// </summary>
    public enum CHANNELINDEX : int
    {
        FREE    = -1,
        REUSE   = -2,    
    }

    public delegate RESULT  CHANNEL_CALLBACK        (IntPtr channelraw, CHANNEL_CALLBACKTYPE type, IntPtr commanddata1, IntPtr commanddata2);
    /// <summary>
    /// MAX is implicitly 4, one past OCCLUSION.
    /// </summary>
    public enum CHANNEL_CALLBACKTYPE : int
    {
        END                 = 0,
        VIRTUALVOICE        = 1,
        SYNCPOINT           = 2,
        OCCLUSION           = 3,

        MAX,
    }


    /// <summary>
    /// Passed by ref to every DSP callback below, so a callback works on the native struct's
    /// fields.
    /// </summary>
    public struct DSP_STATE
    {
        public IntPtr                       instance;
        public IntPtr                       plugindata;
        public UInt16                       speakermask;
    }


    public delegate RESULT DSP_CREATECALLBACK       (ref DSP_STATE dsp_state);
    public delegate RESULT DSP_DIALOGCALLBACK       (ref DSP_STATE dsp_state, IntPtr hwnd, bool show);
    /// <summary>
    /// valuestr is a buffer supplied by the caller, which the callback fills with text describing
    /// the value.
    /// </summary>
    public delegate RESULT DSP_GETPARAMCALLBACK     (ref DSP_STATE dsp_state, int index, ref float val, StringBuilder valuestr);
    public delegate RESULT DSP_READCALLBACK         (ref DSP_STATE dsp_state, IntPtr inbuffer, IntPtr outbuffer, UInt32 length, int inchannels, int outchannels);
    public delegate RESULT DSP_RELEASECALLBACK      (ref DSP_STATE dsp_state);
    public delegate RESULT DSP_RESETCALLBACK        (ref DSP_STATE dsp_state);
    public delegate RESULT DSP_SETPARAMCALLBACK     (ref DSP_STATE dsp_state, int index, float val);
    public delegate RESULT DSP_SETPOSITIONCALLBACK  (ref DSP_STATE dsp_state, uint seeklen);


    public enum DSP_CHORUS : int
    {
        DRYMIX      = 0,
        WETMIX1     = 1,
        WETMIX2     = 2,
        WETMIX3     = 3,
        DELAY       = 4,
        RATE        = 5,
        DEPTH       = 6,
        FEEDBACK    = 7,
    }

    public enum DSP_COMPRESSOR : int
    {
        THRESHOLD   = 0,
        ATTACK      = 1,
        RELEASE     = 2,
        GAINMAKEUP  = 3,
    }

    public enum DSP_DISTORTION : int
    {
        LEVEL       = 0,
    }

    public enum DSP_ECHO : int
    {
        DELAY           = 0,
        DECAYRATIO      = 1,
        MAXCHANNELS     = 2,
        DRYMIX          = 3,
        WETMIX          = 4,
    }

    /// <summary>
    /// Values are implicit, from RECT = 0 through BLACKMANHARRIS = 5, with MAX = 6.
    /// </summary>
    public enum DSP_FFT_WINDOW : int
    {
        RECT,
        TRIANGLE,
        HAMMING,
        HANNING,
        BLACKMAN,
        BLACKMANHARRIS,

        MAX,
    }

    public enum DSP_FLANGE : int
    {
        DRYMIX      = 0,
        WETMIX      = 1,
        DEPTH       = 2,
        RATE        = 3,
    }

    public enum DSP_HIGHPASS : int
    {
        CUTOFF      = 0,
        RESONANCE   = 1,
    }

    public enum DSP_ITECHO : int
    {
        WETDRYMIX   = 0,
        FEEDBACK    = 1,
        LEFTDELAY   = 2,
        RIGHTDELAY  = 3,
        PANDELAY    = 4,
    }

    public enum DSP_ITLOWPASS : int
    {
        CUTOFF      = 0,
        RESONANCE   = 1,
    }

    public enum DSP_LOWPASS : int
    {
        CUTOFF      = 0,
        RESONANCE   = 1,
    }

    public enum DSP_LOWPASS_SIMPLE : int
    {
        CUTOFF      = 0,
    }

    public enum DSP_NORMALIZE : int
    {
        FADETIME    = 0,
        THRESHHOLD  = 1,
        MAXAMP      = 2,
    }

    public enum DSP_OSCILLATOR : int
    {
        TYPE        = 0,
        RATE        = 1,
    }

    public enum DSP_PARAMEQ : int
    {
        CENTER      = 0,
        BANDWIDTH   = 1,
        GAIN        = 2,
    }

    public enum DSP_PITCHSHIFT : int
    {
        PITCH       = 0,
        FFTSIZE     = 1,
        OVERLAP     = 2,
        MAXCHANNELS = 3,
    }

    /// <summary>
    /// NOINTERP through SPLINE are 0 to 3, and MAX is 4.
    /// </summary>
    public enum DSP_RESAMPLER : int
    {
        NOINTERP    = 0,
        LINEAR      = 1,
        CUBIC       = 2,
        SPLINE      = 3,

        MAX,
    }

    /// <summary>
    /// Fifteen parameters indexed 0 to 14, in the order the native effect expects.
    /// </summary>
    public enum DSP_SFXREVERB : int
    {
        DRYLEVEL                     = 0,   
        ROOM                         = 1,
        ROOMHF                       = 2,
        ROOMROLLOFFFACTOR            = 3,
        DECAYTIME                    = 4, 
        DECAYHFRATIO                 = 5,  
        REFLECTIONSLEVEL             = 6,
        REFLECTIONSDELAY             = 7,
        REVERBLEVEL                  = 8,
        REVERBDELAY                  = 9,  
        DIFFUSION                    = 10,   
        DENSITY                      = 11,
        HFREFERENCE                  = 12,
        ROOMLF                       = 13,
        LFREFERENCE                  = 14,
    }


    public enum DSP_TREMOLO : int
    {
        FREQUENCY = 0,
        DEPTH     = 1,
        SHAPE     = 2,
        SKEW      = 3,
        DUTY      = 4,
        SQUARE    = 5,
        PHASE     = 6,
        SPREAD    = 7,
    }
}
