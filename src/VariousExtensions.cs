/*
 * Extension helpers. AsBoolean returns true only for BoolWithDefaultState.True, so Default reads
 * as false; IsDefault picks out Default.
 */
using System;
using TE;

namespace TE
{
    /// <summary>
    /// Class of various extensions
    /// </summary>
    public static class VariousExtensions
    {
        public static void Handle(this Exception ex)
        {
        }

        #region BoolWithDefaultState

        public static bool AsBoolean(this BoolWithDefaultState value)
        {
            return (value == BoolWithDefaultState.True);
        }

        public static bool IsDefault(this BoolWithDefaultState value)
        {
            return (value == BoolWithDefaultState.Default);
        }

        #endregion
    }
}
