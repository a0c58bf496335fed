/*
 * Four input states, with Up as the default value 0 and JustPressed as 3.
 */
namespace TE
{
    public enum KeyOrButtonState { Up, Pressed, JustUp, JustPressed }
}
