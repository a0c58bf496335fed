/*
 * Provides a static log that code writes to through Write overloads, which funnel into
 * Write(message, level). That method filters by level and passes lines on to WriteLowlevel, which
 * notifies registered listeners and appends timestamped lines to a file under a lock. Init must
 * run first for lines to reach the file; until it opens the stream, messages go only to listeners.
 * Init also reads the game name from the data folder's ModInfo.ini. Outside a debugger, it arms
 * errors to end the process through ExitOnError, which may launch a bug reporter and then shuts
 * down Steam and exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;


namespace TE
{
    /// <summary>
    /// TrueEngine's log has facade-style API so you don't need to work with instances of class 
    /// but interact with the static class Log. There is also some logic in initialization and shutdown.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// This starts as a bare file name. Init replaces it with the full path returned for the
        /// profile folder, or null when no accessible file is found, and ExitOnError passes it to
        /// the bug reporter.
        /// </summary>
        public static string logFileName = PrivateConfig.EngineName + "Log.txt";

        /// <summary>
        /// LogInfos gates Info, Audio and AudioMood lines. The two exit flags decide whether a
        /// Warning or an Error ends the process, and Init switches ExitOnErrors on when no debugger
        /// is attached.
        /// </summary>
        private static bool LogInfos = true;
        private static bool ExitOnWarnings = false;
        private static bool ExitOnErrors = false;
        private static bool dontOutputToFile = false;
        private static FileStream file = null;
        private static StreamWriter sw = null;
        /// <summary>
        /// This serializes listener notification and file writes, so lines from different threads
        /// do not interleave inside the writer.
        /// </summary>
        private static object writeLock = new object();
        private static List<ILogMessageListener> logMessageListeners = new List<ILogMessageListener>();
        /// <summary>
        /// This accumulates the text of the current exception chain. The public exception Write
        /// clears it and the nested calls append to it. ExitOnError shows it when the crash
        /// reporter is off.
        /// </summary>
        private static string latestExceptionMessage = "";


        public static string LogFileName
        {
            get { return logFileName; }
        }


        public static void Init()
        {
            Init(false);
        }


        /// <summary>
        /// With dontOutputToFile true, Init returns at once: no config is read, no file is opened
        /// and ExitOnErrors stays false. Later lines then reach only listeners, and errors never
        /// exit.
        /// </summary>
        public static void Init(bool dontOutputToFile)
        {
            Log.dontOutputToFile = dontOutputToFile;
            if (dontOutputToFile == true) return;

            string initOut = "";

            string enginePath;
            // Problems are collected in initOut rather than written, because the log file does not
            // exist yet. If the domain is null, the path starts empty and the data folder becomes
            // a relative path.
            if (AppDomain.CurrentDomain != null)
            {
                enginePath = AppDomain.CurrentDomain.BaseDirectory;
                if (string.IsNullOrEmpty(enginePath))
                {
                    initOut += "  ERROR: AppDomain.CurrentDomain.BaseDirectory is null or empty.";
                }
            }
            else
            {
                initOut += "  ERROR: AppDomain.CurrentDomain is null.";
                enginePath = "";
            }
            enginePath += FileHandling.FolderNameData + FileHandling.DirectorySeparator;

            // Any exception from reading the config is swallowed, which leaves
            // PrivateConfig.GameName unchanged. A missing file is only noted in initOut, and the
            // parser is still constructed.
            try
            {
                string configFilepath = enginePath + "ModInfo.ini";
                initOut += "  Reading mod config from '" + configFilepath + "'.\n";

                if (File.Exists(configFilepath) == false)
                {
                    initOut += "  ERROR: File not found at '" + configFilepath + "'.\n";
                }

                IniParser ini = new IniParser(configFilepath, false);

                PrivateConfig.GameName = ini.GetSettingString(
                    "ModInfo", 
                    "Name", 
                    "TrueEngineGame"
                );
            }
            catch (Exception) { }


            // Both branches write initOut here, before the file is opened, so this copy reaches
            // only listeners. The same text is repeated in the file's first entry below.
            bool foundOrCreatedProfileFolder = ProfileManager.CreateProfileFolderIfNeeded();
            if (foundOrCreatedProfileFolder == true)
            {
                initOut += "  Profile folder '" + FileHandling.PathProfiles + "' found.";
                Write(initOut, DebugLevel.Info);
            }
            else
            {
                initOut += "  Profile folder was not found and was created to  '" + FileHandling.PathProfiles + "'.";
                Write(initOut, DebugLevel.Info);
            }


            // If no accessible file is returned, logFileName becomes null, no stream is opened and
            // every later line goes only to listeners. FileMode.Create truncates an existing log
            // of the same name.
            logFileName = FileHandling.GetAccessibleFile(FileHandling.PathProfiles + logFileName, 100);

            if (logFileName != null)
            {
                file = new FileStream(logFileName, FileMode.Create, FileAccess.ReadWrite);
                sw = new StreamWriter(file);
                
                Write("Initializing log file.\n  Game data path: '" + enginePath + "'.\n"
                    + initOut 
                    + "\n  Log file path: '" + logFileName + "'.",
                DebugLevel.Info
                );       
            }

            //Only if the game is not run by Visual Studio (i.e. run by the user) -> quit on errors and exceptions.
            if (Debugger.IsAttached == false)
                ExitOnErrors = true;
        }


        public static void EmptyLine()
        {
            Write("");
        }


        /// <summary>
        /// This calls ToString on the argument, so passing null throws NullReferenceException.
        /// </summary>
        public static void Write(object toString)
        {
            Write(toString.ToString(), DebugLevel.Info);
        }


        /// <summary>
        /// Writes an informational line to the debug log.
        /// </summary>
        /// <param name="message">The message to print.</param>
        public static void Write(string message)
        {
            Write(message, DebugLevel.Info);
        }


        /// <summary>
        /// Placeholders are filled by plain string replacement rather than string.Format. For
        /// "Loaded {0} of {1}" with 3 and 5, the result is "Loaded 3 of 5". A null argument becomes
        /// "null", and placeholders with format specifiers such as {0:F2}, or with no matching
        /// argument, stay as written.
        /// </summary>
        public static void Write(string message, DebugLevel level, params object[] arg)
        {
            int i = 0;
            foreach (object t in arg)
            {
                message = message.Replace("{" + i + "}", t != null ? t.ToString() : "null");
                i++;
            }
            Write(message, level);
        }


        /// <summary>
        /// Info-type levels are written only while LogInfos holds. Warnings and errors are always
        /// written with a prefix and may exit according to their flags. ErrorNonCrashing never
        /// exits, and any level not listed here is dropped.
        /// </summary>
        public static void Write(string message, DebugLevel level)
        {
            switch (level)
            {
                case DebugLevel.Info:
                case DebugLevel.Audio:
                case DebugLevel.AudioMood:
                    if (LogInfos == true)
                    {
                        WriteLowlevel(message, level);
                    }
                break;

                case DebugLevel.Warning:
                    WriteLowlevel("    WARNING: " + message, level);
                    if (ExitOnWarnings == true)
                        ExitHelper.Exit();
                break;

                case DebugLevel.ErrorNonCrashing:
                    WriteLowlevel("    ERROR (NON-CRASHING): " + message, level);
                break;

                case DebugLevel.Error:
                    WriteLowlevel("    ERROR: " + message, level);
                    if (ExitOnErrors == true)
                        ExitOnError(level);
                break;
            }
        }


        /// <summary>
        /// Clearing latestExceptionMessage here makes it describe only this exception and its
        /// nested ones, which the private overload appends as it recurses.
        /// </summary>
        public static void Write(string message, Exception ex, DebugLevel level)
        {
            latestExceptionMessage = "";
            Write(message, ex, level, true);
        }


        /// <summary>
        /// close is true only for the outermost call. Recursive calls for loader and inner
        /// exceptions pass false, so they neither use the caller's level for their stack trace nor
        /// create a bug report.
        /// </summary>
        static void Write(string message, Exception ex, DebugLevel level, bool close)
        {
            Write(message, DebugLevel.Info);

            latestExceptionMessage += "\n" + message;

            if (ex != null)
            {
                string str;

                if (ex.Source != null)
                {
                    str = "  An exception occured in " + ex.Source;
                    latestExceptionMessage += "\n" + str;
                    Write(str, DebugLevel.Info);
                }


                // The trace is built with file information so that line and column can be read.
                // They come out as 0 when no symbol information is available.
                StackTrace trace = new StackTrace(ex, true);

                str = "  Exception type: " + ex.GetType().Name;
                latestExceptionMessage += "\n" + str;
                Write(str);

                StackFrame frame = trace.GetFrame(0);
                if (frame != null)
                {
                    MethodBase method = frame.GetMethod();
                    if (method != null)
                    {
                        str = "  On method: " + method.Name;
                        latestExceptionMessage += "\n" + str;
                        Write(str);
                    }

                    str = "  On line: " + ValueTypeStringConverter.ToStringInvariant(trace.GetFrame(0).GetFileLineNumber());
                    latestExceptionMessage += "\n" + str;
                    Write(str);

                    str = "  On column: " + ValueTypeStringConverter.ToStringInvariant(trace.GetFrame(0).GetFileColumnNumber());
                    latestExceptionMessage += "\n" + str;
                    Write(str);
                }

                str = "  Exception message: " + ex.Message;
                latestExceptionMessage += "\n" + str;
                Write(str);

                // Each loader exception is logged recursively. A null entry takes the else branch
                // and logs "Exception = null".
                if (ex is ReflectionTypeLoadException)
                {
                    var typeLoadException = ex as ReflectionTypeLoadException;
                    var loaderExceptions = typeLoadException.LoaderExceptions;
                    foreach (Exception exSub in loaderExceptions)
                    {
                        Write("LoaderException: ", exSub, level, false);
                    }
                }

                Exception inner = ex.InnerException;
                if (inner != null)
                {
                    Write("Inner Exception: ", inner, level, false);
                }

                // The outermost call writes its stack trace last, after every nested exception,
                // and only this call uses the caller's level. Any exit it triggers therefore
                // happens after the whole chain is logged. Nested calls pass the enum's zero value
                // instead.
                Write("  StackTrace: " + ex.StackTrace, close ? level : 0);

                //Make a bug report and screenshot initially of an unknown error.
                if (level == DebugLevel.ErrorNonCrashing)
                {
                    // Only the outermost ErrorNonCrashing call creates the bug report, so a chain
                    // of nested exceptions yields a single report.
                    if (close == true)
                    {
                        DebugUtilities.CreateBugReportWithScreenshot(true);
                    }
                }
            }
            else
            {
                Write("  Exception = null", close ? level : 0);
            }            
        }


        public static void Write(bool condition, string message, DebugLevel level)
        {
            if (condition == true)
                Write(message, level);
        }


        /// <summary>
        /// Listeners are called in registration order for each written line. Adding the same
        /// listener twice makes it receive each line twice, and Remove drops only the first
        /// occurrence.
        /// </summary>
        public static void AddLogMessageListener(ILogMessageListener listener)
        {
            logMessageListeners.Add(listener);
        }


        public static void RemoveLogMessageListener(ILogMessageListener listener)
        {
            logMessageListeners.Remove(listener);
        }
        

        /// <summary>
        /// Writes a line to the debug log and notifies the log message listeners.
        /// </summary>
        /// <param name="message">The message to print.</param>
        /// <param name="level">Priority of the message.</param>
        static void WriteLowlevel(string message, DebugLevel level)
        {
            // Listeners get the message before the timestamp is added. An exception thrown by a
            // listener propagates and skips the file write. Each file line is flushed at once, so
            // it is written out before Environment.Exit in ExitOnError.
            lock (writeLock)
            {
                //Send message to listeners that want to output to some widget or something
                foreach (ILogMessageListener listener in logMessageListeners)
                {
                    listener.OnMessageAdded(message, level);
                }

                message = StringHelper.ToFinnishFormat(DateTime.Now) + ":  " + message;

                if (sw != null && dontOutputToFile == false)
                {
                    sw.WriteLine(message);
                    sw.Flush();
                }
            }
        }


        /// <summary>
        /// Launches the bug reporter and exits the application.
        /// </summary>
        /// <param name="level"></param>
        static void ExitOnError(DebugLevel level)
        {
            // Both paths launch the reporter only if this file exists. Both then shut down Steam
            // and exit with code 0, whether or not the reporter started.
            string bugReporterPath = FileHandling.PathGame + "BugReporter.exe";
            
            if (ProfileManager.CommonSettingsProfile != null && ProfileManager.CommonSettingsProfile.CrashReporterEnabled == true)
            {
                WriteLowlevel("Closing the program and launching crash reporter.", level);

                #region Crash report related information
                // With no current profile, the name is empty, and that empty name is what
                // GetProfileFullFilename receives.
                string currentProfileName = ProfileManager.CurrentProfile != null ? ProfileManager.CurrentProfile.Name : "";


                //Current log file name
                string arg1 = "\"" + logFileName + "\"";

                //Current profile filename
                string arg2 = ProfileManager.GetProfileFullFilename(currentProfileName);

                //Current settings filename
                string arg3 = Path.ChangeExtension(arg2, FileHandling.FileExtensionIni);

                WriteLowlevel("  Bug reporter path: " + bugReporterPath, level);
                #endregion

                //Game name.
                string gameNameArg = "\"" + PrivateConfig.GameName + "\"";

                //Error title.
                string arg0 = "\"" + "Crash" + "\"";

                // Paths are quoted only now, after arg3 was derived from the unquoted arg2 by
                // Path.ChangeExtension. The command line passes, in order: game name, title, log
                // file, settings file, profile file, an empty string and 0.
                arg3 = "\"" + arg3 + "\"";
                arg2 = "\"" + arg2 + "\"";
                string arg4 = "\"\"";

                if (File.Exists(bugReporterPath))
                    new Process() { StartInfo = new ProcessStartInfo(bugReporterPath, 
                        gameNameArg + " " 
                        + arg0 + " " 
                        + arg1 + " " 
                        + arg3 + " "
                        + arg2 + " "
                        + arg4 + " 0"
                        )
                    }.Start();           
            }
            else
            {
                // Without the crash reporter, the accumulated exception text is passed as a single
                // argument. Its double quotes are backslash-escaped so that it stays one quoted
                // argument.
                string message = latestExceptionMessage;
                message += "\n\n\n" + "Please see '" + logFileName + "' for more information.";

                WriteLowlevel("Closing the program.", level);

                if (File.Exists(bugReporterPath))
                    new Process() { StartInfo = new ProcessStartInfo(bugReporterPath, "\"" + message.Replace("\"", "\\\"") + "\"") }.Start();
            }

            SteamManagedWrapper.Steam.Shutdown();
            Environment.Exit(0);
        }
    }
}
