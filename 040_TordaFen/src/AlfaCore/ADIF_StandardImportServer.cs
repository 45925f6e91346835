/*
 * Polls the database for pending ADIF import jobs and runs them one at a time. ExecuteSemanticWork
 * gets the pending rows, oldest first, through SearchForImportJobs and turns each row into a job.
 * It then passes the batch to ExecuteImportJobs. That method shares one scratch directory, held in
 * tmpDir, across the whole batch: the directory is created first, emptied after every job and
 * deleted at the end.
 */
using System;
using System.Data;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
    public partial class ADIF_StandardImportServer : AlfaServer_ManagerBase
    {
        /// <summary>
        /// Full path of the scratch directory for the current batch. ExecuteImportJobs sets it, and
        /// EmptyTmpDir and DeleteTmpDir read it; both do nothing while it is empty.
        /// </summary>
        private string tmpDir = string.Empty;
        public ADIF_StandardImportServer(AlfaServer aServer, AlfaModelSource aMainMS) :
            base(aServer, aMainMS)
        { }
        protected override LogSubjects LogSubject { get { return LogSubjects.ADIF; } }
        protected override string Name { get { return "ADIF Import Server"; } }
        protected override void BeforeExecute() { }
        /// <summary>
        /// The value is read from the server options each time it is requested, not cached here.
        /// </summary>
        protected override int DueTimeInMilliseconds { get { return _alias.ServerOptions.ADIFQueueManagerSleepTime; } }
        protected override void ExecuteSemanticWork()
        {
            try
            {
                ADIF_StandardImportJobArray serviceArgs = SearchForImportJobs(_ms.DB);

                // An empty result skips ExecuteImportJobs, so no scratch directory is created when
                // nothing is pending.
                if (serviceArgs.Count > 0)
                    ExecuteImportJobs(serviceArgs);
            }
            catch (Exception ex)
            {
                // A failure in the search or the batch setup is logged, not rethrown. The database
                // connection is then pinged and reopened through PingReopen.
                LogHelper.WriteError(LogSubjects.ADIF, "ADIF_ImportServer.RunThread " + ex.Message, ex, false);
                _ms.DB.PingReopen("ADIF_ImportServer.IsDBConnectionValid", AlfaServer.IsServerReady);
            }
        }
        protected override void AfterExecute()
        {
            //do nothing
        }

        private ADIF_StandardImportJobArray SearchForImportJobs(AlfaDatabase db)
        {
            ADIF_StandardImportJobArray jobs = new ADIF_StandardImportJobArray();

            // Only rows with the pending status are read. They are ordered by UPLOADTIME, so the
            // oldest upload runs first.
            string fromClause = string.Format(@"SELECT A_UID, USERNAME, UPLOADTIME, FILENAME, WATERSIGN
FROM {0} WHERE JOBSTATUS = '{1}' ORDER BY UPLOADTIME", ADIF_StandardImportManager.ImportJobTable, ADIF_StandardImportManager.JOBSTATUS_PENDING);

            AlfaDataSet ds = db.GetDataSet(fromClause);

            if (AlfaDataSet.IsNullOrEmpty(ds)) return jobs;

            for (int i = 0; i < ds.Count; i++)
            {
                ADIF_StandardImportJob job = new ADIF_StandardImportJob(ds.GetString(i, "FILENAME"));
                job.UID = ds.GetString(i, "A_UID");
                job.UserName = ds.GetString(i, "USERNAME");
                // fromClause is reused here to hold the WATERSIGN text that builds the job's
                // ADIF_WaterSign.
                fromClause = ds.GetString(i, "WATERSIGN");
                job.WaterSign = new ADIF_WaterSign(fromClause);

                jobs.Add(job);
            }

            return jobs;
        }
        public void ExecuteImportJobs(ADIF_StandardImportJobArray jobs)
        {
            // One directory is created for each batch, not for each job.
            tmpDir = CreateTmpDir();

            try
            {
                for (int i = 0; i < jobs.Count; i++)
                {
                    try
                    {
                        // A failing job is logged and the loop moves on, so one bad file does not
                        // stop the jobs queued after it.
                        jobs[i].Execute(_ms, tmpDir);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.ADIF, "ADIF_ImportServer.ExecuteImportJobs " + ex.Message, ex, false);
                    }
                    finally
                    {
                        // Runs after every job, whether it failed or not, so files left by one job
                        // never reach the next.
                        EmptyTmpDir();
                    }
                }
            }
            finally
            {
                // Runs even if a job or the loop fails midway. DeleteTmpDir catches its own
                // errors, so this finally cannot hide an earlier exception with a new one.
                DeleteTmpDir();
            }
        }
        private string CreateTmpDir()
        {
            //generate tmpDir
            string tmpSubDir = AlfaGuid.New() + @"\";

            DirectoryInfo di = new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath + tmpSubDir);
            if (di.Exists)
            {
                FileInfo[] fis = di.GetFiles();
                foreach (FileInfo fi in fis) fi.Delete();
                di.Delete(true);
            }

            di = new DirectoryInfo(AlfaRunTimeEnv.TmpPhysicalPath);
            di = di.CreateSubdirectory(tmpSubDir);

            return di.FullName;
        }
        private void DeleteTmpDir()
        {
            try
            {
                if (string.IsNullOrEmpty(tmpDir)) return;

                DirectoryInfo di = new DirectoryInfo(tmpDir);
                if (!di.Exists) return;

                // Files are deleted one by one before the recursive Delete. Errors go only to the
                // debug log, so cleanup never throws to the caller.
                FileInfo[] fis = di.GetFiles();
                foreach (FileInfo fi in fis) fi.Delete();

                di.Delete(true);
            }
            catch(Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex, false);
            }
        }
        private void EmptyTmpDir()
        {
            try
            {
                if (string.IsNullOrEmpty(tmpDir)) return;

                DirectoryInfo di = new DirectoryInfo(tmpDir);
                if (!di.Exists) return;

                // Only files directly in the directory are removed. Subdirectories a job creates
                // stay until DeleteTmpDir.
                FileInfo[] fis = di.GetFiles();
                foreach (FileInfo fi in fis) fi.Delete();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex, false);
            }
        }
    }
}
