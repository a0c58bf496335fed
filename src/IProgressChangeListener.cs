/*
 * Receives a ProgressKeyEvent through a single callback that returns nothing.
 */
namespace TE
{
    public interface IProgressChangeListener
    {
        void OnProgressChanged(ProgressKeyEvent changeEvent);
    }
}
