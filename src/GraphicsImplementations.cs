/*
 * Selects the rendering back end; OpenGL is zero and so the default.
 */
namespace TE
{
    /// <summary>
    /// Indicates the selected graphics implementation that will be used in the engine
    /// </summary>
    public enum GraphicsImplementations
    {
        /// <summary>
        /// OpenGL as supplied by the native display library binding
        /// </summary>
        OpenGL,
        /// <summary>
        /// DirectX DLL provided by third party project
        /// </summary>
        DirectX,

        /// <summary>
        /// XNA is two; inserting members before it would change that number.
        /// </summary>
        XNA
    }
}
