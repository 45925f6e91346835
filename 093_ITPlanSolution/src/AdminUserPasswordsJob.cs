/*
 * Runs a bulk user-password operation as a server job. It reads an operation name and an optional
 * comma-separated user list from the call arguments and passes both to AdminUserPasswordsBulk. It
 * then keeps the temporary table names that object reports. The finally block closes the heartbeat
 * and log even on error.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic; 
using System.Linq;
using System.Linq.Expressions; 

using QuanoLix; 
using AlfaCore;

namespace ITPlanSolution
{
	public class AdminUserPasswordsJob : AlfaCore.AlfaServerExecutable
	{
		public AlfaStrArray TmpTablesToRemove
		{
			get;
			set;
		} = new AlfaStrArray();

		public void Execute(AlfaCore.RemoteProcedureCall aRPC)
		{
			BeginExecute(aRPC);
			try
			{
				this.StartLog();
				this.StartHartbeat(SolTr.Translate("Process is working..."));
				string opM = "";

				string lOperation = this.arguments["operation"];
				if (!string.IsNullOrEmpty(lOperation))
				{
					opM = string.Format(SolTr.Translate("Parameter '@Operation': '{0}'."), new object[] { lOperation });
					this.WriteInfo(opM);
				}

				// Both names that do not parse to AdminUserFunctionsBulk and the None member are
				// refused; the throw is caught below and only logged.
				if (
					!Enum.TryParse<AdminUserFunctionsBulk>(lOperation, out AdminUserFunctionsBulk lOpt) 
					|| lOpt == AdminUserFunctionsBulk.None
					)
				{
					opM = SolTr.Translate("Operation is not valid.");
					throw new AlfaCoreException(opM);
				}

				string lUsers = this.arguments["userrefs"];
				// Stays null when the argument is empty or the literal "NULL"; "a,b" becomes
				// ["a","b"].
				List<string> lUsersList = null;
				if (!string.IsNullOrEmpty(lUsers) && !String.IsNullOrEmpty(lUsers) && lUsers != "NULL")
				{
					lUsersList = lUsers.Split(',').ToList<string>();
				}

				AdminUserPasswordsBulk lUpb = new AdminUserPasswordsBulk(this, lUsersList);
				lUpb.ExecuteOperation(lOpt);

				// Copied only after the operation completes, so a failed run keeps the list it
				// started with.
				this.TmpTablesToRemove = lUpb.TmpTablesToRemove;

			}
			catch (Exception ex)
			{
				LogHelper.WriteError((LogSubjects)32768L, ex.Message, ex, false, "Execute", "C:\\a\\1\\s\\Solution\\ITPlan\\Jobs\\AdminUserPasswordsJob.cs", 976);
				this.WriteError(ex);
			}
			finally
			{
				this.EndHartbeat();
				this.EndLog();
				this.EndExecute();
			}
		}

	}
}
