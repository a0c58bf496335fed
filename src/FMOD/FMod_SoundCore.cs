/*
 * Wraps an FMOD system as the engine's ISoundCore. The constructor creates the system, a master
 * group, an effect-master group and one child group per SoundPlayerGroup value. The Play methods
 * and the stream-channel routines create FMod_SoundPlayer objects and register them in
 * soundPlayers and, for streams, in per-channel lists. Players leave those lists through
 * RemoveSoundPlayer, which only queues them; Update flushes the queues, pushes the listener
 * attributes, updates each player and reverb area and then calls system.update, so Update must run
 * once per frame. A static reference to the latest instance lets the static channel-end callback
 * find the player that owns a finished channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;
using FMOD;

using System.Runtime.ConstrainedExecution;

namespace TE.Fmod
{
    public class FMod_SoundCore : ISoundCore
    {
        /// <summary>
        /// Number of stream channels. It sizes the three per-channel arrays and is the value
        /// StreamChannelCount reports.
        /// </summary>
        const int streamChannelCount = 6;

        /// <summary>
        /// Assigned by every constructor call, so the last constructed core is the one the static
        /// channelEndCallback searches.
        /// </summary>
        static FMod_SoundCore currentInstance;

        public FMOD.System system;
        public ChannelGroup groupMaster;
        public ChannelGroup groupEffectMaster;

        private FMod_SoundMasteringManager soundMasteringManager;

        /// <summary>
        /// Per stream channel, the players currently registered on it, in the order they were
        /// added; GetCurrentMainStream relies on that order.
        /// </summary>
        private List<ISoundPlayer>[] streamChannels;
        /// <summary>
        /// Per stream channel, the players queued by RemoveSoundPlayer. They are taken out of
        /// streamChannels at the start of the next Update.
        /// </summary>
        private List<FMod_SoundPlayer>[] streamsRemoved;
        /// <summary>
        /// Per stream channel, the streams most recently requested through
        /// PlayStreamFadingOutPrevious, capped at ten entries.
        /// </summary>
        private Queue<ISound>[] streamsLastPlayed;
        private ISoundPlayer currentStream;
        private ISoundPlayer currentStream2;
        /// <summary>
        /// Holds one container per SoundPlayerGroup value, filled in the constructor, so a lookup
        /// misses only for values outside the enum.
        /// </summary>
        private Dictionary<SoundPlayerGroup, ChannelGroupContainer> channelGroupContainers;
        /// <summary>
        /// Listener values in the engine's own frame, returned unchanged by the property getters.
        /// </summary>
        private Vector3D listenerPos, listenerVel, listenerRot;
        /// <summary>
        /// Converted copies sent to FMOD by set3DListenerAttributes in Update. The setters only
        /// change these fields, so a new listener position takes effect at the next Update.
        /// </summary>
        private VECTOR fmodListenerPos, fmodListenerVel, fmodListenerForward, fmodListenerUp;
        /// <summary>
        /// Every live player. Update drives each one, and the end callback searches this list by
        /// channel.
        /// </summary>
        private List<ISoundPlayer> soundPlayers;
        /// <summary>
        /// Players queued for removal. Update takes them out of soundPlayers before updating the
        /// rest, so a removal requested while a list is being walked never shifts that list.
        /// </summary>
        private List<FMod_SoundPlayer> soundPlayersRemoved;
        /// <summary>
        /// Keeps the delegate for channelEndCallback referenced for as long as the core lives; a
        /// delegate with no managed reference could be garbage-collected.
        /// </summary>
        public CHANNEL_CALLBACK endCallback;
        private float volumeMaster;
        private float envMasterFade;
        /// <summary>
        /// Source of the OFF reverb preset that CreateEnvironmentArea starts from.
        /// </summary>
        private PRESET reverbPresets;
        /// <summary>
        /// Active reverb areas. Each one is faded by Update and released once it has faded out.
        /// </summary>
        private List<FMod_ReverbWrapper> reverbAreas;
        private float listenerMetersPerUnit = 1f;

        public FMod_SoundCore()
        {
            // Stored before any FMOD call so that the static end callback can reach this instance.
            currentInstance = this;
            // Failures here are only logged by CheckForFModErrors, and construction carries on
            // with whatever handle was returned.
            CheckForFModErrors(Factory.System_Create(ref this.system), "Factory.System_Create");
            // Initialises FMOD with 64 as the channel-count argument and no extra driver data.
            CheckForFModErrors(this.system.init(64, INITFLAGS.NORMAL, IntPtr.Zero), "system.init");
            CheckForFModErrors(this.system.getMasterChannelGroup(ref this.groupMaster), "system.getMasterChannelGroup");
            // The effect groups are parented to this group rather than to groupMaster.
            CheckForFModErrors(this.system.createChannelGroup("EffectMaster", ref this.groupEffectMaster), "system.createChannelGroup");
            this.channelGroupContainers = new Dictionary<SoundPlayerGroup, ChannelGroupContainer>();
            foreach (SoundPlayerGroup group in Enum.GetValues(typeof(SoundPlayerGroup)))
            {
                // The three Effect variants go under groupEffectMaster, and every other group goes
                // under groupMaster.
                bool isEffect = group == SoundPlayerGroup.Effect || group == SoundPlayerGroup.EffectDontFadeOnRoomChange || group == SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum;
                this.channelGroupContainers.Add(group, new ChannelGroupContainer(this, group.ToString(), !isEffect));
            }
            this.streamChannels = new List<ISoundPlayer>[streamChannelCount];
            this.streamsRemoved = new List<FMod_SoundPlayer>[streamChannelCount];
            this.streamsLastPlayed = new Queue<ISound>[streamChannelCount];
            for (int i = 0; i < streamChannelCount; i++)
            {
                this.streamChannels[i] = new List<ISoundPlayer>();
                this.streamsRemoved[i] = new List<FMod_SoundPlayer>();
                this.streamsLastPlayed[i] = new Queue<ISound>();
            }
            this.soundPlayers = new List<ISoundPlayer>();
            this.soundPlayersRemoved = new List<FMod_SoundPlayer>();
            this.reverbAreas = new List<FMod_ReverbWrapper>();
            this.reverbPresets = new PRESET();
            this.endCallback = channelEndCallback;
            this.volumeMaster = 1f;
            // Default orientation is forward along +Z and up along +Y. ListenerOrientation later
            // changes only the up vector.
            this.fmodListenerForward.z = 1f;
            this.fmodListenerUp.y = 1f;
            this.soundMasteringManager = new FMod_SoundMasteringManager(this);
        }

        public ISound LoadSound(string filename, bool loadAudioDataToMemoryNow)
        {
            // Creates a new FMod_Sound on each call; no cache of already loaded files is kept
            // here.
            return new FMod_Sound(filename, this, loadAudioDataToMemoryNow);
        }

        public void ReloadSound(string filename, ISound oldSound)
        {
            // The reload happens inside the existing FMod_Sound object, so references to oldSound
            // stay valid. The cast throws InvalidCastException if oldSound is another ISound type.
            FMod_Sound s = (FMod_Sound)oldSound;
            s.Reload(filename, this, false, true);
        }

        public Vector3D ListenerPosition
        {
            get
            {
                return this.listenerPos;
            }
            set
            {
                // Y is negated for FMOD: a position of (1, 2, 3) is stored as (1, -2, 3) in
                // fmodListenerPos.
                this.fmodListenerPos.x = value.X;
                this.fmodListenerPos.y = -value.Y;
                this.fmodListenerPos.z = value.Z;
                this.listenerPos = value;
            }
        }

        public Vector3D ListenerVelocity
        {
            get
            {
                return this.listenerVel;
            }
            set
            {
                // Uses the same Y flip as the position, so velocity and position agree in FMOD's
                // frame.
                this.fmodListenerVel.x = value.X;
                this.fmodListenerVel.y = -value.Y;
                this.fmodListenerVel.z = value.Z;
                this.listenerVel = value;
            }
        }

        public Vector3D ListenerOrientation
        {
            get
            {
                return this.listenerRot;
            }
            set
            {
                this.listenerRot = value;
                // The up vector is (0, 1) rotated by the Z angle after ToRadians, so Z = 0 leaves
                // up at (0, 1, 0). Forward stays (0, 0, 1), and the X and Y parts of the
                // orientation are only stored.
                Vector2D direction = new Vector2D(0, 1);
                direction.Rotate(value.Z.ToRadians());
                fmodListenerUp.x = direction.X;
                fmodListenerUp.y = direction.Y;
            }
        }

        public float ListenerMetersPerUnit
        {
            get
            {
                return this.listenerMetersPerUnit;
            }
            set
            {
                this.listenerMetersPerUnit = value;
                // Passes a doppler scale of 1, a distance factor of 1 / value and a rolloff scale
                // of 1. For a value of 0.01 the distance factor is 100.
                CheckForFModErrors(this.system.set3DSettings(1f, 1f / value, 1f), "system.set3DSettings");
            }
        }

        public float MasterVolume
        {
            get
            {
                return this.volumeMaster;
            }
            set
            {
                this.volumeMaster = value;
                this.groupMaster.setVolume(value);
            }
        }

        /// <summary>
        /// Unknown groups are ignored. The stored volume is what GetGroupVolume returns, so it is
        /// kept in step with the FMOD group.
        /// </summary>
        public void SetGroupVolume(SoundPlayerGroup group, float volume)
        {
            ChannelGroupContainer gcont;
            bool found = this.channelGroupContainers.TryGetValue(group, out gcont);
            if (found)
            {
                gcont.volume = volume;
                gcont.fmodChannelGroup.setVolume(volume);
            }
        }

        /// <summary>
        /// Falls back to 1, the same value a new container starts with.
        /// </summary>
        public float GetGroupVolume(SoundPlayerGroup group)
        {
            ChannelGroupContainer gcont;
            bool found = this.channelGroupContainers.TryGetValue(group, out gcont);
            if (found)
                return gcont.volume;
            else
                return 1f;
        }

        public void SetGroupPlaybackSpeed(SoundPlayerGroup group, float speed)
        {
            // Clamps the speed to at least 0.05, so 0 or a negative speed becomes 0.05.
            speed = Math.Max(0.05f, speed);
            ChannelGroupContainer gcont;
            bool found = this.channelGroupContainers.TryGetValue(group, out gcont);
            if (found)
            {
                gcont.playbackSpeed = speed;
                // The Effect group keeps the stored speed, but its FMOD pitch is left unchanged.
                // The two other effect groups are still pitched.
                if (group != SoundPlayerGroup.Effect)
                    gcont.fmodChannelGroup.setPitch(speed);
            }
        }

        public float GetGroupPlaybackSpeed(SoundPlayerGroup group)
        {
            ChannelGroupContainer gcont;
            bool found = this.channelGroupContainers.TryGetValue(group, out gcont);
            if (found)
                return gcont.playbackSpeed;
            else
                return 1f;
        }

        /// <summary>
        /// Pausing is done on the FMOD group, so every channel in it stops and resumes together.
        /// </summary>
        public void SetGroupIsPlaying(SoundPlayerGroup group, bool playing)
        {
            ChannelGroupContainer container;
            bool found = this.channelGroupContainers.TryGetValue(group, out container);
            if (found)
            {
                container.playing = playing;
                container.fmodChannelGroup.setPaused(!playing);
            }
        }

        public bool GetGroupIsPlaying(SoundPlayerGroup group)
        {
            ChannelGroupContainer gcont;
            bool found = this.channelGroupContainers.TryGetValue(group, out gcont);
            // Returns false for unknown groups, whereas the volume and speed getters default to 1.
            return found && gcont.playing;
        }

        /// <summary>
        /// Without a mastering manager, reads return fresh default settings and writes are dropped.
        /// </summary>
        public SoundMasteringSettings SoundMasteringSettings
        {
            get 
            {
                if (this.soundMasteringManager != null)
                    return this.soundMasteringManager.Settings;
                else
                    return new SoundMasteringSettings();
            }
            set 
            {
                if (this.soundMasteringManager != null)
                    this.soundMasteringManager.Settings = value;
            }
        }


        /// <summary>
        /// Pairs an FMOD channel group with the last volume, speed and playing state set through
        /// the core, so the getters can answer without querying FMOD.
        /// </summary>
        private class ChannelGroupContainer
        {
            internal ChannelGroup fmodChannelGroup;
            internal float volume;
            internal float playbackSpeed;
            internal bool playing;


            /// <summary>
            /// addToMaster chooses the parent group: groupMaster when true, groupEffectMaster
            /// otherwise. The starting volume and speed of 1 match the getters' fallbacks.
            /// </summary>
            public ChannelGroupContainer(FMod_SoundCore core, string name, bool addToMaster)
            {

                core.system.createChannelGroup(name, ref this.fmodChannelGroup);
                if (addToMaster)
                    core.groupMaster.addGroup(this.fmodChannelGroup);
                else
                    core.groupEffectMaster.addGroup(this.fmodChannelGroup);
                this.volume = 1f;
                this.playbackSpeed = 1f;
                this.playing = true;
            }
        }

        #region Effect Area

        /// <summary>
        /// Builds an FMOD reverb from the preset and registers it as a reverb area; a null preset
        /// creates nothing. Update later drives the area's strength by moving the reverb relative
        /// to the listener.
        /// </summary>
        public void CreateEnvironmentArea(EnvironmentPreset environment, Vector3D position, float minDist, float maxDist)
        {
            if (environment == null)
                return;
            Reverb r = null;
            CheckForFModErrors(this.system.createReverb(ref r), "system.createReverb");
            // Starting from the OFF preset means any property not copied below keeps its off
            // value. Environment -1 and Flags 0 are written explicitly.
            FMOD.REVERB_PROPERTIES reverbProps = this.reverbPresets.OFF();
            reverbProps.Environment = -1;
            reverbProps.EnvDiffusion = environment.EnvironmentDiffusion;
            reverbProps.Room = environment.Room;
            reverbProps.RoomHF = environment.RoomHF;
            reverbProps.RoomLF = environment.RoomLF;
            reverbProps.DecayTime = environment.DecayTime;
            reverbProps.DecayHFRatio = environment.DecayHFRatio;
            reverbProps.DecayLFRatio = environment.DecayLFRatio;
            reverbProps.Reflections = environment.Reflections;
            reverbProps.ReflectionsDelay = environment.ReflectionsDelay;
            reverbProps.Reverb = environment.Reverb;
            reverbProps.ReverbDelay = environment.ReverbDelay;
            reverbProps.ModulationTime = environment.ModulationTime;
            reverbProps.ModulationDepth = environment.ModulationDepth;
            reverbProps.HFReference = environment.HFReference;
            reverbProps.LFReference = environment.LFReference;
            reverbProps.Diffusion = (float)environment.Diffusion;
            reverbProps.Density = environment.Density;
            reverbProps.Flags = 0;
            r.setProperties(ref reverbProps);
            VECTOR pos = new VECTOR();
            pos.x = position.X;
            pos.y = position.Y;
            pos.z = position.Z;
            // The given position and distances apply only until the next Update, which replaces
            // them each frame with a listener-relative position and a range of 0 to 100000.
            CheckForFModErrors(r.set3DAttributes(ref pos, minDist, maxDist), "reverb.set3DAttributes");
            FMod_ReverbWrapper rwrap = new FMod_ReverbWrapper(r, minDist, maxDist, pos);
            this.reverbAreas.Add(rwrap);
        }

        /// <summary>
        /// Nothing is released here. A zero target weight lets each area fade, and Update releases
        /// an area once its weight falls below 0.001.
        /// </summary>
        public void ClearEnvironmentAreas()
        {
            int count = this.reverbAreas.Count;
            for (int i = 0; i < count; i++)
            {
                this.reverbAreas[i].TargetWeight = 0f;
            }
        }

        public float GetEnvironmentMasterFade()
        {
            return this.envMasterFade;
        }

        #endregion
        #region Play routines

        public ISoundPlayer Play(ISound sound, SoundPlayConfig playConfig, SoundPlayTransformation playTransformation)
        {
            // Streamed sounds are also added to stream channels 0 and 1, while non-streamed sounds
            // go only into soundPlayers.
            FMod_SoundPlayer sp = new FMod_SoundPlayer((FMod_Sound)sound, playConfig, playTransformation, this);
            this.soundPlayers.Add(sp);
            if (sound.LoadConfig.IsStreamed)
            {
                this.streamChannels[0].Add(sp);
                this.streamChannels[1].Add(sp);
            }
            return sp;
        }

        public ISoundPlayer Play(ISound sound, Vector3D position, float volume)
        {
            // Same registration as the config overload, but takes a position and volume instead of
            // a play config.
            FMod_SoundPlayer sp = new FMod_SoundPlayer((FMod_Sound)sound, position, volume, this);
            this.soundPlayers.Add(sp);
            if (sound.LoadConfig.IsStreamed)
            {
                this.streamChannels[0].Add(sp);
                this.streamChannels[1].Add(sp);
            }
            return sp;
        }

        public ISoundPlayer Play(ISound sound, Vector3D position, float volume, bool startFaded)
        {
            // Same as the position overload, but also passes startFaded to the player.
            FMod_SoundPlayer sp = new FMod_SoundPlayer((FMod_Sound)sound, position, volume, startFaded, this);
            this.soundPlayers.Add(sp);
            if (sound.LoadConfig.IsStreamed)
            {
                this.streamChannels[0].Add(sp);
                this.streamChannels[1].Add(sp);
            }
            return sp;
        }

        /// <summary>
        /// Fade slowly to new stream and fade out other streams that are playing on same channel
        /// </summary>
        public ISoundPlayer PlayStreamFadingOutPrevious(ISound stream, SoundStreamChannel streamChannel, float volume, float fadeTimeInSeconds, bool forceFadeAllStreams, out bool wasAlreadyPlaying)
        {
            // Walks the channel once. A player already playing this stream is kept for reuse (the
            // last one if there are several). Every other player fades out, unless it is marked
            // NotFadedByOtherStreamPlayers and forceFadeAllStreams is false.
            var channelStreams = this.streamChannels[(int)streamChannel];
            FMod_SoundPlayer outPlayer = null;
            int count = channelStreams.Count;
            for (int i = 0; i < count; i++)
            {
                FMod_SoundPlayer channelSound = (FMod_SoundPlayer)channelStreams[i];
                if(channelSound.Sound == stream)
                {
                    outPlayer = channelSound;
                    continue;
                }
                if (!channelSound.NotFadedByOtherStreamPlayers || forceFadeAllStreams)
                    channelSound.FadeOutAndRemove(fadeTimeInSeconds);
            }
            if (outPlayer == null)
            {
                // A new player starts at the origin with startFaded set. A negative volume passes
                // -1 and any other volume passes 0; the real volume is applied after FadeIn below.
                outPlayer = new FMod_SoundPlayer((FMod_Sound)stream, new Vector3D(),
                                    volume < 0f ? -1 : 0,
                                    true, this);
                outPlayer.streamChannelId = (byte)streamChannel;
                channelStreams.Add(outPlayer);
                this.soundPlayers.Add(outPlayer);
                wasAlreadyPlaying = false;
            }
            else
            {
                // A reused player may already have been taken out of soundPlayers by a flushed
                // removal, so it is added back if missing.
                if(!this.soundPlayers.Contains(outPlayer))
                    this.soundPlayers.Add(outPlayer);
                wasAlreadyPlaying = true;
            }
            // Update(0, 0) applies the fade-in state at once instead of waiting for the next
            // frame. Only a volume above 0 overwrites the player's volume; 0 or a negative value
            // leaves it as it was.
            outPlayer.FadeIn(fadeTimeInSeconds);
            outPlayer.Update(0, 0);
            if (volume > 0f)
                outPlayer.Volume = volume;

            // Every request is recorded, repeats included. The eleventh entry pushes out the
            // oldest, so at most ten remain.
            Queue<ISound> prevStreams = this.streamsLastPlayed[(int)streamChannel];
            prevStreams.Enqueue(stream);
            if (prevStreams.Count > 10)
                prevStreams.Dequeue();

            return outPlayer;
        }

        public void FadeOutStreams(ISound dontFadeThis, SoundStreamChannel streamChannelId, float fadeTimeInSeconds)
        {
            // The != compares ISound references, so only the exact dontFadeThis instance is
            // spared. A null dontFadeThis fades every player on the channel.
            List<ISoundPlayer> set = this.streamChannels[(int)streamChannelId];
            int count = set.Count;
            for (int i = 0; i < count; i++)
            {
                ISoundPlayer pl = set[i];
                if (pl.Sound != dontFadeThis)
                    pl.FadeOutAndRemove(fadeTimeInSeconds);
            }
        }

        public void FadeOutStreamWithGivenSound(ISound sound, SoundStreamChannel streamChannelId, float fadeTimeInSeconds)
        {
            // Fades only those players on this channel whose sound is the very same instance.
            List<ISoundPlayer> set = this.streamChannels[(int)streamChannelId];
            int count = set.Count;
            for (int i = 0; i < count; i++)
            {
                ISoundPlayer pl = set[i];
                if (Object.ReferenceEquals(pl.Sound,sound))
                    pl.FadeOutAndRemove(fadeTimeInSeconds);
            }
        }


        public void FadeOutSoundPlayerWithGivenSound(ISound sound, float fadeTimeInSeconds)
        {
            // Searches all players rather than one stream channel, and fades every player whose
            // sound is this instance.
            foreach (var slayer in soundPlayers)
            {
                if (Object.ReferenceEquals(slayer.Sound, sound))
                    slayer.FadeOutAndRemove(fadeTimeInSeconds);
            }
        }

        public int StreamChannelCount { get { return streamChannels.Length; } }

        /// <summary>
        /// Returns the first player in registration order that is either steady with Fade above 0
        /// or still fading in. Players that are fading out are skipped, and null means no player
        /// qualifies.
        /// </summary>
        public ISoundPlayer GetCurrentMainStream(SoundStreamChannel streamChannelId)
        {
            List<ISoundPlayer> streams = this.streamChannels[(int)streamChannelId];
            int count = streams.Count;
            for (int i = 0; i < count; i++)
            {
                var stream = streams[i];
                if ((stream.FadeState == FadeState.None && stream.Fade > 0f) ||
                    stream.FadeState == FadeState.FadingIn)
                {
                    return stream;
                }
            }
            return null;
        }

        public IEnumerable<ISoundPlayer> GetStreams(SoundStreamChannel streamChannelId)
        {
            // Returns the live list, not a copy, so its contents change as players are added and
            // removed.
            return this.streamChannels[(int)streamChannelId];
        }

        public Queue<ISound> LastPlayedStreams(SoundStreamChannel streamChannelId)
        {
            // Returns the live history queue, so any change the caller makes is seen by later
            // calls.
            return this.streamsLastPlayed[(int)streamChannelId];
        }

        public IEnumerable<ISoundPlayer> SoundPlayers
        {
            get { return this.soundPlayers; }
        }

        #endregion

        #region Other routines

        /// <summary>
        /// Unlike RemoveSoundPlayer, this removes players at once, walking each list from the end
        /// so that RemoveAt does not skip entries. With dontFadeAtmosphere set, Atmosphere players
        /// stay in both the channel lists and soundPlayers.
        /// </summary>
        public void RemoveStreamedSoundPlayers(bool dontFadeAtmosphere)
        {

            int count = streamChannels.Length;
            for (int i = 0; i < count; i++)
            {
                var insideCont = streamChannels[i];
                int count2 = insideCont.Count - 1;
                for (int j = count2; j > -1; j--)
                {
                    var csp = insideCont[j];
                    if (!dontFadeAtmosphere || csp.Group != SoundPlayerGroup.Atmosphere)
                    {
                        csp.Remove();
                        insideCont.RemoveAt(j);
                    }
                }
            }

            // A second pass catches streamed players that are held only in soundPlayers.
            count = soundPlayers.Count - 1;
            for (int i = count; i > -1; i--)
            {
                var csp = soundPlayers[i];
                if (csp.IsStreamed)
                {
                    if (!dontFadeAtmosphere || csp.Group != SoundPlayerGroup.Atmosphere)
                    {
                        csp.Remove();
                        soundPlayers.RemoveAt(i);
                    }
                }
            }

        }

        public void UnCacheStreams()
        {
            // Calls UnCache on the sound of each streamed player; the players themselves stay in
            // soundPlayers.
            int count = soundPlayers.Count - 1;
            for (int i = count; i > -1; i--)
            {
                if (soundPlayers[i].IsStreamed)
                {
                    var csp = (FMod_SoundPlayer)soundPlayers[i];
                    csp.sound.UnCache();
                }
            }
        }

        /// <summary>
        /// The order is: listener attributes, queued removals, player updates, reverb areas and
        /// then the FMOD system update. Because removals come before the player updates, players
        /// removed since the last frame are not updated again.
        /// </summary>
        public void Update(float deltaTime, float realDeltaTime)
        {
            system.set3DListenerAttributes(0, ref fmodListenerPos, ref fmodListenerVel, ref fmodListenerForward, ref fmodListenerUp);
            int count = soundPlayersRemoved.Count - 1;
            for (int i = count; i > -1; i--)
            {
                // Clears currentStream if it refers to a removed player.
                if (soundPlayersRemoved[i] == currentStream)
                    currentStream = null;
                soundPlayers.Remove(soundPlayersRemoved[i]);
            }
            soundPlayersRemoved.Clear();

            // Each removed stream is taken out of every channel it was queued for, and then each
            // queue is emptied.
            int streamchannels = streamsRemoved.Length;

            for (int j = 0; j < streamchannels; j++)
            {
                var channel = streamsRemoved[j];
                count = channel.Count - 1;
                for (int i = count; i > -1; i--)
                {
                    streamChannels[j].Remove(channel[i]);
                }
                streamsRemoved[j].Clear();
            }


            count = soundPlayers.Count - 1;
            for (int i = count; i > -1; i--)
            {
                FMod_SoundPlayer s = (FMod_SoundPlayer)soundPlayers[i];
                s.Update(deltaTime, realDeltaTime);
            }
            count = reverbAreas.Count - 1;
            for (int i = count; i > -1; i--)
            {
                // Moves the reverb away from the listener along Z as its weight drops. A weight of
                // 1 puts it on the listener, 0.5 puts it 50000 units off on Z, and 0 puts it at
                // the 100000 edge of its range.
                var rea = reverbAreas[i];
                rea.Update(deltaTime);
                VECTOR reaPos = new VECTOR();
                reaPos.x = listenerPos.X;
                reaPos.y = listenerPos.Y;
                reaPos.z = listenerPos.Z - 100000f * (1f - rea.Weight);               CheckForFModErrors(rea.reverb.set3DAttributes(ref reaPos, 0f, 100000f), null);
                // An area whose target weight is 0 is released and dropped once its weight is
                // under 0.001. Iterating backwards keeps RemoveAt from skipping the next area.
                if (rea.TargetWeight == 0f && rea.Weight < 0.001f)
                {
                    CheckForFModErrors(rea.reverb.release(), "reverb.release()");
                    reverbAreas.RemoveAt(i);
                }
            }
            // Exceptions from the system update are logged as warnings, so the frame carries on.
            try
            {
                CheckForFModErrors(this.system.update(), null);
            }
            catch (Exception ex)
            {
                Log.Write("An exception occured while updating FMOD audio system object:", ex, DebugLevel.Warning);
            }
        }

        public void DebugPrintMemoryInfo()
        {
            uint currentAlloced = 0;
            uint maxAlloced = 0;
            uint memUsed = 0;
            FMOD.MEMORY_USAGE_DETAILS memUsageDetails = new MEMORY_USAGE_DETAILS();
            this.system.getMemoryInfo(
                currentAlloced,
                maxAlloced,
                ref memUsed,
                ref memUsageDetails);
        }

        /// <summary>
        /// Fills the caller's arrays with the spectra of output channels 0 and 1 using a
        /// rectangular window. It takes the largest value among the first sampleSize bins of both
        /// and converts it with 10 * log10, so a peak of 0.01 gives -20 dB and 1 gives 0 dB. Both
        /// arrays need at least sampleSize entries, and an all-zero spectrum gives negative
        /// infinity.
        /// </summary>
        public float GetCurrentMaxVolumeDb(float[] spectrumDataLeft, float[] spectrumDataRight, int sampleSize)
        {
            this.system.getSpectrum(spectrumDataLeft, sampleSize, 0, DSP_FFT_WINDOW.RECT);
            this.system.getSpectrum(spectrumDataRight, sampleSize, 1, DSP_FFT_WINDOW.RECT);
            float aax=0;
            for (int i = 0; i < sampleSize; i++)
            {
                aax = Math.Max(aax, Math.Max(spectrumDataRight[i], spectrumDataLeft[i]));
            }
            return (float)(10 * Math.Log10(aax) * 1);
        }

        /// <summary>
        /// Logs any non-OK result as a non-crashing error and returns without throwing, so callers
        /// continue after a failed call. A null or empty situation is logged as undefined
        /// situation.
        /// </summary>
        public static void CheckForFModErrors(RESULT result, string situation)
        {
            if (result != RESULT.OK)
            {
                if (string.IsNullOrEmpty(situation))
                    situation = "undefined situation";
                Log.Write("FMOD error in '" + situation + "' - '" + result + "' - '" + Error.String(result) + "'", DebugLevel.ErrorNonCrashing);
            }
        }

        public FMOD.Sound LoadSoundFromFile(string fullFileName, bool is3D, bool isLooping)
        {
            FMOD.Sound snd = new FMOD.Sound();
            FMOD.MODE mode;
            // 3D sounds are loaded as compressed samples in software mode, while 2D sounds use
            // plain software 2D mode. LOOP_NORMAL is added when looping.
            if (is3D)
                mode = FMOD.MODE.SOFTWARE | FMOD.MODE._3D | FMOD.MODE.CREATECOMPRESSEDSAMPLE;
            else
                mode = FMOD.MODE.SOFTWARE | FMOD.MODE._2D;
            if (isLooping)
                mode |= FMOD.MODE.LOOP_NORMAL;
            CheckForFModErrors(this.system.createSound(
                fullFileName,
                mode,
                ref snd), "system.createSound");

            // A failed load is only logged. The handle is returned anyway, so callers can receive
            // a sound with a zero raw pointer.
            if (snd.getRaw() == System.IntPtr.Zero)
            {
                Log.Write("   Error loading sound. Raw sound pointer is null.");
            }

            return snd;
        }

        public FMOD.Sound LoadStreamFromFile(string fullFileName, bool isLooping)
        {
            FMOD.Sound snd = new FMOD.Sound();
            // Streams are always opened as 2D software streams; looping adds LOOP_NORMAL.
            FMOD.MODE mode = FMOD.MODE.SOFTWARE | FMOD.MODE._2D | FMOD.MODE.CREATESTREAM;
            if (isLooping)
                mode = mode | FMOD.MODE.LOOP_NORMAL;
            CheckForFModErrors(this.system.createStream(
                fullFileName,
                mode,
                ref snd), "system.createstream");

            if (snd.getRaw() == System.IntPtr.Zero)
            {
                Log.Write("   Error loading sound. Raw sound pointer is null.");
            }

            return snd;
        }

        /// <summary>
        /// Leaves the channel's group unchanged when the group has no container.
        /// </summary>
        public void SetChannelGroup(Channel channel, SoundPlayerGroup group)
        {
            ChannelGroupContainer container;
            bool found = this.channelGroupContainers.TryGetValue(group, out container);
            if (found)
                channel.setChannelGroup(container.fmodChannelGroup);
        }

        #endregion

        #region Helpers





        /// <summary>
        /// Acts only on END callbacks. It finds the first player whose channel has the same raw
        /// pointer and calls ThreadSafeRemove on it. RESULT.OK is returned in every case, including
        /// when no player matches.
        /// </summary>
        private static RESULT channelEndCallback(IntPtr channelraw, CHANNEL_CALLBACKTYPE type, IntPtr commanddata1, IntPtr commanddata2)
        {

            if (type == CHANNEL_CALLBACKTYPE.END)
            {
                int count = currentInstance.soundPlayers.Count;
                for (int i = 0; i < count; i++)
                {
                    FMod_SoundPlayer s = (FMod_SoundPlayer)currentInstance.soundPlayers[i];
                    if (s.channel != null && s.channel.getRaw() == channelraw)
                    {
                        s.ThreadSafeRemove();
                        break;
                    }
                }
            }

            return RESULT.OK;
        }

        /// <summary>
        /// Queues the player instead of removing it, so lists that are being walked are untouched;
        /// Update performs the actual removal. A streamed player is queued on its own channel and
        /// on any other channel list that holds it, which covers the double registration on
        /// channels 0 and 1 made by the Play methods.
        /// </summary>
        public void RemoveSoundPlayer(FMod_SoundPlayer player)
        {
            this.soundPlayersRemoved.Add(player);
            if (player.IsStreamed)
            {
                this.streamsRemoved[player.streamChannelId].Add(player);
                for (int c = 0; c < this.streamChannels.Length && c < this.streamsRemoved.Length; c++)
                {
                    if (c != player.streamChannelId && this.streamChannels[c].Contains(player))
                        this.streamsRemoved[c].Add(player);
                }
            }
        }






        /// <summary>
        /// Indexes the dictionary directly, so an enum value with no container throws
        /// KeyNotFoundException instead of being ignored.
        /// </summary>
        public ChannelGroup GetFMODGroup(SoundPlayerGroup group)
        {
            return this.channelGroupContainers[group].fmodChannelGroup;
        }

        #endregion
    }
}
