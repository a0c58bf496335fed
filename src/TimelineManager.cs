/*
 * Hands out Timeline objects from one shared pool built with 120 and an IsActive predicate; Get
 * takes one and OnFreeTimeline asks the pool to clean up.
 */
using System.Diagnostics.CodeAnalysis;
using TE.Graphics;

namespace TE
{
    public static class TimelineManager
    {
        private readonly static Pool<Timeline> pool = new Pool<Timeline>(120, (t) => t.IsActive, "Timelines");

        public static Timeline Get()
        {
            return pool.New();
        }

        public static void OnFreeTimeline()
        {
            pool.CleanUp();
        }

    }
}
