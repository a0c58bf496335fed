/*
 * Keeps a static registry of user profiles, each a file in the profiles folder keyed by its name
 * without extension. Init loads or creates the shared common-settings profile and makes it
 * current. FindProfiles scans the folder into the name-to-path map, skipping the default-profile
 * ini and the common-settings file, and then restores the saved default name from that ini.
 * SetCurrentProfile loads a named profile from disk, swaps it in and applies its audio volumes and
 * test-data logger. AddProfile, RemoveProfile and SetAsDefaultProfile keep the map, the default
 * ini and the files in step.
 */
using System.Collections.Generic;
using System.IO;

namespace TE
{
    public static class ProfileManager
    {
        private static bool isInitialized = false;

        /// <summary>
        /// Maps profile name to full profile file path. Keys compare case-sensitively, while
        /// IsProfileNameAvailable checks names case-insensitively.
        /// </summary>
        private static Dictionary<string, string> profilesNamePath = new Dictionary<string, string>();
        /// <summary>
        /// Useful for maintaining a FindIndexOf(name) like data structure. Internal usage only.
        /// </summary>
        private static List<string> lowerCaseProfileNames = new List<string>();
        private static string defaultProfileIniFilename = "Default";
        /// <summary>
        /// FindProfiles rebuilds this from the current PathProfiles before scanning, and
        /// LoadFilesInDirectory compares scanned paths against it exactly.
        /// </summary>
        private static string defaultProfileIniPath = FileHandling.PathProfiles + defaultProfileIniFilename + FileHandling.FileExtensionIni;
        private static string defaultProfileSectionName = "Default";
        private static string defaultProfileEnabledKey = "Enabled";
        private static string defaultProfileNameKey = "Name";
        private static string commonSettingsProfileIniName = "CommonSettings";
        /// <summary>
        /// LoadCommonSettingsProfile rebuilds this, so Init should run before FindProfiles for the
        /// common-settings file to be skipped during the scan.
        /// </summary>
        private static string commonSettingsProfileProPath = FileHandling.PathProfiles + commonSettingsProfileIniName + FileHandling.FileExtensionProfile;

        public static readonly int MaxNumberOfProfiles = 10;
        public static readonly int MaxProfileNameLength = 9;

        /// <summary>
        /// Number of profile files added by the last scan. FindProfiles reads the default ini only
        /// when this is above zero.
        /// </summary>
        private static int loadedFileNum = 0;
        private static Profile currentProfile;
        private static Profile commonSettingsProfile;
        private static string defaultProfileName = null;

        public static string GetDefaultProfileName()
        {
            // Returns the stored default if one is set, otherwise the sole profile's name when
            // exactly one exists, otherwise null. With two profiles and no default, the result is
            // null.
            if (profilesNamePath.Count > 0)
            {
                if (defaultProfileName != null)
                {
                    return defaultProfileName;
                }
                else if (profilesNamePath.Count == 1)
                {
                    var e = profilesNamePath.Keys.GetEnumerator();
                    e.MoveNext();
                    string p = e.Current;
                    e.Dispose();
                    return p;
                }
            }
            return null;
        }

        public static Profile CurrentProfile
        {
            get
            {
                return currentProfile;
            }
        }

        public static Profile CommonSettingsProfile
        {
            get
            {
                return commonSettingsProfile;
            }
        }

        public static string DefaultProfileName
        {
            get
            {
                return defaultProfileName;
            }
        }

        public static int NumberOfProfiles
        {
            get
            {
                return profilesNamePath.Count;
            }
        }

        public static bool IsOngoingIO
        {
            get
            {
                // currentProfile stays null until Init runs.
                return currentProfile.IsOngoingIO;
            }
        }

        internal static bool CreateProfileFolderIfNeeded()
        {
            // Returns true only when the folder already existed. It returns false both after
            // creating the folder and after a logged failure to create it.
            if (Directory.Exists(FileHandling.PathProfiles))
            {
                return true;
            }

            Log.Write("Profile folder not found. Creating to  \"" + FileHandling.PathProfiles + "\"", DebugLevel.Info);
            try
            {
                Directory.CreateDirectory(FileHandling.PathProfiles);
                return false;
            }
            catch (System.Exception e)
            {
                Log.Write("Error creating profile folder: " + e.ToString(), DebugLevel.Error);
                return false;
            }
        }

        internal static void Init()
        {
            LoadCommonSettingsProfile();
            // Until SetCurrentProfile succeeds, the common-settings profile is the current
            // profile.
            currentProfile = CommonSettingsProfile;
            isInitialized = true;
        }

        internal static void FindProfiles()
        {
            Log.Write("Profile Manager looking for profiles.");
            defaultProfileIniPath = FileHandling.PathProfiles + defaultProfileIniFilename + FileHandling.FileExtensionIni;
            loadedFileNum = 0;
            FindAllFilesInDirectoryTree(FileHandling.PathProfiles);
            Log.Write("Found " + loadedFileNum + " user profiles.", DebugLevel.Info);
            // A default name from the ini is applied only when Enabled is true and the name
            // matches a profile found in this scan.
            if (loadedFileNum > 0 && File.Exists(defaultProfileIniPath))
            {
                IniParser iniParser = new IniParser(defaultProfileIniPath, false);
                var defaultProfileEnabled = iniParser.GetSettingBool(defaultProfileSectionName, defaultProfileEnabledKey, false);
                if (defaultProfileEnabled)
                {
                    var name = iniParser.GetSetting(defaultProfileSectionName, defaultProfileNameKey);
                    if (profilesNamePath.ContainsKey(name))
                    {
                        SetAsDefaultProfile(name);
                    }
                }
            }
        }

        public static Dictionary<string, string> ProfilesNamePath
        {
            get
            {
                return profilesNamePath;
            }
        }

        public static void AddProfile(string name)
        {
            // New profiles are refused once MaxNumberOfProfiles (10) are registered; the refusal
            // is only logged.
            if (profilesNamePath.Count < MaxNumberOfProfiles)
            {
                string profileFullFilename = GetProfileFullFilename(name);
                var newProfile = new Profile(profileFullFilename);
                newProfile.Name = name;
                newProfile.SaveAll();

                // Dictionary.Add throws for a name already present, so callers check
                // IsProfileNameAvailable first, though that check is case-insensitive.
                profilesNamePath.Add(name, profileFullFilename);
                Log.Write("Profile added. Waiting for the saving of the added profile to finish.");
                // Blocks the caller until both the settings save and the world save signal
                // completion.
                newProfile.settingsSaveFinished.WaitOne();
                newProfile.worldSaveFinished.WaitOne();
                Log.Write("Profile successfully added!");
            }
            else
            {
                Log.Write("Maximum number of profiles exceeded. Not creating profile", DebugLevel.Warning);
            }
        }

        public static void RemoveProfile(string name)
        {
            string profileFullFilename = GetProfileFullFilename(name);
            string iniFullFilename = FileHandling.PathProfiles + name + FileHandling.FileExtensionIni;
            string testdataFullFilename = FileHandling.PathProfiles + name + FileHandling.FileExtensionTestData;
            string screencaptureCollectionFoldername = FileHandling.PathProfiles + name + "screencapture" + FileHandling.DirectorySeparator;

            profilesNamePath.Remove(name);
            lowerCaseProfileNames.Remove(name.ToLowerInvariant());

            // Removing the default profile also rewrites the default ini as disabled.
            if (defaultProfileName == name)
            {
                SetAsDefaultProfile(null);
            }

            // Only the profile file and its ini are deleted, and only when they exist.
            if (File.Exists(profileFullFilename))
            {
                File.Delete(profileFullFilename);
            }

            if (File.Exists(iniFullFilename))
            {
                File.Delete(iniFullFilename);
            }
        }

        public static Profile GetProfile(string name)
        {
            string pathToProfile = GetProfileFullFilename(name);
            return Profile.Load(pathToProfile);
        }

        public static bool SetCurrentProfile(string name)
        {
            return SetCurrentProfile(name, true);
        }

        public static bool SetCurrentProfile(string name, bool setAudioVolumesFromProfile)
        {
            string pathToProfile = GetProfileFullFilename(name);
            // A null result leaves the current profile and its logger untouched, and the method
            // returns false.
            Profile profile = Profile.Load(pathToProfile);

            if (profile != null)
            {
                // The old profile's test-data logger is released before the new profile replaces
                // it.
                if (currentProfile != null && currentProfile.TestDataLogger != null)
                {
                    currentProfile.TestDataLogger.Release();
                }

                currentProfile = profile;
                if (setAudioVolumesFromProfile)
                {
                    // Music and atmosphere groups take their own volumes; every other listed group
                    // takes the effect volume.
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Music, currentProfile.AudioMusicVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Effect, currentProfile.AudioEffectVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChange, currentProfile.AudioEffectVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.EffectDontFadeOnRoomChangeOrVacuum, currentProfile.AudioEffectVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Voice, currentProfile.AudioEffectVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Gui, currentProfile.AudioEffectVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Other1, currentProfile.AudioEffectVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Other2, currentProfile.AudioEffectVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Other3, currentProfile.AudioEffectVolume);
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Atmosphere, currentProfile.AudioAtmosphereVolume);
                }
                WorldManager.RecalculateBounds();
                if (PrivateConfig.TestDataCollectionEnabled)
                {
                    // The logger file is named after the new profile, and the same instance is
                    // shared with TestData.Logger.
                    currentProfile.TestDataLogger = new TestDataLogger(FileHandling.PathProfiles + currentProfile.Name + FileHandling.FileExtensionTestData, false);
                    TestData.Logger = currentProfile.TestDataLogger;
                }
                return true;
            }
            else
            {
                Log.Write("Tried to load a profile, but without success! Can't set the current profile to " + name);
                return false;
            }
        }

        public static bool IsProfileNameAvailable(string name)
        {
            if (profilesNamePath.Count > 0)
            {
                // Rebuilds the lowercase list from the map on every call, so it cannot go stale.
                // If "Player1" exists, "player1" is reported as taken.
                lowerCaseProfileNames.Clear();
                foreach (var k in profilesNamePath)
                {
                    lowerCaseProfileNames.Add(k.Key.ToLowerInvariant());
                }
                return !lowerCaseProfileNames.Contains(name.ToLowerInvariant());
            }
            else
            {
                return true;
            }
        }

        public static void SetAsDefaultProfile(string name)
        {
            defaultProfileName = name;
            var iniParser = new IniParser(FileHandling.PathProfiles + defaultProfileIniFilename + FileHandling.FileExtensionIni, true);

            if (name == null)
            {
                // With no default, the literal text "null" is stored and Enabled is set false, so
                // FindProfiles will not apply it.
                iniParser.AddSetting(defaultProfileSectionName, defaultProfileNameKey, "null");
                iniParser.AddSetting(defaultProfileSectionName, defaultProfileEnabledKey, false);
            }
            else
            {
                iniParser.AddSetting(defaultProfileSectionName, defaultProfileNameKey, defaultProfileName);
                iniParser.AddSetting(defaultProfileSectionName, defaultProfileEnabledKey, true);
            }
            iniParser.SaveSettings();
        }

        public static string GetProfileFullFilename(string name)
        {
            // For example, name "Player1" becomes PathProfiles + "Player1" + the profile
            // extension; the name is not validated or escaped.
            return FileHandling.PathProfiles + name + FileHandling.FileExtensionProfile;
        }

        private static void FindAllFilesInDirectoryTree(string path)
        {
            // This is the folder that all profiles are in, so we don't need to look in any sub folders in this case
            LoadFilesInDirectory(path);
        }

        private static void LoadFilesInDirectory(string path)
        {
            string[] filenames = Directory.GetFiles(path);

            for (int i = 0; i < filenames.Length; ++i)
            {
                // Exact string comparison against the stored full paths, so a difference in path
                // spelling would let these files through.
                if (filenames[i] == defaultProfileIniPath || filenames[i] == commonSettingsProfileProPath)
                {
                    continue;
                }

                if (FileHandling.IsIncludedToFileSearch(filenames[i]))
                {
                    // Only files whose extension equals the profile extension exactly are
                    // registered, and the file name without extension becomes the profile name.
                    if (Path.GetExtension(filenames[i]) == FileHandling.FileExtensionProfile)
                    {
                        string n = Path.GetFileNameWithoutExtension(filenames[i]);
                        profilesNamePath.Add(n, filenames[i]);
                        ++loadedFileNum;
                    }
                }
            }
        }

        private static void LoadCommonSettingsProfile()
        {
            commonSettingsProfileProPath = FileHandling.PathProfiles + commonSettingsProfileIniName + FileHandling.FileExtensionProfile;
            var commonProfileIniPath = Path.ChangeExtension(commonSettingsProfileProPath, FileHandling.FileExtensionIni);
            // Loads from disk only if both the profile file and its ini exist. Otherwise it
            // creates a fresh profile and blocks until both saves finish.
            if (File.Exists(commonSettingsProfileProPath) && File.Exists(commonProfileIniPath))
            {
                Log.Write("Common settings profile found at '" + commonSettingsProfileProPath + "'.");
                commonSettingsProfile = Profile.Load(commonSettingsProfileProPath);
            }
            else
            {
                Log.Write("Common settings profile not found.");
                commonSettingsProfile = new Profile(commonSettingsProfileProPath);
                commonSettingsProfile.SaveAll();
                Log.Write("Waiting for save to finish.");
                commonSettingsProfile.settingsSaveFinished.WaitOne();
                commonSettingsProfile.worldSaveFinished.WaitOne();
                Log.Write("Saving finished!");
            }
        }
    }
}
