/*
 * The game's folders, file names and extensions, and small file helpers. The data folder is Data/
 * beside the program unless -mod names another; profiles live in the user's application data
 * folder, in a folder named after the game.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TE
{
    public static class FileHandling
    {
        public static readonly string DirectorySeparator = Path.DirectorySeparatorChar.ToString();

        public const string DefaultSettingFileName = "Default.ini";
        public const string FileNameAudioMasteringSettings = "MasteringSettings.json";
        public const string PropertiesPathContains = "_properties";

        public const string FileExtensionIni = ".ini";
        public const string FileExtensionProfile = ".profile";
        public const string FileExtensionTestData = ".testdata";
        public const string FileExtensionLevel = ".level";
        public const string FileExtensionMips = ".mips";
        public const string FileExtensionTtfFont = ".ttf";
        public const string FileExtensionTextStyleAssetSettings = ".ini";
        public const string FileExtensionTextureAssetSettings = ".ini";
        public const string FileExtensionTextureAtlasDefinition = ".atlas";
        public const string FileExtensionAudioAssetSettings = ".ini";
        public const string FileExtensionAudioStartpoints = ".startpoints";
        public const string FileExtensionAudioReverb = ".reverb";
        public const string FileExtensionAudioMood = ".mood";
        public const string FileExtensionFragmentShader = ".fragg";
        public const string FileExtensionVertexShader = ".vertg";
        public const string FileExtensionFragmentShaderLink = ".fraglink";
        public const string FileExtensionVertexShaderLink = ".vertlink";
        public const string FileExtensionTranslation = ".txt";
        public const string FileExtensionAnimation = ".anim";

        /// <summary>
        /// The program's folder, with a trailing separator.
        /// </summary>
        public static string PathGame = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        /// <summary>
        /// The folder that holds a folder of profiles per game, with a trailing separator.
        /// </summary>
        public static string PathUserData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar;

        public static string FolderNameData { get; private set; } = "Data";
        public static string FolderNameSpLevels { get; private set; } = "Levels";
        public static string MainSettingsFileName { get; private set; }

        public static string PathData { get { return PathGame + FolderNameData + DirectorySeparator; } }
        public static string PathProfiles { get { return PathUserData + PrivateConfig.GameName + DirectorySeparator; } }
        public static string PathSpLevels { get { return PathData + FolderNameSpLevels + DirectorySeparator; } }
        public static string PathTextures { get { return PathData + "Textures" + DirectorySeparator; } }
        public static string PathShaders { get { return PathData + "Shaders" + DirectorySeparator; } }
        public static string PathFonts { get { return PathData + "Fonts" + DirectorySeparator; } }
        public static string PathAudio { get { return PathData + "Audio" + DirectorySeparator; } }
        public static string PathAudioMoods { get { return PathAudio + "Moods" + DirectorySeparator; } }
        public static string PathAnimations { get { return PathData + "Animations" + DirectorySeparator; } }
        public static string PathTranslations { get { return PathData + "Translations" + DirectorySeparator; } }

        public static void Init(string mainSettingsFileName)
        {
            MainSettingsFileName = mainSettingsFileName;
            Log.Write("File handling: data folder '" + PathData + "', levels folder '" + PathSpLevels + "', profile folder '" + PathProfiles + "'.");
        }

        public static void SetDataFolderName(string folderName)
        {
            FolderNameData = folderName;
        }

        public static void SetSpLevelsFolderName(string folderName)
        {
            FolderNameSpLevels = folderName;
        }

        /// <summary>
        /// Hidden files (such as .DS_Store or .svn) are left out of asset searches.
        /// </summary>
        public static bool IsIncludedToFileSearch(string fullFilename)
        {
            return !Path.GetFileName(fullFilename).StartsWith(".", StringComparison.Ordinal);
        }

        public static bool IsProperties(string fullFilename)
        {
            return fullFilename.Contains(PropertiesPathContains);
        }

        /// <summary>
        /// Returns the content of a text file, or null if it can't be read.
        /// </summary>
        public static string GetTextFileContent(string fullFilename)
        {
            if (!File.Exists(fullFilename))
            {
                Log.Write("File '" + fullFilename + "' not found.", DebugLevel.Warning);
                return null;
            }
            return File.ReadAllText(fullFilename);
        }

        public static void SaveTextFileContent(string fullFilename, string content)
        {
            File.WriteAllText(fullFilename, content);
        }

        /// <summary>
        /// Returns the file name, or the same name with a number added, that can be opened for writing;
        /// null if none of maxTries names can.
        /// </summary>
        public static string GetAccessibleFile(string fullFilename, int maxTries)
        {
            for (int i = 0; i < maxTries; i++)
            {
                string tryName = i == 0 ? fullFilename : Path.ChangeExtension(fullFilename, null) + i + Path.GetExtension(fullFilename);
                try
                {
                    using (new FileStream(tryName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                    }
                    return tryName;
                }
                catch (IOException)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the file (for writing too, and created if missing, when checkForWriteable is set) as soon as
        /// it can be opened, and gives the stream to fileAction. Gives up after timeLimitMilliseconds (-1 waits
        /// without limit).
        /// </summary>
        public static void WaitForFileAccess(string fullFilename, bool checkForReadable, bool checkForWriteable, int timeLimitMilliseconds, Action<FileStream> fileAction)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                FileStream stream = null;
                try
                {
                    stream = checkForWriteable
                        ? new FileStream(fullFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)
                        : new FileStream(fullFilename, FileMode.Open, FileAccess.Read, checkForReadable ? FileShare.Read : FileShare.ReadWrite);
                }
                catch (IOException ex)
                {
                    if (ex is FileNotFoundException || (timeLimitMilliseconds >= 0 && watch.ElapsedMilliseconds > timeLimitMilliseconds))
                    {
                        Log.Write("Could not access file '" + fullFilename + "': " + ex.Message, DebugLevel.Warning);
                        return;
                    }
                    Thread.Sleep(10);
                    continue;
                }

                using (stream)
                {
                    fileAction(stream);
                }
                return;
            }
        }

        /// <summary>
        /// Runs the action until it runs without an exception; false if it still fails after timeLimitMilliseconds.
        /// </summary>
        public static bool TryUntilSuccess(string fullFilename, int timeLimitMilliseconds, Action action)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    action();
                    return true;
                }
                catch (Exception ex)
                {
                    if (watch.ElapsedMilliseconds > timeLimitMilliseconds)
                    {
                        Log.Write("Giving up on file '" + fullFilename + "': " + ex.Message, DebugLevel.Warning);
                        return false;
                    }
                    Thread.Sleep(10);
                }
            }
        }
    }
}
