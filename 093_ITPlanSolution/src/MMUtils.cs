/*
 * Reads the update file named by the configFile argument and records a history entry in Started
 * state for it. A read error is rethrown as AlfaSystemException with the original message
 * appended. Any error is logged and rethrown to the caller. The finally block closes heartbeat and
 * log either way.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions; 

using QuanoLix; 
using AlfaCore; 

using ZendeLin;


namespace ITPlanSolution
{
	public class MMUtils : AlfaServerExecutable
	{
		public void Execute(RemoteProcedureCall aRPC)
		{
			this.BeginExecute(aRPC);
			try
			{
				this.StartLog();
				this.StartHartbeat(Tr.Translate("Process is working..."));
				string mmFile = this.arguments["configFile"];
				AlfaMMUpdateInfo lInfo = null;
				try
				{
					LogHelper.WriteDebug((LogSubjects)1L, "MMUtils.ReadUpdateFile", null, false, "Execute", "C:\\a\\1\\s\\Solution\\ITPlan\\Jobs\\MMUtils.cs", 24);
					lInfo = AlfaMMUpdateManager.ReadUpdateFile(mmFile);
				}
				catch (Exception ex)
				{
					// Only the message text is kept; the original exception is not attached.
					throw new AlfaSystemException(SolTr.Translate("Error on opening the amm file: ") + ex.Message);
				}
				LogHelper.WriteDebug((LogSubjects)1L, "MMUtils.CreateUpdateConfigHistoryEntry", null, false, "Execute", "C:\\a\\1\\s\\Solution\\ITPlan\\Jobs\\MMUtils.cs", 31);
				AlfaMMUpdateManager.CreateUpdateConfigHistoryEntry(this.Cntx.ModelSource, lInfo, AlfaMMUpdateHistoryInfo.State.Started);
				LogHelper.WriteDebug((LogSubjects)1L, "MMUtils.ExecuteUpdateConfiguration_RPC", null, false, "Execute", "C:\\a\\1\\s\\Solution\\ITPlan\\Jobs\\MMUtils.cs", 34);
				return;
			}
			catch (Exception ex)
			{
				this.WriteError(ex);
				throw;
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
