// Stand-in for the FMOD Ex managed wrapper's DSP and DSPConnection classes (the native fmodex
// library and a sound device are not available here), written from the engine's callers. A DSP
// unit keeps its type, its parameter values and the channel group it is attached to; no audio
// passes through it.
using System.Collections.Generic;

namespace FMOD
{
    public class DSP
    {
        private readonly DSP_TYPE type;
        private readonly Dictionary<int, float> parameters = new Dictionary<int, float>();
        internal ChannelGroup group;

        internal DSP(DSP_TYPE type)
        {
            this.type = type;
        }

        public RESULT setParameter(int index, float value)
        {
            this.parameters[index] = value;
            return RESULT.OK;
        }

        /// <summary>
        /// Detaches the unit from the group it was added to, if any.
        /// </summary>
        public RESULT remove()
        {
            if (this.group != null)
            {
                this.group.RemoveDSP(this);
                this.group = null;
            }
            return RESULT.OK;
        }
    }

    /// <summary>
    /// The link made when a DSP unit is added to a channel group.
    /// </summary>
    public class DSPConnection
    {
        private readonly DSP input;
        private readonly ChannelGroup output;

        internal DSPConnection(DSP input, ChannelGroup output)
        {
            this.input = input;
            this.output = output;
        }
    }
}
