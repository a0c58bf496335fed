/*
 * Holds the data of a music mood: per-track volumes, a playback speed and a set of transition
 * settings keyed by the name of the previous track. MusicManagerMusicMood is a thin holder for a
 * MusicManagerMusicMoodData, whose TrackGlobalConfig property exposes the keyed dictionary as an
 * array for serialisation. GetTrackGlobalConfigByName resolves the transition for a given previous
 * track, falling back first to a wildcard entry and then to a shared default.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TE
{
    public class MusicManagerMusicMood
    {
        /// <summary>
        /// Read by MusicManagerMusicTrack for target volumes and speed, so it must be set before a
        /// track that uses this mood updates or plays.
        /// </summary>
        public MusicManagerMusicMoodData Data;

        public MusicManagerMusicMood()
        {
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class MusicManagerMusicMoodData
    {
        /// <summary>
        /// MusicManagerMusicTrack indexes this by stream channel value minus one, so index 0
        /// belongs to channel value 1. A null array makes every track's target volume 0.
        /// </summary>
        [XmlAttributeDummy("TrackVolumes")]
        public float[] TrackVolumes { get; set; }

        [SerializedElementDummy("TrackGlobalConfig")]
        public MusicManagerMusicMoodTrackGlobalConfig[] TrackGlobalConfig
        {
            // Builds a new array from the dictionary values on each read, so edits to the returned
            // array do not reach the dictionary.
            get
            {

                MusicManagerMusicMoodTrackGlobalConfig[] returnArray = new MusicManagerMusicMoodTrackGlobalConfig[TrackFadesDictionary.Count];
                TrackFadesDictionary.Values.CopyTo(returnArray, 0);
                return returnArray;
            }
            set
            {
                // Replaces all entries, keyed by PrevTrackAndMoodName. Two entries with the same
                // name make Dictionary.Add throw, and so does a null name.
                this.TrackFadesDictionary.Clear();
                for (int i = 0; i < value.Length; i++)
                {
                    this.TrackFadesDictionary.Add(value[i].PrevTrackAndMoodName, value[i]);
                }
            }
        }

        private readonly Dictionary<string,MusicManagerMusicMoodTrackGlobalConfig> TrackFadesDictionary = new Dictionary<string, MusicManagerMusicMoodTrackGlobalConfig>();

        public string Name;

        [XmlAttributeDummy("AmbienceVolumePercentageWhileThisIsPlaying")]
        public float AmbienceVolumePercentageWhileThisIsPlaying { get; set; }


        /// <summary>
        /// Playback speed for this mood's tracks. A value of 0 means tracks keep their current
        /// speed.
        /// </summary>
        [XmlAttributeDummy("Speed")]
        public float Speed { get; set; }

        public MusicManagerMusicMoodData()
        {
        }

        /// <summary>
        /// The lookup order is: the entry for prevTrackName (or for "none" when it is null), then
        /// the "*" entry, then the shared Default. For example, with entries "a" and "*", asking
        /// for "b" returns the "*" entry.
        /// </summary>
        public MusicManagerMusicMoodTrackGlobalConfig GetTrackGlobalConfigByName(string prevTrackName)
        {
            MusicManagerMusicMoodTrackGlobalConfig returnObj;
            if (prevTrackName == null)
                TrackFadesDictionary.TryGetValue("none", out returnObj);
            else
                TrackFadesDictionary.TryGetValue(prevTrackName, out returnObj);

            if (returnObj == null)
            {
                TrackFadesDictionary.TryGetValue("*", out returnObj);
                if (returnObj == null)
                    returnObj = MusicManagerMusicMoodTrackGlobalConfig.Default;
            }

            return returnObj;
        }

        /// <summary>
        /// Builds a sample mood with four track volumes and three transition entries, serialises it
        /// to JSON and reads it back into d.Data.
        /// </summary>
        public static void Test()
        {
            var d = new MusicManagerMusicMood();
            d.Data = new MusicManagerMusicMoodData();
            d.Data.TrackVolumes = new float[] { 1f, 0.4f, 0f, 0f };
            d.Data.TrackGlobalConfig = new MusicManagerMusicMoodTrackGlobalConfig[]
            {
                new MusicManagerMusicMoodTrackGlobalConfig
                {
                    PrevTrackAndMoodName = "kakkaa",
                    FadeInTime = 1,
                    PrevTrackFadeOutTime = 2,
                    SilenceBefore = 3
                },
                new MusicManagerMusicMoodTrackGlobalConfig
                {
                    PrevTrackAndMoodName = "kakkaa2",
                    FadeInTime = 2,
                    PrevTrackFadeOutTime = 3,
                    SilenceBefore = 4
                },
                MusicManagerMusicMoodTrackGlobalConfig.Default,
            };

            d.Data.AmbienceVolumePercentageWhileThisIsPlaying = 0.5f;

            var path = @"C:\Users\sampleuser\Documents\testdata\kakka.xml";

            JsonSerializing.SerializeToJson<MusicManagerMusicMoodData>(d.Data, path);
            d.Data = JsonSerializing.DeserializeFromJson<MusicManagerMusicMoodData>(path);


        }
    }

    [System.Reflection.Obfuscation(Exclude=true)]
    public class MusicManagerMusicMoodTrackGlobalConfig
    {
        /// <summary>
        /// A single shared instance used as the last fallback, so changing its fields changes the
        /// fallback for every mood. It fades in over 5, fades the previous track out over 5 and has
        /// a SilenceBefore of 3.
        /// </summary>
        public static readonly MusicManagerMusicMoodTrackGlobalConfig Default = new MusicManagerMusicMoodTrackGlobalConfig
        {
            PrevTrackAndMoodName = "*",
            FadeInTime = 5f,
            PrevTrackFadeOutTime = 5f,
            SilenceBefore = 3,
        };
        [XmlAttributeDummy("PrevTrackAndMoodName")]
        public string PrevTrackAndMoodName;
        /// <summary>
        /// How long it takes to ramp up current track music to 100%
        /// </summary>
        [XmlAttributeDummy("FadeInTime")]
        public float FadeInTime;
        /// <summary>
        /// MusicManagerMusicTrack uses this as the fade time whenever a track's volume has to fall
        /// toward its target.
        /// </summary>
        [XmlAttributeDummy("PrevTrackFadeOutTime")]
        public float PrevTrackFadeOutTime;
        [XmlAttributeDummy("SilenceBefore")]
        public float SilenceBefore;

    }
}
