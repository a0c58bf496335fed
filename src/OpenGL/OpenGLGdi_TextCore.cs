/*
 * Creates a new OpenGLGdi_TextStyle on each Load call from the file, key, size and style, passing
 * the fixed arguments true and null.
 */
namespace TE.OpenGL
{
    public class OpenGLGdi_TextCore : ITextCore
    {
        #region "Public method"
        public OpenGLGdi_TextCore() 
        { }

        public ITextStyle Load(string fullFilename, string key, int size, TextRenderingStyle style)
        {
            return new OpenGLGdi_TextStyle(fullFilename, key, size, style, true, null);
        } 
        #endregion
    }
}
