/*
 * Holds one set of environment parameters as plain settable properties. It can be built two ways:
 * an empty constructor that fills in only the voice levels, or a constructor that takes every
 * parameter except Diffusion, Density and the voice levels. Each property carries an attribute
 * whose string equals the property's own name, so renaming a property leaves that string unchanged
 * unless it is edited too. Both constructors finish with VoiceWet at 0.2 and VoiceDry at 0.7.
 */
using System;

namespace TE
{
  [System.Reflection.Obfuscation (Exclude = true)]
  public class EnvironmentPreset
  {
    /// <summary>
    /// These are the starting levels for VoiceWet and VoiceDry, and both constructors assign them,
    /// so changing one changes every newly built preset. Because they are const, other assemblies
    /// get the values copied in when they compile and keep the old numbers until they are rebuilt.
    /// </summary>
    public const float VOICE_WET_DEFAULT = 0.2f;
    public const float VOICE_DRY_DEFAULT = 0.7f;

    [SerializedElementDummyAttribute ("Environment")]
    public uint Environment { set; get; }
    [SerializedElementDummyAttribute ("EnvironmentSize")]
    public float EnvironmentSize { set; get; }
    [SerializedElementDummyAttribute ("EnvironmentDiffusion")]
    public float EnvironmentDiffusion { set; get; }
    [SerializedElementDummyAttribute ("Room")]
    public int Room { set; get; }
    [SerializedElementDummyAttribute ("RoomHF")]
    public int RoomHF { set; get; }
    [SerializedElementDummyAttribute ("RoomLF")]
    public int RoomLF { set; get; }
    [SerializedElementDummyAttribute ("DecayTime")]
    public float DecayTime { set; get; }
    [SerializedElementDummyAttribute ("DecayHFRatio")]
    public float DecayHFRatio { set; get; }
    [SerializedElementDummyAttribute ("DecayLFRatio")]
    public float DecayLFRatio { set; get; }
    [SerializedElementDummyAttribute ("Reflections")]
    public int Reflections { set; get; }
    [SerializedElementDummyAttribute ("ReflectionsDelay")]
    public float ReflectionsDelay { set; get; }
    [SerializedElementDummyAttribute ("ReflectionsPanX")]
    public float ReflectionsPanX { set; get; }
    [SerializedElementDummyAttribute ("ReflectionsPanY")]
    public float ReflectionsPanY { set; get; }
    [SerializedElementDummyAttribute ("ReflectionsPanZ")]
    public float ReflectionsPanZ { set; get; }
    [SerializedElementDummyAttribute ("Reverb")]
    public int Reverb { set; get; }
    [SerializedElementDummyAttribute ("ReverbDelay")]
    public float ReverbDelay { set; get; }
    [SerializedElementDummyAttribute ("ReverbPanX")]
    public float ReverbPanX { set; get; }
    [SerializedElementDummyAttribute ("ReverbPanY")]
    public float ReverbPanY { set; get; }
    [SerializedElementDummyAttribute ("ReverbPanZ")]
    public float ReverbPanZ { set; get; }
    [SerializedElementDummyAttribute ("EchoTime")]
    public float EchoTime { set; get; }
    [SerializedElementDummyAttribute ("EchoDepth")]
    public float EchoDepth { set; get; }
    [SerializedElementDummyAttribute ("ModulationTime")]
    public float ModulationTime { set; get; }
    [SerializedElementDummyAttribute ("ModulationDepth")]
    public float ModulationDepth { set; get; }
    [SerializedElementDummyAttribute ("AirAbsorptionHF")]
    public float AirAbsorptionHF { set; get; }
    [SerializedElementDummyAttribute ("HFReference")]
    public float HFReference { set; get; }
    [SerializedElementDummyAttribute ("LFReference")]
    public float LFReference { set; get; }
    [SerializedElementDummyAttribute ("RoomRolloffFactor")]
    public float RoomRolloffFactor { set; get; }
    /// <summary>
    /// Diffusion is a uint, while EnvironmentDiffusion above is a float. The full constructor sets
    /// neither Diffusion nor Density, so both stay 0 until they are assigned through their setters.
    /// </summary>
    [SerializedElementDummyAttribute ("Diffusion")]
    public uint Diffusion { set; get; }
    [SerializedElementDummyAttribute ("Density")]
    public float Density { set; get; }
    [SerializedElementDummyAttribute ("Flags")]
    public uint Flags { set; get; }
    [SerializedElementDummyAttribute ("VoiceDry")]
    public float VoiceDry { set; get; }
    [SerializedElementDummyAttribute ("VoiceWet")]
    public float VoiceWet { set; get; }

    /// <summary>
    /// Only the two voice levels get values here. Every other property keeps its type default of 0,
    /// so DecayTime, Room and Flags all read 0 until a caller sets them.
    /// </summary>
    public EnvironmentPreset ()
    {
      VoiceWet = VOICE_WET_DEFAULT;
      VoiceDry = VOICE_DRY_DEFAULT;
    }

    /// <summary>
    /// Copies each argument into the property of the same name, in declaration order. Callers must
    /// pass arguments in exactly this order. Many neighbouring parameters share a type, so swapping
    /// two floats, such as reflectionsDelay and reverbDelay, still compiles and only shows up as
    /// wrong values.
    /// </summary>
    public EnvironmentPreset (uint environment,
      float environmentSize,
      float environmentDiffusion,
      int room,
      int roomHF,
      int roomLF,
      float decayTime,
      float decayHFRatio,
      float decayLFRatio,
      int reflections,
      float reflectionsDelay,
      float reflectionsPanX,
      float reflectionsPanY,
      float reflectionsPanZ,
      int reverb,
      float reverbDelay,
      float reverbPanX,
      float reverbPanY,
      float reverbPanZ,
      float echoTime,
      float echoDepth,
      float modulationTime,
      float modulationDepth,
      float airAbsorptionHF,
      float hfReference,
      float lfReference,
      float roomRolloffFactor,
      uint flags)
    {
      Environment = environment;
      EnvironmentSize = environmentSize;
      EnvironmentDiffusion = environmentDiffusion;
      Room = room;
      RoomHF = roomHF;
      RoomLF = roomLF;
      DecayTime = decayTime;
      DecayHFRatio = decayHFRatio;
      DecayLFRatio = decayLFRatio;
      Reflections = reflections;
      ReflectionsDelay = reflectionsDelay;
      ReflectionsPanX = reflectionsPanX;
      ReflectionsPanY = reflectionsPanY;
      ReflectionsPanZ = reflectionsPanZ;
      Reverb = reverb;
      ReverbDelay = reverbDelay;
      ReverbPanX = reverbPanX;
      ReverbPanY = reverbPanY;
      ReverbPanZ = reverbPanZ;
      EchoTime = echoTime;
      EchoDepth = echoDepth;
      ModulationTime = modulationTime;
      ModulationDepth = modulationDepth;
      AirAbsorptionHF = airAbsorptionHF;
      HFReference = hfReference;
      LFReference = lfReference;
      RoomRolloffFactor = roomRolloffFactor;
      Flags = flags;
      // The voice levels are not parameters, so every preset from this constructor starts at the
      // defaults. Callers who want other levels must set them afterwards.
      VoiceWet = VOICE_WET_DEFAULT;
      VoiceDry = VOICE_DRY_DEFAULT;
    }
  }
}
