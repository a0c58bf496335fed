/*
 * Loads and reloads ISound assets, and holds the listener's position, velocity and orientation
 * along with master volume and per-group volume, speed and play state. It also manages environment
 * areas. Play overloads return an ISoundPlayer, while stream calls work per SoundStreamChannel and
 * fade out streams. Update takes both deltaTime and realDeltaTime, and a max-volume query reads
 * left and right spectrum arrays.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public interface ISoundCore
    {
        /// <summary>
        /// When loadAudioDataToMemoryNow is false, ISound still offers LoadActually as a separate
        /// loading call.
        /// </summary>
        ISound LoadSound(String filename, Boolean loadAudioDataToMemoryNow);
        void ReloadSound(String filename, ISound oldSound);

        Vector3D ListenerPosition { get; set; }
        Vector3D ListenerVelocity { get; set; }
        Vector3D ListenerOrientation { get; set; }
        Single MasterVolume { get; set; }
        Single ListenerMetersPerUnit { get; set; }

        /// <summary>
        /// Group volume, playback speed and playing state each have a matching setter and getter
        /// keyed by SoundPlayerGroup.
        /// </summary>
        void SetGroupVolume(SoundPlayerGroup group, Single volume);
        Single GetGroupVolume(SoundPlayerGroup group);

        void SetGroupPlaybackSpeed(SoundPlayerGroup group, Single speed);
        Single GetGroupPlaybackSpeed(SoundPlayerGroup group);

        void SetGroupIsPlaying(SoundPlayerGroup group,bool playing);
        bool GetGroupIsPlaying(SoundPlayerGroup group);

        SoundMasteringSettings SoundMasteringSettings { get; set; }
        void CreateEnvironmentArea(EnvironmentPreset environment, Vector3D position, Single minDist, Single maxDist);
        void ClearEnvironmentAreas();
        Single GetEnvironmentMasterFade();

        /// <summary>
        /// The first overload takes full config and transformation objects, and the two shorter
        /// ones take only a position and volume, with the last adding startFaded.
        /// </summary>
        ISoundPlayer Play(ISound sound, SoundPlayConfig playConfig, SoundPlayTransformation playTransformation);
        ISoundPlayer Play(ISound sound, Vector3D position, Single volume);
        ISoundPlayer Play(ISound sound, Vector3D position, Single volume, bool startFaded);

        /// <summary>
        /// Reports through the out parameter whether the stream was already playing;
        /// forceFadeAllStreams is a flag separate from the channel id.
        /// </summary>
        ISoundPlayer PlayStreamFadingOutPrevious(ISound stream, SoundStreamChannel streamChannelId, Single volume, Single fadeTimeInSeconds, bool forceFadeAllStreams,out bool wasAlreadyPlaying);
        void FadeOutStreams(ISound dontFadeThis, SoundStreamChannel streamChannelId, Single fadeTimeInSeconds);
        void FadeOutStreamWithGivenSound(ISound sound, SoundStreamChannel streamChannelId, Single fadeTimeInSeconds);
        void FadeOutSoundPlayerWithGivenSound(ISound sound, Single fadeTimeInSeconds);

        /// <summary>
        /// The stream queries all address streams by SoundStreamChannel, and LastPlayedStreams
        /// returns a Queue, a mutable collection type.
        /// </summary>
        int StreamChannelCount { get; }
        ISoundPlayer GetCurrentMainStream(SoundStreamChannel streamChannelId);
        IEnumerable<ISoundPlayer> GetStreams(SoundStreamChannel streamChannelId);
        Queue<ISound> LastPlayedStreams(SoundStreamChannel streamChannelId);
        IEnumerable<ISoundPlayer> SoundPlayers { get; }
        void RemoveStreamedSoundPlayers(bool dontFadeAtmosphere);
        void UnCacheStreams();

        void Update(float deltaTime, float realDeltaTime);
        void DebugPrintMemoryInfo();
        /// <summary>
        /// Has the same spectrum arrays and sample size parameters as
        /// ISoundPlayer.GetCurrentVolume, but is declared on the core rather than on a player.
        /// </summary>
        float GetCurrentMaxVolumeDb(float[] spectrumDataLeft, float[] spectrumDataRight, int sampleSize);
    }
}
