/*
 * Creates compressor, normalize and lowpass DSP units on the sound core's system and applies
 * mastering settings to them. When Settings is assigned, each enabled flag is compared with
 * whether its unit is attached. If any of them differ, all three units are removed and marked
 * detached. Each enabled unit then gets its parameters and is added again. The compressor and
 * normalize units go to groupMaster, and the lowpass goes to groupEffectMaster. Toggling one
 * effect therefore re-adds every enabled effect, always in the order compressor, normalize,
 * lowpass.
 */
using FMOD;

namespace TE.Fmod
{
    class FMod_SoundMasteringManager
    {
        private FMod_SoundCore core;
        private SoundMasteringSettings settings;

        private DSP dspCompressor;        
        private DSP dspNormalize;
        private DSP dspLowpass;
        private DSP dspWatcher;


        private bool dspCompressorAttached = false;
        private bool dspNormalizeAttached = false;
        private bool dspLowpassAttached = false;


        public FMod_SoundMasteringManager(FMod_SoundCore core)
        {
            this.core = core;


            FMOD.System coreSystem = core.system;
            // Each FMOD result goes through CheckForFModErrors, with the call name as its label.
            FMod_SoundCore.CheckForFModErrors(coreSystem.createDSPByType(DSP_TYPE.COMPRESSOR, ref dspCompressor), "system.createDSPByType");
            FMod_SoundCore.CheckForFModErrors(coreSystem.createDSPByType(DSP_TYPE.NORMALIZE, ref dspNormalize), "system.createDSPByType");
            FMod_SoundCore.CheckForFModErrors(coreSystem.createDSPByType(DSP_TYPE.LOWPASS, ref dspLowpass), "system.createDSPByType");
            

            dspCompressorAttached = false;
            dspNormalizeAttached = false;
            dspLowpassAttached = false;
        }

        public SoundMasteringSettings Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                this.settings = value;

                // addDSP fills this connection by reference. The value is not kept.
                DSPConnection dspo = null;


                // Detaching all three units whenever any flag changed means every enabled unit
                // below is re-added in the same fixed order. Units that were just disabled stay
                // removed.
                if (this.dspCompressorAttached != this.settings.COMPRESSOR_ENABLED || this.dspNormalizeAttached != this.settings.NORMALIZE_ENABLED || this.dspLowpassAttached != this.settings.LOWPASS_ENABLED)
                {                    
                    this.dspCompressor.remove();
                    this.dspNormalize.remove();
                    this.dspLowpass.remove();
                    this.dspCompressorAttached = this.dspNormalizeAttached = this.dspLowpassAttached = false;
                }


                

                // Parameters are pushed on every assignment while the effect is enabled, so new
                // values take effect without reattaching the unit.
                if (settings.COMPRESSOR_ENABLED)
                {
                    this.dspCompressor.setParameter((int)DSP_COMPRESSOR.ATTACK, settings.FMOD_DSP_COMPRESSOR_ATTACK);
                    this.dspCompressor.setParameter((int)DSP_COMPRESSOR.GAINMAKEUP, settings.FMOD_DSP_COMPRESSOR_GAINMAKEUP);
                    this.dspCompressor.setParameter((int)DSP_COMPRESSOR.RELEASE, settings.FMOD_DSP_COMPRESSOR_RELEASE);
                    this.dspCompressor.setParameter((int)DSP_COMPRESSOR.THRESHOLD, settings.FMOD_DSP_COMPRESSOR_THRESHOLD);

                    // This is true only when the unit is currently detached, either because it was
                    // never attached or because it was removed above.
                    if (this.dspCompressorAttached != this.settings.COMPRESSOR_ENABLED)
                    {
                        this.core.groupMaster.addDSP(this.dspCompressor, ref dspo);                        
                    }
                }

                // Records the attachment state used by the comparison on the next assignment.
                this.dspCompressorAttached = settings.COMPRESSOR_ENABLED;



                

                if (settings.NORMALIZE_ENABLED)
                {
                    this.dspNormalize.setParameter((int)(DSP_NORMALIZE.FADETIME), settings.FMOD_DSP_NORMALIZE_FADETIME);
                    this.dspNormalize.setParameter((int)(DSP_NORMALIZE.MAXAMP), settings.FMOD_DSP_NORMALIZE_MAXAMP);
                    this.dspNormalize.setParameter((int)(DSP_NORMALIZE.THRESHHOLD), settings.FMOD_DSP_NORMALIZE_THRESHOLD);

                    if (this.dspNormalizeAttached != this.settings.NORMALIZE_ENABLED)
                    {
                        this.core.groupMaster.addDSP(this.dspNormalize, ref dspo);                        
                    }
                }

                this.dspNormalizeAttached = settings.NORMALIZE_ENABLED;

                



                if (settings.LOWPASS_ENABLED)
                {
                    // The cutoff is scaled by 1 - 0.9 × watcher intensity. For example, a cutoff
                    // of 5000 stays 5000 at intensity 0, becomes 2750 at intensity 0.5 and becomes
                    // 500 at intensity 1.
                    this.dspLowpass.setParameter((int)(DSP_LOWPASS.CUTOFF), (settings.FMOD_DSP_LOWPASS_CUTOFF * (1.0f - this.settings.FMOD_DSP_WATCHER_INTENSITY * 0.9f)));
                    this.dspLowpass.setParameter((int)(DSP_LOWPASS.RESONANCE), settings.FMOD_DSP_LOWPASS_RESONANCE);

                    if (this.dspLowpassAttached != this.settings.LOWPASS_ENABLED)
                    {
                        this.core.groupEffectMaster.addDSP(this.dspLowpass, ref dspo);                        
                    }
                }

                this.dspLowpassAttached = settings.LOWPASS_ENABLED;
            }
        }
    }
}
