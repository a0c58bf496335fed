/*
 * Marks a physics joint that IPhysicsCore.Remove can take out of the world.
 */
namespace TE
{
    public interface IJoint
    {
    }
}
