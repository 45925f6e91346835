/*
 * Runs a report query on a background task with a time limit. While the query runs, a fresh
 * cancellation token is swapped into the executor's restricted model source. Both public overloads
 * build a CustomReportExecutor over the given model source, convert milliseconds to a TimeSpan and
 * pass a query closure to the shared implementation. On timeout the implementation cancels the
 * token and allows one more second before throwing. Whenever that model source is non-null, the
 * previous token is restored and any open reader closed, whatever the outcome.
 */
using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	#region CustomReportExecutor with timeout

	public class CustomReportExecutor_WithTimeout
	{
		private AlfaDataSet ExecuteWithTimeoutImpl(CustomReportExecutor exec, Func<AlfaDataSet> aDataSetProvider, TimeSpan executionTimeout)
		{
			AlfaModelSource alfaModelSource = exec.DbRestrictedMS;
			using (var cts = new CancellationTokenSource())
			{
				// Store old cancel token, set new one
				var oldCancelToken = CancellationToken.None;
				// With no restricted model source no token is installed, so the query cannot be
				// cancelled and the finally block does nothing.
				if (alfaModelSource != null)
				{
					oldCancelToken = alfaModelSource.CancelToken;
					alfaModelSource.CancelToken = cts.Token;
				}

				try
				{
					Task<AlfaDataSet> t = Task.Factory.StartNew(() =>
					{
						LogHelper.WriteInfo(LogSubjects.Database, "ExecuteWithTimeout: task started");

						try
						{
							return aDataSetProvider();
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Database, $"ExecuteWithTimeout Exception inside task: {ex.Message}");
							// Rethrowing leaves the task faulted, so the later Wait or Result call
							// raises the failure to the caller wrapped in an AggregateException.
							throw;
						}
					});

					if (t.Wait(executionTimeout))
					{
						LogHelper.WriteInfo(LogSubjects.Database, "ExecuteWithTimeout: Completed");

						return t.Result;
					}

					LogHelper.WriteInfo(LogSubjects.Database, "ExecuteWithTimeout Cancel");

					// Cancelling only signals the token the query reads through the model source
					// and does not abort the task, hence the second bounded wait.
					cts.Cancel();
					if (t.Wait(TimeSpan.FromSeconds(1))) // wait for cancellation to finish
					{
						return t.Result;
					}

					throw new AlfaSystemException("Execution with timeout did not complete in the alotted time, and could not be cancelled.");
				}
				finally
				{
					if (alfaModelSource != null)
					{
						// The old token is put back before the reader is closed and the specific
						// DB access cleared, so the source is left as it was found.
						alfaModelSource.CancelToken = oldCancelToken;

						alfaModelSource.DB?.CloseReaderIfAny();
						alfaModelSource.ClearSpecificDBAccess(null);
					}
				}
			}
		}
		public AlfaDataSet ExecuteWithTimeout(AlfaModelSource ms, AlfaReport aReport, NameValueCollection args, int milliseconds)
		{
			CustomReportExecutor exec = new CustomReportExecutor(ms);
			TimeSpan executionTimeout = TimeSpan.FromMilliseconds(milliseconds);

			return ExecuteWithTimeoutImpl(exec, () =>
			{
				return exec.ExecuteQuery(aReport.Query, string.Empty, AlfaReference.Empty, AlfaReference.Empty, args);
			}, executionTimeout);

		}
		public AlfaDataSet ExecuteWithTimeout(AlfaModelSource ms, AlfaReport aReport, AlfaReference baseRef, NameValueCollection args, int milliseconds)
		{
			// A null base reference is treated as empty, which is what the other overload always
			// passes.
			baseRef ??= AlfaReference.Empty;
			CustomReportExecutor exec = new CustomReportExecutor(ms);

			TimeSpan executionTimeout = TimeSpan.FromMilliseconds(milliseconds);

			return ExecuteWithTimeoutImpl(exec, () =>
			{
                return exec.ExecuteQuery(aReport.Query, string.Empty, baseRef, AlfaReference.Empty, args);
			}, executionTimeout);
		}
	}

	#endregion
}
