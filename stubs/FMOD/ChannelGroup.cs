// Stand-in for the FMOD Ex managed wrapper's ChannelGroup class (the native fmodex library and a
// sound device are not available here), written from the engine's callers. A group keeps its
// volume, pitch, pause, parent group and DSP units; a channel in it is paused when any group up
// the chain is paused and runs at its frequency times the pitch of every group up the chain.
using System.Collections.Generic;

namespace FMOD
{
    public class ChannelGroup
    {
        private readonly string name;
        private ChannelGroup parent;
        private readonly List<DSP> dsps = new List<DSP>();
        private float volume = 1f;
        private float pitch = 1f;
        private bool paused;

        internal ChannelGroup(string name, ChannelGroup parent)
        {
            this.name = name;
            this.parent = parent;
        }

        /// <summary>
        /// Moves the given group under this one.
        /// </summary>
        public RESULT addGroup(ChannelGroup group)
        {
            group.parent = this;
            return RESULT.OK;
        }

        public RESULT addDSP(DSP dsp, ref DSPConnection connection)
        {
            dsp.remove();
            this.dsps.Add(dsp);
            dsp.group = this;
            connection = new DSPConnection(dsp, this);
            return RESULT.OK;
        }

        internal void RemoveDSP(DSP dsp)
        {
            this.dsps.Remove(dsp);
        }

        public RESULT setVolume(float volume)
        {
            this.volume = volume;
            return RESULT.OK;
        }

        public RESULT setPitch(float pitch)
        {
            this.pitch = pitch;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            this.paused = paused;
            return RESULT.OK;
        }

        internal bool IsPaused()
        {
            return this.paused || (this.parent != null && this.parent.IsPaused());
        }

        internal float GetPitch()
        {
            return this.pitch * (this.parent != null ? this.parent.GetPitch() : 1f);
        }
    }
}
