/*
 * Inside namespace TE this enum takes precedence over System.OperatingSystem, even with the using
 * System directive present.
 */
using System;

namespace TE
{
    public enum OperatingSystem
    {
        Windows,
        Linux,
        OSX
    }
}
