/*
 * Drives one music track on one stream channel. Play starts or reuses the channel's stream for the
 * track, Update moves the player's volume and speed toward the current mood's values each frame,
 * and FadeOut ends it. Mood and MoodGlobalConfig must be set before Play and Update, because both
 * read them. CanBeRemoved tells the owner when the track is finished, either through the player's
 * removed state or through a FadeOut called before any player existed.
 */
using System;
using System.Linq;

namespace TE
{
    internal class MusicManagerMusicTrack
    {
        public ISound Track { get; private set; }
        public MusicManagerMusicMood Mood { get { return _mood; } set { _mood = value; } }
        /// <summary>
        /// Follows the player's IsRemoved once a player exists; before that, only FadeOut can make
        /// it true.
        /// </summary>
        public bool CanBeRemoved 
        { 
            get 
            { 

                if (_soundPlayer != null)
                {
                    return _soundPlayer.IsRemoved;
                }
                else
                {
                    return _canBeRemoved;
                }
            }
        }
        private string _musicName;
        private MusicManagerMusicMood _mood;
        private SoundStreamChannel _channel;
        internal ISoundPlayer _soundPlayer;
        private MusicManagerMusicTrackConfig _config;
        private bool _canBeRemoved;

        public MusicManagerMusicMoodTrackGlobalConfig MoodGlobalConfig;

        public MusicManagerMusicTrack(string musicName, ISound track, MusicManagerMusicTrackConfig config, SoundStreamChannel channel)
        {
            _musicName = musicName;
            this.Track = track;
            _config = config;
            _channel = channel;
        }

        public void Update(float deltatime)
        {
            if (_soundPlayer != null)
            {
                // The target is the mood's volume for this channel, TrackVolumes[channel - 1], or
                // 0 when there is no volume array. Rising toward the target uses FadeInTime, and
                // falling uses PrevTrackFadeOutTime.
                float targetVolume = this.Mood.Data.TrackVolumes == null ? 0f : this.Mood.Data.TrackVolumes[(byte)_channel - 1];
                float time = targetVolume > _soundPlayer.Volume ? this.MoodGlobalConfig.FadeInTime : this.MoodGlobalConfig.PrevTrackFadeOutTime;

                // Floored at 0.001, so the track is faded down to near silence rather than to
                // zero.
                targetVolume = Math.Max(targetVolume, 0.001f);

                float t = deltatime;
                // The rate is 1 / time, with time floored at 0.00001; a FadeInTime of 5 gives a
                // rate of 0.2.
                float setValueTo = Matf.AdjustTowardsValue(_soundPlayer.Volume, targetVolume, t, 1f/Math.Max(0.00001f, time));


                _soundPlayer.Volume = setValueTo;

                // A mood speed of 0 leaves the playback speed alone; otherwise the speed eases
                // toward the mood speed at rate 1.
                if (_mood.Data.Speed != 0)
                    _soundPlayer.PlaybackSpeed = Matf.InterpolateTowardsValue(_soundPlayer.PlaybackSpeed, _mood.Data.Speed, deltatime, 1f);
            }
        }

        public void Play()
        {
            // If the channel's main stream is already this track, it is adopted instead of
            // starting a second copy. Its speed jumps to the mood speed only while its volume sits
            // at or below the 0.001 floor.
            var curr = SoundManager.Core.GetCurrentMainStream(_channel);
            if (curr != null && curr.Sound == this.Track)
            {
                _soundPlayer = curr;
                if (_soundPlayer.Volume <= 0.001f)
                {
                    if (_mood.Data.Speed != 0)
                        _soundPlayer.PlaybackSpeed = _mood.Data.Speed;
                }
            }
            else
            {
                bool alreadyPlaying;
                float fadeInTime = MoodGlobalConfig.FadeInTime;
                // Otherwise the stream is started through SoundManager with volume 0 and the
                // mood's fade-in time, and Update then raises the volume toward the mood's target.
                _soundPlayer = SoundManager.PlayStream(this.Track, _channel, 0, fadeInTime, false, out alreadyPlaying);
                if (_mood.Data.Speed != 0 && _soundPlayer != null)
                    _soundPlayer.PlaybackSpeed = _mood.Data.Speed;
            }
        }

        public void FadeOut(float fadeTimeInSeconds)
        {
            // Without a player there is nothing to fade, so the track is only marked as removable.
            if (_soundPlayer != null)
            {
                _soundPlayer.FadeOutAndRemove(fadeTimeInSeconds);
            }
            else
            {
                _canBeRemoved = true;
            }
        }
    }
}
