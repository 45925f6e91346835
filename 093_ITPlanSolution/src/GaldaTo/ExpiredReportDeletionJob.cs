using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;

namespace GaldaTo
{
    /// <summary>
    /// Job to delete expired reports.
    /// Deletes all reports in the IDOC:\SYSTEM\USER_PUBLICATIONS folder with the expiration date less or equal to current date.
    /// </summary>
    [AlfaClass("ClassHandler")]
    public class ExpiredReportDeletionJob : AlfaExecutable
    {               
        /// <summary>
        /// Constructor.
        /// </summary>
        public ExpiredReportDeletionJob() : base()
        {            
        }
        
        /// <summary>
        /// Starts the job.
        /// </summary>
        /// <param name="aBatchJobRef">A reference to the job being executed.</param>
        /// <param name="args">Not used.</param>
        public void Start(AlfaReference aBatchJobRef, string[] args)
        {
            IAlfaLogWriter log = Cntx.LogWriter;

            int count = 0;
            bool commited = false;
            
            // All expired reports are deleted in one transaction; a failure rolls back every
            // deletion and logs a rollback.
            Cntx.StartTransaction();
            try
            {
                DateTime curDate = DateTime.Today;
                                             
                AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT","","");
                // Reports expiring today are included because the comparison is <=. The path
                // pattern is escaped and restricted to entries below the USER_PUBLICATIONS folder.
                sql.Where = "(AND " + "EXPIRE_DATE <= '" + Cntx.GetDateSqlString(curDate) + "'" +
                    " PATH LIKE '" + AlfaSql.GetSqlString("IDOC:\\SYSTEM\\USER_PUBLICATIONS\\%") + "'" + ")";

                AlfaDataSet idocs = Cntx.GetDataSet(sql);

                // The count is taken before deletion and is logged only when the transaction
                // commits.
                count = idocs.Count;
                AlfaRefArray idocRefs = idocs.GetRowsReferences();
                Cntx.ModelSource.DeleteInstances(idocRefs);

                commited = true;
            }
            finally
            {
                Cntx.EndTransaction(commited);
                if (commited)
                {
                    log.WriteInfo(Tr.Translate("--- Deleting expired reports: ") + count.ToString() + Tr.Translate(" deleted"));
                }
                else
                {
                    log.WriteInfo(Tr.Translate("--- Deleting expired reports: ") + Tr.Translate(" transaction rollback"));
                }
            }
        }  
    }
}
