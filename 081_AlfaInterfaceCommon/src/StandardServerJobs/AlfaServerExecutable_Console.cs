/*
 * Runs an application-server job described by a RemoteProcedureCall from a console executable that
 * builds on the base interface's parsing and model source. The job class is loaded from the model
 * source's assembly manager and invoked in-process by reflection, after its context is set.
 * Progress rows are read from a log table named after the call's Uid and copied into the log
 * writer. The rpc field is shared state: ExecuteJobLocal generates its Uid and sets ExitCode to 0
 * on success, GetJobLogFromServer may set ExitCode to 1, DropJobLogTable drops the table named by
 * the Uid, and RebuildTableIndices runs only while ExitCode is 0.
 */
#region Using statements

using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;

#endregion

namespace AlfaInterfaceCommon.StandardServerJobs
{
    /// <summary>
    /// Generic console interface for Briritor application server jobs.
    /// </summary>
    public abstract partial class AlfaServerExecutable_Console : AlfaInterface
    {
        #region Members

        // Remote Procedure Call object
        protected RemoteProcedureCall rpc;
        /// <summary>
        /// Highest RECID already copied from the job log table; -1 means nothing has been read yet.
        /// </summary>
        protected int lastLogId = -1;
        /// <summary>
        /// Default idle time; ReadBaseArguments never leaves it below 60.
        /// </summary>
        protected int idleTime = 60;
        /// <summary>
        /// When false, DropJobLogTable keeps the job log table.
        /// </summary>
        protected bool bDropLogTable = true;

        #endregion

        public AlfaServerExecutable_Console(IServiceProvider serviceProvider) : base(serviceProvider) { }

        #region Methods

        /// <summary>
        /// Reads the .bat command line arguments
        /// </summary>
        protected virtual void ReadBaseArguments()
        {
            // A value that cannot be parsed keeps the default and is only debug-logged; any value
            // up to 60 is raised to 60, so 30 becomes 60 and 120 stays 120.
            string idleTimeStr = this.arguments.ResultArguments["idletime"];
            if (!string.IsNullOrEmpty(idleTimeStr))
            {
                try
                {
                    this.idleTime = int.Parse(idleTimeStr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                }
                // test minimum value
                if (this.idleTime <= 60)
                {
                    this.idleTime = 60;
                }
            }
        }

        protected virtual string GetUserCommandLineArguments()
        {
            // Copies every parsed argument into a new collection and returns it as XML, for
            // example for passing the arguments on with the job.
            NameValueCollection collection = this.arguments.ResultArguments;
            AlfaNameValueCollection uca = new AlfaNameValueCollection(collection.Count);

            for (int i = 0; i < collection.Count; ++i)
            {
                string key = collection.GetKey(i);
                string value = collection[key];
                uca[key] = value;
            }

            return uca.GetXml();
        }

        /// <summary>
        /// Executes the job
        /// </summary>
        protected virtual void ExecuteJobLocal()
        {
            // The Uid is generated before the run, and the log writer is attached to the model
            // source context the job will receive.
            this.rpc.GenerateUid();
            this.ms.Context.LogWriter = this.logWriter;

            Type jobType = this.ms.AssemblyManager.GetClass(this.rpc.Assembly, this.rpc.Class);
            if (jobType == null)
            {
                throw new Exception(string.Format(Tr.Translate("Class {0}.{1} is undefined or not found."), rpc.Assembly, rpc.Class));
            }
            // Get method info
            MethodInfo methodInfo = jobType.GetMethod(rpc.Method);
            if (methodInfo == null)
            {
                throw new Exception(string.Format(Tr.Translate("Method {0}.{1}.{2} is not found."), rpc.Assembly, rpc.Class, rpc.Method));
            }
            // Create an instance of the job object
            object jobObj = jobType.InvokeMember("", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null);
            // Get SetContext method info
            MethodInfo setContextMethod = jobObj.GetType().GetMethod("SetContext", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (setContextMethod == null)
            {
                throw new Exception(string.Format(Tr.Translate("Method 'SetContext' has not been found in {0}.{1}."), rpc.Assembly, rpc.Class));
            }
            // Invoke SetContext method just to set context for the job object
            setContextMethod.Invoke(jobObj, new object[] { this.ms.Context });
            // Invoke job execution method
            methodInfo.Invoke(jobObj, new object[] { rpc });
            // ExitCode is set to 0 only if the job method returned without throwing.
            this.rpc.ExitCode = 0;
        }

        protected virtual bool GetJobLogFromServer(ref bool isJobFinished)
        {
            string command = "";
            // The first poll reads all rows; later polls only read newer rows, for example RECID >
            // 5 after row 5 has been copied.
            if (this.lastLogId == -1)
            {
                command = string.Format("SELECT * FROM {0} ORDER BY RECID", this.rpc.Uid);
            }
            else
            {
                command = string.Format("SELECT * FROM {0} WHERE RECID > {1} ORDER BY RECID", rpc.Uid, lastLogId);
            }

            try
            {
                AlfaDataSet jobLogDataSet = this.ms.GetDataSetSql(command);
                // Returns true only when new rows were copied; a FINISHED row sets the caller's
                // flag, an EXCEPTION row sets ExitCode to 1, and a query error is debug-logged and
                // reported as no new rows.
                if (!AlfaDataSet.IsNullOrEmpty(jobLogDataSet))
                {
                    for (int i = 0; i < jobLogDataSet.Count; i++)
                    {
                        this.lastLogId = jobLogDataSet.GetInt(i, "RECID");
                        DateTime time = jobLogDataSet.GetDate(i, "TIME");
                        string jobStatus = jobLogDataSet.GetString(i, "JOBSTATUS");
                        string message = jobLogDataSet.GetString(i, "MESSAGE");

                        this.logWriter.DirectWrite(time, jobStatus, message);

                        if (jobStatus.Equals("FINISHED"))
                        {
                            isJobFinished = true;
                        }

                        if (jobStatus.Equals("EXCEPTION"))
                        {
                            this.rpc.ExitCode = 1;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
                return false;
            }
        }

        protected virtual void DropJobLogTable()
        {
            // Nothing happens without a call object or when dropping is disabled; a failing DROP
            // is only debug-logged.
            if (this.rpc == null || !bDropLogTable) return;

            string command = string.Format("DROP TABLE {0}", this.rpc.Uid);
            try
            {
                this.ms.ExecuteNativeSqlDirect(command, true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }
        }

        /// <summary>
        /// Rebuilds the indices and creates statistics based on the table access.
        /// </summary>
        protected virtual void RebuildTableIndices()
        {
            //If the job has not completed successfully, skip the rebuild.
            if (this.rpc.ExitCode != 0) return;

            // The read, write and index table lists come straight from the arguments and go into
            // one usage object.
            string readTables = this.arguments.ResultArguments["readtables"];
            string writeTables = this.arguments.ResultArguments["writetables"];
            string dropIndexes = this.arguments.ResultArguments["indextables"];

            DatabaseTablesUsage tu = new();
            tu.Add(readTables, writeTables, dropIndexes);

            Dictionary<string, string> argsDict = this.arguments.ResultArguments.ToDictionary();

            this.ms.RebuildTableIndices(tu, argsDict);
        }
        #endregion

    }
}
