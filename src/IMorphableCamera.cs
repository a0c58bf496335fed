/*
 * Camera morph target: position, angle and interpolation value, all settable.
 */
using AdvanceMath;

namespace TE
{
    public interface IMorphableCamera
    {
        Vector3D MorphTargetPosition { get; set; }
        float MorphTargetAngle { get; set; }
        float MorphTargetInterpolation { get; set; }
    }
}
