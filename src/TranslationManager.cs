/*
 * The game's texts by key. FindAndLoadAssets reads every translation file (key=value lines) in the
 * translations folder of the data folder. A key without a text gives the key itself.
 */
using System.Collections.Generic;
using System.IO;

namespace TE
{
    public static class TranslationManager
    {
        private static Dictionary<string, string> texts = new Dictionary<string, string>();

        public static void Init()
        {
            // Replaces the table with an empty one, dropping texts from earlier loads;
            // FindAndLoadAssets then adds to it.
            texts = new Dictionary<string, string>();
        }

        public static void FindAndLoadAssets()
        {
            if (!Directory.Exists(FileHandling.PathTranslations))
            {
                Log.Write("Translation folder '" + FileHandling.PathTranslations + "' not found.", DebugLevel.Warning);
                return;
            }

            // Files are read in the order GetFiles returns, and a key met again overwrites the
            // earlier text, so the later file or line wins.
            foreach (string file in Directory.GetFiles(FileHandling.PathTranslations, "*" + FileHandling.FileExtensionTranslation))
            {
                if (!FileHandling.IsIncludedToFileSearch(file))
                {
                    continue;
                }

                Log.Write("Loading translations from " + file);
                string[] lines = File.ReadAllLines(file);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Blank or whitespace-only lines are skipped without a warning.
                    if (lines[i].Trim().Length == 0)
                    {
                        continue;
                    }

                    // Only the first '=' splits: "menu.title = A=B" gives the key "menu.title" and
                    // the text " A=B"; the key is trimmed but the text keeps its spaces.
                    int separator = lines[i].IndexOf('=');
                    if (separator < 0)
                    {
                        Log.Write("Malformed line " + (i + 1) + " in translation file '" + file + "': " + lines[i], DebugLevel.Warning);
                        continue;
                    }
                    texts[lines[i].Substring(0, separator).Trim()] = lines[i].Substring(separator + 1);
                }
            }
        }

        public static string Get(string key)
        {
            string text;
            if (texts.TryGetValue(key, out text))
            {
                return text;
            }

            // A missing key is logged on every lookup and the key itself is returned, so
            // untranslated text stays visible.
            Log.Write("No translation for the key '" + key + "'.", DebugLevel.Warning);
            return key;
        }

        /// <summary>
        /// Looks nothing up now; a load after this call still changes the text the wrapper gives.
        /// </summary>
        public static TranslatedString GetWrapped(string key)
        {
            return new TranslatedString(key);
        }
    }
}
