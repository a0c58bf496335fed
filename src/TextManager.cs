/*
 * Loads TrueType fonts from the font directory tree into named text styles and hands them out by
 * key. Init must run first, since loading goes through Core, which Init creates only for the
 * OpenGL_Gdi implementation. FindAndLoadAssets walks every folder. For each font file it loads a
 * style from the nearest settings file found by searching upward, plus one more style for each
 * matching '#' ini file beside the font. A later load under the same key replaces and disposes the
 * earlier style.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using TE.OpenGL;

#endregion

namespace TE
{
    public static class TextManager
    {
        public static ITextCore Core { get { return core; } }
        private static ITextCore core;
        private static bool isInitialized = false;

        private static Dictionary<string, ITextStyle> fontCollection = new Dictionary<string,ITextStyle>();

        internal static void Init()
        {
            // Any other implementation leaves core null and isInitialized false, so a later load
            // would fail when it calls Core.
            if (PrivateConfig.TextImplementation == TextImplementations.OpenGL_Gdi)
            {
                try
                {
                    core = new OpenGLGdi_TextCore();
                }
                catch (Exception e) { throw e; }

                isInitialized = true;
            }
            else
            {
                return;
            }
        }

        // Searches all directorys recursively and loads all available fonts with their correct names.
        private static int loadedFileNum = 0;
        internal static void FindAndLoadAssets()
        {
            loadedFileNum = 0;

            FindAllFilesInDirectoryTree(FileHandling.PathFonts);

            Log.Write("Registered " + loadedFileNum + " font assets.", DebugLevel.Info);
        }

        public static ITextStyle GetTextStyle(string key)
        {
            ITextStyle style;

            // A missing key logs a warning and returns null rather than throwing, so callers
            // receive null.
            bool found = fontCollection.TryGetValue(key, out style);

            if (!found)
            {
                Log.Write("Using unavailable font asset " + key, DebugLevel.Warning);
                return null;
            }

            return style;
        }

        private static void Unload(string key)
        {
            if (fontCollection.ContainsKey(key))
            {
                ITextStyle value = fontCollection[key];
                fontCollection.Remove(key);
                value.Dispose();
            }
        }

        public static void Unload()
        {
            // Keys are copied first, because removing entries while enumerating the dictionary's
            // Keys would throw.
            List<string> keys = new List<string>();
            foreach (string key in fontCollection.Keys)
            {
                keys.Add(key);
            }

            ITextStyle value;
            foreach (string key in keys)
            {
                value = fontCollection[key];
                fontCollection.Remove(key);
                value.Dispose();
            }
        }

        private static void FindAllFilesInDirectoryTree(string path)
        {
            // Depth-first: the files in a folder are loaded before its subfolders.
            LoadFilesInDirectory(path);

            string[] directories = Directory.GetDirectories(path);

            foreach (string dir in directories)
            {
                FindAllFilesInDirectoryTree(dir);
            }
        }

        private static void LoadFilesInDirectory(string path)
        {
            string[] filesInDirectory = Directory.GetFiles(path);

            for (int i = 0; i < filesInDirectory.Length; ++i)
            {
                if (!FileHandling.IsIncludedToFileSearch(filesInDirectory[i])) continue;

                string extension = Path.GetExtension(filesInDirectory[i]);
                // Only font files start a load; ini files are reached through Load.
                if (Path.GetExtension(filesInDirectory[i]) == FileHandling.FileExtensionTtfFont)
                {
                    string fullFileName = filesInDirectory[i];
                    string key = Path.GetFileNameWithoutExtension(filesInDirectory[i]);

                    Load(key, fullFileName, filesInDirectory);
                }
            }
        }

        private static void Load(string key, string fullFileName, string[] filesInFolder)
        {
            // parse non font-specific settings file
            Log.Write("Loading TextStyle from " + fullFileName, DebugLevel.Info);
            string configFileName = FindSettingFile(fullFileName);
            // For a font path ending in Name plus the font extension, this gives the same path
            // ending in Name#. Each ini file in the same folder whose path contains it, such as
            // Name#Large, adds a style keyed Name#Large that uses the same font file.
            string startString = fullFileName.Replace(FileHandling.FileExtensionTtfFont, "#");

            LoadTextStyleAndSettings(fullFileName, configFileName, key);
           
            for (int i = 0; i < filesInFolder.Length; ++i )
            {
                if (!FileHandling.IsIncludedToFileSearch(filesInFolder[i])) continue;

                if (filesInFolder[i].Contains(startString) && filesInFolder[i].Contains(FileHandling.FileExtensionIni) && !FileHandling.IsProperties(filesInFolder[i]))
                {
                    configFileName = filesInFolder[i];
                    key = Path.GetFileNameWithoutExtension(filesInFolder[i]);
                    Log.Write("Loading TextStyle from " + configFileName, DebugLevel.Info);
                    LoadTextStyleAndSettings(fullFileName, configFileName, key);
                }
            }
        }

        private static void LoadTextStyleAndSettings(string fullFileName, string configFileName, string key)
        {
            string header = "TextStyleSettings";
            IniParser ini = new IniParser(configFileName, false);
            // Missing values default to size 20 and style Normal.
            int fontSize = ini.GetSettingInt(header, "size", 20);
            
            TextRenderingStyle style;

            string textStyleValue = ini.GetSettingString(header, "style", "Normal");
            switch (textStyleValue)
            {
                case "Normal" : { style = TextRenderingStyle.Normal; break; }
                case "Italic": { style = TextRenderingStyle.Italic; break; }
                case "Bold": { style = TextRenderingStyle.Bold; break; }
                case "BoldItalic": { style = TextRenderingStyle.BoldItalic; break; }
                case "Strikeout": { style = TextRenderingStyle.Strikeout; break; }
                case "Underline": { style = TextRenderingStyle.Underline; break; }
                // An unknown style name logs an error and throws. No method here catches it, so
                // the whole asset scan stops.
                default:
                {
                    Log.Write("Incompatible textstyle value " + textStyleValue + " defined in " + configFileName, DebugLevel.Error);
                    throw new Exception();
                }
            }

            ITextStyle toAdd = Core.Load(fullFileName, key, fontSize, style);
            if (toAdd != null)
            {
                // Unloading first disposes any style already stored under key, so a reload
                // replaces it instead of making Add throw on a duplicate key.
                Unload(key);
                fontCollection.Add(key, toAdd);
            }
            // Counts each settings pass, including passes where Core.Load returned null.
            loadedFileNum++;
        }

        private static string FindSettingFile(string fullPathAndName)
        {
            string ending = Path.ChangeExtension(Path.GetFileName(fullPathAndName), FileHandling.FileExtensionTextStyleAssetSettings);
            string currentFolder = Path.GetDirectoryName(fullPathAndName) + FileHandling.DirectorySeparator;

            // search upwards for config file in each tree node
            string fullToTry = currentFolder + ending;
            // In each folder, starting at the font's own, this tries a settings file named after
            // the font, then the folder's default settings file. It stops at the data root or the
            // filesystem root, logs an error and returns the last candidate, which does not exist.
            while (!File.Exists(fullToTry))
            {
                fullToTry = currentFolder + FileHandling.DirectorySeparator + FileHandling.DefaultSettingFileName;
                if (!File.Exists(fullToTry))
                {
                    // The first call only strips the separator appended above, so the font's own
                    // folder is tried once more before the search moves up.
                    currentFolder = Path.GetDirectoryName(currentFolder);

                    if (currentFolder == null || currentFolder + FileHandling.DirectorySeparator == FileHandling.PathData)
                    {
                        Log.Write("Could not find config file for the font texture " + fullPathAndName, DebugLevel.Error);
                        break;
                    }

                    fullToTry = currentFolder + FileHandling.DirectorySeparator + ending;
                }
            }

            return fullToTry;
        }
    }
}
