/*
 * Queries display information through SDL2 and, on Windows, switches desktop composition through
 * dwmapi. Most SDL queries first make sure SDL is initialized. They then use the display holding
 * the current render window, or display 0 when no window exists. The mode list is narrowed to six
 * 32-bit RGB pixel formats, de-duplicated and sorted, and is returned as DisplayConfig objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TE.SDL2;
using SDL2;

namespace TE
{
    public static class DisplayHelper
    {
        public static List<DisplayConfig> GetDisplayModes()
        {
            return SDL2_GetDisplayModes();
        }

        /// <summary>
        /// Returns every listed mode whose width and height match exactly. Several entries can come
        /// back when refresh rate or format differ, and an empty list means no match.
        /// </summary>
        public static List<DisplayConfig> GetDisplayModesAllWithSameRes(int width, int height)
        {
            GetDisplayModes();

            IEnumerable<DisplayConfig> allWithTheRes = GetDisplayModes().Where(mode => mode.Width == width && mode.Height == height);

            return allWithTheRes.ToList();
        }

        public static void DebugPrintDisplayInfo()
        {
            SDL2_DebugPrintDisplayInfo();
        }

        public static Vector2i GetDesktopResolution(bool useDisplay0 = false)
        {
            SDL2_InitHelper.SDL2_InitIfNeeded();

            int display = 0;
            // The window's display is used unless useDisplay0 is set or no window exists yet. The
            // render window must be an SDL2_OpenGL_DisplayWindow: for any other type the as-cast
            // yields null and reading its pointer throws.
            if (Globals.RenderWindow != null && !useDisplay0)
            {
                IntPtr windowPtr = (Globals.RenderWindow as SDL2_OpenGL_DisplayWindow).RawSDLWindowPointer;
                display = SDL.SDL_GetWindowDisplayIndex(windowPtr);
            }

            SDL.SDL_DisplayMode mode;
            // SDL_GetDesktopDisplayMode reports the desktop mode, which does not change when a
            // fullscreen window switches the display to another mode.
            SDL.SDL_GetDesktopDisplayMode(display, out mode);

            Log.Write("Detected desktop resolution - " + mode.w + " x " + mode.h);

            return new Vector2i(mode.w, mode.h);
        }

        public static float GetRefreshRate()
        {
            // SDL reports a refresh rate of 0 when it is unknown, so callers can receive 0.
            return SDL2_GetDisplayDevice().refresh_rate;
        }


        // http://stackoverflow.com/questions/7645190/programmatically-disable-aero-vista
        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        static extern uint DwmEnableComposition(uint compositionAction);
        const uint DWM_EC_DISABLECOMPOSITION = 0;
        const uint DWM_EC_ENABLECOMPOSITION = 1;
        /// <summary>
        /// Returns false only when the native call throws, for example when dwmapi.dll cannot be
        /// loaded outside Windows.
        /// </summary>
        public static bool EnableAeroComposition(bool enable)
        {
            try
            {
                uint eval = enable ? DWM_EC_ENABLECOMPOSITION : DWM_EC_DISABLECOMPOSITION;
                DwmEnableComposition(eval);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With more than one display, fills rect with display 1's bounds and returns true.
        /// Otherwise fills it with display 0's bounds and returns false, so rect is filled in both
        /// cases.
        /// </summary>
        public static bool SDL2_GetSecondaryDisplay(out SDL.SDL_Rect rect)
        {
            int displaysCount = SDL.SDL_GetNumVideoDisplays();

            bool foundSecondary = displaysCount > 1;
            if (foundSecondary)
            {
                SDL.SDL_GetDisplayBounds(1, out rect);
            }
            else
            {
                SDL.SDL_GetDisplayBounds(0, out rect);
            }

            return foundSecondary;
        }
        #region Get resolutions
        private static bool sdl2VideoInitialized = false;

        public static SDL.SDL_DisplayMode SDL2_GetDisplayDevice()
        {
            Log.Write("Getting display device.");

            SDL2_InitHelper.SDL2_InitIfNeeded();

            int display = 0;
            IntPtr windowPtr;
            if (Globals.RenderWindow != null)
            {
                windowPtr = (Globals.RenderWindow as SDL2_OpenGL_DisplayWindow).RawSDLWindowPointer;
                display = SDL.SDL_GetWindowDisplayIndex(windowPtr);
            }

            SDL.SDL_DisplayMode mode;
            // SDL_GetCurrentDisplayMode gives the mode in effect now, which can differ from the
            // desktop mode that GetDesktopResolution reads.
            SDL.SDL_GetCurrentDisplayMode(display, out mode);

            return mode;
        }

        private static List<DisplayConfig> SDL2_GetDisplayModes()
        {
            Log.Write("Getting display modes.");

            SDL2_InitHelper.SDL2_InitIfNeeded();

            int display = 0;
            IntPtr windowPtr;
            if (Globals.RenderWindow != null)
            {
                windowPtr  = (Globals.RenderWindow as SDL2_OpenGL_DisplayWindow).RawSDLWindowPointer;
                display = SDL.SDL_GetWindowDisplayIndex(windowPtr);
            }

            int modes = SDL.SDL_GetNumDisplayModes(display);

            List<DisplayConfig> resolutions = new List<DisplayConfig>();

            for (int i = 0; i < modes; ++i)
            {
                SDL.SDL_DisplayMode mode;
                SDL.SDL_GetDisplayMode(display, i, out mode);

                // Each mode is compared with those already kept on width, height, refresh rate and
                // format, so a repeated mode is added only once.
                bool alreadyRegistered = false;

                for (int res = 0; res < resolutions.Count; ++res)
                {
                    DisplayConfig c = resolutions[res];

                    if (c.Width == mode.w && c.Height == mode.h && c.RefreshRate == mode.refresh_rate && c.BitsPerPixel == (long)(uint)mode.format)
                    {
                        alreadyRegistered = true;
                        break;
                    }
                }

                if (!alreadyRegistered)
                {
                    // Only these six 32-bit RGB layouts are kept. Modes in any other pixel format
                    // are dropped.
                    if (mode.format == SDL.SDL_PIXELFORMAT_RGB888 ||
                    mode.format == SDL.SDL_PIXELFORMAT_BGR888 ||
                    mode.format == SDL.SDL_PIXELFORMAT_RGBA8888 ||
                    mode.format == SDL.SDL_PIXELFORMAT_ARGB8888 ||
                    mode.format == SDL.SDL_PIXELFORMAT_ABGR8888 ||
                    mode.format == SDL.SDL_PIXELFORMAT_BGRA8888)
                    {
                        resolutions.Add(new DisplayConfig(mode.w, mode.h, (int)mode.format, (float)mode.refresh_rate));
                    }
                }
            }

            // Sorts by BitsPerPixel, then Width, then Height, all ascending. Within one format,
            // 1280x720 comes before 1920x1080, and 1920x1080 before 1920x1200.
            resolutions.Sort((a, b) =>
                {
                    int compareTo = a.BitsPerPixel - b.BitsPerPixel;
                    if (compareTo != 0)
                    {
                        return compareTo;
                    }

                    int compareTo2 = a.Width - b.Width;
                    if (compareTo2 != 0)
                    {
                        return compareTo2;
                    }

                    int compareTo3 = a.Height - b.Height;
                    if (compareTo3 != 0)
                    {
                        return compareTo3;
                    }

                    return a.Height.CompareTo(b.Height);
                }
                );

            Log.Write("   Found " + resolutions.Count + " resolutions.");

            return resolutions;
        }

        private static void SDL2_DebugPrintDisplayInfo()
        {
        }

        #endregion
    }
}
