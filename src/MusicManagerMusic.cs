/*
 * Represents one music made of up to four layered tracks found by name, each on its own music
 * channel, and drives them as a unit. PlayMusic sets Mood and PrevTrackAndMoodName and then calls
 * Play. Play either starts the tracks at once with the transition settings chosen by the previous
 * mood, or fades out the music channels and counts down a silence in Update before starting.
 * CanBeRemoved becomes true once every loaded track reports that it can be removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TE
{
    internal class MusicManagerMusic
    {
        /// <summary>
        /// The slot index is the track id: it is matched against TargetTrackId and mapped to a
        /// channel by GetChannel. Empty slots stay null.
        /// </summary>
        private MusicManagerMusicTrack[] _tracks = new MusicManagerMusicTrack[4];
        /// <summary>
        /// Number of non-null slots.
        /// </summary>
        private int _trackCount;
        private MusicManagerMusicMood _mood;
        /// <summary>
        /// Seconds left before a delayed Play starts the tracks; zero or less means nothing is
        /// pending.
        /// </summary>
        private float _delay;
        internal string PrevTrackAndMoodName;
        public MusicManagerMusic(string trackName, List<MusicManagerMusicTrackConfig> configs)
        {
            TrackName = trackName;
            int foundTrackCount = 0;
            ISound track;
            int arrayStart = 0;
            // If the bare name exists, it takes slot 0 and the numbered names start at 1;
            // otherwise slot 0 is looked for as the name plus "0". Example: "forest" loads forest,
            // forest1, forest2 and forest3, and without forest it tries forest0 to forest3.
            track = SoundManager.Get(trackName, true);
            if (track != null)
            {
                MusicManagerMusicTrackConfig trackConfig = null;
                if (configs != null)
                {
                    foreach (var config in configs)
                    {
                        // The first config whose TargetTrackId matches the slot is used; with no
                        // match the track gets a null config.
                        if (config.TargetTrackId == 0)
                        {
                            trackConfig = config;
                            break;
                        }
                    }
                }
                arrayStart = 1;
                _tracks[0] = new MusicManagerMusicTrack(trackName, track, trackConfig, GetChannel(0));
                foundTrackCount++;
            }
            for (int i = arrayStart; i < _tracks.Length; i++)
            {
                track = SoundManager.Get(trackName + (i).ToStringInvariant(), true);
                if (track != null)
                {
                    MusicManagerMusicTrackConfig trackConfig = null;
                    if (configs != null)
                    {
                        foreach (var config in configs)
                        {
                            if (config.TargetTrackId == i)
                            {
                                trackConfig = config;
                                break;
                            }
                        }
                    }
                    _tracks[i] = new MusicManagerMusicTrack(trackName, track, trackConfig, GetChannel(i));
                    foundTrackCount++;
                }
            }
            _trackCount = foundTrackCount;
            if (foundTrackCount == 0)
                Log.Write("No tracks found for music with name " + trackName);
        }
        public string TrackName { get; private set; }
        public bool CanBeRemoved { get; private set; }
        public MusicManagerMusicMoodTrackGlobalConfig moodGlobalConfig { get; private set; }
        public void Update(float deltatime)
        {
            // While a silence is pending, the tracks are not updated and CanBeRemoved keeps its
            // value.
            if (_delay > 0f)
            {
                _delay -= deltatime;
                // Play(false) runs once the countdown goes below zero. Example: a delay of 0.5
                // with frames of 0.2 goes 0.3, 0.1, -0.1 and starts on the third frame.
                if (_delay < 0f)
                {
                    Play(false);
                }
            }
            else if (_trackCount > 0)
            {
                // True only if every loaded track can be removed. With no tracks this branch is
                // skipped, which is why FadeOut sets CanBeRemoved itself.
                bool removed = true;
                foreach (var item in _tracks)
                {
                    if (item != null)
                    {
                        item.Update(deltatime);
                        removed = removed && item.CanBeRemoved;
                    }
                }
                CanBeRemoved = removed;
            }
        }
        public MusicManagerMusicMood Mood 
        {
            get { return _mood; }
            set
            {
                _mood = value;
                foreach (var item in _tracks)
                {
                    if (item != null)
                        item.Mood = value;
                }
            }
        }

        public void Play(bool delayed) 
        {
            if (delayed)
            {
                // Transition settings are looked up by the previous mood's name, so the same mood
                // can behave differently depending on what played before it.
                moodGlobalConfig = _mood.Data.GetTrackGlobalConfigByName(PrevTrackAndMoodName);
                SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music0, moodGlobalConfig.PrevTrackFadeOutTime);
                SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music1, moodGlobalConfig.PrevTrackFadeOutTime);
                SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music2, moodGlobalConfig.PrevTrackFadeOutTime);
                SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music3, moodGlobalConfig.PrevTrackFadeOutTime);
                // A silence of exactly zero starts the tracks at once. Any other value is clamped
                // to at least 0.01 so that Update sees a positive delay; for example, 0.005
                // becomes 0.01.
                float delayBeforeNewTrack = moodGlobalConfig.SilenceBefore;
                if (delayBeforeNewTrack == 0f)
                    Play(false);
                else
                    _delay = Math.Max(0.01f,delayBeforeNewTrack);
            }
            else
            {
                moodGlobalConfig = _mood.Data.GetTrackGlobalConfigByName(PrevTrackAndMoodName);
                foreach (var item in _tracks)
                {
                    if (item != null)
                    {
                        // Each track receives the transition settings before it starts.
                        item.MoodGlobalConfig = moodGlobalConfig;
                        item.Play();
                    }
                }
            }
        }

        public void FadeOut(float fadeTimeInSeconds)
        {
            foreach (var item in _tracks)
            {
                if (item != null)
                    item.FadeOut(fadeTimeInSeconds);
            }
            if (_trackCount == 0) CanBeRemoved = true;
        }

        public void StopPlayDelay()
        {
            // Cancels a pending start; Update then goes straight to advancing the tracks.
            _delay = 0;
        }

        private SoundStreamChannel GetChannel(int trackId) 
        {
            // Slot 0 maps to channel value 1, and slot 3 to value 4.
            return (SoundStreamChannel)(byte)(trackId + 1);
        }
    }
}
