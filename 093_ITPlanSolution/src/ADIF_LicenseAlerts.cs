/*
 * Posts license alerts as one timed broadcast message to the users listed by a named report. The
 * OnProcess handler reads @ReportName, @WarningPeriod (default 30) and @AlertPeriod (default 10).
 * It then gets the alert text from the license manager and collects user references from the
 * report's query. A missing report name, an empty alert or an empty recipient list stops the
 * handler with a log entry and creates no message. The message and its recipient links are created
 * inside one in-memory transaction.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ITPlanSolution
{
    [AlfaClass("ADIF_ImportHandler")]
    public class ADIF_LicenseAlerts : AlfaExecutable
    {
        /// <summary>
        /// This caps how many report rows are examined, not how many users are kept. Rows that
        /// don't resolve to a user still use up one of the ten places.
        /// </summary>
        private int _iMaxUserCount = 10;
        /// <summary>
        /// This is the column used as a fallback source of a row's reference.
        /// </summary>
        private string _REFSTR = "REFSTR";

        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void ValidateAndSendLicenseAlerts(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            string sReportName = anImport.Arguments.UserArgs.Get("@ReportName");
            int iWarningPeriod = anImport.Arguments.UserArgs.GetInt("@WarningPeriod", 30);
            int iAlertPeriod = anImport.Arguments.UserArgs.GetInt("@AlertPeriod", 10);

            //Get the Input report name and validate it
            if (string.IsNullOrWhiteSpace(sReportName))
            {
                // A missing report name is written to the info and error logs and to the import
                // log as an error. An empty alert only produces a warning.
                string sMsg = Tr.Translate("There are no valid report name mentioned.");
                LogHelper.WriteInfo(LogSubjects.License, sMsg);
                LogHelper.WriteError(LogSubjects.License, sMsg);
                anImport.LogWriter.WriteError(sMsg);
                return;
            }

            //Check the license alerts
            string sAlert = CheckLicenseAlert(iWarningPeriod);
            // An empty or whitespace alert means there is nothing to send.
            if (string.IsNullOrWhiteSpace(sAlert))
            {
                string sMsg = Tr.Translate("There no license alerts !");
                LogHelper.WriteInfo(LogSubjects.License, sMsg);
                anImport.LogWriter.WriteWarning(sMsg);
                return;
            }

            //Get the list of users to send this alert (Query Output list)
            List<AlfaReference> lstPersons = GetUserIDsToSendAlert(sReportName);
            if (!lstPersons.Any())
            {
                string sMsg = string.Format(Tr.Translate("There are no valid userIDs to add the alert message - \"{0}\"."), sAlert);
                LogHelper.WriteInfo(LogSubjects.License, sMsg);
                LogHelper.WriteError(LogSubjects.License, sMsg);
                anImport.LogWriter.WriteError(sMsg);
                return;
            }

            //Send the alert as broadcast messages to all the users
            RegisterAlertToUsers(sAlert, lstPersons, iAlertPeriod);

            return;
        }

        private string CheckLicenseAlert(int iWarningPeriod)
        {
            // The returned text becomes the message body unchanged, and the warning period in days
            // is passed straight through.
            return AlfaRunTimeEnv.LicenseManager.GetLicenseAlerts(iWarningPeriod);
        }

        private List<AlfaReference> GetUserIDsToSendAlert(string sReportName)
        {
            List<AlfaReference> lstPersons = new List<AlfaReference>();

            AlfaReport report = (AlfaReport)Cntx.ModelSource.ReportManager.GetReport(sReportName);
            // The report's query runs with an empty string and empty references as its arguments.
            AlfaDataSet dsUsers = new CustomReportExecutor(Cntx.ModelSource).ExecuteQuery(report.Query, string.Empty, AlfaReference.Empty, AlfaReference.Empty, null);

            if(dsUsers == null || dsUsers.Rows.Count <= 0)
			{
                return lstPersons;
			}

            // With 25 rows, 10 are examined, and with 4 rows, all 4 are examined.
            int iReportCount = dsUsers.Rows.Count >= _iMaxUserCount ? _iMaxUserCount : dsUsers.Rows.Count;

            bool bIsFirstColumnReference = dsUsers.Columns.Contains(_REFSTR);
            int iLoopCounter;
            for (iLoopCounter = 0; iLoopCounter < iReportCount; iLoopCounter++)
            {
                // The row's own reference is tried first, then the REFSTR column if the dataset
                // has one. Rows with neither are skipped.
                AlfaReference userReference = dsUsers.Rows[iLoopCounter].Reference;

                if(AlfaReference.IsNullOrEmpty(userReference))
				{
                    if (bIsFirstColumnReference)
                    {
                        userReference = dsUsers.GetReference(iLoopCounter, _REFSTR);
                    }

                    if(AlfaReference.IsNullOrEmpty(userReference))
					{
                        continue;
                    }
				}

                // Only references whose class name equals AlfaUser's class, ignoring case, are
                // kept.
                if(string.Equals(Cntx.FindClassById(userReference.ClassId).Name, AlfaUser.AlfaClass, StringComparison.OrdinalIgnoreCase))
                {
                    lstPersons.Add(userReference);
                }
            }

            return lstPersons;
        }

        private void RegisterAlertToUsers(string sAlert, List<AlfaReference> lstPersons, int iAlertPeriod)
		{
            if (string.IsNullOrWhiteSpace(sAlert) || !lstPersons.Any())
			{
                return;
			}

            // bCommit becomes true only after the message and all relations are created. The
            // finally block ends the transaction, committing only in that case.
            Cntx.ModelSource.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                // Using database time ties the display window to the database clock. END_DATE is
                // start plus iAlertPeriod days, so 10 shows the message for ten days.
                DateTime dtCurrentDateTime = AlfaSql.GetCurrentDbDateTime_AsDateTime(Cntx.ModelSource);
                AlfaInstance anBroadCastMsgInst = Cntx.CreateInstance("ALFA_BROADCAST_MESSAGE");
                anBroadCastMsgInst.PutValue("MESSAGE", sAlert);
                anBroadCastMsgInst.PutValue("IS_HTML", false);
                anBroadCastMsgInst.PutValue("START_DATE", dtCurrentDateTime);
                anBroadCastMsgInst.PutValue("END_DATE", dtCurrentDateTime.AddDays(iAlertPeriod));
                anBroadCastMsgInst.PutValue("IS_TIMED_MESSAGE", true);

                // One message is shared, and each user gets a TO_USERS relation to it.
                lstPersons.ForEach(item =>
                {
                    AlfaReference usersRef = item;
                    Cntx.AddRelation(anBroadCastMsgInst.Reference, "TO_USERS", usersRef);
                });
                bCommit = true;
            }
            catch(Exception ex)
            {
                // The exception is logged and swallowed, so the caller returns normally and the
                // transaction is ended without commit.
                LogHelper.WriteError(LogSubjects.License, ex.Message, ex);
            }
            finally
            {
                Cntx.ModelSource.EndInMemoryTransaction(bCommit);
            }
        }
    }
}
