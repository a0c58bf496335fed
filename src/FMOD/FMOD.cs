/*
 * Mirrors native FMOD constants and plain data layouts in managed code, so their numbers cross
 * into the native library unchanged. The flag enums and uint constant groups are bit masks
 * combined with bitwise OR, while the state, type and mode enums are ordinal codes compared with
 * equality. Structs with sequential layout keep fields in declared order, so they line up with the
 * native structures when marshalled. None of these types holds state or calls native code.
 */
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
    /*
        FMOD global enumerations
    */

    #region Enums

    public enum INITFLAGS
    {
        /// <summary>
        /// Zero sets no bit, so it cannot be detected with a bitwise AND; test the whole value for
        /// equality with NORMAL instead.
        /// </summary>
        NORMAL                   = 0x00000000,    /* Initialize normally */
        /// <summary>
        /// INITFLAGS carries no Flags attribute, so ToString on STREAM_FROM_UPDATE |
        /// _3D_RIGHTHANDED, which is 3, prints 3 rather than member names; the combination is still
        /// a valid value.
        /// </summary>
        STREAM_FROM_UPDATE       = 0x00000001,    /* No stream thread is created internally.  Streams are driven from System::update.  Mainly used with non-realtime outputs. */
        /// <summary>
        /// The leading underscore is required because a C# identifier cannot begin with a digit;
        /// the same holds for the other names here that start with an underscore.
        /// </summary>
        _3D_RIGHTHANDED          = 0x00000002,    /* FMOD will treat +X as right, +Y as up and +Z as backwards (towards you). */
        SOFTWARE_DISABLE         = 0x00000004,    /* All FMOD_HARDWARE voices will be created as FMOD_SOFTWARE based voices instead. */
        OCCLUSION_LOWPASS        = 0x00000008,    /* All FMOD_SOFTWARE based voices have a lowpass filter automatically set by the 3d spatializer, depending on how occluded the voice is. */
        HRTF_LOWPASS             = 0x00000010,    /* All FMOD_SOFTWARE based voices using the FMOD_3D_HRTFOCCLUSION flag have a lowpass filter automatically set by the 3d spatializer, depending on how occluded the voice is. */
        DISTANCE_FILTERING       = 0x00000200,    /* Enables geometry based distance fitlering.  Requires geometry objects to set with Studio or FMOD_Geometry_SetMaxWorldSize for performance. */
        SOFTWARE_REVERB_LOWMEM   = 0x00000040,    /* Legacy reverb behavior. */
        ENABLE_PROFILE           = 0x00000020,    /* Enables the profiling tool to see more internal information about the engine.  This will incure a significant performance hit as CPU time is accumulated.  Use only for debugging. */
        VOL0_BECOMES_VIRTUAL     = 0x00000080,    /* Any sounds that are 0 volume will go virtual and not be processed except for having their positions updated virtually.  Use this to save CPU. */
        WASAPI_EXCLUSIVE         = 0x00000100,    /* Causes FMOD to get exclusive mode control of sound cards when FMOD_OUTPUTTYPE_WASAPI is used. */
        DISABLEDOLBY             = 0x00100000,    /* Disables Dolby Pro Logic surround. */
        /// <summary>
        /// Shares bit 0x00100000 with DISABLEDOLBY, so the two are the same value at run time and
        /// ToString may return either name.
        /// </summary>
        WII_DISABLEDOLBY         = 0x00100000,    /* Disables Dolby Pro Logic surround on the specified sound. */
        _360_MUSICMUTENOTPAUSE   = 0x00200000,    /* Background music will be muted instead of paused. */
        SYNCMIXERWITHUPDATE      = 0x00400000,    /* Streams and other system mixing will be synchronous with System::update. */
        DTS_NEURALSURROUND       = 0x02000000,    /* Enable the DTS Neural Surround downmixer for 5.1 speaker output. */
        GEOMETRY_USECLOSEST      = 0x04000000,    /* With the geometry engine, only process the closest polygon rather than accumulating all polygons the sound to listener line intersects. */
        /// <summary>
        /// The highest bit used is 0x08000000, below the sign bit, so every combination of these
        /// flags stays a positive int.
        /// </summary>
        DISABLE_MYEARS_AUTODETECT = 0x08000000,   /* Disables the automatic detection of the MyEars speaker mode. */
    }

    /// <summary>
    /// Memory categories as single bits; a mask such as STREAM_FILE | SAMPLEDATA gives 0x5 and
    /// selects both categories at once.
    /// </summary>
    public enum MEMORY_TYPE
    {
        NORMAL                  = 0x00000000,   /* Normal memory, freed when System::release is called. */
        STREAM_FILE             = 0x00000001,   /* Stream file buffer, size controllable with System::setStreamBufferSize. */
        STREAM_DECODE           = 0x00000002,   /* Stream decode buffer, size controllable with FMOD_CREATESOUNDEXINFO::decodebuffersize. */
        SAMPLEDATA              = 0x00000004,   /* Sample data buffer.  Raw audio data, usually PCM/MPEG/ADPCM/XMA data. */
        DSP_OUTPUTBUFFER        = 0x00000008,   /* DSP Memory block allocated when more than 1 output exists on a DSP node. */
        XBOX360_PHYSICAL        = 0x00100000,   /* Requires XPhysicalAlloc / XPhysicalFree. */
        PERSISTENT              = 0x00200000,   /* Persistent memory.  Account for this memory by minimizing creation of these blocks. */
        SECONDARY               = 0x00400000,   /* Secondary memory. */
    }

    /// <summary>
    /// Sequential state codes rather than bits; they are compared for equality and must keep the
    /// numbers the native library reports.
    /// </summary>
    public enum OPENSTATE
    {
        READY       = 0,    /* Opened and ready to play. */
        LOADING     = 1,    /* Initial load in progress. */
        ERROR       = 2,    /* Failed to open - file not found, out of memory etc.  See return value of Sound::getOpenState for what happened. */
        CONNECTING  = 3,    /* Connecting to remote host (internet sounds only). */
        BUFFERING   = 4,    /* Buffering data. */
        SEEKING     = 5,    /* Seeking to subsound and re-flushing stream buffer. */
        PLAYING     = 6,    /* Ready and playing, but not possible to release at this time without stalling the main thread. */
        SETPOSITION = 7,    /* Seeking within a stream to a different position. */
    }

    public enum PLUGINTYPE
    {
        OUTPUT = 0, /* The plugin type is an output module.  FMOD mixed audio will play through one of these devices */
        CODEC  = 1, /* The plugin type is a file format codec.  FMOD will use these codecs to load file formats for playback. */
        DSP    = 2, /* The plugin type is a DSP unit.  FMOD will use these plugins as part of its DSP network to apply effects to output or generate sound in realtime. */
    }

    /// <summary>
    /// Sequential layout fixes field order and alignment to match the native reverb channel
    /// structure when marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct REVERB_CHANNELPROPERTIES
    {
        public int      Direct;         /* Direct signal level. -10000.0 to 1000.0. */
        public int      Room;           /* Room signal level (with respect to the direct signal). -10000.0 to 1000.0. */
        /// <summary>
        /// Build this from REVERB_CHANNELFLAGS with bitwise OR; INSTANCE0 | INSTANCE1 gives 0x30,
        /// addressing the first two instances.
        /// </summary>
        public uint     Flags;          /* Modifies the behavior of properties.  See FMOD_REVERB_CHANNELFLAGS. */
        /// <summary>
        /// IntPtr is pointer-sized, so the marshalled struct is 16 bytes in a 32-bit process and 24
        /// bytes in a 64-bit one once the pointer is aligned to 8.
        /// </summary>
        public IntPtr   ConnectionPoint;
    }

    #region wrapperinternal

    /// <summary>
    /// These are plain uint constants rather than an enum, so they OR together without casts;
    /// HIGHQUALITYREVERB | HIGHQUALITYDPL2REVERB gives 3072.
    /// </summary>
    public struct REVERB_FLAGS
    {
        public const uint    DEFAULT                 = 0;

        public const uint    HIGHQUALITYREVERB       = 1024;
        public const uint    HIGHQUALITYDPL2REVERB   = 2048;
    }

    #endregion

    public enum SOUNDGROUP_BEHAVIOR
    {
        BEHAVIOR_FAIL        = 0,
        BEHAVIOR_MUTE        = 1,
        BEHAVIOR_STEALLOWEST = 2,
    }

    /// <summary>
    /// Speakers are numbered by implicit increment from FRONT_LEFT at 0 to SIDE_RIGHT at 7, so each
    /// physical speaker's value can serve as an index from 0 to 7.
    /// </summary>
    public enum SPEAKER 
    {
        FRONT_LEFT   = 0, /*         Stereo (left) */
        FRONT_RIGHT      , /*         Stereo (right) */
        FRONT_CENTER     , /*         Center speaker */
        LOW_FREQUENCY    , /* LFE     Subwoofer. */
        BACK_LEFT        ,
        BACK_RIGHT       ,
        SIDE_LEFT        ,
        SIDE_RIGHT       ,

        /// <summary>
        /// MAX becomes 8, one past SIDE_RIGHT, and so equals the number of physical speakers above
        /// it.
        /// </summary>
        MAX              , /* Maximum number of speaker types supported. */

        /// <summary>
        /// Aliases after MAX assign explicit values, so they do not continue the count; MONO is 0,
        /// NULL 8, SBL 6 and SBR 7.
        /// </summary>
        MONO          = FRONT_LEFT, /* For convenience, the same as speaker 0.  Mono lower channel count. */
        /// <summary>
        /// Because it equals 8, a loop bounded by i &lt; (int)MAX never visits it.
        /// </summary>
        NULL          = MAX,        /* For convenience, the same as an 'invalid' speaker/max/unused speaker or mixing matrix output. */

        SBL           = SIDE_LEFT,  /* For convenience, the same as FMOD_SPEAKER_SIDE_LEFT. */
        SBR           = SIDE_RIGHT, /* For convenience, the same as FMOD_SPEAKER_SIDE_RIGHT. */
    }

    /*
    [ENUM]
    [
        [DESCRIPTION]    
        Maps FMOD's speakers to a user defined speaker order.  

        [REMARKS]
        Use with System::setSoftwareSpeakerMap or FMOD_INITFLAGS. 
    ]
    */
    public enum SPEAKERMAPTYPE
    {
        DEFAULT,                  /* FMOD_SPEAKER_FRONT_LEFT, FMOD_SPEAKER_FRONT_RIGHT, FMOD_SPEAKER_FRONT_CENTER etc. */
        ALLMONO,                  /* FMOD_SPEAKER_FRONT_CENTER etc. */
        ALLSTEREO,                /* FMOD_SPEAKER_FRONT_LEFT, FMOD_SPEAKER_FRONT_RIGHT etc. */
        _51_PROTOOLS,              /* FMOD_SPEAKER_FRONT_LEFT, FMOD_SPEAKER_FRONT_RIGHT, FMOD_SPEAKER_FRONT_CENTER, FMOD_SPEAKER_LOW_FREQUENCY, FMOD_SPEAKER_BACK_LEFT, FMOD_SPEAKER_BACK_RIGHT etc. */
    }

    /// <summary>
    /// RAW is zero, so an unassigned SPEAKERMODE field holds RAW rather than STEREO.
    /// </summary>
    public enum SPEAKERMODE
    {
        RAW         = 0,    /* There is no specific speakermode.  Sound channels are mapped in order of input to output.  See remarks for more information. */
        MONO        = 1,    /* The speakers are monaural. */
        STEREO      = 2,    /* The speakers are stereo (default value). */
        QUAD        = 3,    /* 4 speaker setup.  This includes front, back left and right. */
        SURROUND    = 4,    /* 5 speaker setup.  This includes front, center, back left and right. */
        /// <summary>
        /// The number is an ordinal, not a channel count: _5POINT1 is 5 though it covers six
        /// speakers, and _7POINT1 is 6 though it covers eight.
        /// </summary>
        _5POINT1    = 5,    /* 5.1 speaker setup.  This includes front, center, back left and right and low frequency. */
        _7POINT1    = 6,    /* 7.1 speaker setup.  This includes front, center, back left and right, low frequency, side left and side right. */
        SRS5_1_MATRIX = 7,  /* SRS Surround, SRS Hardware Encode. */
        MYEARS      = 8,    /* Headphone speaker mode. */
        MAX         = 9,    /* Maximum number of preset speaker modes. */
    }

    /// <summary>
    /// These values arrive as the type argument of SYSTEM_CALLBACK, whose two IntPtr arguments then
    /// carry data whose meaning depends on the type.
    /// </summary>
    public enum SYSTEM_CALLBACKTYPE
    {
        DEVICELISTCHANGED       = 0,    /* Called from System::update when the enumerated list of devices has changed. */
        DEVICELOST              = 1,    /* Called from System::update when an output device has been lost due to control panel parameter changes and FMOD cannot automatically recover. */
        MEMORYALLOCATIONFAILED  = 2,    /* Called directly when a memory allocation fails somewhere in FMOD. */
        THREADCREATED           = 3,    /* Called directly when a thread is created. */
        BADDSPCONNECTION        = 4,    /* Called when a tries to connect a DSP unit's input to another DSP unit's output where the output unit's channel count is smaller than the input unit's. */
        BADDSPLEVEL             = 5,    /* Called when a DSP unit tries to set the level of another unit's input where the input index is out of range. */
        MAX                     = 6,    /* Maximum number of callback types supported. */
    }

    /* Tag support */
    public enum TAGDATATYPE
    {
        /// <summary>
        /// Only BINARY is given explicitly; the rest count up by one, from INT at 1 to CDTOC at 7.
        /// </summary>
        BINARY = 0,
        INT,
        FLOAT,
        STRING,
        STRING_UTF16,
        STRING_UTF16BE,
        STRING_UTF8,
        CDTOC
    }

    public enum TAGTYPE
    {
        UNKNOWN = 0,
        ID3V1,
        ID3V2,
        VORBISCOMMENT,
        SHOUTCAST,
        ICECAST,
        ASF,
        MIDI,
        PLAYLIST,
        FMOD,
        USER
    }
    #endregion

    /*
        FMOD structures.
    */
    #region structs

    [StructLayout(LayoutKind.Sequential)]
    public struct VECTOR
    {
        /// <summary>
        /// Three floats in declared order make a 12-byte vector that can be marshalled by value as
        /// a native x, y, z triple.
        /// </summary>
        public float x;
        public float y;
        public float z;
    }
    #endregion
}
