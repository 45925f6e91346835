/*
 * Runs calendar event synchronization with Teams as a server job. It first requires Teams to be
 * enabled and calendar sync to be allowed by the configuration. It then reads an optional artifact
 * reference and an optional month count from the call arguments. A system DB connection is opened,
 * and both values are passed to TeamsManager.SynchronizeCalendarEvents. The returned errors and
 * info, and any exception, are written to the job log, and the connection is closed and the job
 * ended in every case.
 */
using System;  
using System.Text; 
using QuanoLix;
using AlfaCore;


namespace ITPlanSolution
{
	public class SynchronizeCalendarEventsJob : AlfaServerExecutable
    {
		public void Execute(RemoteProcedureCall aRPC)
        {
			base.BeginExecute(aRPC);
			try
			{
				base.StartLog();
				StartHartbeat(SolTr.Translate("Process is working..."));

				String info = "";

				TeamsManager tManager = new TeamsManager(Cntx.ModelSource);
				if (!tManager.GetTeamsConfig().TeamsEnabled)
                {
					throw new AlfaCoreException(Tr.Translate("MS Teams is not enabled."));
				}
				else if (!tManager.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.CalendarSync))
				{
					throw new AlfaCoreException(Tr.Translate("MS Teams configuration does not allow Calendar Events synchronization."));
				}

				AlfaReference artifactReference = null;
				String artifactRef = arguments["artifactReference"];
				try
				{
					// An empty value and the literal text NULL both mean no artifact reference. A
					// value the AlfaReference constructor rejects is logged and reported as an
					// invalid parameter.
					if (!String.IsNullOrEmpty(artifactRef) && artifactRef != "NULL")
					{
						artifactReference = new AlfaReference(artifactRef);
					}
					info = String.Format(SolTr.Translate("Parameter '@ArtifactReference': '{0}'."), artifactRef);
					WriteInfo(info);
				}
				catch (Exception e)
                {
					LogHelper.WriteError(LogSubjects.Application, e.Message, e);

					info = String.Format(SolTr.Translate("Invalid Parameter '@ArtifactReference': '{0}'."), artifactRef);
					throw new AlfaCoreException(info);
				}


				//CALENDAR EVENTS SYNC NUM MONTHS
				String paramNumMonths = arguments["numMonths"];
				// Defaults to the configured month count; a given value must parse as an integer
				// greater than zero, otherwise the job stops with an error.
				int numMonthsSync = tManager.ActiveConfigInfo.TeamsCalendarSettingsConfig.NumMonthsSync;
				if (!String.IsNullOrEmpty(paramNumMonths))
				{
					if (!int.TryParse(paramNumMonths, out numMonthsSync) || numMonthsSync <= 0)
					{
						info = String.Format(SolTr.Translate("Invalid Parameter '@NumMonths': '{0}'."), paramNumMonths);
						throw new AlfaCoreException(info);
					}

					info = String.Format(SolTr.Translate("Parameter '@NumMonths': '{0}'."), paramNumMonths);
					WriteInfo(info);
				}

				//ADIF-CONNECTION
				Cntx.ModelSource.DB.CreateSystemConnection(Cntx.ModelSource.Alias.ServerOptions.ADIFExecutionTimeout, "ADIF_SyncCalendar");



				// CORE-EXECUTION / PARAMETERS
				Tuple<StringBuilder, StringBuilder> errorAndInfo = tManager.SynchronizeCalendarEvents(
					artifactReference, 
					numMonthsSync);

				// Item1 holds error text and Item2 holds info text; each is logged only when
				// non-empty.
				if (errorAndInfo.Item1 != null && errorAndInfo.Item1.Length > 0)
				{
					WriteError(errorAndInfo.Item1.ToString());
				}
				if (errorAndInfo.Item2 != null && errorAndInfo.Item2.Length > 0)
				{
					WriteInfo(errorAndInfo.Item2.ToString());
				}

			}
			catch (Exception anException)
			{
				// Exceptions go to both the application log and the job log and are not rethrown.
				LogHelper.WriteError(LogSubjects.Application, anException.Message, anException);

				WriteError(anException);
			}
			finally
			{
				//ADIF-CONNECTION
				try
				{
					// Also runs when the job stopped before the connection was opened. Any
					// exception from closing is ignored, so EndHartbeat, EndLog and EndExecute
					// still run.
					Cntx.ModelSource.DB.CloseSystemConnection();
				}
                catch (Exception)
                {
					// Just to ignore the exception.
                }



				EndHartbeat();
				base.EndLog();
				EndExecute();
			}
        }

	}
}
