/*
 * Loads GLSL vertex and fragment shaders from files, compiles them through the concrete shader
 * classes, and links a vertex and fragment pair into one program. A compile failure is logged and
 * returns null, and CreateLinkedShader returns null when either input is null, so a failed load
 * carries through as a missing linked shader. CheckForErrors reads the OpenGL error flag and logs
 * it with the shader name.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics.OpenGL;
using System.IO;


namespace TE.OpenGL
{
    /// <summary>
    /// Acts as a handling class for OpenGL's GLSL shader language's shaders.
    /// </summary>
    public class OpenGL_GLSL_ShaderCore : IShaderCore
    {
        public OpenGL_GLSL_ShaderCore()
        {
            Log.Write("   Using GLSL");
        }

        public IntPtr Context
        {
            get
            {
                // Always IntPtr.Zero here.
                return IntPtr.Zero;
            }
        }

        #region OpenGLSL specific methods:

        public IVertexShader LoadVertexShader(string fullFileName, List<string> definitions, string altName)
        {
            // Without altName the name comes from the file name, so "shaders/light.vert" becomes
            // "light".
            string shaderName = altName != null ? altName : Path.GetFileNameWithoutExtension(fullFileName);
            string sourceCode = FileHandling.GetTextFileContent(fullFileName);

            if (definitions == null)
            {
                // A null list is replaced with a new list holding the single define DEFAULT, so
                // every shader is compiled with at least one define.
                definitions = new List<string> { "DEFAULT" };
            }



            OpenGL_GLSL_VertexShader returnedVertShader = new OpenGL_GLSL_VertexShader(shaderName, sourceCode, definitions);

            // A shader that fails to compile is logged and not returned, so callers must handle
            // null.
            if (returnedVertShader.IsCompiledSuccesfully)
            {
                return returnedVertShader;
            }
            else
            {
                Log.Write("Error compiling vertex shader", DebugLevel.Error);
                return null;
            }
        }

        public IFragmentShader LoadFragmentShader(string fullFileName, List<string> definitions, string altName)
        {
            // Named the same way as vertex shaders: altName if given, otherwise the file name
            // without its extension.
            string shaderName = altName != null ? altName : Path.GetFileNameWithoutExtension(fullFileName);
            string sourceCode = FileHandling.GetTextFileContent(fullFileName);


            if (definitions == null)
            {
                definitions = new List<string> { "DEFAULT" };
            }


            OpenGL_GLSL_FragmentShader returnedFragShader = new OpenGL_GLSL_FragmentShader(shaderName, sourceCode, definitions);
            if (returnedFragShader.IsCompiledSuccesfully)
            {
                return returnedFragShader;
            }
            else
            {
                Log.Write("Error compiling fragment shader", DebugLevel.Error);
                return null;
            }
        }

        public ILinkedShader CreateLinkedShader(IVertexShader vertShader, IFragmentShader fragShader)
        {
            if ((vertShader != null) && (fragShader != null))
            {
                // The casts need the concrete GLSL classes, so other implementations of the
                // interfaces throw InvalidCastException.
                OpenGL_GLSL_VertexShader vs = (OpenGL_GLSL_VertexShader)vertShader;
                OpenGL_GLSL_FragmentShader fs = (OpenGL_GLSL_FragmentShader)fragShader;

                return new OpenGL_GLSL_LinkedShader(vs, fs, null);
            }
            return null;

        }

        public bool CheckForErrors(string name, string situation)
        {
            // GL.GetError returns one recorded error and clears it, so other errors still pending
            // stay for later calls.
            ErrorCode err = GL.GetError();

            if (err != ErrorCode.NoError)
            {
                Log.Write(situation + " - " + err.ToString(), DebugLevel.Warning);
                Log.Write("SHADER NAME: '" + name + "'", DebugLevel.Info);

                return false;
            }

            return true;
        }
        #endregion


    }
}
