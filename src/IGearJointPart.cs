/*
 * Marks a joint that a gear joint can couple (IGearJoint.JointA and JointB).
 */
namespace TE
{
    public interface IGearJointPart
    {
    }
}
