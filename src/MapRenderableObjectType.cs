/*
 * Map object kinds where All is Int32.MaxValue; the enum has no Flags attribute.
 */
using System;

namespace TE
{
    public enum MapRenderableObjectType
    {
        None = 0,
        All = Int32.MaxValue,
        Other = 1,
        TeleportMachineBig = 2
    }
}
