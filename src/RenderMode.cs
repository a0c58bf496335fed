/*
 * Three modes, with Default as 0 followed by Blurriness and DistortionBlockers.
 */
namespace TE
{
    public enum RenderMode
    {
        Default,
        Blurriness,
        DistortionBlockers
    }
}
