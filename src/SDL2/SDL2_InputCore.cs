/*
 * Controls cursor visibility and moves the mouse pointer in one SDL2 window through direct SDL
 * calls. Each of the three warp methods sets IsWarpingMouse to true only for the length of its
 * SDL_WarpMouseInWindow call, and resets it to false afterwards.
 */
using System;
using AdvanceMath;
using System.Drawing;
using SDL2;

namespace TE.SDL2
{
    public class SDL2_InputCore : IInputCore
    {
        private bool isCursorVisible;
        private IntPtr sdlWindow;
        internal bool IsWarpingMouse = false;
#pragma warning disable 109
        public new bool IsCursorVisible
#pragma warning restore 109
        {
            get
            {
                return isCursorVisible;
            }
            set
            {
                isCursorVisible = value;
                // SDL_ShowCursor takes 1 to show and 0 to hide the cursor. The getter returns the
                // last value set here, not a value queried from SDL.
                SDL.SDL_ShowCursor(value ? 1 : 0);
            }
        }
        public SDL2_InputCore(IntPtr sdlWindow)
        {
            this.sdlWindow = sdlWindow;
        }

        public void CenterMouse()
        {
            IsWarpingMouse = true;
            // The centre uses the render window size with integer division, so a width of 801
            // gives x = 400.
            SDL.SDL_WarpMouseInWindow(sdlWindow, Globals.RenderWindow.Width/2, Globals.RenderWindow.Height/2);
            IsWarpingMouse = false;
        }

        public void SetMousePosition(Vector2i position)
        {
            IsWarpingMouse = true;
            SDL.SDL_WarpMouseInWindow(sdlWindow, position.X, position.Y);
            IsWarpingMouse = false;
        }

        public void SetMousePositionOnNormalizedViewportCoordinates(Vector2D position)
        {
            // Normalized viewport coordinates are turned into window pixel coordinates before
            // warping.
            System.Drawing.Point coords = InputHelper.RelativeWindowCoordinatesToMousePosInWindowCoordinates(position);
            IsWarpingMouse = true;
            SDL.SDL_WarpMouseInWindow(sdlWindow, coords.X, coords.Y);
            IsWarpingMouse = false;
        }
    }
}
