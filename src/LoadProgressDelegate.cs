/*
 * Callback that receives load progress as a float percent.
 */
namespace TE
{
    public delegate void LoadProgressDelegate(float progressPercent);
}
