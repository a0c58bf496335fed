using System.Drawing;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Conversions between mouse positions in window pixels, the viewport and normalized window coordinates,
    /// and the merging of two states of one key or button.
    /// </summary>
    public static class InputHelper
    {
        /// <summary>
        /// Clamps a position in window pixels to the viewport's area in the window.
        /// </summary>
        public static Vector2D ClampToViewport(Vector2D position)
        {
            Vector2D offset = Globals.RenderWindow.ViewportOffsetOnScreenpixels;
            Vector2D size = Globals.RenderWindow.ViewportSizeOnScreenpixels;
            return new Vector2D(Matf.ClampToRange(position.X, offset.X, offset.X + size.X), Matf.ClampToRange(position.Y, offset.Y, offset.Y + size.Y));
        }

        public static Vector2D ClampToViewportF(Vector2i position)
        {
            return ClampToViewport(new Vector2D(position.X, position.Y));
        }

        /// <summary>
        /// A position given from 0 to 1 across the window as a mouse position in window pixels.
        /// </summary>
        public static Point RelativeWindowCoordinatesToMousePosInWindowCoordinates(Vector2D position)
        {
            return new Point((int)(position.X * Globals.RenderWindow.Width), (int)(position.Y * Globals.RenderWindow.Height));
        }

        /// <summary>
        /// The state of one key or button fed by two sources: down while either is down, and just pressed
        /// or just up only when the pair as a whole changed.
        /// </summary>
        public static KeyOrButtonState CombineKeyOrButtonStates(KeyOrButtonState a, KeyOrButtonState b)
        {
            bool isDown = IsDown(a) || IsDown(b);
            bool wasDown = WasDown(a) || WasDown(b);
            if (isDown)
                return wasDown ? KeyOrButtonState.Pressed : KeyOrButtonState.JustPressed;
            return wasDown ? KeyOrButtonState.JustUp : KeyOrButtonState.Up;
        }

        static bool IsDown(KeyOrButtonState state)
        {
            return state == KeyOrButtonState.Pressed || state == KeyOrButtonState.JustPressed;
        }

        static bool WasDown(KeyOrButtonState state)
        {
            return state == KeyOrButtonState.Pressed || state == KeyOrButtonState.JustUp;
        }
    }
}
