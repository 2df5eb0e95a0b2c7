/*
 * Simulates a background service kept busy by queued work: DoWork starts the requested number of
 * asynchronous Work calls. Each call holds a BusyHandle while it blocks on WorkQueue until a test
 * sets it, then sleeps 100 ms. After that it updates the shared counters, which use Interlocked
 * because the calls run concurrently.
 */
using System;
using System.Threading;
using SimpleServiceBus.Utilities;

namespace SimpleServiceBus.Tests.Stubs
{
	public class BusyBackgroundService : BackgroundServiceBase
	{
		public ManualResetEvent WorkQueue = new ManualResetEvent(false);

		public Exception Error;
		public long PendingWorkCount;
		public long WorkCompleteCount;

		protected override void ShutDownService()
		{
		}

		protected override void StartService()
		{
		}

		public void DoWork(int howMuchWork)
		{
			for (int i = 0; i < howMuchWork; i++)
			{
				WorkDelegate work = Work;
				work.BeginInvoke(WorkDone, work);
			}
		}

		private void WorkDone(IAsyncResult ar)
		{
			WorkDelegate work = ar.AsyncState as WorkDelegate;
			if (work != null)
			{
				object result = work.EndInvoke(ar);
				// Error keeps only the last finished call's result, so a later success sets it
				// back to null.
				Error = result as Exception;
			}
		}

		private object Work()
		{
			try
			{
				using (new BusyHandle(this))
				{
					Interlocked.Increment(ref PendingWorkCount);
					// simulate wait
					WorkQueue.WaitOne();
					// simulate work
					Thread.Sleep(100);
					Interlocked.Increment(ref WorkCompleteCount);
					Interlocked.Decrement(ref PendingWorkCount);
				}
			}
			catch (Exception ex)
			{
				return ex;
			}
			return null;
		}
	}
}
