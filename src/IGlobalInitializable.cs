/*
 * Contract for objects exposing a parameterless GlobalInit step.
 */
namespace TE
{
    public interface IGlobalInitializable
    {
        void GlobalInit();
    }
}
