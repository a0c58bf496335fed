using System.Diagnostics;

namespace TE
{
    /// <summary>
    /// This class simplifies the process of setting debugger breakpoints. It allows you to temporarily
    /// add breakpoint code that will automatically be removed during compilation when the DEBUG symbol
    /// is not defined.
    /// </summary>
    public static class BreakpointHelper
    {
        [Conditional("DEBUG")]
        public static void Break()
        {
            Debugger.Break();
        }
    }
}
