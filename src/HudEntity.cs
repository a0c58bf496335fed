/*
 * Base for HUD entities. Each one is always rendered and updated, is treated as transparent, and
 * is drawn in the HUD pass after post effects.
 */
using AdvanceMath;

namespace TE
{
    public abstract class HudEntity : Entity
    {                              

        public HudEntity()
        {
            base.isRenderedAlways = true;
            base.isUpdatedAlways = true;
            base.isTransparent = true;
            
            base.RenderMoment = TE.RenderMoment.HudAfterPostfx;
        }
    }
}
