using AdvanceMath;

namespace TE
{
    public interface IEditor
    {
        void AddOrEditNote(EditorNoteData note);

        void RemoveNote(EditorNoteData note);


        /// <summary>
        /// use this to check whether NEW level being loaded (which is supposed to replace the currently loaded one) HAS UNSAVED CHANGES.
        /// it would be good to display a prompt saying "there are unsaved changes" and ask the user if they want to save this level.
        /// </summary>
        bool IsLevelOpenAndModified(string roomKey, bool saveIfModified, out string saveFilePath);
    }
}
