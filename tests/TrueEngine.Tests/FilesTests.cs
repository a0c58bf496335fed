using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    /// <summary>
    /// Points FileHandling at a new temp folder and keeps the log messages. The tests that use it share
    /// FileHandling's static folders, so they run in one collection.
    /// </summary>
    internal class FilesTestHelper : ILogMessageListener
    {
        private static readonly FilesTestHelper catcher = new FilesTestHelper();
        private static readonly List<string> messages = new List<string>();

        static FilesTestHelper()
        {
            Log.AddLogMessageListener(catcher);
        }

        public void OnMessageAdded(string message, DebugLevel debugLevel)
        {
            lock (messages)
            {
                messages.Add(debugLevel + ": " + message);
            }
        }

        public static bool Logged(string level, string part)
        {
            lock (messages)
            {
                return messages.Any(m => m.StartsWith(level + ":") && m.Contains(part));
            }
        }

        public static string UseTempFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "te-files-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            FileHandling.PathGame = root;
            FileHandling.PathUserData = root + "user" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(FileHandling.PathData);
            Directory.CreateDirectory(FileHandling.PathProfiles);
            return root;
        }

        public static void CallInternal(Type type, string method)
        {
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }
    }

    [CollectionDefinition("Files")]
    public class FilesCollection
    {
    }

    [Collection("Files")]
    public class FilesTests
    {
        [Fact]
        public void LogInitWritesTheLogFileInTheProfileFolder()
        {
            FilesTestHelper.UseTempFolders();
            try
            {
                Log.Init();
                Log.Write("files-test marker {0}", DebugLevel.Info, 42);
            }
            finally
            {
                // Init turns on exit-on-error when no debugger is attached; the test host must not exit.
                typeof(Log).GetField("ExitOnErrors", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            }

            Assert.StartsWith(FileHandling.PathProfiles, Log.LogFileName);
            using (var reader = new StreamReader(new FileStream(Log.LogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string content = reader.ReadToEnd();
                Assert.Contains("Initializing log file.", content);
                Assert.Contains("files-test marker 42", content);
            }
        }

        [Fact]
        public void ProfileManagerInitCreatesThenReloadsTheCommonSettings()
        {
            FilesTestHelper.UseTempFolders();
            FilesTestHelper.CallInternal(typeof(ProfileManager), "Init");
            Assert.True(File.Exists(FileHandling.PathProfiles + "CommonSettings" + FileHandling.FileExtensionProfile));
            Assert.True(File.Exists(FileHandling.PathProfiles + "CommonSettings" + FileHandling.FileExtensionIni));

            Profile common = ProfileManager.CommonSettingsProfile;
            common.XResolution = 1024;
            common.IsFullscreen = true;
            common.AudioMusicVolume = 0.25f;
            common.ShadowQuality = GfxQuality.Low;
            common.SaveAll();
            common.settingsSaveFinished.WaitOne();
            common.worldSaveFinished.WaitOne();

            FilesTestHelper.CallInternal(typeof(ProfileManager), "Init");
            Assert.NotSame(common, ProfileManager.CommonSettingsProfile);
            Assert.Same(ProfileManager.CommonSettingsProfile, ProfileManager.CurrentProfile);
            Assert.Equal(1024, ProfileManager.CurrentProfile.XResolution);
            Assert.True(ProfileManager.CurrentProfile.IsFullscreen);
            Assert.Equal(0.25f, ProfileManager.CurrentProfile.AudioMusicVolume);
            Assert.Equal(GfxQuality.Low, ProfileManager.CurrentProfile.ShadowQuality);
        }

        [Fact]
        public void ProfileAddedSelectedMadeDefaultAndRemovedIsSeenSoByAFreshProfileManager()
        {
            FilesTestHelper.UseTempFolders();
            FilesTestHelper.CallInternal(typeof(ProfileManager), "Init");
            ProfileManager.AddProfile("Anna");
            ProfileManager.AddProfile("Bert");
            Assert.False(ProfileManager.IsProfileNameAvailable("anna"));

            Assert.True(ProfileManager.SetCurrentProfile("Anna", false));
            Profile anna = ProfileManager.CurrentProfile;
            Assert.Equal("Anna", anna.Name);
            anna.AddGeneralProgressKey("door");
            anna.AddOrSetValueProgressKey("orbs", 3);
            Assert.True(anna.IsTempProgressKey("door"));
            anna.SaveAll();
            anna.worldSaveFinished.WaitOne();
            Assert.False(anna.IsTempProgressKey("door"));

            ProfileManager.SetAsDefaultProfile("Anna");
            ProfileManager.RemoveProfile("Bert");
            Assert.False(ProfileManager.SetCurrentProfile("Bert", false));

            AppDomain fresh = AppDomain.CreateDomain("fresh profiles", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                fresh.SetData("userData", FileHandling.PathUserData);
                fresh.SetData("gameName", PrivateConfig.GameName);
                fresh.DoCallBack(FindProfilesInThisDomain);
                Assert.Equal("Anna", fresh.GetData("names"));
                Assert.Equal("Anna", fresh.GetData("default"));
                Assert.Equal("True 3", fresh.GetData("progress"));
            }
            finally
            {
                AppDomain.Unload(fresh);
            }
        }

        private static void FindProfilesInThisDomain()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            FileHandling.PathUserData = (string)domain.GetData("userData");
            PrivateConfig.GameName = (string)domain.GetData("gameName");
            FilesTestHelper.CallInternal(typeof(ProfileManager), "FindProfiles");
            domain.SetData("names", string.Join(",", ProfileManager.ProfilesNamePath.Keys.OrderBy(k => k)));
            domain.SetData("default", ProfileManager.DefaultProfileName);
            Profile anna = ProfileManager.GetProfile("Anna");
            domain.SetData("progress", anna.IsGeneralProgressKeyAvailable("door") + " " + anna.GetValueProgressKeyInt("orbs"));
        }

        [Fact]
        public void IniSettingsRoundTripWithTypesAndDefaults()
        {
            string path = FilesTestHelper.UseTempFolders() + "settings.ini";
            var ini = new IniParser(path, true);
            ini.AddSetting("Text", "name", "two words");
            ini.AddSetting("Text", "enabled", true);
            ini.AddSetting("Numbers", "count", 42);
            ini.AddSetting("Numbers", "scale", 1.5f);
            ini.AddSetting("Numbers", "alpha", (byte)200);
            ini.SaveSettings();

            var read = new IniParser(path);
            Assert.Equal("two words", read.GetSettingString("Text", "name", "x"));
            Assert.True(read.GetSettingBool("Text", "enabled", false));
            Assert.Equal(42, read.GetSettingInt("Numbers", "count", 0));
            Assert.Equal(1.5f, read.GetSettingFloat("Numbers", "scale", 0));
            Assert.Equal((byte)200, read.GetSettingByte("Numbers", "alpha", 0));
            Assert.True(read.SectionExists("Numbers"));
            Assert.False(read.SectionExists("Other"));
            Assert.Null(read.GetSetting("Numbers", "missing"));
            Assert.Equal(7, read.GetSettingInt("Numbers", "missing", 7));
            Assert.True(FilesTestHelper.Logged("Warning", "Setting [Numbers] missing not found"));
        }

        [Fact]
        public void JsonSettingsRoundTrip()
        {
            string path = FilesTestHelper.UseTempFolders() + "mastering.json";
            JsonSerializing.SerializeToJson(new SoundMasteringSettings { COMPRESSOR_ENABLED = true, FMOD_DSP_COMPRESSOR_THRESHOLD = -12.5f }, path);

            SoundMasteringSettings read = JsonSerializing.DeserializeFromJson<SoundMasteringSettings>(path);
            Assert.True(read.COMPRESSOR_ENABLED);
            Assert.Equal(-12.5f, read.FMOD_DSP_COMPRESSOR_THRESHOLD);
            Assert.Equal(50, read.FMOD_DSP_COMPRESSOR_ATTACK);
        }

        [Fact]
        public void SubtitleStringFromTheTranslationsParsesIntoTimedSubtitles()
        {
            FilesTestHelper.UseTempFolders();
            Directory.CreateDirectory(FileHandling.PathTranslations);
            File.WriteAllText(FileHandling.PathTranslations + "English" + FileHandling.FileExtensionTranslation,
                "yes=Yes\n\nvo_intro=!Intro\\\\0.5\\\\Hello\\\\2.25\\\\#@3 1 1 2 3@+Bye\n");
            TranslationManager.Init();
            TranslationManager.FindAndLoadAssets();
            Assert.Equal("Yes", TranslationManager.Get("yes"));
            Assert.Equal("no_such_key", TranslationManager.Get("no_such_key"));

            Subtitles subs = VoiceoverSubtitleManager.Get("vo_intro");
            Assert.True(subs.IsAnnouncement);
            Subtitle first = subs.GetFirst();
            Assert.Equal(0.5f, first.Time);
            Assert.Equal("Hello", first.Text);
            Assert.False(first.IsAnnouncementEnd || first.IsSpatial || first.IsScreenShaked);
            Subtitle second = first.Next;
            Assert.Equal(2.25f, second.Time);
            Assert.Equal("Bye", second.Text);
            Assert.True(second.IsAnnouncementEnd && second.IsSpatial && second.IsScreenShaked);
            Assert.Equal(2.0, second.SpatialLocation.Y);
            Assert.Same(first, subs.GetAt(1.0f));
            Assert.Same(second, subs.GetAt(3.0f));
        }

        [Fact]
        public void MissingFilesTakeTheirErrorPaths()
        {
            string root = FilesTestHelper.UseTempFolders();

            var parser = new DataFileParser(root + "missing.dat", false, false);
            Assert.False(parser.OpenedSuccesfully);
            Assert.True(FilesTestHelper.Logged("Error", "Data file " + root + "missing.dat doesn't exist."));

            Assert.Null(JsonSerializing.DeserializeFromJson<SoundMasteringSettings>(root + "missing.json"));
            Assert.Null(new IniParser(root + "missing.ini").GetSetting("A", "b"));
            Assert.True(FilesTestHelper.Logged("Warning", "Ini file '" + root + "missing.ini' not found."));

            FilesTestHelper.CallInternal(typeof(ProfileManager), "Init");
            Assert.False(ProfileManager.SetCurrentProfile("Nobody", false));
            Assert.True(FilesTestHelper.Logged("Info", "Can't set the current profile to Nobody"));
        }

        [Fact]
        public void MalformedLinesTakeTheirErrorPaths()
        {
            string root = FilesTestHelper.UseTempFolders();
            File.WriteAllText(root + "broken.ini", "[A]\nno separator here\nkey=value\n");
            Assert.Equal("value", new IniParser(root + "broken.ini").GetSetting("A", "key"));
            Assert.True(FilesTestHelper.Logged("Warning", "Malformed line 2 in ini file"));

            Directory.CreateDirectory(FileHandling.PathTranslations);
            File.WriteAllText(FileHandling.PathTranslations + "Broken" + FileHandling.FileExtensionTranslation, "vo_bad=x\\\\notatime\\\\Hello\n");
            TranslationManager.Init();
            TranslationManager.FindAndLoadAssets();
            Subtitles subs = VoiceoverSubtitleManager.Get("vo_bad");
            Assert.Null(subs.GetFirst());
            Assert.True(FilesTestHelper.Logged("Info", "Error parsing subtitle with key vo_bad."));
        }
    }
}
