/*
 * A self-illuminating particle that sets isRenderedAlways. Its constructor is private, so only
 * code inside this class can create instances.
 */
using AdvanceMath;

namespace TE
{   
    public class SelfIlluminatingAlwaysRenderedParticle : SelfIlluminatingParticle
    {  
        private SelfIlluminatingAlwaysRenderedParticle(ITexture texture, Vector3D position, Vector2D scale, float angle)
            :
            base(texture, position, scale, angle)
        {
            isRenderedAlways = true;
        }
    }
}
