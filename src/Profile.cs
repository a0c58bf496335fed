/*
 * A player profile: its settings (display, graphics, audio, input) and its game progress (progress
 * keys and value keys). The settings are kept in <name>.ini and the progress in <name>.profile in
 * the profile folder. SaveAll writes both on a worker thread; settingsSaveFinished and
 * worldSaveFinished are set when each file is written. A progress key added since the last save is
 * a temporary one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace TE
{
    public class Profile
    {
        /// <summary>
        /// Section of the .ini under which every setting and the input bindings are stored.
        /// </summary>
        private const string SettingsSection = "Settings";
        /// <summary>
        /// Line tags in the progress file. The first seven name the key sets made in the
        /// constructor; Value and OrbsCollected tag the value keys and the orb count.
        /// </summary>
        private const string KindStory = "Story", KindLevel = "Level", KindGeneral = "General", KindTrigger = "Trigger", KindItem = "Item",
            KindLightConsoleInteraction = "LightConsoleInteraction", KindConsoleInteraction = "ConsoleInteraction", KindValue = "Value", KindOrbs = "OrbsCollected";
        /// <summary>
        /// Progress lines are tab-separated: the kind, then the key, then a value for value keys.
        /// </summary>
        private static readonly char[] lineSeparator = new char[] { '\t' };

        private readonly string profileFilename;
        private readonly string settingsFilename;
        /// <summary>
        /// Makes the worker-thread saves of this profile run one after another, so two quick
        /// SaveAll calls do not write its files at the same time.
        /// </summary>
        private readonly object saveLock = new object();
        /// <summary>
        /// One set per kind. Load adds only lines whose kind is already a key here, so unknown
        /// kinds in the file are dropped.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> progressKeys = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, string> valueProgressKeys = new Dictionary<string, string>();
        /// <summary>
        /// Keys added or set since the last SaveAll. SaveAll clears it when it takes its snapshot,
        /// and RemoveProgressKey drops the key from it.
        /// </summary>
        private readonly HashSet<string> tempProgressKeys = new HashSet<string>();

        /// <summary>
        /// Both events start signalled, meaning no save is pending. SaveAll resets them, and the
        /// worker sets them when it finishes, whether it succeeded or not.
        /// </summary>
        public readonly ManualResetEvent settingsSaveFinished = new ManualResetEvent(true);
        public readonly ManualResetEvent worldSaveFinished = new ManualResetEvent(true);

        public string Name;
        public TestDataLogger TestDataLogger;
        public int OrbsCollected;

        #region Settings (every writable number, bool or enum property is saved)
        /// <summary>
        /// These defaults stay in effect for any setting that the .ini lacks. Each property's name
        /// is its key in the Settings section.
        /// </summary>
        public int XResolution { get; set; } = 1280;
        public int YResolution { get; set; } = 720;
        public bool IsFullscreen { get; set; }
        public bool IsVsyncEnabled { get; set; } = true;
        public float ScreenRefreshRate { get; set; }
        public float ScreenRefreshRateCap { get; set; }
        public bool ScreenRefreshRateCapEnabled { get; set; }
        public GraphicsImplementations GraphicsImplementation { get; set; } = GraphicsImplementations.OpenGL;
        public bool IsPostFxEnabled { get; set; } = true;
        public GfxSetting PostFxBlurQuality { get; set; } = GfxSetting.Best;
        public GfxSetting PostFxBloomQuality { get; set; } = GfxSetting.Best;
        public GfxSetting LightShaftQuality { get; set; } = GfxSetting.Best;
        public GfxQuality ShadowQuality { get; set; } = GfxQuality.Best;
        public GfxQuality DiffuseQuality { get; set; } = GfxQuality.Best;
        public bool SmoothSampling { get; set; } = true;
        public float AudioMusicVolume { get; set; } = 1.0f;
        public float AudioEffectVolume { get; set; } = 1.0f;
        public float AudioAtmosphereVolume { get; set; } = 1.0f;
        public float MouseSpeed { get; set; } = 1.0f;
        public float Pad_ThumbstickSensitivity { get; set; } = 1.0f;
        public bool Pad_UseRightThumbstickForMovement { get; set; }
        public bool CrashReporterEnabled { get; set; }
        #endregion

        public InputBindingConverter InputBindings { get; private set; }
        public GamepadBindingConverter GamepadBindings { get; private set; }

        public Profile(string profileFilename)
        {
            this.profileFilename = profileFilename;
            this.settingsFilename = Path.ChangeExtension(profileFilename, FileHandling.FileExtensionIni);
            // Name is the file name without folder or extension; a path ending in Slot1.profile
            // gives Slot1.
            this.Name = Path.GetFileNameWithoutExtension(profileFilename);
            this.InputBindings = new InputBindingConverter();
            this.GamepadBindings = new GamepadBindingConverter();
            // Value and OrbsCollected get no set here, because they are kept in valueProgressKeys
            // and OrbsCollected.
            foreach (string kind in new string[] { KindStory, KindLevel, KindGeneral, KindTrigger, KindItem, KindLightConsoleInteraction, KindConsoleInteraction })
            {
                progressKeys.Add(kind, new HashSet<string>());
            }
        }

        public bool IsOngoingIO
        {
            // WaitOne(0) tests without blocking; the profile counts as busy while either event is
            // unsignalled.
            get { return !settingsSaveFinished.WaitOne(0) || !worldSaveFinished.WaitOne(0); }
        }

        /// <summary>
        /// Loads the profile from its file (and its settings file if there is one); null if it can't be loaded.
        /// </summary>
        public static Profile Load(string profileFilename)
        {
            // A missing profile file returns null before any settings are read, even if the .ini
            // exists.
            if (!File.Exists(profileFilename))
            {
                Log.Write("Profile file '" + profileFilename + "' not found.", DebugLevel.Warning);
                return null;
            }

            Profile profile = new Profile(profileFilename);
            try
            {
                if (File.Exists(profile.settingsFilename))
                {
                    IniParser ini = new IniParser(profile.settingsFilename, false);
                    ini.ReportUnfoundSettings = false;
                    foreach (PropertyInfo p in GetSettingProperties())
                    {
                        string value = ini.GetSetting(SettingsSection, p.Name);
                        if (value != null)
                        {
                            // Only settings present in the file replace the defaults. A value that
                            // fails to parse throws, and the whole load returns null.
                            p.SetValue(profile, ParseSetting(p.PropertyType, value), null);
                        }
                    }
                    string inputBindings = ini.GetSetting(SettingsSection, "InputBindings");
                    if (inputBindings != null)
                    {
                        // Fills in the existing converter, so bindings absent from the JSON keep
                        // the values the constructor gave them.
                        Newtonsoft.Json.JsonConvert.PopulateObject(inputBindings, profile.InputBindings);
                    }
                }

                foreach (string line in File.ReadAllLines(profileFilename))
                {
                    // Splits into at most three parts, so a value that contains tabs stays whole
                    // in parts[2]. For example, "Value\tdoorOpen\ttrue" gives the key doorOpen and
                    // the value true.
                    string[] parts = line.Split(lineSeparator, 3);
                    if (parts[0] == KindValue && parts.Length == 3)
                    {
                        profile.valueProgressKeys[parts[1]] = parts[2];
                    }
                    else if (parts[0] == KindOrbs && parts.Length == 2)
                    {
                        profile.OrbsCollected = ValueTypeStringConverter.Int(parts[1]);
                    }
                    else if (parts.Length == 2 && profile.progressKeys.ContainsKey(parts[0]))
                    {
                        profile.progressKeys[parts[0]].Add(parts[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Error loading profile '" + profileFilename + "': ", ex, DebugLevel.ErrorNonCrashing);
                return null;
            }
            return profile;
        }

        /// <summary>
        /// Writes the settings and the progress files on a worker thread.
        /// </summary>
        public void SaveAll()
        {
            // All data is gathered and formatted on the caller's thread, so the worker only writes
            // finished text, and changes made after this call do not alter this save.
            IniParser ini = new IniParser(settingsFilename, true);
            foreach (PropertyInfo p in GetSettingProperties())
            {
                ini.AddSetting(SettingsSection, p.Name, p.GetValue(this, null));
            }
            ini.AddSetting(SettingsSection, "InputBindings", Newtonsoft.Json.JsonConvert.SerializeObject(InputBindings));

            StringBuilder progress = new StringBuilder();
            // The orb count is written first, then each set's keys with their kind, then the value
            // keys with their values.
            progress.AppendLine(KindOrbs + "\t" + OrbsCollected.ToStringInvariant());
            foreach (KeyValuePair<string, HashSet<string>> kind in progressKeys)
            {
                foreach (string key in kind.Value)
                {
                    progress.AppendLine(kind.Key + "\t" + key);
                }
            }
            foreach (KeyValuePair<string, string> pair in valueProgressKeys)
            {
                progress.AppendLine(KindValue + "\t" + pair.Key + "\t" + pair.Value);
            }
            // Cleared when the snapshot is taken, before the files are written.
            tempProgressKeys.Clear();

            // Reset before queuing, so IsOngoingIO reports true from the moment this call returns.
            settingsSaveFinished.Reset();
            worldSaveFinished.Reset();
            ThreadPool.QueueUserWorkItem(state =>
            {
                lock (saveLock)
                {
                    try
                    {
                        ini.SaveSettings();
                        FileHandling.SaveTextFileContent(profileFilename, progress.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Error saving profile '" + profileFilename + "': ", ex, DebugLevel.ErrorNonCrashing);
                    }
                    finally
                    {
                        // In finally, so a failed write still releases anyone waiting on these
                        // events.
                        settingsSaveFinished.Set();
                        worldSaveFinished.Set();
                    }
                }
            });
        }

        #region Progress keys
        public void AddStoryProgressKey(int key) { AddProgressKey(KindStory, key.ToStringInvariant()); }
        public void AddLevelProgressKey(string key) { AddProgressKey(KindLevel, key); }
        public void AddGeneralProgressKey(string key) { AddProgressKey(KindGeneral, key); }
        public void AddTriggerProgressKey(string key) { AddProgressKey(KindTrigger, key); }
        public void AddItemProgressKey(string key) { AddProgressKey(KindItem, key); }
        public void AddLightConsoleInteractionProgressKey(string key) { AddProgressKey(KindLightConsoleInteraction, key); }
        public void AddConsoleInteractionProgressKey(string key) { AddProgressKey(KindConsoleInteraction, key); }

        /// <summary>
        /// The float is turned into an invariant string, so it matches a key added by
        /// AddStoryProgressKey only when both produce the same text, e.g. 3 and 3f if both format
        /// as "3".
        /// </summary>
        public bool IsStoryProgressKeyAvailable(float key) { return progressKeys[KindStory].Contains(key.ToStringInvariant()); }
        public bool IsLevelReached(string key) { return progressKeys[KindLevel].Contains(key); }
        public bool IsGeneralProgressKeyAvailable(string key) { return progressKeys[KindGeneral].Contains(key); }
        public bool IsTriggerProgressKeyAvailable(string key) { return progressKeys[KindTrigger].Contains(key); }
        public bool IsItemProgressKeyAvailable(string key) { return progressKeys[KindItem].Contains(key); }
        public bool IsLightConsoleInteractionProgressKeyAvailable(string key) { return progressKeys[KindLightConsoleInteraction].Contains(key); }
        public bool IsConsoleInteractionProgressKeyAvailable(string key) { return progressKeys[KindConsoleInteraction].Contains(key); }

        public bool IsTempProgressKey(string key)
        {
            return tempProgressKeys.Contains(key);
        }

        /// <summary>
        /// True if the key is found among the progress keys of any kind or the value keys.
        /// </summary>
        public bool IsProgressKeyAvailable(string key)
        {
            // Checks all kinds, so the kind a key was added under does not matter here.
            foreach (HashSet<string> keys in progressKeys.Values)
            {
                if (keys.Contains(key))
                {
                    return true;
                }
            }
            return valueProgressKeys.ContainsKey(key);
        }

        public void RemoveProgressKey(string key)
        {
            // Whether the key exists and its old value are read before removal, so the event can
            // carry what was removed.
            bool existed = IsProgressKeyAvailable(key);
            string oldValue = GetValueProgressKey(key);
            foreach (HashSet<string> keys in progressKeys.Values)
            {
                // Removed from every kind and from the value keys, since the same key may sit in
                // several of them.
                keys.Remove(key);
            }
            valueProgressKeys.Remove(key);
            tempProgressKeys.Remove(key);
            if (existed)
            {
                NotifyProgressChanged(new ProgressKeyEvent(false, true, key, oldValue));
            }
        }

        public void AddOrSetValueProgressKey(string key, object value)
        {
            string oldValue = GetValueProgressKey(key);
            // Stored as an invariant-culture string, which the typed getters below parse back.
            valueProgressKeys[key] = IniParser.ToInvariantString(value);
            tempProgressKeys.Add(key);
            // No event is raised when the new string equals the old one. A key set for the first
            // time compares against null.
            if (oldValue != valueProgressKeys[key])
            {
                NotifyProgressChanged(new ProgressKeyEvent(true, false, key, oldValue));
            }
        }

        /// <summary>
        /// Returns the value of the value key, or null if there is none.
        /// </summary>
        public string GetValueProgressKey(string key)
        {
            string value;
            valueProgressKeys.TryGetValue(key, out value);
            return value;
        }

        public bool GetValueProgressKeyExists(string key) { return valueProgressKeys.ContainsKey(key); }
        /// <summary>
        /// Missing keys read as false or zero instead of throwing.
        /// </summary>
        public bool GetValueProgressKeyBool(string key) { string v = GetValueProgressKey(key); return v != null && ValueTypeStringConverter.Bool(v); }
        public byte GetValueProgressKeyByte(string key) { string v = GetValueProgressKey(key); return v == null ? (byte)0 : ValueTypeStringConverter.Byte(v); }
        public int GetValueProgressKeyInt(string key) { string v = GetValueProgressKey(key); return v == null ? 0 : ValueTypeStringConverter.Int(v); }
        public float GetValueProgressKeyFloat(string key) { string v = GetValueProgressKey(key); return v == null ? 0 : ValueTypeStringConverter.Float(v); }
        public double GetValueProgressKeyDouble(string key) { string v = GetValueProgressKey(key); return v == null ? 0 : ValueTypeStringConverter.Double(v); }
        public long GetValueProgressKeyLong(string key) { string v = GetValueProgressKey(key); return v == null ? 0 : ValueTypeStringConverter.Long(v); }

        private void AddProgressKey(string kind, string key)
        {
            // HashSet.Add returns false for a key already present, so a duplicate neither becomes
            // temporary nor raises an event.
            if (progressKeys[kind].Add(key))
            {
                tempProgressKeys.Add(key);
                NotifyProgressChanged(new ProgressKeyEvent(true, key));
            }
        }

        /// <summary>
        /// Tells the progress change listeners in the current scene that a key was added, set or removed.
        /// </summary>
        private static void NotifyProgressChanged(ProgressKeyEvent changeEvent)
        {
            if (SceneManager.CurrentScene == null)
            {
                return;
            }
            // Iterates a copy of the entity list, so a listener that adds or removes entities does
            // not disturb the loop.
            foreach (Entity entity in SceneManager.CurrentScene.GetEntityList().ToArray())
            {
                IProgressChangeListener listener = entity as IProgressChangeListener;
                if (listener != null)
                {
                    listener.OnProgressChanged(changeEvent);
                }
            }
        }
        #endregion

        private static IEnumerable<PropertyInfo> GetSettingProperties()
        {
            foreach (PropertyInfo p in typeof(Profile).GetProperties())
            {
                // GetSetMethod() returns only public setters, and the type must be primitive or
                // enum. This leaves out IsOngoingIO and the two binding converters; Name and
                // OrbsCollected are fields, not properties.
                if (p.GetSetMethod() != null && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum))
                {
                    yield return p;
                }
            }
        }

        private static object ParseSetting(Type type, string value)
        {
            if (type.IsEnum)
            {
                // Enum names are parsed case-sensitively; for example, "Best" gives
                // GfxSetting.Best.
                return Enum.Parse(type, value);
            }
            if (type == typeof(bool))
            {
                return ValueTypeStringConverter.Bool(value);
            }
            // Ints and floats use the invariant culture, so 0.5 reads the same whatever the system
            // locale.
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
