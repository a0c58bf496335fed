/*
 * Eight stages, the type of IRenderBuffer.RenderMoment; BeforePostfx is the default 0 and
 * AfterHudHudForwardRendering is 7.
 */
namespace TE
{
    public enum RenderMoment
    {
        BeforePostfx,
        BeforePostfxForwardRendering,
        AfterPostfxForwardRendering,
        HudBeforePostfx,
        HudAfterPostfx,
        BeforeAndAfterPostfxForwardRendering,
        AfterHud,
        AfterHudHudForwardRendering
    }
}
