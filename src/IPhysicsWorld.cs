/*
 * A physics world made by IPhysicsCore.CreateWorld; IPhysicsCore.CurrentWorld is the one it simulates.
 */
namespace TE
{
    public interface IPhysicsWorld
    {
    }
}
