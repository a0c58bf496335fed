/*
 * Compiles one GLSL shader object of either stage on construction. A compile failure does not
 * throw: the object keeps its handle, sets IsCompiledSuccesfully to false and logs the compiler's
 * info log. Dispose frees the GL object.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
    /// <summary>
    /// Compiles one GLSL shader object from source, after the #ifdef blocks are resolved against the
    /// given defines.
    /// </summary>
    public abstract class OpenGL_GLSL_ShaderAbstract : IDisposable
    {
        public string Name { get; private set; }

        public int ShaderHandle { get; private set; }

        public bool IsCompiledSuccesfully { get; private set; }

        protected OpenGL_GLSL_ShaderAbstract(string name, string sourceCode, List<string> defines, bool isVertexShader)
        {
            Name = name;
            // false creates a fragment shader; this must run on a thread with a current GL
            // context.
            ShaderHandle = GL.CreateShader(isVertexShader ? ShaderType.VertexShader : ShaderType.FragmentShader);

            GL.ShaderSource(ShaderHandle, OpenGL_GLSL_DefinePreprocessor.Preprocess(sourceCode, defines));
            GL.CompileShader(ShaderHandle);

            int compileStatus;
            GL.GetShader(ShaderHandle, ShaderParameter.CompileStatus, out compileStatus);
            // GL reports success as a non-zero status.
            IsCompiledSuccesfully = compileStatus != 0;

            if (!IsCompiledSuccesfully)
            {
                // The failure is only logged, so callers must check IsCompiledSuccesfully before
                // linking.
                Log.Write("Error compiling shader '" + name + "':\n" + GL.GetShaderInfoLog(ShaderHandle), DebugLevel.Warning);
            }
        }

        public void Dispose()
        {
            // Zeroing the handle lets Dispose run twice while deleting the shader once.
            if (ShaderHandle != 0)
            {
                GL.DeleteShader(ShaderHandle);
                ShaderHandle = 0;
            }
        }
    }
}
