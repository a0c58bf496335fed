/*
 * Works out once, when the type is initialized, which of three systems the process runs on, and
 * exposes that value and its name.
 */
using System;
using System.IO;

namespace TE
{
    public static class OperatingSystemInfo
    {
        static readonly OperatingSystem currentOS = DetectOS();

        public static OperatingSystem CurrentOS
        {
            get { return currentOS; }
        }

        public static string CurrentOSString
        {
            get { return currentOS.ToString(); }
        }

        static OperatingSystem DetectOS()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.MacOSX:
                    return OperatingSystem.OSX;
                case PlatformID.Unix:
                    // Mono reports macOS as Unix too; only macOS has this folder.
                    return Directory.Exists("/System/Library/CoreServices") ? OperatingSystem.OSX : OperatingSystem.Linux;
                // Any platform id other than MacOSX or Unix, such as the Win32 ones, counts as
                // Windows.
                default:
                    return OperatingSystem.Windows;
            }
        }
    }
}
