/*
 * Vertex shader built on the shared GLSL shader base, which it gives true as the last constructor
 * argument. Its compile status and disposal simply pass through to the base class.
 */
using System;
using System.Collections.Generic;


using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
    public class OpenGL_GLSL_VertexShader : OpenGL_GLSL_ShaderAbstract, IVertexShader, IDisposable
    {
        public OpenGL_GLSL_VertexShader(string name, string sourceCode, List<string> defines)
            : base(name, sourceCode, defines, true)
        {

        }

        #region IVertexShader Members

        public bool IsCompiledSuccesfully
        {
            get
            {
                return base.IsCompiledSuccesfully;
            }
        }

        #endregion

        public void Dispose()
        {
            base.Dispose();
        }
    }
}
