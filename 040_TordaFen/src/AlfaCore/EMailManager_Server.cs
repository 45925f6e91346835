/*
 * Background server worker that sends queued e-mails. BeforeExecute creates and initializes an
 * EMailManager and checks for terminated e-mails. Each ExecuteSemanticWork call then sends pending
 * mail through that manager, so BeforeExecute must run first. AfterExecute makes a final check
 * with a fresh manager on the main model source and drops the working manager. Work runs only
 * while AlfaServer.IsServerReady, and exceptions are logged rather than rethrown.
 */
using QuanoLix;
using AlfaCore;
using System;

namespace AlfaCore
{
	public class EMailManager_Server : AlfaServer_ManagerBase
	{
		#region Data Members

		#region Private Data Members
		private EMailManager manager;

		/// <summary>
		/// Set in BeforeExecute and passed to every check and send call until the next
		/// BeforeExecute.
		/// </summary>
		String executingServer = "";
		#endregion

		#endregion

		#region Constructors

		public EMailManager_Server(AlfaServer aServer, AlfaModelSource aMainMS)
			: base(aServer, aMainMS)
		{

		}

		#endregion

		#region Private Methods
		protected override LogSubjects LogSubject
		{
			get { return LogSubjects.Email; }
		}

		#endregion

		#region Overriden Members

		protected override String Name { get { return "Briritor Email Server"; } }

		protected override int DueTimeInMilliseconds
		{
			get
			{
				// The interval has a floor of 500 ms: a configured 200 gives 500, while 1000 stays
				// 1000.
				return _alias.ServerOptions.EmailQueueManagerSleepTime <= 500 ? 500 : _alias.ServerOptions.EmailQueueManagerSleepTime;
			}
		}

		protected override void BeforeExecute()
		{
			executingServer = _ms.Alias.GetAlfaServerUniqueID();

			manager = new EMailManager(_ms);
			manager.Init();

			try
			{
				if (AlfaServer.IsServerReady)
				{
					LogHelper.WriteDebug(LogSubject, "EMailManager.CheckTerminatedEmails");
					// BeforeExecute passes true to this check, whereas AfterExecute passes false.
					manager.CheckTerminatedEmails(_server.CurrentServerID, executingServer, true);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubject, ex.Message, ex);
			}
		}

		protected override void ExecuteSemanticWork()
		{
			try
			{
				if (AlfaServer.IsServerReady)
				{
					LogHelper.WriteDebug(LogSubject, "EMailManager.Execute");
					manager.SendPendingEmails(_server.CurrentServerID, executingServer);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubject, ex.Message, ex);
			}
		}

		protected override void AfterExecute()
		{
			try
			{
				LogHelper.WriteDebug(LogSubject, "EMailManager.AfterExecute");
				// This uses _mainMS rather than _ms and calls no Init before the check.
				EMailManager m = new EMailManager(_mainMS);
				m.CheckTerminatedEmails(_server.CurrentServerID, executingServer, false);
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubject, ex.Message, ex);
			}

			manager = null;
		}

		protected override int GetActiveServerCount(String sAliasName)
		{
			// Always returns -1.
			return -1;
		}
		#endregion
	}
}
