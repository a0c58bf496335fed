/*
 * Reads and writes INI files: [Section] lines followed by key=value lines. Values are written with
 * the invariant culture, booleans as 1 and 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TE
{
    /// <summary>
    /// Reads an INI file once, in the constructor, into a dictionary of sections, each a dictionary
    /// of trimmed keys to trimmed values. Every getter goes through GetSetting, which returns null
    /// on a miss and logs it while ReportUnfoundSettings is set. The typed getters turn a miss or a
    /// failed parse into the caller's default. AddSetting changes only the in-memory copy, and
    /// SaveSettings rewrites the whole file from it.
    /// </summary>
    public class IniParser
    {
        private readonly string fullFilename;
        /// <summary>
        /// Uses the default string comparer, so names are case-sensitive: [Video] and [video] are
        /// two different sections.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Dictionary keeps no order, so GetSection appends each new section here once, and
        /// SaveSettings writes sections in the order they were first read or added.
        /// </summary>
        private readonly List<string> sectionOrder = new List<string>();

        /// <summary>
        /// When set, every setting asked for but not found in the file is logged.
        /// </summary>
        public bool ReportUnfoundSettings = true;

        public IniParser(string fullFilename) : this(fullFilename, false)
        {
        }

        /// <summary>
        /// Opens the file, or with createNew starts an empty one that SaveSettings writes.
        /// </summary>
        public IniParser(string fullFilename, bool createNew)
        {
            this.fullFilename = fullFilename;

            if (createNew)
            {
                // With createNew the file is not read even if it exists, so the next SaveSettings
                // replaces it with only the settings added since.
                return;
            }

            if (!File.Exists(fullFilename))
            {
                Log.Write("Ini file '" + fullFilename + "' not found.", DebugLevel.Warning);
                // A missing file leaves the parser empty, so every lookup misses and the typed
                // getters return their defaults.
                return;
            }

            // Key lines that come before the first section header are stored under this initial
            // unnamed section.
            string section = "";
            int lineNumber = 0;
            foreach (string rawLine in File.ReadAllLines(fullFilename))
            {
                lineNumber++;
                string line = rawLine.Trim();
                // A line is a comment only if it starts with ';' or '#' after trimming; a ';'
                // after a value stays part of the value.
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                {
                    continue;
                }

                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    // Registers the section even if it has no keys, so SaveSettings still writes
                    // it; "[ Audio ]" becomes "Audio".
                    section = line.Substring(1, line.Length - 2).Trim();
                    GetSection(section);
                    continue;
                }

                // Only the first '=' splits the line, so "path=a=b" gives key "path" and value
                // "a=b"; a repeated key overwrites the earlier value.
                int separator = line.IndexOf('=');
                if (separator < 0)
                {
                    Log.Write("Malformed line " + lineNumber + " in ini file '" + fullFilename + "': " + line, DebugLevel.Warning);
                    continue;
                }

                GetSection(section)[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
        }

        public bool SectionExists(string section)
        {
            return sections.ContainsKey(section);
        }

        /// <summary>
        /// Returns the value, or null if the setting is not found.
        /// </summary>
        public string GetSetting(string section, string key)
        {
            Dictionary<string, string> keys;
            string value;
            if (sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
            {
                return value;
            }

            if (ReportUnfoundSettings)
            {
                Log.Write("Setting [" + section + "] " + key + " not found in '" + fullFilename + "'.", DebugLevel.Warning);
            }
            return null;
        }

        public string GetSettingString(string section, string key, string defaultValue)
        {
            return GetSetting(section, key) ?? defaultValue;
        }

        public bool GetSettingBool(string section, string key, bool defaultValue)
        {
            string value = GetSetting(section, key);
            if (value == null)
            {
                return defaultValue;
            }
            // Any other value, such as "0", "yes" or "false", reads as false.
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public int GetSettingInt(string section, string key, int defaultValue)
        {
            int result;
            // TryParse fails on a null value, so a missing setting falls back to the default, as
            // do "12.5" and values out of int range.
            return int.TryParse(GetSetting(section, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public byte GetSettingByte(string section, string key, byte defaultValue)
        {
            byte result;
            // Values outside 0 to 255, such as "256", fail to parse and give the default.
            return byte.TryParse(GetSetting(section, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public float GetSettingFloat(string section, string key, float defaultValue)
        {
            float result;
            // The invariant culture reads "0.5"; "0,5" does not parse and gives the default.
            return float.TryParse(GetSetting(section, key), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Adds the setting, or replaces its value.
        /// </summary>
        public void AddSetting(string section, string key, object value)
        {
            GetSection(section)[key] = ToInvariantString(value);
        }

        public void SaveSettings()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string section in sectionOrder)
            {
                sb.AppendLine("[" + section + "]");
                foreach (KeyValuePair<string, string> pair in sections[section])
                {
                    sb.AppendLine(pair.Key + "=" + pair.Value);
                }
                sb.AppendLine();
            }
            // The file is rebuilt from memory, so comments, blank lines and malformed lines from
            // the original are not kept.
            FileHandling.SaveTextFileContent(fullFilename, sb.ToString());
        }

        internal static string ToInvariantString(object value)
        {
            if (value is bool)
            {
                return ((bool)value).ToStringInvariant();
            }
            if (value is IFormattable)
            {
                // Numbers are written with the invariant culture, so 1.5f becomes "1.5" on any
                // machine and GetSettingFloat can read it back.
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        private Dictionary<string, string> GetSection(string section)
        {
            Dictionary<string, string> keys;
            if (!sections.TryGetValue(section, out keys))
            {
                keys = new Dictionary<string, string>();
                sections.Add(section, keys);
                sectionOrder.Add(section);
            }
            return keys;
        }
    }
}
