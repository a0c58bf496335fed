/*
 * GfxQuality numbers fall as quality rises and it has no zero member, so an unset value matches no
 * name; GfxSetting numbers rise with quality.
 */
namespace TE
{
    public enum GfxQuality
    {
        Low =  4,
        Medium = 3,
        Best = 2
    }

    public enum GfxSetting
    {
        Off =  0,
        Medium = 1,
        Best = 2,
    }
}
