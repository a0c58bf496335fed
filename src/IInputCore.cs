/*
 * Controls the mouse cursor: centring it, positioning it by Vector2i or by normalised viewport
 * coordinates, and showing or hiding it.
 */
using AdvanceMath;

namespace TE
{
    public interface IInputCore
    {
        void CenterMouse();

        void SetMousePosition(Vector2i position);

        void SetMousePositionOnNormalizedViewportCoordinates(Vector2D position);

        bool IsCursorVisible { get; set; }
    }
}
