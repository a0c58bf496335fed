/*
 * A fragment shader: the base constructor compiles the source for the fragment stage, because
 * isVertexShader is false.
 */
using System;
using System.Collections.Generic;

namespace TE.OpenGL
{
    public class OpenGL_GLSL_FragmentShader : OpenGL_GLSL_ShaderAbstract, IFragmentShader, IDisposable
    {
        public OpenGL_GLSL_FragmentShader(string name, string sourceCode, List<string> defines)
            : base(name, sourceCode, defines, false)
        {
        }
    }
}
