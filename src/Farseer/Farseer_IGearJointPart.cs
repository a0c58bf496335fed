/*
 * Exposes the underlying Farseer joint of a gear joint participant.
 */
namespace Farseer
{
    public interface Farseer_IGearJointPart
    {
        FarseerPhysics331.Dynamics.Joints.Joint Joint { get; }
    }
}
