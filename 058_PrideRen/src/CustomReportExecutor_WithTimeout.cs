using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using QuanoLix;
using TorlafenCore;

namespace PrideRen
{
	#region CustomReportExecutor with timeout

	public class CustomReportExecutor_WithTimeout
	{
		private TorlafenDataSet ExecuteWithTimeoutImpl(CustomReportExecutor exec, Func<TorlafenDataSet> aDataSetProvider, TimeSpan executionTimeout)
		{
			TorlafenModelSource torlafenModelSource = exec.DbRestrictedMS;
			// Callers may already hold a token on this model source, so it is saved here and put
			// back in the finally block, so nested or later calls keep their own cancellation.
			using (var cts = new CancellationTokenSource())
			{
				// Store old cancel token, set new one
				var oldCancelToken = CancellationToken.None;
				if (torlafenModelSource != null)
				{
					oldCancelToken = torlafenModelSource.CancelToken;
					torlafenModelSource.CancelToken = cts.Token;
				}

				try
				{
					Task<TorlafenDataSet> t = Task.Factory.StartNew(() =>
					{
						LogHelper.WriteInfo(LogSubjects.DbCommand, "ExecuteWithTimeout: task started");

						try
						{
							return aDataSetProvider();
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.DbCommand, $"ExecuteWithTimeout Exception inside task: {ex.Message}");
							throw;
						}
					});

					// Blocks the caller for at most executionTimeout; an exception thrown by the
					// provider surfaces here or at t.Result wrapped in an AggregateException.
					if (t.Wait(executionTimeout))
					{
						LogHelper.WriteInfo(LogSubjects.DbCommand, "ExecuteWithTimeout: Completed");

						return t.Result;
					}

					LogHelper.WriteInfo(LogSubjects.DbCommand, "ExecuteWithTimeout Cancel");

					// Cancels through the token installed on the model source, so the database
					// work sees it; the task itself is not started with this token.
					cts.Cancel();
					// After cancel the task gets one more second; if it finishes within it, its
					// result is returned even though the limit was exceeded.
					if (t.Wait(TimeSpan.FromSeconds(1))) // wait for cancellation to finish
					{
						return t.Result;
					}

					throw new TorlafenSystemException("Execution with timeout did not complete in the alotted time, and could not be cancelled.");
				}
				finally
				{
					// Runs on every path, including the throw, so the model source never keeps a
					// token from a disposed source or a reader left open by the task.
					if (torlafenModelSource != null)
					{
						torlafenModelSource.CancelToken = oldCancelToken;

						torlafenModelSource.DB?.CloseReaderIfAny();
						torlafenModelSource.ClearSpecificDBAccess(null);
					}
				}
			}
		}
		/// <summary>
		/// milliseconds is turned into a TimeSpan as is; the query runs with no base reference.
		/// </summary>
		public TorlafenDataSet ExecuteWithTimeout(TorlafenModelSource ms, TorlafenReport aReport, NameValueCollection args, int milliseconds)
		{
			CustomReportExecutor exec = new CustomReportExecutor(ms);
			TimeSpan executionTimeout = TimeSpan.FromMilliseconds(milliseconds);

			return ExecuteWithTimeoutImpl(exec, () =>
			{
				return exec.ExecuteQuery(aReport.Query, string.Empty, TorlafenReference.Empty, TorlafenReference.Empty, args);
			}, executionTimeout);

		}
		public TorlafenDataSet ExecuteWithTimeout(TorlafenModelSource ms, TorlafenReport aReport, TorlafenReference baseRef, NameValueCollection args, int milliseconds)
		{
			// A null base reference is passed on as empty, so the query always gets a reference.
			baseRef ??= TorlafenReference.Empty;
			CustomReportExecutor exec = new CustomReportExecutor(ms);

			TimeSpan executionTimeout = TimeSpan.FromMilliseconds(milliseconds);

			return ExecuteWithTimeoutImpl(exec, () =>
			{
                return exec.ExecuteQuery(aReport.Query, string.Empty, baseRef, TorlafenReference.Empty, args);
			}, executionTimeout);
		}
	}

	#endregion
}
