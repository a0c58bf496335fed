/*
 * Three key states where JustPressed is the default 0, unlike KeyOrButtonState whose default is
 * Up.
 */
namespace TE
{
    public enum KeyState { JustPressed, JustReleased, Down }
}
