/*
 * Abstracts the game window for the engine: title, size and vsync, viewport and projection
 * geometry, placement on screen, focus, switches between windowed, maximized, minimized and
 * fullscreen modes, and frame statistics. Viewport values come both in screen pixels and in a
 * second unit, while the Vector2i members give window and client area positions on screen.
 */
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// The window the game is displayed in
    /// </summary>
    public interface IDisplayWindow
    {
        string TitleText { get; set; }
        int Width { get; }
        int Height { get; }
        bool VSync { get; set; }
        /// <summary>
        /// Read this after setting VSync to learn whether the change took effect.
        /// </summary>
        bool VsyncSwitchedSuccesfully { get; }

        Vector2D ViewportSizeOnScreenpixels { get; }
        Vector2D ViewportOffsetOnScreenpixels { get; }
        Vector2D ViewportSize { get; }
        Vector2D ViewportOffset { get; }
        Vector2D ViewportAspectratio { get; set; }
        Vector2D ProjectionSize { get; }
        /// <summary>
        /// Only the projection width is settable; ProjectionSize reads both axes.
        /// </summary>
        float ProjectionWidth { get; set; }

        WindowState stateCurrent { get; }

        Vector2i WindowCenterOnScreen { get; }
        Vector2i ClientCenterOnScreen { get; }
        Vector2i WindowCenterFromTopLeftWindowCorner { get; }
        Vector2i WindowTopLeft { get; }
        Vector2i ClientTopLeft { get; }

        bool IsFocused { get; }
        bool IsMouseInWindow { get; }

        void Run();
        void ResizeViewportNow();
        void Close();
        void GoWindowed(int width, int height, int xpos, int ypos);
        void Maximize();
        void Minimize();
        void GoFullscreenWithSetRes(int width, int height, int bitsperpixel, float retfreshrate);
        void GoFullscreenWithMaxRes();
        void OnStartFrame();
        void ShowMessagebox(string title, string message);

        float AverageFps { get; }
        float RenderTime { get; }
    }
}
