#if OPENTK
using OpenTK;
#endif

namespace TE
{
    public enum WindowState
    {
        Windowed,
        Minimized,
        Maximized,
        Fullscreen
    }

    /// <summary>Implementation of the openGL context creation</summary>
    public enum WindowImplementation
    {
        SDL2,
        Winforms,
        OpenTK_GameWindow
    }
}
