namespace TE
{
    /// <summary>
    /// A note that the level editor adds to, edits in and removes from a level (IEditor).
    /// </summary>
    public class EditorNoteData
    {
    }
}
