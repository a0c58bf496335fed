/*
 * Contract for a post-initialisation step that receives the initialising GameControllerBase.
 */
namespace TE
{
    public interface IPostInitializable
    {
        void PostInit(GameControllerBase gameControllerThatInitializes);
    }
}
