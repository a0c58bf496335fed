/*
 * Places text or a texture at an x, y position with a scale, and Clear empties the terminal.
 */
namespace TE
{
    public interface ITerminal
    {
        void Clear();
        void AddText(float x, float y, float scale, string text);
        void AddPicture(float x, float y, float scale, ITexture texture);
    }
}
