/*
 * Lists shader backends; OpenGL_GLSL is the only member.
 */
namespace TE
{
    public enum ShaderImplementations
    {
        OpenGL_GLSL
    }
}
