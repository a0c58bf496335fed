/*
 * Supplies one shared comparer through Instance, which stays null until Init runs.
 */
using System;
using System.Collections.Generic;

namespace TE
{
    /// <summary>
    /// Orders textured render buffers for drawing: depth tested buffers first, then by descending depth.
    /// </summary>
    public class RenderBufferTexturedDrawSorter : IComparer<RenderBufferTextured>
    {
        public static RenderBufferTexturedDrawSorter Instance;

        int IComparer<RenderBufferTextured>.Compare(RenderBufferTextured a, RenderBufferTextured b)
        {
            if (a.UseDepthTesting != b.UseDepthTesting)
                return b.UseDepthTesting.CompareTo(a.UseDepthTesting);
            int depthComparison = b.DepthZ.CompareTo(a.DepthZ);
            if (depthComparison != 0)
                return depthComparison;
            return -1;
        }

        public static void Init()
        {
            Instance = new RenderBufferTexturedDrawSorter();
        }
    }
}
