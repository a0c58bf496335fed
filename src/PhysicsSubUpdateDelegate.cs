/*
 * Physics sub-update callback that takes a single float delta time.
 */
namespace TE
{
    public delegate void PhysicsSubUpdateDelegate(float deltaTime);
}
