/*
 * Stand-in binding: the part of the SDL2 C API (SDL.h, SDL_video.h, SDL_events.h, SDL_mouse.h,
 * SDL_surface.h, SDL_pixels.h, SDL_messagebox.h, SDL_error.h) that the engine calls, declared by
 * P/Invoke against Debian's native libSDL2-2.0.so.0, plus SDL_image's IMG_Load from
 * libSDL2_image-2.0.so.0. It replaces the managed SDL2-CS wrapper (class SDL2.SDL) the engine was
 * written against. Only the functions, enums, constants and structs that src/ uses are declared;
 * values and layouts follow SDL 2's C headers (64-bit pointers where the structs hold them).
 */
using System;
using System.Runtime.InteropServices;

namespace SDL2
{
    public static class SDL
    {
        /// <summary>
        /// SDL2-CS names its library SDL2 and lets the runtime's search find the platform's file.
        /// Here the Linux file name is fixed, so this binding loads only where a file of exactly
        /// that name can be found.
        /// </summary>
        const string nativeLibName = "libSDL2-2.0.so.0";

        #region SDL.h

        public const uint SDL_INIT_VIDEO = 0x00000020;

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_Init(uint flags);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_SetMainReady();

        #endregion

        #region SDL_stdinc.h

        public enum SDL_bool
        {
            SDL_FALSE = 0,
            SDL_TRUE = 1
        }

        #endregion

        #region SDL_error.h

        [DllImport(nativeLibName, EntryPoint = "SDL_GetError", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr INTERNAL_SDL_GetError();

        /// <summary>
        /// SDL owns the returned string, so it is copied here and never freed.
        /// </summary>
        public static string SDL_GetError()
        {
            return Utf8ToString(INTERNAL_SDL_GetError());
        }

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_ClearError();

        #endregion

        #region SDL_rect.h

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_Rect
        {
            public int x;
            public int y;
            public int w;
            public int h;
        }

        #endregion

        #region SDL_pixels.h and SDL_surface.h

        public const uint SDL_PIXELFORMAT_RGB888 = 0x16161804;
        public const uint SDL_PIXELFORMAT_BGR888 = 0x16561804;
        public const uint SDL_PIXELFORMAT_ARGB8888 = 0x16362004;
        public const uint SDL_PIXELFORMAT_RGBA8888 = 0x16462004;
        public const uint SDL_PIXELFORMAT_ABGR8888 = 0x16762004;
        public const uint SDL_PIXELFORMAT_BGRA8888 = 0x16862004;

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_PixelFormat
        {
            public uint format;
            public IntPtr palette;
            public byte BitsPerPixel;
            public byte BytesPerPixel;
            public byte padding1;
            public byte padding2;
            public uint Rmask;
            public uint Gmask;
            public uint Bmask;
            public uint Amask;
            public byte Rloss;
            public byte Gloss;
            public byte Bloss;
            public byte Aloss;
            public byte Rshift;
            public byte Gshift;
            public byte Bshift;
            public byte Ashift;
            public int refcount;
            public IntPtr next;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_Surface
        {
            public uint flags;
            public IntPtr format;
            public int w;
            public int h;
            public int pitch;
            public IntPtr pixels;
            public IntPtr userdata;
            public int locked;
            public IntPtr list_blitmap;
            public SDL_Rect clip_rect;
            public IntPtr map;
            public int refcount;
        }

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SDL_CreateRGBSurfaceFrom(IntPtr pixels, int width, int height, int depth, int pitch, uint Rmask, uint Gmask, uint Bmask, uint Amask);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_FreeSurface(IntPtr surface);

        #endregion

        #region SDL_video.h

        public const int SDL_WINDOWPOS_CENTERED = 0x2FFF0000;

        /// <summary>
        /// SDL's header and SDL2-CS also define flags such as SDL_WINDOW_FOREIGN,
        /// SDL_WINDOW_ALLOW_HIGHDPI and SDL_WINDOW_MOUSE_CAPTURE, which have no names here. Such a
        /// bit still passes through the uint value unchanged.
        /// </summary>
        [Flags]
        public enum SDL_WindowFlags : uint
        {
            SDL_WINDOW_FULLSCREEN = 0x00000001,
            SDL_WINDOW_OPENGL = 0x00000002,
            SDL_WINDOW_SHOWN = 0x00000004,
            SDL_WINDOW_HIDDEN = 0x00000008,
            SDL_WINDOW_BORDERLESS = 0x00000010,
            SDL_WINDOW_RESIZABLE = 0x00000020,
            SDL_WINDOW_MINIMIZED = 0x00000040,
            SDL_WINDOW_MAXIMIZED = 0x00000080,
            SDL_WINDOW_INPUT_GRABBED = 0x00000100,
            SDL_WINDOW_INPUT_FOCUS = 0x00000200,
            SDL_WINDOW_MOUSE_FOCUS = 0x00000400,
            SDL_WINDOW_FULLSCREEN_DESKTOP = SDL_WINDOW_FULLSCREEN | 0x00001000
        }

        /// <summary>
        /// SDL 2 continues past CLOSE with take-focus, hit-test and later IDs, which SDL2-CS names.
        /// Here they have no member, so such an event shows as an unnamed byte above
        /// SDL_WINDOWEVENT_CLOSE.
        /// </summary>
        public enum SDL_WindowEventID : byte
        {
            SDL_WINDOWEVENT_NONE,
            SDL_WINDOWEVENT_SHOWN,
            SDL_WINDOWEVENT_HIDDEN,
            SDL_WINDOWEVENT_EXPOSED,
            SDL_WINDOWEVENT_MOVED,
            SDL_WINDOWEVENT_RESIZED,
            SDL_WINDOWEVENT_SIZE_CHANGED,
            SDL_WINDOWEVENT_MINIMIZED,
            SDL_WINDOWEVENT_MAXIMIZED,
            SDL_WINDOWEVENT_RESTORED,
            SDL_WINDOWEVENT_ENTER,
            SDL_WINDOWEVENT_LEAVE,
            SDL_WINDOWEVENT_FOCUS_GAINED,
            SDL_WINDOWEVENT_FOCUS_LOST,
            SDL_WINDOWEVENT_CLOSE
        }

        /// <summary>
        /// Values 8 to 12 (accumulation buffer sizes and stereo) and every attribute after 14,
        /// including the context version and profile attributes, are left out, unlike SDL's header
        /// and SDL2-CS. The members kept have SDL's numbers, so a missing attribute can still be
        /// passed by casting its number.
        /// </summary>
        public enum SDL_GLattr
        {
            SDL_GL_RED_SIZE = 0,
            SDL_GL_GREEN_SIZE = 1,
            SDL_GL_BLUE_SIZE = 2,
            SDL_GL_ALPHA_SIZE = 3,
            SDL_GL_BUFFER_SIZE = 4,
            SDL_GL_DOUBLEBUFFER = 5,
            SDL_GL_DEPTH_SIZE = 6,
            SDL_GL_STENCIL_SIZE = 7,
            SDL_GL_MULTISAMPLEBUFFERS = 13,
            SDL_GL_MULTISAMPLESAMPLES = 14
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_DisplayMode
        {
            public uint format;
            public int w;
            public int h;
            public int refresh_rate;
            public IntPtr driverdata;
        }

        [DllImport(nativeLibName, EntryPoint = "SDL_CreateWindow", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr INTERNAL_SDL_CreateWindow(byte[] title, int x, int y, int w, int h, SDL_WindowFlags flags);

        public static IntPtr SDL_CreateWindow(string title, int x, int y, int w, int h, SDL_WindowFlags flags)
        {
            return INTERNAL_SDL_CreateWindow(StringToUtf8(title), x, y, w, h, flags);
        }

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_SetWindowFullscreen(IntPtr window, uint flags);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_SetWindowSize(IntPtr window, int w, int h);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_SetWindowPosition(IntPtr window, int x, int y);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_GetWindowPosition(IntPtr window, out int x, out int y);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GetWindowDisplayIndex(IntPtr window);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GetNumVideoDisplays();

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GetDisplayBounds(int displayIndex, out SDL_Rect rect);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GetNumDisplayModes(int displayIndex);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GetDisplayMode(int displayIndex, int modeIndex, out SDL_DisplayMode mode);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GetDesktopDisplayMode(int displayIndex, out SDL_DisplayMode mode);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GetCurrentDisplayMode(int displayIndex, out SDL_DisplayMode mode);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_DisableScreenSaver();

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_EnableScreenSaver();

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GL_SetAttribute(SDL_GLattr attr, int value);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SDL_GL_CreateContext(IntPtr window);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SDL_GL_GetCurrentContext();

        [DllImport(nativeLibName, EntryPoint = "SDL_GL_GetProcAddress", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr INTERNAL_SDL_GL_GetProcAddress(byte[] proc);

        public static IntPtr SDL_GL_GetProcAddress(string proc)
        {
            return INTERNAL_SDL_GL_GetProcAddress(StringToUtf8(proc));
        }

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_GL_SetSwapInterval(int interval);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_GL_SwapWindow(IntPtr window);

        #endregion

        #region SDL_messagebox.h

        [Flags]
        public enum SDL_MessageBoxFlags : uint
        {
            SDL_MESSAGEBOX_ERROR = 0x00000010,
            SDL_MESSAGEBOX_WARNING = 0x00000020,
            SDL_MESSAGEBOX_INFORMATION = 0x00000040
        }

        [DllImport(nativeLibName, EntryPoint = "SDL_ShowSimpleMessageBox", CallingConvention = CallingConvention.Cdecl)]
        static extern int INTERNAL_SDL_ShowSimpleMessageBox(SDL_MessageBoxFlags flags, byte[] title, byte[] message, IntPtr window);

        public static int SDL_ShowSimpleMessageBox(SDL_MessageBoxFlags flags, string title, string message, IntPtr window)
        {
            return INTERNAL_SDL_ShowSimpleMessageBox(flags, StringToUtf8(title), StringToUtf8(message), window);
        }

        #endregion

        #region SDL_mouse.h

        /// <summary>
        /// Only the left, middle and right masks exist here. SDL's SDL_BUTTON_X1MASK and
        /// SDL_BUTTON_X2MASK, which are bits 3 and 4 of the state that SDL_GetMouseState returns,
        /// have no constant.
        /// </summary>
        public const uint SDL_BUTTON_LMASK = 1u << 0;
        public const uint SDL_BUTTON_MMASK = 1u << 1;
        public const uint SDL_BUTTON_RMASK = 1u << 2;

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SDL_GetMouseState(out int x, out int y);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_WarpMouseInWindow(IntPtr window, int x, int y);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_ShowCursor(int toggle);

        #endregion

        #region SDL_scancode.h and SDL_keyboard.h

        /// <summary>
        /// Only these scancodes have names, while SDL's header and SDL2-CS define the rest of the
        /// range below 512, such as the non-US keys and media keys. An event with one of those
        /// still carries its number in this enum, just without a name.
        /// </summary>
        public enum SDL_Scancode
        {
            SDL_SCANCODE_UNKNOWN = 0,

            SDL_SCANCODE_A = 4,
            SDL_SCANCODE_B = 5,
            SDL_SCANCODE_C = 6,
            SDL_SCANCODE_D = 7,
            SDL_SCANCODE_E = 8,
            SDL_SCANCODE_F = 9,
            SDL_SCANCODE_G = 10,
            SDL_SCANCODE_H = 11,
            SDL_SCANCODE_I = 12,
            SDL_SCANCODE_J = 13,
            SDL_SCANCODE_K = 14,
            SDL_SCANCODE_L = 15,
            SDL_SCANCODE_M = 16,
            SDL_SCANCODE_N = 17,
            SDL_SCANCODE_O = 18,
            SDL_SCANCODE_P = 19,
            SDL_SCANCODE_Q = 20,
            SDL_SCANCODE_R = 21,
            SDL_SCANCODE_S = 22,
            SDL_SCANCODE_T = 23,
            SDL_SCANCODE_U = 24,
            SDL_SCANCODE_V = 25,
            SDL_SCANCODE_W = 26,
            SDL_SCANCODE_X = 27,
            SDL_SCANCODE_Y = 28,
            SDL_SCANCODE_Z = 29,

            SDL_SCANCODE_1 = 30,
            SDL_SCANCODE_2 = 31,
            SDL_SCANCODE_3 = 32,
            SDL_SCANCODE_4 = 33,
            SDL_SCANCODE_5 = 34,
            SDL_SCANCODE_6 = 35,
            SDL_SCANCODE_7 = 36,
            SDL_SCANCODE_8 = 37,
            SDL_SCANCODE_9 = 38,
            SDL_SCANCODE_0 = 39,

            SDL_SCANCODE_RETURN = 40,
            SDL_SCANCODE_ESCAPE = 41,
            SDL_SCANCODE_BACKSPACE = 42,
            SDL_SCANCODE_TAB = 43,
            SDL_SCANCODE_SPACE = 44,
            SDL_SCANCODE_MINUS = 45,
            SDL_SCANCODE_EQUALS = 46,
            SDL_SCANCODE_LEFTBRACKET = 47,
            SDL_SCANCODE_RIGHTBRACKET = 48,
            SDL_SCANCODE_BACKSLASH = 49,
            SDL_SCANCODE_SEMICOLON = 51,
            SDL_SCANCODE_APOSTROPHE = 52,
            SDL_SCANCODE_GRAVE = 53,
            SDL_SCANCODE_COMMA = 54,
            SDL_SCANCODE_PERIOD = 55,
            SDL_SCANCODE_SLASH = 56,
            SDL_SCANCODE_CAPSLOCK = 57,

            SDL_SCANCODE_F1 = 58,
            SDL_SCANCODE_F2 = 59,
            SDL_SCANCODE_F3 = 60,
            SDL_SCANCODE_F4 = 61,
            SDL_SCANCODE_F5 = 62,
            SDL_SCANCODE_F6 = 63,
            SDL_SCANCODE_F7 = 64,
            SDL_SCANCODE_F8 = 65,
            SDL_SCANCODE_F9 = 66,
            SDL_SCANCODE_F10 = 67,
            SDL_SCANCODE_F11 = 68,
            SDL_SCANCODE_F12 = 69,

            SDL_SCANCODE_PRINTSCREEN = 70,
            SDL_SCANCODE_SCROLLLOCK = 71,
            SDL_SCANCODE_PAUSE = 72,
            SDL_SCANCODE_INSERT = 73,
            SDL_SCANCODE_HOME = 74,
            SDL_SCANCODE_PAGEUP = 75,
            SDL_SCANCODE_DELETE = 76,
            SDL_SCANCODE_END = 77,
            SDL_SCANCODE_PAGEDOWN = 78,
            SDL_SCANCODE_RIGHT = 79,
            SDL_SCANCODE_LEFT = 80,
            SDL_SCANCODE_DOWN = 81,
            SDL_SCANCODE_UP = 82,

            SDL_SCANCODE_NUMLOCKCLEAR = 83,
            SDL_SCANCODE_KP_DIVIDE = 84,
            SDL_SCANCODE_KP_MULTIPLY = 85,
            SDL_SCANCODE_KP_MINUS = 86,
            SDL_SCANCODE_KP_PLUS = 87,
            SDL_SCANCODE_KP_ENTER = 88,
            SDL_SCANCODE_KP_1 = 89,
            SDL_SCANCODE_KP_2 = 90,
            SDL_SCANCODE_KP_3 = 91,
            SDL_SCANCODE_KP_4 = 92,
            SDL_SCANCODE_KP_5 = 93,
            SDL_SCANCODE_KP_6 = 94,
            SDL_SCANCODE_KP_7 = 95,
            SDL_SCANCODE_KP_8 = 96,
            SDL_SCANCODE_KP_9 = 97,
            SDL_SCANCODE_KP_0 = 98,
            SDL_SCANCODE_KP_PERIOD = 99,

            SDL_SCANCODE_APPLICATION = 101,

            SDL_SCANCODE_F13 = 104,
            SDL_SCANCODE_F14 = 105,
            SDL_SCANCODE_F15 = 106,
            SDL_SCANCODE_F16 = 107,
            SDL_SCANCODE_F17 = 108,
            SDL_SCANCODE_F18 = 109,
            SDL_SCANCODE_F19 = 110,
            SDL_SCANCODE_F20 = 111,
            SDL_SCANCODE_F21 = 112,
            SDL_SCANCODE_F22 = 113,
            SDL_SCANCODE_F23 = 114,
            SDL_SCANCODE_F24 = 115,

            SDL_SCANCODE_KP_CLEAR = 216,
            SDL_SCANCODE_KP_DECIMAL = 220,

            SDL_SCANCODE_LCTRL = 224,
            SDL_SCANCODE_LSHIFT = 225,
            SDL_SCANCODE_LALT = 226,
            SDL_SCANCODE_LGUI = 227,
            SDL_SCANCODE_RCTRL = 228,
            SDL_SCANCODE_RSHIFT = 229,
            SDL_SCANCODE_RALT = 230,
            SDL_SCANCODE_RGUI = 231,

            SDL_SCANCODE_SLEEP = 282
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_Keysym
        {
            public SDL_Scancode scancode;
            /// <summary>
            /// The key symbol is a plain int and the modifiers a plain ushort, whereas SDL2-CS
            /// types them as its SDL_Keycode and SDL_Keymod enums. The widths match SDL's Sint32
            /// and Uint16, so the layout is the same.
            /// </summary>
            public int sym;
            public ushort mod;
            public uint unused;
        }

        #endregion

        #region SDL_events.h

        /// <summary>
        /// SDL's application, display, keymap-change, game controller, touch, clipboard, drop,
        /// audio device, render and user (0x8000 and up) event types are not named here.
        /// SDL_PollEvent still returns them, with a type that matches no member.
        /// </summary>
        public enum SDL_EventType : uint
        {
            SDL_FIRSTEVENT = 0,
            SDL_QUIT = 0x100,
            SDL_WINDOWEVENT = 0x200,
            SDL_SYSWMEVENT,
            SDL_KEYDOWN = 0x300,
            SDL_KEYUP,
            SDL_TEXTEDITING,
            SDL_TEXTINPUT,
            SDL_MOUSEMOTION = 0x400,
            SDL_MOUSEBUTTONDOWN,
            SDL_MOUSEBUTTONUP,
            SDL_MOUSEWHEEL,
            SDL_JOYAXISMOTION = 0x600,
            SDL_JOYBALLMOTION,
            SDL_JOYHATMOTION,
            SDL_JOYBUTTONDOWN,
            SDL_JOYBUTTONUP,
            SDL_JOYDEVICEADDED,
            SDL_JOYDEVICEREMOVED
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_WindowEvent
        {
            public SDL_EventType type;
            public uint timestamp;
            public uint windowID;
            public SDL_WindowEventID windowEvent;
            public byte padding1;
            public byte padding2;
            public byte padding3;
            public int data1;
            public int data2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_KeyboardEvent
        {
            public SDL_EventType type;
            public uint timestamp;
            public uint windowID;
            public byte state;
            public byte repeat;
            public byte padding2;
            public byte padding3;
            public SDL_Keysym keysym;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_MouseWheelEvent
        {
            public SDL_EventType type;
            public uint timestamp;
            public uint windowID;
            public uint which;
            public int x;
            public int y;
            public uint direction;
            public float preciseX;
            public float preciseY;
            public int mouseX;
            public int mouseY;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_JoyDeviceEvent
        {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
        }

        /// <summary>
        /// The C union: every member starts at offset 0, and the union is padded to 56 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        public struct SDL_Event
        {
            /// <summary>
            /// Mouse motion, mouse button, text input, joystick axis and button, and the other
            /// event structs have no view here, unlike SDL2-CS's SDL_Event. For those kinds only
            /// type can be read, even though SDL fills all 56 bytes.
            /// </summary>
            [FieldOffset(0)]
            public SDL_EventType type;
            [FieldOffset(0)]
            public SDL_WindowEvent window;
            [FieldOffset(0)]
            public SDL_KeyboardEvent key;
            [FieldOffset(0)]
            public SDL_MouseWheelEvent wheel;
            [FieldOffset(0)]
            public SDL_JoyDeviceEvent jdevice;
        }

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SDL_PumpEvents();

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_PollEvent(out SDL_Event e);

        [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SDL_PushEvent(ref SDL_Event e);

        #endregion

        #region UTF-8 strings

        internal static byte[] StringToUtf8(string s)
        {
            if (s == null)
            {
                return null;
            }

            byte[] utf8 = System.Text.Encoding.UTF8.GetBytes(s);
            Array.Resize(ref utf8, utf8.Length + 1);
            return utf8;
        }

        internal static string Utf8ToString(IntPtr s)
        {
            if (s == IntPtr.Zero)
            {
                return null;
            }

            int length = 0;
            while (Marshal.ReadByte(s, length) != 0)
            {
                length++;
            }

            byte[] bytes = new byte[length];
            Marshal.Copy(s, bytes, 0, length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        #endregion
    }

    public static class SDL_image
    {
        const string nativeLibName = "libSDL2_image-2.0.so.0";

        [DllImport(nativeLibName, EntryPoint = "IMG_Load", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr INTERNAL_IMG_Load(byte[] file);

        /// <summary>
        /// Returns an SDL_Surface pointer (free it with SDL.SDL_FreeSurface), or IntPtr.Zero.
        /// </summary>
        public static IntPtr IMG_Load(string file)
        {
            return INTERNAL_IMG_Load(SDL.StringToUtf8(file));
        }
    }
}
