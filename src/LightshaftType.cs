/*
 * Four explicit modes numbered 0 to 3, pairing Separate and Bloom with 20 and 40.
 */
namespace TE
{
    public enum LightshaftType
    {
        Separate20 = 0,
        Separate40 = 1,
        Bloom20 = 2,
        Bloom40 =3
    }
}
