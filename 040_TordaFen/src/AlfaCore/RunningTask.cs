/*
 * Wraps a running task and its cancellation source behind IRunningTaskProxy. RunningTaskHelper
 * holds such a proxy together with a model source and a task, so callers can cancel or dispose
 * through it. Cancelling signals the token first and then waits zero time. Disposing the token
 * source is a separate Stop step. Each failure is logged, not rethrown, and both proxy methods
 * report true.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using QuanoLix;

namespace AlfaCore
{
	public class GenericRunningTaskProxy : IRunningTaskProxy
	{
		public Task	Task { get; set; }
		public CancellationTokenSource TokenSource { get; set; }

		public bool CancelTask()
		{
			try {
				TokenSource.Cancel ();
				Task.Wait (0, TokenSource.Token);
			} catch (Exception ex) {
				LogHelper.WriteError (LogSubjects.Core, "CheckAsyncTask-CancelTask:", ex);
			}
			return true;
		}

		public double GetTaskProgress() {
			return 0;
		}

		public bool Stop()
		{
			try {
				TokenSource.Dispose ();
			}
			catch  (Exception ex) {
				LogHelper.WriteError (LogSubjects.Core, "AsyncTask-Dispose:", ex);
			}
			return true;
		}
	}

	public class RunningTaskHelper
	{
		AlfaDbRestrictedModelSource _ms;
		private readonly object _msLock = new object();
		public AlfaDbRestrictedModelSource MS { 
			get => _ms;
			set
			{
				lock(_msLock)
				{
					_ms = value;
				}
			}
		}
		public IRunningTaskProxy Proxy { get; set; }

		public Task RunningTask { get; set; }

		public void Cancel()
		{
			Proxy?.CancelTask();
		}
		public void Dispose()
		{
			try {
				Proxy?.Stop();
			}
			catch  (Exception ex) {
				LogHelper.WriteError (LogSubjects.Core, "CheckAsyncTask-Dispose:", ex);
			}
		}
	}
}
