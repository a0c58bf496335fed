// Stand-in for the FMOD Ex managed wrapper's System class (the native fmodex library and a sound
// device are not available here), written from the engine's callers. It keeps the channel groups,
// sounds and channels the engine creates and plays nothing aloud: update() moves every playing
// channel on by the real time passed since it last moved, ends a channel that doesn't loop at its
// sound's length and calls that channel's END callback.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FMOD
{
    public class System
    {
        internal readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly List<Channel> channels = new List<Channel>();
        private readonly List<Sound> sounds = new List<Sound>();
        private ChannelGroup masterGroup;
        private int maxChannels;
        private VECTOR listenerPosition, listenerVelocity, listenerForward, listenerUp;
        private float dopplerScale = 1f, distanceFactor = 1f, rolloffScale = 1f;

        public RESULT init(int maxchannels, INITFLAGS flags, IntPtr extradriverdata)
        {
            this.maxChannels = maxchannels;
            this.masterGroup = new ChannelGroup("master", null);
            return RESULT.OK;
        }

        public RESULT getMasterChannelGroup(ref ChannelGroup channelgroup)
        {
            channelgroup = this.masterGroup;
            return RESULT.OK;
        }

        /// <summary>
        /// A new group plays into the master group until addGroup moves it elsewhere.
        /// </summary>
        public RESULT createChannelGroup(string name, ref ChannelGroup channelgroup)
        {
            channelgroup = new ChannelGroup(name, this.masterGroup);
            return RESULT.OK;
        }

        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            return this.Open(name, mode, ref sound);
        }

        public RESULT createStream(string name, MODE mode, ref Sound sound)
        {
            return this.Open(name, mode | MODE.CREATESTREAM, ref sound);
        }

        /// <summary>
        /// On failure the given Sound is left as it was, so its raw handle stays zero.
        /// </summary>
        private RESULT Open(string name, MODE mode, ref Sound sound)
        {
            if (sound == null)
                sound = new Sound();
            RESULT result = sound.Open(this, name, mode);
            if (result == RESULT.OK)
                this.sounds.Add(sound);
            return result;
        }

        internal void Forget(Sound sound)
        {
            this.sounds.Remove(sound);
            foreach (Channel c in this.channels.ToArray())
            {
                if (c.sound == sound)
                    c.stop();
            }
        }

        internal void Forget(Channel channel)
        {
            this.channels.Remove(channel);
        }

        public RESULT createDSPByType(DSP_TYPE type, ref DSP dsp)
        {
            dsp = new DSP(type);
            return RESULT.OK;
        }

        public RESULT createReverb(ref Reverb reverb)
        {
            reverb = new Reverb();
            return RESULT.OK;
        }

        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            if (sound == null || sound.getRaw() == IntPtr.Zero)
                return RESULT.ERR_INVALID_HANDLE;
            channel = new Channel(this, sound, this.masterGroup, paused);
            this.channels.Add(channel);
            return RESULT.OK;
        }

        public RESULT set3DListenerAttributes(int listener, ref VECTOR pos, ref VECTOR vel, ref VECTOR forward, ref VECTOR up)
        {
            this.listenerPosition = pos;
            this.listenerVelocity = vel;
            this.listenerForward = forward;
            this.listenerUp = up;
            return RESULT.OK;
        }

        /// <summary>
        /// distancefactor is the number of the caller's units in one meter.
        /// </summary>
        public RESULT set3DSettings(float dopplerscale, float distancefactor, float rolloffscale)
        {
            if (distancefactor <= 0f)
                return RESULT.ERR_INVALID_PARAM;
            this.dopplerScale = dopplerscale;
            this.distanceFactor = distancefactor;
            this.rolloffScale = rolloffscale;
            return RESULT.OK;
        }

        /// <summary>
        /// Counts the audio data bytes of the loaded sounds that are not streams.
        /// </summary>
        public RESULT getMemoryInfo(uint memorybits, uint event_memorybits, ref uint memoryused, ref MEMORY_USAGE_DETAILS memoryused_details)
        {
            long used = 0;
            foreach (Sound s in this.sounds)
            {
                if ((s.mode & MODE.CREATESTREAM) == 0)
                    used += s.dataBytes;
            }
            memoryused = (uint)Math.Min(used, uint.MaxValue);
            return RESULT.OK;
        }

        /// <summary>
        /// Nothing is mixed, so the output is silence and every band is zero.
        /// </summary>
        public RESULT getSpectrum(float[] spectrumarray, int numvalues, int channeloffset, DSP_FFT_WINDOW windowtype)
        {
            Array.Clear(spectrumarray, 0, Math.Min(numvalues, spectrumarray.Length));
            return RESULT.OK;
        }

        public RESULT update()
        {
            long now = this.clock.ElapsedTicks;
            Channel[] playing = this.channels.ToArray();
            foreach (Channel c in playing)
            {
                c.Advance(now);
            }
            return RESULT.OK;
        }
    }
}
