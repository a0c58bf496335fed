/*
 * Keeps a table of moods loaded from JSON mood files under the audio moods folder, plus a set of
 * live musics, one per track name, of which one is the main music. PlayMusic looks up a mood by
 * "track.mood", reuses or creates that track's music, hands it the mood and the previous mood's
 * name, and starts it. Update advances every music, drops those that report they can be removed,
 * and eases AmbienceVolumeMultiplier toward the main mood's ambience percentage. Init must run
 * first, because it loads the moods and creates the watcher that later reloads changed mood files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace TE
{
    /// <summary>
    /// The music manager receives moods which combine audio files (music and/or ambience) and plays them
    /// <remarks>
    /// Its main purpose is to enable mood blending, which is like fading between different combinations of music/ambience.
    /// This is used to make the game sound better in runtime without the player clearly noticing it.
    /// There are, however, some similarities to adaptive music systems used in other games.
    /// </remarks>
    /// </summary>
    public static class MusicManager
    {

        /// <summary>
        /// Holds the same MusicManagerMusic objects as _currentMusicsDictionary. PlayMusic adds to
        /// both and Update removes from both together, so a track never has two live musics.
        /// </summary>
        private static List<MusicManagerMusic> _currentMusics = new List<MusicManagerMusic>();
        /// <summary>
        /// Keyed by TrackName.
        /// </summary>
        private static Dictionary<string, MusicManagerMusic> _currentMusicsDictionary = new Dictionary<string, MusicManagerMusic>();
        /// <summary>
        /// Keyed by mood file name without its extension, which must equal GetMoodFullName for
        /// PlayMusic to find the mood.
        /// </summary>
        private static Dictionary<string, MusicManagerMusicMood> _moods = new Dictionary<string, MusicManagerMusicMood>();
        /// <summary>
        /// Ambient sound seen on the latest Update. PlayMusic compares it with the current ambient
        /// sound to choose between snapping and fading the ambience volume.
        /// </summary>
        private static ISound _prevMainAmbience;
        /// <summary>
        /// Music can reduce ambience volume. This value represents how much ambience can be heard.
        /// </summary>
        public static float AmbienceVolumeMultiplier { get; private set; }

        private static MusicManagerMusic _currentMainMusic;
        /// <summary>
        /// Full name of the mood now playing. It is null after a fade out, a reset or a failed
        /// lookup, or once the main music is removed, and that lets the same mood be started again.
        /// </summary>
        private static string _currentMusicMoodFullNameName;

        private static FileSystemChangeWatcher _watcher;
        private static String _moodsPath;

        ///<summary>Messenger</summary>
        public static void Init()
        {
            _moodsPath = FileHandling.PathAudioMoods;
            // Changed files go to HandleFile, the same routine used for the first load, so a
            // reload replaces the Data of the existing mood object.
            _watcher = new FileSystemChangeWatcher(_moodsPath, HandleFile);
            Reset();

            // Moods are cleared and reloaded from scratch here; Reset does not touch them.
            _moods.Clear();
            HandleDirectory(_moodsPath);
        }

        public static void LookForUpdatedFilesAndUpdateIfNeeded()
        {
            // The watcher is null until Init has run, so polling before Init does nothing.
            if (_watcher != null)
            {
                _watcher.NotifyChanges();
            }
        }

        /// <summary>
        /// Execute each frame. Plays music.
        /// </summary>
        public static void Update(float deltatime)
        {
            // Every music is advanced before any is removed, so a music that finishes during this
            // frame is dropped in the same frame.
            foreach (var item in _currentMusics)
            {
                item.Update(deltatime);
            }
            // Walks backwards so that RemoveAt does not shift the items still to be visited.
            for (int i = _currentMusics.Count - 1; i > -1; i--)
            {
                var item = _currentMusics[i];
                if (item.CanBeRemoved)
                {
                    // Forgetting the main music and its mood name lets the next PlayMusic with
                    // that mood start again instead of returning early.
                    if (_currentMainMusic == item) 
                    { 
                        _currentMainMusic = null;
                        _currentMusicMoodFullNameName = null;
                    }
                    _currentMusics.RemoveAt(i);
                    _currentMusicsDictionary.Remove(item.TrackName);
                }
            }
            ISoundPlayer player = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Ambient);
            // With no ambient stream, the multiplier stays where it is.
            if (player != null)
            {
                // moodGlobalConfig is null only before the music's first Play call, and until then
                // the ambience eases back toward full volume.
                if (_currentMainMusic != null && _currentMainMusic.moodGlobalConfig != null)
                {
                    float fadeTimeInSeconds = 1f;
                    // Eases toward the mood's ambience percentage, with a one-second fade time
                    // passed to Matf.InterpolateTowardsValue.
                    AmbienceVolumeMultiplier = Matf.InterpolateTowardsValue(AmbienceVolumeMultiplier, _currentMainMusic.Mood.Data.AmbienceVolumePercentageWhileThisIsPlaying, deltatime, fadeTimeInSeconds);
                }
                else
                {
                    AmbienceVolumeMultiplier = Matf.InterpolateTowardsValue(AmbienceVolumeMultiplier, 1f, deltatime, 1f);
                }
                // Remembered for the next PlayMusic, which checks whether the ambience has changed
                // since this frame.
                _prevMainAmbience = player.Sound;
            }
            else
            {
                _prevMainAmbience = null;
            }
        }

        /// <summary>
        /// Mood will fade out the current music and fade in new music.
        /// </summary>
        /// <param name="trackName">Music to play</param>
        /// <param name="moodName">Instructions to blend between audio layers.</param>
        public static void PlayMusic(string trackName, string moodName, List<MusicManagerMusicTrackConfig> config, bool fadeOtherMusics) 
        {
            MusicManagerMusicMood mood;
            string fullName = GetMoodFullName(trackName, moodName);
            // Asking again for the mood that is already playing does nothing, even if a different
            // config is passed.
            if (_currentMusicMoodFullNameName != null && _currentMusicMoodFullNameName.Equals(fullName))
                return; //don't mess with already playing mood
            bool moodFound = _moods.TryGetValue(fullName, out mood);
            MusicManagerMusic music = null;
            if (moodFound)
            {
                _currentMusicMoodFullNameName = fullName;
                // An existing music for the track is reused; config is applied only when a new
                // music is created.
                moodFound = _currentMusicsDictionary.TryGetValue(trackName, out music);
                if (!moodFound)
                {
                    music = new MusicManagerMusic(trackName, config);
                    _currentMusics.Add(music);
                    _currentMusicsDictionary.Add(trackName, music);
                }
                // A live main music on a different track makes Play fade out the music channels
                // and wait for the mood's silence before starting. Staying on the same track
                // switches the mood at once. Example: with "forest" playing, a call for "cave"
                // gives true, while a call for "forest" with another mood gives false.
                bool fadePrevTracks = _currentMainMusic != null && _currentMainMusic.TrackName != trackName && _currentMainMusic.CanBeRemoved == false;
                // The previous mood's Data.Name, such as "forest.calm", selects the transition
                // settings in Play. It is empty when nothing was playing.
                var prevTrackAndMoodName = _currentMainMusic == null ? "" : _currentMainMusic.Mood.Data.Name;
                // Mood and PrevTrackAndMoodName must both be set before Play, which reads them.
                music.Mood = mood;
                music.PrevTrackAndMoodName = prevTrackAndMoodName;
                music.Play(fadePrevTracks);
                _currentMainMusic = music;
                ISoundPlayer player = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Ambient);
                ISound nonDelayedMusicAmbientSound = player == null ? null : player.Sound;
                // If the ambient sound is not the one seen on the last Update, for example because
                // ambience started this frame, the multiplier jumps straight to the mood's value
                // instead of fading from its old value.
                if (!object.ReferenceEquals(_prevMainAmbience, nonDelayedMusicAmbientSound))
                {
                    AmbienceVolumeMultiplier = _currentMainMusic.Mood.Data.AmbienceVolumePercentageWhileThisIsPlaying;
                }
                if (PrivateConfig.DebugAudioModeEnabled)
                    Log.Write("Started Mood " + fullName, DebugLevel.AudioMood);
            }
            else 
            {
                Log.Write("Could not find mood \"" + fullName + "\" on MusicManager.");
                // Clearing the name means a later call with any mood is not skipped.
                _currentMusicMoodFullNameName = null;

            }

            // Cancels pending delayed starts on every other music, so only the newly chosen one
            // begins after its silence. When no mood was found, music is null and every pending
            // start is cancelled.
            foreach (var item in _currentMusics)
            {
                if (item != music)
                {
                    item.StopPlayDelay();
                }
            }
        }



        /// <summary>
        /// Messenger
        /// </summary>
        public static void FadeOutMusic(float fadeTimeInSeconds)
        {
            // Cleared so that the same mood can be played again after the fade.
            _currentMusicMoodFullNameName = null;
            foreach (var item in _currentMusics)
            {
                // Faded musics stay in the lists until Update sees them report CanBeRemoved.
                item.FadeOut(fadeTimeInSeconds);
            }
        }

        ///<summary>Messenger</summary>
        public static void Reset()
        {
            // Drops all musics at once without fading. The multiplier starts at zero and Update
            // then eases it toward its target.
            AmbienceVolumeMultiplier = 0;
            _currentMainMusic = null;
            _currentMusicMoodFullNameName = null;
            _currentMusics.Clear();
            _currentMusicsDictionary.Clear();
        }

        ///<summary>Messenger</summary>
        internal static string GetMoodFullName(string trackName, string moodName)
        {
            // Example: track "forest" and mood "calm" give "forest.calm".
            return trackName + "." + moodName;
        }
        private static void HandleDirectory(string path)
        {

            // Files are handled before subdirectories. Moods are keyed by file name only, so equal
            // names in different folders share one entry, and the file handled last supplies its
            // Data.
            string[] files = Directory.GetFiles(path);
            foreach (var item in files)
            {
                HandleFile(item);
            }
            string[] directories = Directory.GetDirectories(path);
            foreach (var item in directories)
            {
                HandleDirectory(item);
            }
        }

        private static void HandleFile(string fullFilename)
        {

            // Files with any other extension are ignored, including those the watcher reports.
            if (Path.GetExtension(fullFilename) == FileHandling.FileExtensionAudioMood)
            {
                MusicManagerMusicMood mood;
                // Only the last extension is removed, so a file named forest.calm with the mood
                // extension gives the key "forest.calm".
                string filenameNoExtension = Path.GetFileNameWithoutExtension(fullFilename);
                bool found = _moods.TryGetValue(filenameNoExtension, out mood);
                // An existing mood object is kept, so musics that already hold it see the reloaded
                // data.
                if (found == false)
                {
                    mood = new MusicManagerMusicMood();
                    _moods.Add(filenameNoExtension, mood);
                }
                mood.Data = JsonSerializing.DeserializeFromJson<MusicManagerMusicMoodData>(fullFilename);
                if (mood.Data == null)
                {
                    // When deserialization fails, an empty data object is kept in place and its
                    // Name is not set.
                    mood.Data = new MusicManagerMusicMoodData();
                    Log.Write("Error deserializing audio mood from " + fullFilename, DebugLevel.Warning);
                }
                else
                {
                    mood.Data.Name = filenameNoExtension;
                }
            }
        }
    }
}
