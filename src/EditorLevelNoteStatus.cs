/*
 * NEW has value zero, so a status field that is never assigned reads as NEW.
 */
namespace TE
{
    /// <summary>
    /// Processing state of a note attached to a level in the editor
    /// </summary>
    public enum EditorLevelNoteStatus
    {
        NEW,
        RESOLVED,
        WONTFIX,
        RESOLVED_MAYBE
    }
}
