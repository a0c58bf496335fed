/*
 * Handed to a SkeletonRagdoll when it is built from a character's skeleton.
 */
namespace TE
{
    public class PhysicsCharacterManager
    {
    }
}
