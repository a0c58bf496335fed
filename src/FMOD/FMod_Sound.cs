/*
 * Wraps one FMOD sound loaded from a file, together with the play and load settings read from the
 * file that SoundPlayConfig.FindSettingFile finds for it. Reload does the loading for the
 * constructor, LoadActually and Cache: it reads the configs, releases any earlier handle, loads a
 * stream or sample, and applies priority, length and looping. Load-on-demand sounds skip loading
 * while being constructed, and streams are released again right after a first-time load, so Cache
 * has to run before FmodSound holds a handle. A play counter is also kept, which callers raise,
 * lower and reset.
 */
using System;
using System.IO;
using FMOD;

namespace TE.Fmod
{
    public class FMod_Sound : ISound, IDisposable
    {
        #region Private member variables

        private FMod_SoundCore core;
        internal string fullFilename;

        public FMOD.Sound FmodSound;

        private bool isStreamReserved;

        private string audioAssetName;

        private float lengthInSeconds;

        private bool configsLoaded;
        private SoundLoadConfig loadConfig;
        private SoundPlayConfig defaultSoundPlayConfig;

        private int playCount = 0;

        /// <summary>
        /// isLoadedActually means Reload got past the load-on-demand early return; isCached means
        /// FmodSound currently holds a live handle.
        /// </summary>
        private bool isLoadedActually;
        private bool isCached;

        #endregion

        public FMod_Sound(string fullFilename, FMod_SoundCore core, bool loadNow)
        {
            this.fullFilename = fullFilename;
            audioAssetName = System.IO.Path.GetFileNameWithoutExtension(fullFilename);

            this.core = core;

            if (loadNow)
            {
                Reload(fullFilename, core, true, true);
            }
        }

        public void Reload(string fullFilename, FMod_SoundCore core, bool firstTimeCreated, bool constructingSound)
        {
            this.fullFilename = fullFilename;
            audioAssetName = System.IO.Path.GetFileNameWithoutExtension(fullFilename);

            this.core = core;

            string settingsFile = SoundPlayConfig.FindSettingFile(fullFilename);
            defaultSoundPlayConfig = SoundPlayConfig.LoadFrom(settingsFile, out loadConfig);

            // Only the constructor passes both flags true, so a load-on-demand sound stays
            // unloaded with configsLoaded still false until LoadActually or Cache runs.
            if (firstTimeCreated && loadConfig.LoadOnDemand)
            {
                // NOTE: we don't actually want to return an instance of
                // this sound, unless we are constructing
                if(constructingSound)
                {
                    return;
                }
            }

            isLoadedActually = true;
            configsLoaded = true;
            // Releases any handle from an earlier load so that each reload leaves only one FMOD
            // sound alive.
            if(FmodSound != null)
            {
                isCached = false;
                FmodSound.release();
                FmodSound = null;
            }

            if (loadConfig.IsStreamed)
            {
                FmodSound = core.LoadStreamFromFile(fullFilename, 
                    defaultSoundPlayConfig.IsLooping);
            }
            else
            {
                FmodSound = core.LoadSoundFromFile(fullFilename, loadConfig.Is3D, 
                    defaultSoundPlayConfig.IsLooping);
            }            

            float tempVolumeTypeNecessary = 0, tempPanTypeNecessary = 0, tempPitchTypeNecessary = 0;
            int tempPriorityTypeNecessary = 0;

            // Reads the current defaults so that setDefaults writes them back unchanged except for
            // the priority taken from the config.
            FmodSound.getDefaults(ref tempVolumeTypeNecessary, ref tempPanTypeNecessary,
                ref tempPitchTypeNecessary, ref tempPriorityTypeNecessary);
            FmodSound.setDefaults(tempVolumeTypeNecessary, tempPanTypeNecessary,
                tempPitchTypeNecessary, defaultSoundPlayConfig.Priority);


            uint tempLengthInMs = 0;
            FmodSound.getLength(ref tempLengthInMs, TIMEUNIT.MS);
            // For example, 2500 ms becomes 2.5 seconds.
            this.lengthInSeconds = (float)tempLengthInMs * 0.001f;

            if (defaultSoundPlayConfig.IsLooping)
            {
                FmodSound.setLoopCount(-1);

                uint tempLengthInSamples = 0;
                FmodSound.getLength(ref tempLengthInSamples, TIMEUNIT.PCM);
            }
            else
            {
                FmodSound.setLoopCount(0);
            }

            isCached = true;

            // A first-time load of a stream keeps only the config and length and frees the handle.
            // Cache later reloads with firstTimeCreated false, which keeps the stream open.
            if(loadConfig.IsStreamed)
            {
                if(firstTimeCreated)
                {
                    UnCache();
                }
            }
        }

        public void UnCache()
        {
            if(isCached && FmodSound != null)
            {
                FmodSound.release();
                FmodSound = null;

                isCached = false;
            }            
        }

        public void Cache()
        {
            // Reloads from the stored filename and core whenever the handle is gone, including
            // after UnCache or Dispose.
            if (isCached == false || FmodSound == null)
            {
                Reload(fullFilename, core, false, false);
            }
        }

        #region ProperTIES
        public bool IsStreamReserved { get { return isStreamReserved; } set { isStreamReserved = value; } }

        public string AudioAssetName { get { return audioAssetName; } }
        #region ISound Members

        public float LengthInSeconds { get { return lengthInSeconds; } set { lengthInSeconds = value; } }

        public SoundPlayConfig DefaultSoundPlayConfig
        {
            get
            {
                // Loads the configs lazily when Reload has not done so, for example after a
                // load-on-demand early return. This also fills loadConfig for LoadConfig.
                if (!configsLoaded)
                {
                    string settingsFile = SoundPlayConfig.FindSettingFile(fullFilename);
                    defaultSoundPlayConfig = SoundPlayConfig.LoadFrom(settingsFile, out loadConfig);
                    configsLoaded = true;
                }
                return defaultSoundPlayConfig;
            }
        }

        public SoundLoadConfig LoadConfig { get { return loadConfig; } }
        #endregion

        #endregion

        #region ISound Members

        public void LoadActually()
        {
            if(isLoadedActually == false)
            {
                Reload(fullFilename, core, true, false);
            }
        }

        public void UnLoad()
        {
            // Clearing isLoadedActually lets the next LoadActually call run Reload again.
            UnCache();

            isLoadedActually = false;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (FmodSound != null)
            {
                FmodSound.release();
                FmodSound = null;
            }
            GC.SuppressFinalize(this);            
        }

        #endregion
        #region ISound Members


        public int GetPlayCount() { return playCount; }

        public void IncreasePlayCount()
        {
            ++playCount;
        }

        public void DecreasePlayCount()
        {
            --playCount;
        }

        public void ResetPlayCount()
        {
            playCount = 0;
            playCount = Math.Max(0, playCount);
        }

        #endregion
    }
}
