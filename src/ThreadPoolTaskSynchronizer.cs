/*
 * Counts tasks queued on the thread pool under one lock; each ending task lowers the count and
 * wakes waiters until it reaches zero.
 */
using System;
using System.Threading;

namespace TE
{
    /// <summary>
    /// Runs tasks on the thread pool and lets the caller wait until every task it started has ended.
    /// </summary>
    public class ThreadPoolTaskSynchronizer
    {
        private int runningTasks;
        private readonly object sync = new object();

        public void StartTask(Action<object> task)
        {
            lock (sync)
            {
                // Counted before queueing, so a wait started right after cannot miss the task.
                runningTasks++;
            }
            ThreadPool.QueueUserWorkItem((taskData) =>
            {
                try
                {
                    task(taskData);
                }
                finally
                {
                    lock (sync)
                    {
                        runningTasks--;
                        Monitor.PulseAll(sync);
                    }
                }
            });
        }

        public void WaitUntilTasksCompleted()
        {
            lock (sync)
            {
                // Rechecked after each wake, since every ending task pulses while others may still
                // run.
                while (runningTasks > 0)
                {
                    Monitor.Wait(sync);
                }
            }
        }
    }
}
