using System;
using System.Threading;

namespace TE
{
    public static class ThreadHelper
    {
        /// <summary>
        /// Sleeps while condition holds, sleepMilliseconds at a time, at most maxSleeps times.
        /// </summary>
        public static void SleepWhile(Func<bool> condition, int maxSleeps, int sleepMilliseconds)
        {
            for (int i = 0; i < maxSleeps && condition(); i++)
            {
                Thread.Sleep(sleepMilliseconds);
            }
        }
    }
}
