/*
 * A disposable vertex shader that reports whether it compiled successfully.
 */
using System;

namespace TE
{
    public interface IVertexShader : IDisposable
    {
        bool IsCompiledSuccesfully { get; }
    }
}
