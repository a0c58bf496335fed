/*
 * Controls one playback of an ISound: play state, position in seconds, looping, priority, group
 * and speed, 3D position and velocity, and environment use. It also covers volume and distance
 * bounds, fading and removal. OnFinishedPlaying is a C# event, and ClearOnFinishedEvent is a
 * separate call for dropping its handlers.
 */
using System;
using AdvanceMath;

namespace TE
{
    public interface ISoundPlayer
    {
        ISound Sound { get; }

        bool IsStreamed { get; }

        bool IsPlaying {get;set;}
        Single PlaybackPositionInSeconds { get; set; }
        bool IsLooping { get; set; }
        Byte Priority { get; set; }
        SoundPlayerGroup Group { get; set; }
        Single PlaybackSpeed { get; set; }

        bool Is3D { get; set; }
        Vector3D Position { get; set; }
        Vector3D Velocity { get; set; }
        bool IsAffectedByEnvironment { get; set; }
        

        Single VolumeMultiplier { get; set; }
        Single Volume { get; set; }

        /// <summary>
        /// Volume and distance each come as a settable Min and Max pair, and this contract does not
        /// require Min to stay below Max. OnePerDistanceDiff is read-only.
        /// </summary>
        Single MinVolume { get; set; }
        Single MaxVolume { get; set; }

        Single MinDistance { get; set; }
        Single MaxDistance { get; set; }
        Single OnePerDistanceDiff { get; }

        /// <summary>
        /// Fade can be set directly, FadeState is read-only, and both FadeIn and FadeOutAndRemove
        /// take a time in seconds.
        /// </summary>
        Single Fade { get; set; }
        FadeState FadeState { get; }

        bool NotFadedByOtherStreamPlayers { get; set; }

        bool PositionOnListener { get; set; }

        bool IsRemoved { get; }

        void FadeIn(Single fadeTimeInSeconds);
        void FadeOutAndRemove(Single fadeTimeInSeconds);

        event SoundPlayerFinishedPlayingDelegate OnFinishedPlaying;
        void ClearOnFinishedEvent();


        float GetCurrentVolume(float[] spectrumDataLeft, float[] spectrumDataRight, int sampleSize);
        void Remove();
    }
}
