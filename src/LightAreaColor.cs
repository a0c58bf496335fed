/*
 * Three explicit values, Red 0, Blue 1 and Purple 2, so Red is the default.
 */
namespace TE
{
    public enum LightAreaColor
    {
        Red = 0,
        Blue = 1,
        Purple = 2
    }
}
