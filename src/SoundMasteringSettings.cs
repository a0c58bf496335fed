/*
 * Holds audio mastering settings: enable flags and parameters for a compressor, a normalizer and a
 * lowpass filter, each field tagged with a SerializedElementDummy key, with field initializers
 * supplying the defaults for new instances.
 */
using System.Windows.Forms;
using System.Reflection;

namespace TE
{
    [Obfuscation(Exclude = true)]
    public class SoundMasteringSettings
    {
        [SerializedElementDummy("COMPRESSOR_ENABLED")]
        public bool COMPRESSOR_ENABLED;

        [SerializedElementDummy("FMOD_DSP_COMPRESSOR_THRESHOLD")]
        public float FMOD_DSP_COMPRESSOR_THRESHOLD;

        /// <summary>
        /// The key strings for attack, release and fade time add an _MS suffix that the field names
        /// lack.
        /// </summary>
        [SerializedElementDummy("FMOD_DSP_COMPRESSOR_ATTACK_MS")]
        public float FMOD_DSP_COMPRESSOR_ATTACK = 50;
        [SerializedElementDummy("FMOD_DSP_COMPRESSOR_RELEASE_MS")]
        public float FMOD_DSP_COMPRESSOR_RELEASE = 50;
        [SerializedElementDummy("FMOD_DSP_COMPRESSOR_GAINMAKEUP")]
        public float FMOD_DSP_COMPRESSOR_GAINMAKEUP;

        /// <summary>
        /// Flags default to false, so each effect is off unless turned on.
        /// </summary>
        [SerializedElementDummy("NORMALIZE_ENABLED")]
        public bool NORMALIZE_ENABLED;
        [SerializedElementDummy("FMOD_DSP_NORMALIZE_FADETIME_MS")]
        public float FMOD_DSP_NORMALIZE_FADETIME = 5000;
        /// <summary>
        /// Defaults: fade 5000, threshold 0.1, max amp 20.
        /// </summary>
        [SerializedElementDummy("FMOD_DSP_NORMALIZE_THRESHOLD")]
        public float FMOD_DSP_NORMALIZE_THRESHOLD = 0.1f;
        [SerializedElementDummy("FMOD_DSP_NORMALIZE_MAXAMP")]
        public float FMOD_DSP_NORMALIZE_MAXAMP = 20;

        [SerializedElementDummy("LOWPASS_ENABLED")]
        public bool LOWPASS_ENABLED;
        [SerializedElementDummy("FMOD_DSP_LOWPASS_CUTOFF")]
        public float FMOD_DSP_LOWPASS_CUTOFF = 5000f;
        [SerializedElementDummy("FMOD_DSP_LOWPASS_RESONANCE")]
        public float FMOD_DSP_LOWPASS_RESONANCE = 1;

        /// <summary>
        /// This field alone carries no SerializedElementDummy key.
        /// </summary>
        public float FMOD_DSP_WATCHER_INTENSITY;
    }
}
