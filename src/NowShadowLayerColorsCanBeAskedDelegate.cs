/*
 * Callback that passes deltaTime and realDeltaTime, the same pair that ISoundCore.Update takes.
 */
namespace TE
{
    public delegate void NowShadowLayerColorsCanBeAskedDelegate(float deltaTime, float realDeltaTime);
}
