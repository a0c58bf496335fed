/*
 * Shares the OnProgressChanged signature of IProgressChangeListener and adds OnProgressSaved,
 * which takes no event data.
 */
namespace TE
{
    public interface IProgressChangeProvider
    {
        void OnProgressChanged(ProgressKeyEvent changeEvent);
        void OnProgressSaved();
    }
}
