/*
 * Gives all code one shared, writable editor reference, which is null until some code assigns it.
 */
namespace TE
{
    /// <summary>
    /// This static class implements singleton pattern to hold the current editor
    /// </summary>
    public static class EditorManager
    {
        public static IEditor CurrentEditor;
    }

}
