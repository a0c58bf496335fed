/*
 * StartMeasure always returns id 0 and FinishMeasure returns at once, so measurements record
 * nothing. Calls to Update compile only when DEBUGRELEASE is defined; it cleans the timer pool
 * under a lock.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace TE
{
    /// <summary>
    /// Class for measuring timings for events.
    /// </summary>
    static public class DebugTimer
    {
        public static int StartMeasure(string eventName)
        {
            return 0;
        }

        public static void FinishMeasure(int timerId)
        {
            return;
        }
        
        [Conditional("DEBUGRELEASE")]
        public static void Update()
        {
            lock (lockObject)
            {
                pool.CleanUp();
            }
        }

        static object lockObject = new object();
        static Dictionary<int, DebugTimerInternals> timers = new Dictionary<int, DebugTimerInternals>();
        public class DebugTimerInternals
        {
            internal Stopwatch timer = new Stopwatch();
            public string eventName;
            public bool inUse;
        }

        static int id;
        static Pool<DebugTimerInternals> pool = new Pool<DebugTimerInternals>((timer) => timer.inUse, "DebugTimers");
    }
}
