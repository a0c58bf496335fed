// Stand-in for the FMOD Ex managed wrapper's Channel class (the native fmodex library and a sound
// device are not available here), written from the engine's callers. A channel keeps its volume,
// frequency, pause, position, loop settings, group and 3D attributes; System.update moves its
// position on by the time passed (frequency times the pitch of its groups) and ends it at the
// sound's length unless it loops. Nothing is heard. Once a channel has ended or been stopped,
// its calls answer ERR_INVALID_HANDLE, as a stale FMOD handle does.
using System;

namespace FMOD
{
    public class Channel
    {
        private readonly System system;
        internal readonly Sound sound;
        private readonly IntPtr raw = Handles.Next();
        private ChannelGroup group;
        private bool playing = true;
        private bool paused;
        private float volume;
        private float frequency;
        private int priority;
        private MODE mode;
        private int loopCount;
        private uint loopStart, loopEnd;
        private double position;
        private long lastTicks;
        private bool reachedEnd;
        private VECTOR position3D, velocity3D;
        private CHANNEL_CALLBACK callback;

        internal Channel(System system, Sound sound, ChannelGroup group, bool paused)
        {
            this.system = system;
            this.sound = sound;
            this.group = group;
            this.paused = paused;
            this.volume = sound.volume;
            this.frequency = sound.frequency;
            this.priority = sound.priority;
            this.mode = sound.mode;
            this.loopCount = sound.loopCount;
            this.loopStart = sound.loopStart;
            this.loopEnd = sound.loopEnd;
            this.lastTicks = system.clock.ElapsedTicks;
        }

        public IntPtr getRaw()
        {
            return this.raw;
        }

        public RESULT getFrequency(ref float frequency)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            frequency = this.frequency;
            return RESULT.OK;
        }

        public RESULT setFrequency(float frequency)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.Move();
            this.frequency = frequency;
            return RESULT.OK;
        }

        public RESULT getPosition(ref uint position, TIMEUNIT postype)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.Move();
            position = this.sound.FromPcm(this.position, postype);
            return RESULT.OK;
        }

        public RESULT setPosition(uint position, TIMEUNIT postype)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            double pcm = this.sound.ToPcm(position, postype);
            if (pcm > this.sound.lengthPcm)
                return RESULT.ERR_INVALID_PARAM;
            this.Move();
            this.position = pcm;
            this.reachedEnd = false;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.volume = Math.Max(0f, Math.Min(1f, volume));
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.Move();
            this.paused = paused;
            return RESULT.OK;
        }

        public RESULT setPriority(int priority)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.priority = priority;
            return RESULT.OK;
        }

        /// <summary>
        /// A loop flag replaces the loop mode and a 2D/3D flag replaces the dimension; other
        /// flags are added.
        /// </summary>
        public RESULT setMode(MODE mode)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            const MODE loopBits = MODE.LOOP_OFF | MODE.LOOP_NORMAL;
            const MODE dimensionBits = MODE._2D | MODE._3D;
            if ((mode & loopBits) != 0)
                this.mode &= ~loopBits;
            if ((mode & dimensionBits) != 0)
                this.mode &= ~dimensionBits;
            this.mode |= mode;
            return RESULT.OK;
        }

        /// <summary>
        /// -1 loops without end, 0 plays once, n repeats the loop range n more times.
        /// </summary>
        public RESULT setLoopCount(int loopcount)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.loopCount = loopcount;
            return RESULT.OK;
        }

        /// <summary>
        /// The end point is the last sample of the range, so it must lie before the sound's length.
        /// </summary>
        public RESULT setLoopPoints(uint loopstart, TIMEUNIT loopstarttype, uint loopend, TIMEUNIT loopendtype)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            uint start = (uint)this.sound.ToPcm(loopstart, loopstarttype);
            uint end = (uint)this.sound.ToPcm(loopend, loopendtype);
            if (start >= end || end >= this.sound.lengthPcm)
                return RESULT.ERR_INVALID_PARAM;
            this.loopStart = start;
            this.loopEnd = end;
            return RESULT.OK;
        }

        public RESULT setChannelGroup(ChannelGroup channelgroup)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.Move();
            this.group = channelgroup;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ref VECTOR pos, ref VECTOR vel)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.position3D = pos;
            this.velocity3D = vel;
            return RESULT.OK;
        }

        public RESULT setCallback(CHANNEL_CALLBACK callback)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.callback = callback;
            return RESULT.OK;
        }

        /// <summary>
        /// Nothing is mixed, so the channel's spectrum is silence.
        /// </summary>
        public RESULT getSpectrum(float[] spectrumarray, int numvalues, int channeloffset, DSP_FFT_WINDOW windowtype)
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            Array.Clear(spectrumarray, 0, Math.Min(numvalues, spectrumarray.Length));
            return RESULT.OK;
        }

        /// <summary>
        /// Stopping ends the channel as reaching its end does, END callback included.
        /// </summary>
        public RESULT stop()
        {
            if (!this.playing)
                return RESULT.ERR_INVALID_HANDLE;
            this.End();
            return RESULT.OK;
        }

        /// <summary>
        /// Called by System.update: moves the position on to now and ends the channel if it ran
        /// out.
        /// </summary>
        internal void Advance(long nowTicks)
        {
            this.Move(nowTicks);
            if (this.reachedEnd)
                this.End();
        }

        private void Move()
        {
            this.Move(this.system.clock.ElapsedTicks);
        }

        private void Move(long nowTicks)
        {
            double seconds = (nowTicks - this.lastTicks) / (double)global::System.Diagnostics.Stopwatch.Frequency;
            this.lastTicks = nowTicks;
            if (this.paused || this.reachedEnd || this.group.IsPaused())
                return;
            this.position += seconds * this.frequency * this.group.GetPitch();
            bool loops = (this.mode & MODE.LOOP_NORMAL) != 0;
            double rangeEnd = this.loopEnd + 1.0;
            double rangeLength = rangeEnd - this.loopStart;
            while (loops && this.loopCount != 0 && rangeLength > 0 && this.position >= rangeEnd)
            {
                this.position -= rangeLength;
                if (this.loopCount > 0)
                    this.loopCount--;
            }
            if (this.position >= this.sound.lengthPcm)
            {
                this.position = this.sound.lengthPcm;
                this.reachedEnd = true;
            }
        }

        private void End()
        {
            this.playing = false;
            this.system.Forget(this);
            if (this.callback != null)
                this.callback(this.raw, CHANNEL_CALLBACKTYPE.END, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
