/*
 * The line joint's axis, in the joint's local frame; a direction, so no unit conversion.
 */
using AdvanceMath;

namespace Farseer
{
    public partial class Farseer_FixedLineJoint
    {
        public Vector2D LocalXAxis1
        {
            get { return (Vector2D)joint.LocalXAxis1; }
            set { joint.LocalXAxis1 = (FarseerPhysics331.Vector2)value; }
        }
    }
}
