/*
 * Client side of a server job. ReadBaseArguments reads the idletime option, and
 * GetUserCommandLineArguments turns the user arguments back into XML. ExecuteJobLocal instead runs
 * the job in this process through reflection. GetJobLogFromServer polls the log table named after
 * rpc.Uid that AlfaServerExecutable fills, keeping the last RECID between polls. DropJobLogTable
 * then removes that table.
 */
using QuanoLix;
using AlfaCore;
using AlfaInterfaceCommon;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace StandardServerJobs
{
    public class AlfaServerExecutable_Console : AlfaInterface
    {
        protected RemoteProcedureCall rpc;
        /// <summary>
        /// A value of -1 means nothing has been read yet, so the first poll fetches the whole
        /// table. After that it holds the highest RECID already passed on.
        /// </summary>
        protected int lastLogId = -1;
        protected int idleTime = 60;
        protected bool bDropLogTable = true;

        public AlfaServerExecutable_Console(IServiceProvider serviceProvider) : base(serviceProvider) { }

        /// <summary>
        /// An unparsable value is logged and leaves idleTime as it was. Any result of 60 or less
        /// becomes 60. Example: 30 gives 60, while 120 stays 120.
        /// </summary>
        protected virtual void ReadBaseArguments()
        {
            // idletime - (опция) метод не возвращается до завершения выполнения процесса (работа в синхронном режиме) 
            string value = arguments.ResultArguments["idletime"];
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    this.idleTime = int.Parse(value);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
                }
                if (this.idleTime <= 60)
                    this.idleTime = 60;
            }
        }

        /// <summary>
        /// Copies every key and value of the parsed arguments into an AlfaNameValueCollection, the
        /// same type BeginExecute uses to read RPC arguments, and returns it as XML.
        /// </summary>
        protected virtual string GetUserCommandLineArguments()
        {
            NameValueCollection userArgs = arguments.ResultArguments;
            AlfaNameValueCollection argsCopy = new AlfaNameValueCollection(userArgs.Count);
            for (int i = 0; i < userArgs.Count; i++)
            {
                string key = userArgs.GetKey(i);
                string value = userArgs[key];
                argsCopy[key] = value;
            }
            return argsCopy.GetXml();
        }
        /// <summary>
        /// Finds the job class by assembly and class name and creates it through a parameterless
        /// constructor, public or not. It then passes ms.Context to the job's SetContext method and
        /// rpc to the named public method. Because the context log writer is set first, a job built
        /// on AlfaServerExecutable writes its local log through logWriter. ExitCode becomes 0 only
        /// if that method returns without throwing.
        /// </summary>
        protected virtual void ExecuteJobLocal()
        {
            rpc.GenerateUid();
            ms.Context.LogWriter = logWriter;

            // получаем класс
            Type job = ms.AssemblyManager.GetClass(rpc.Assembly, rpc.Class);
            if (job == null)
                throw new Exception(string.Format(Tr.Translate("Class {0}.{1} is undefined or not found."), rpc.Assembly, rpc.Class));

            // получаем метод
            MethodInfo miExecute = job.GetMethod(rpc.Method);
            if (miExecute == null)
                throw new Exception(string.Format(Tr.Translate("Method {0}.{1}.{2} is not found."), rpc.Assembly, rpc.Class, rpc.Method));

            // создание интерфейсного класса - конструктор без параметров
            object jobObj = job.InvokeMember("",
                BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                null,
                null);

            // Выполняем методы
            object[] parameters;

            // устанавливаем переменную контекста
            MethodInfo miSetCntx = jobObj.GetType().GetMethod("SetContext", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (miSetCntx == null)
                throw new Exception(string.Format(Tr.Translate("Method 'SetContext' has not been found in {0}.{1}."), rpc.Assembly, rpc.Class));
            parameters = new object[] { ms.Context };
            miSetCntx.Invoke(jobObj, parameters);

            // запускаем главный метод на выполнение
            parameters = new object[] { rpc };
            miExecute.Invoke(jobObj, parameters);

            // устанавливаем код выхода
            rpc.ExitCode = 0;
        }
        /// <summary>
        /// Returns true when new rows were read. Each row goes to logWriter in RECID order. A
        /// status of exactly FINISHED sets isJobFinished, and EXCEPTION sets ExitCode to 1. Query
        /// errors are logged and return false, the same as a poll with no new rows.
        /// </summary>
        protected virtual bool GetJobLogFromServer(ref bool isJobFinished)
        {
            string sql = "";
            if (lastLogId == -1)
            {
                sql = string.Format("SELECT * FROM {0} ORDER BY RECID", rpc.Uid);
            }
            else
            {
                sql = string.Format("SELECT * FROM {0} WHERE RECID > {1} ORDER BY RECID", rpc.Uid, lastLogId);
            }
            try
            {
                AlfaCore.AlfaDataSet ds = ms.GetDataSetSql(sql);
                if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(ds))
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        lastLogId = ds.GetInt(i, "RECID");
                        DateTime dt = ds.GetDate(i, "TIME");
                        string jobStatus = ds.GetString(i, "JOBSTATUS");
                        string message = ds.GetString(i, "MESSAGE");
                        logWriter.DirectWrite(dt, jobStatus, message);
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
                    return false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
            }
            return false;
        }
        /// <summary>
        /// Does nothing when bDropLogTable is false. A failed drop is only logged.
        /// </summary>
        protected virtual void DropJobLogTable()
        {
            if (!bDropLogTable)
                return;
            string sql = string.Format("DROP TABLE {0}", rpc.Uid);
            try
            {
                ms.ExecuteNativeSqlDirect(sql, true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
            }
        }
    }
}
