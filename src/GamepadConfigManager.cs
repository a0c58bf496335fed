/*
 * Registers SDL-style game controller mappings with the gamepad input system from text files. Init
 * first loads the mappings shipped in the data directory, then loads the user's profile copy,
 * creating it by copying the shipped file when it is missing. LoadGamepadMappings reads a file
 * line by line, tracks which operating system section each line belongs to, and passes only
 * well-formed lines for the running system to GamePad.AddGamePadMapping.
 */
using System;
using System.IO;

using Microsoft.Xna.FrameworkMono.Input;

using AdvanceMath;
using TE;

namespace TE
{
    public static class GamepadConfigManager
    {
        const string controllerMappingsFileName = "controller_mappings.txt";
        const string controllerMappingsFileNameUser = "controller_mappings_user.txt";

        public static void Init()
        {
            // Set only when a profile file exists or has just been created, so a skipped or failed
            // copy means the profile path is never read.
            bool loadFromUserFile = false;

            // Load the controller mappings
            string controllerMappingsPath = FileHandling.PathProfiles + controllerMappingsFileNameUser;
            string controllerMappingsOwnPath = FileHandling.PathData + controllerMappingsFileName;

            if (File.Exists(controllerMappingsOwnPath))
                LoadGamepadMappings(controllerMappingsOwnPath);


            // Check that the file exists
            if (File.Exists(controllerMappingsPath)) // Load user profile
            {
                Log.Write("Controller mappings found at '" + controllerMappingsPath + "'.");
                loadFromUserFile = true;
            }
            else // Copy default profile file to user profile
            {
                Log.Write("User controller mappings not found at '" + controllerMappingsPath + "'. Copying file.");

                if (!File.Exists(controllerMappingsOwnPath))
                    Log.Write("Original controller mappings not found at '" + controllerMappingsOwnPath + "'.", DebugLevel.Warning);
                else
                {
                    try
                    {
                        // Copy does not overwrite, but this branch runs only when the destination
                        // is absent; any exception, such as a missing profile directory, is logged
                        // and swallowed.
                        File.Copy(controllerMappingsOwnPath, controllerMappingsPath);

                        loadFromUserFile = true;
                    }
                    catch (Exception)
                    {
                        Log.Write("Error copying controller mappings file from '" + controllerMappingsOwnPath + "' to '" + controllerMappingsPath + "'.", DebugLevel.Warning);
                    }
                }
            }

            if (loadFromUserFile)
                LoadGamepadMappings(controllerMappingsPath);
        }

        static void LoadGamepadMappings(string path)
        {
            // Note that based on the original SDL controller mappings database,
            // the applicableOS variable is initially set to Windows.
            OperatingSystem currentOS = OperatingSystemInfo.CurrentOS;
            // Lines before the first OSX or LINUX marker count as Windows, and the section never
            // switches back. In a file ordered Windows, OSX, LINUX, a Linux machine loads only the
            // lines after LINUX. Marker lines themselves are never registered.
            OperatingSystem applicableOS = OperatingSystem.Windows;

            Log.Write("Loading controller mappings from '" + path + "'.");
            DataFileParser mappingsReader = new DataFileParser(path, false, false);

            if (mappingsReader.OpenedSuccesfully)
            {
                string mapping = mappingsReader.GetLine();

                while (mapping != null)
                {
                    if (mapping.StartsWith("OSX"))
                    {
                        applicableOS = OperatingSystem.OSX;
                    }
                    else if (mapping.StartsWith("LINUX"))
                    {
                        applicableOS = OperatingSystem.Linux;
                    }
                    else if (applicableOS == currentOS)
                    {
                        // Validate the mapping is indeed what we think it is...
                        string[] splitMapping = mapping.Split(new char[] { ',' }, 3, StringSplitOptions.RemoveEmptyEntries);
                        // The split yields at most three parts, so commas inside the last field
                        // stay intact. For example, 'id,Pad,a:b0,b:b1' gives 'id', 'Pad' and
                        // 'a:b0,b:b1', while 'id,Pad' has only two parts and is skipped. The
                        // second part is logged as the controller name.
                        if (splitMapping.Length == 3)
                        {
                            // Inform the terminal window user about which controller mapping is being loaded
                            Log.Write("Adding game controller mapping for '" + splitMapping[1] + "'.");
                            GamePad.AddGamePadMapping(mapping);
                        }
                    }

                    mapping = mappingsReader.GetLine();
                }
            }

            // Close the file.
            mappingsReader.Close();
        }
    }
}
