/*
 * Implements IInputCore with the WinForms Cursor. Window-relative positions are shifted by the
 * render window's client top-left into screen coordinates. Visibility is tracked in two flags so
 * that Show or Hide is called only on a real change.
 */
using AdvanceMath;

namespace TE.OTK
{
    public class OpenTK_InputCore : IInputCore
    {
        public void CenterMouse()
        {
            System.Windows.Forms.Cursor.Position = Globals.RenderWindow.ClientCenterOnScreen.ToPoint();
        }

        public void SetMousePosition(Vector2i position)
        {
            // Client coordinates become screen coordinates: a client top-left of (100, 50) and a
            // position of (10, 20) place the cursor at (110, 70).
            System.Windows.Forms.Cursor.Position = (Globals.RenderWindow.ClientTopLeft + position).ToPoint();
        }

        public void SetMousePositionOnNormalizedViewportCoordinates(Vector2D position)
        {
            System.Windows.Forms.Cursor.Position = InputHelper.RelativeWindowCoordinatesToMousePosInWindowCoordinates(position);
        }

        bool isCursorVisible;
        bool isCursorHidden;
        public bool IsCursorVisible
        {
            get
            {
                return isCursorVisible;
            }
            // WinForms counts Show and Hide calls. isCursorHidden lets each state change issue one
            // call, so assigning false twice hides only once. At the start both flags are false,
            // so assigning true makes no call.
            set
            {
                isCursorVisible = value;
                if (isCursorVisible && isCursorHidden)
                    System.Windows.Forms.Cursor.Show();
                else if (!isCursorVisible && !isCursorHidden)
                    System.Windows.Forms.Cursor.Hide();
                isCursorHidden = !isCursorVisible;
            }
        }
    }
}
