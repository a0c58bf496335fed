/*
 * Lets any thread post actions that run on the thread that created the queue, which drains them by
 * calling ExecuteTasks. The queue is guarded by one lock object.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TE
{
	public class ThreadSafeTaskQueue
	{
		readonly object lockObject = new object();

		readonly System.Threading.Thread creatorThread;

		public ThreadSafeTaskQueue()
		{
			this.creatorThread = System.Threading.Thread.CurrentThread;
		}

		/// <summary>
		/// On the creator thread the task runs at once; from any other thread it is queued.
		/// </summary>
		public void QueueTaskOrExecuteInstantlyIfInExecutorThread(System.Action task)
		{
			if (System.Threading.Thread.CurrentThread == this.creatorThread)
			{
				task();
				return;
			}

			lock (this.lockObject)
			{
				this.tasks.Enqueue(task);
			}
		}

		/// <summary>
		/// Always queues, even when called on the creator thread.
		/// </summary>
		public void QueueTask(System.Action task)
		{
			lock (this.lockObject)
			{
				this.tasks.Enqueue(task);
			}
		}

		readonly Queue<System.Action> tasks = new Queue<System.Action>();

		public void ExecuteTasks()
		{
			// The lock is held while tasks run. A task that queues more work on the same thread
			// re-enters the lock and that work runs in this same loop, while other threads trying
			// to queue wait until the queue is empty.
			lock (this.lockObject)
			{
				while (this.tasks.Count > 0)
				{
					var task = this.tasks.Dequeue();

					task();
				}
			}
		}
	}
}
