using AdvanceMath;

namespace TE.SDL2
{
    public partial class SDL2_InputStream
    {
        /// <summary>
        /// The mouse position is polled from SDL in UpdateMousePos every frame (the window sends no
        /// motion events), so a move event needs no handling of its own.
        /// </summary>
        public void MouseMove(Vector2i position)
        {
        }
    }
}
