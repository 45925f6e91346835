using System;
using QuanoLix;
using System.Threading;


namespace AlfaCore
{
	/// <summary>
	/// This class is responsible to execute a batch job on a separate thread. There will be
	/// a number of AlfaBatchJobExecutors as the max. number of active work threads.
	/// We have our own thread management that allows the thread in use to be reused!
	/// </summary>
	internal class AlfaBatchJobExecutor 
	{
		// Members
		#region Batch Execution

		/// <summary>
		/// This is the job to execute. It needs to implement the AlfaRPCObject methods and provide a Run(IAlfaExecutionPlatform execPlat)
		/// which will be executed from this executor!
		/// </summary>
		protected AlfaRPCObject job = null;
		protected AlfaBatchServer	batchServer = null;
		protected AlfaModelSource	ms = null;
		protected Thread					thread = null;
		protected string					errorMessage = "";

		#endregion Batch Execution

		// Construction
		#region Construction

		internal AlfaBatchJobExecutor(AlfaBatchServer aBatchServer, AlfaRPCObject aJob) 
		{
			job = aJob;
			try
			{
				batchServer = aBatchServer;

				ms = new AlfaModelSource(batchServer.ModelSource);
				// The job's user is set before the connection opens, so the model source works as
				// that user.
				ms.User.Reference = job.User;

				// Open the database connection
				AlfaDatabase database = AlfaDatabase.CreateDatabaseObject(ms.Alias, "");
				database.UsageInfo = "Free";
				database.OpenBriritorConnection(false);
				// We explicitly want to destroy the DB ourselves in case of execution errors
				ms.DB = database;

				ms.StartAsBatchServer();

				// The thread is created but not started here; starting it is left to the caller
				// via the Thread property.
				thread = new Thread(ExecuteJob);
				thread.Name = "BriritorBatchExecution_" + aJob.Name;
				thread.IsBackground = true;
				thread.Priority = ThreadPriority.BelowNormal;
				// The new thread takes the culture of the thread that creates the executor, not
				// the default culture.
				thread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e, false);
				if (ms != null)
				{
					ms.Clear();
					ms = null;
					throw;
				}
			}
		}

		#endregion Construction
		// Destruction
		#region Destruction

		public void Dispose()
		{
			if (ms != null)
			{
				ms.Clear();
				ms = null;
			}
		}
		
		#endregion Destruction
		// Public interface
		#region  Public Accessors

		public Thread Thread
		{
			get
			{
				return thread;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
		}
		#endregion Public Accessors
		// Private stuff
		#region Analyses Job Execution

		internal void ExecuteJob() 
		{
			try
			{
				// Setup the correct culture
				ms.SetMMCulture(job.MMCulture);
				ms.SetDataCulture(job.DataCulture);

				// have fun...
				job.Run(ms);

				// Wait a while until I really die
				System.Threading.Thread.Sleep(10000);

			}
			catch (Exception ex)
			{
				// Only the innermost exception's message is kept. The wrapping server exceptions
				// are dropped, so ErrorMessage shows the original cause.
				ex = GetException(ex);

				errorMessage = ex.Message;
			}
			finally
			{
				// Cleanup failures are caught here because an unhandled exception on this thread
				// would end the whole process, background thread or not.
				try
				{
					// Rest, well deserverd...
					Dispose();

					// just inform the AlabetBatchServer that I am done, so that the thread can be reused.!
					batchServer.EndWorkingThread(thread);
				}
				catch (Exception ex)
				{
					// Appended rather than assigned, so a job error recorded above is not lost
					// when cleanup also fails.
					errorMessage += "\r\n" + ex.Message;
				}
			}
		}

		/// <summary>
		/// Sometimes a server exception is miles away from the actual raising exception. Use this for debugging purpose only!
		/// </summary>
		private Exception GetException(Exception ex)
		{
			// Follows the chain to its end, e.g. A wrapping B wrapping C returns C.
			while (ex.InnerException != null)
			{
				ex = ex.InnerException;
			}

			return ex;
		}
		#endregion Analyses Job Execution
	}
}
