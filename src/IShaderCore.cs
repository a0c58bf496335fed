/*
 * Loads vertex and fragment shaders from a file with a list of definitions and an alternate name,
 * and links one of each into an ILinkedShader. CheckForErrors takes a name and a situation string
 * and returns a bool.
 */
using System.Collections.Generic;

namespace TE
{
    public interface IShaderCore
    {
        IFragmentShader LoadFragmentShader(string fullFileName, List<string> definitions, string altName);
        IVertexShader LoadVertexShader(string fullFileName, List<string> definitions, string altName);
        ILinkedShader CreateLinkedShader(IVertexShader vertShader, IFragmentShader fragShader);
        bool CheckForErrors(string name, string situation);
    }
}
