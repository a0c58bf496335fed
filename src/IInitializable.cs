/*
 * Contract for objects initialised by a GameControllerBase, which is passed in as the caller.
 */
namespace TE
{
    public interface IInitializable
    {
        void Init(GameControllerBase gameControllerThatInitializes);
    }
}
