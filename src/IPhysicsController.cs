/*
 * Base contract for physics controllers that can be switched on and off.
 */
namespace TE
{
    public interface IPhysicsController
    {
        bool IsEnabled { get; set; }
    }
}
