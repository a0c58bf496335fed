/*
 * Nine stages, from BeforePostfx at 0 to Distortion at 8; unlike RenderMoment, this list has Fog
 * and Distortion entries.
 */
namespace TE
{
    public enum ParticleRenderMoment
    {
        BeforePostfx,
        AfterBlurPostfx,
        HudBeforePostfx,
        AfterPostfx,
        HudAfterPostfx,
        AfterHud,
        AfterHudHud,
        Fog,
        Distortion
    }
}
