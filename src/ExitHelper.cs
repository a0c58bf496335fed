using System;

using SteamManagedWrapper;
using System.Diagnostics;

namespace TE
{
    public static class ExitHelper
    {
        public static bool Exiting { get; private set; }

        public static void Exit()
        {
            Log.Write("Exit initiated.");
            Exiting = true;
            Globals.RenderWindow.Close();
        }

        internal static void ExitForReal()
        {
            Log.Write("Exit for real.");

            UpdateManager.OnExitGame();

            //Wait a while to ensure that save processes are allowed to complete.
            ThreadHelper.SleepWhile(() => ProfileManager.IsOngoingIO, 60, 100);

            //Ensure that all data sent to steamworks at this point is cleared away
            Steam.Shutdown();

            //Occasionally window doesnt close on mac.
            if (OperatingSystemInfo.CurrentOS == OperatingSystem.OSX)
            {
                Process.GetCurrentProcess().Kill();
            }

            //Finally, ensure that the application closes itself. Fixes some issues on Unix platforms.
            Environment.Exit(0);
        }
    }
}
