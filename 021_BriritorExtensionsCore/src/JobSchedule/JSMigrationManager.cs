/*
 * Runs job-schedule data migrations after a model update. Each step is chosen by comparing the
 * helper's product version, as an integer, with fixed thresholds. Below 10051, the executing user
 * is copied from the creation user. Below 10060, workflow arguments, publication arguments and
 * executing-user profiles are migrated in that order, and each step logs its migrated count. An
 * exception stops the remaining steps, is logged and is not rethrown, so callers see the result
 * only in the log.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using Briritor.Extensions.Helpers;
using System;
using System.Linq;

namespace Briritor.Extensions.Core.JobSchedule
{
    public class JSMigrationManager
    {
        public static void ExecuteMigrationAfterUpdateMM(IAlfaContext aCntx, AlfaMMDesignHelper aHelper)
        {
            aHelper.DesignManager.Tracer.WriteLogInfo("Start ExecuteMigrationAfterUpdateMM - JobScheduleMigration");
            try
            {
                #region Copy Executing User from CREATION_USER
                // The thresholds are checked independently, so a model below 10051 runs this step
                // and every later one.
                if ((int)aHelper.ProductVersion < 10051)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("Start CopyExecutingUser");
                    CopyExecutingUser(aHelper);
                    aHelper.DesignManager.Tracer.WriteLogInfo("CopyExecutingUser Completed");
                }
                #endregion
                #region Split Migration- 10.6
                if ((int)aHelper.ProductVersion < 10060)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("Start MigrateWorkFlowArgs");
                    int count1 = JSUtility.MigrateWorkFlowArgs(aCntx);
                    aHelper.DesignManager.Tracer.WriteLogInfo("Number of migrated objects " + count1.ToString());
                    aHelper.DesignManager.Tracer.WriteLogInfo("MigrateWorkFlowArgs Completed");
                }

                if ((int)aHelper.ProductVersion < 10060)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("Start MigratePublicationArgs");
                    int count2 = JSUtility.MigratePublicationArgs(aCntx);
                    aHelper.DesignManager.Tracer.WriteLogInfo("Number of migrated objects " + count2.ToString());
                    aHelper.DesignManager.Tracer.WriteLogInfo("MigratePublicationArgs Completed");
                }

                if ((int)aHelper.ProductVersion < 10060)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("Start MigrateExecutingUserProfile");
                    int count3 = JSUtility.MigrateExecutingUserProfile(aCntx, aHelper);
                    aHelper.DesignManager.Tracer.WriteLogInfo("Number of migrated objects " + count3.ToString());
                    aHelper.DesignManager.Tracer.WriteLogInfo("MigrateExecutingUserProfile Completed");
                }

                #endregion
                aHelper.DesignManager.Tracer.WriteLogInfo("JobScheduleMigration Completed");
            }
            catch (Exception ex)
            {
                aHelper.DesignManager.Tracer.WriteLogInfo($"Error from ExecuteMigrationAfterUpdateMM - JobScheduleMigration {ex.GetCombinedMessageFromAllExceptions()}");
            }
            aHelper.DesignManager.Tracer.WriteLogInfo("End ExecuteMigrationAfterUpdateMM - JobScheduleMigration");
        }
        private static void CopyExecutingUser(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;
            // Fills only rows whose EXECUTINGUSER is NULL, using the PERSON REFSTR whose USER_NAME
            // equals the row's CREATION_USER. Rows whose creator has no matching person stay NULL.
            // A rerun leaves values that are already set unchanged.
            string updateQuery = "UPDATE ALFA_JOB_SCHEDULE SET EXECUTINGUSER=(SELECT REFSTR FROM PERSON P WHERE P.USER_NAME=CREATION_USER) WHERE EXECUTINGUSER IS NULL";
            ms.ExecuteNativeSqlDirect(updateQuery);
        }
    }
}
