/*
 * Disposable fragment shader handle that reports whether compilation succeeded.
 */
using System;

namespace TE
{
    public interface IFragmentShader : IDisposable
    {
        bool IsCompiledSuccesfully { get; }
    }
}
