using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using QuanoLix;
using System.Resources;
using System.Buffers;
using System.Data.Common;
using System.DirectoryServices;
using DirectoryServices = System.DirectoryServices;
using System.Text;
using System.Collections.Concurrent;

namespace AlfaCore
{
    ///<summary>
    /// Provides an abstract intermediate base class that encapsulates generic
    /// functionality associated with a database connection specific for Alfacore.
    /// Derived classes then have to override the abstract methods for connection management 
    ///</summary>
    public abstract partial class AlfaDatabase : AlfaCore.ModelSource.ModelSourceServices.IAlfaDatabaseQueryService, IDisposable
    {
        #region Fields
    
        /// <summary>
        /// Globally unique identifier of the database.
        /// </summary>
        public string AlfaDatabaseId = "";

        public enum UsageModes
        {
            Admin,
            User,
            ReadOnlyUser,
        }
        //logging fields
        protected string LogFileName = "";

        protected int version = 2012;

        protected AlfaDbDriverSubType driverSubType = AlfaDbDriverSubType.Unspecified;

        protected string userName = "BRIRITOR";

        /// <summary>
        /// A new GUID per instance identifies this connection in log output.
        /// </summary>
        protected string ConnId = System.Guid.NewGuid().ToString();
        internal string ConnectionIdPrefix
        {
            get;
            set;
        } = "";

        /// <summary>
        /// The mode of currently used connection
        /// </summary>
        protected UsageModes usageMode = UsageModes.User;

        /// <summary>
        /// Unique transaction identificator, used to manage temporary tables 
        /// </summary>
        protected string transactionID = "";
        // execute command timeout
        protected int connTimeOut = 60;


        protected string classTableName = "ALFACLASS";
        protected string idTableName = "ALFAINSTID";
        protected string sessionDelTable = "ALFA_ASESSION_DELETES";
        protected string auditTrTable = "ALFA_USER_AUDIT";
        protected string transLogTable = "ALFA_TR_LOG";

        protected string lastConnectionString = "";

        protected int defaultStringLength = 100;

        protected string usageInfo = "";

        protected string lockGuid = "";
        protected string mmGuid = "";
        protected bool bCheckDBLock = true;

        protected bool bCheckDbCompatibility = true;

        /// <summary>
        /// Static, so a single mutex is shared by every database instance in the process.
        /// </summary>
        protected static Mutex TransactionMutex = new Mutex(false);

        protected string guid = AlfaGuid.New();
        #endregion

        /// <summary>
        ///  Drop a primary key on the table associated with the instances of the class.
        /// </summary>
        /// <param name="aClass">a class object</param>
        public void DropClassPrimaryKey(AlfaClass aClass)
        {
            string tableName = aClass.DBTableName;
            string primaryKev = aClass.DBPrimaryKey;

            string strSQL = "ALTER TABLE " + tableName + " DROP CONSTRAINT " + primaryKev;
            // Errors when dropping the primary key constraint reach the caller, unlike the index
            // drop below.
            ExecuteSql(strSQL);

            //drop reference index
            if (driverType == AlfaDbDriverType.Oracle)
            {
                // Oracle index names are schema-level, so the table name is not part of the DROP
                // INDEX statement.
                strSQL = $"DROP INDEX CLASS_KEY_{aClass.Id}_REF";
                try
                {
                    //this is an internal index optimization, it is safe to ignore any error
                    ExecuteSql(strSQL);
                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                }
            }
            else
            {
                // Other platforms address the index through its table, as "table.index".
                strSQL = $"DROP INDEX {tableName}.CLASS_KEY_{aClass.Id}_REF";
                try
                {
                    //this is an internal index optimization, it is safe to ignore any error
                    ExecuteSql(strSQL);
                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                }
            }
        }
        public virtual void CreateSP_RebuildTableIndices()
        {
        }
        public virtual void RebuildTableIndices(string aTableName = "")
        {
        }
        public virtual void DeleteClassIntegrityTrigger(AlfaClass aClass)
        {
            // Trigger name derived from the class ID, e.g. class 42 gives C42_INTEGRITY. A missing
            // trigger is only logged.
            string trigger_name = $"C{aClass.Id}_INTEGRITY";
            try
            {
                DeleteTrigger(trigger_name);
            }
            catch (System.Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }

        }
        public void DeleteRelationsIntegrityTrigger()
        {
            string trigger_name = "REL_INTEGRITY_TRIGGER";
            try
            {
                DeleteTrigger(trigger_name);
            }
            catch (System.Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }
        }
        ///<summary>
        /// Releases allocated resources
        ///</summary>
        protected virtual void Dispose(bool disposing)
        {
            LogHelper.WriteDebug(LogSubjects.Core, "AlfaDatabase.Dispose was called");

            if (!_disposed)
            {
                if
                (disposing)
                {
                    // Switching back to admin needs an open connection, so this runs before the
                    // transaction and connection are disposed.
                    if (conn?.State == System.Data.ConnectionState.Open)
                        UseAsAdmin();

                    // The transaction is disposed before its connection so it is released while
                    // the connection is still usable.
                    trans?.Dispose();
                    if (conn != null)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, "Connection Dispose for connection " + GetConnectionID(conn));
                        conn.Dispose();
                    }
                    DbReader?.Dispose();
                }
                // The flag is set even when called with disposing false, so later calls do
                // nothing.
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because managed resources were already released by the
            // call above.
            System.GC.SuppressFinalize(this);
        }
        protected AlfaDatabase()
        {
        }

        public virtual string GetCollateClause(int lcid)
        {
            return string.Empty;
        }
        public virtual string GetConvertToUnicodeStringQueryExpression(string fieldExpression, AlfaValueType valueType)
        {
            return fieldExpression;
        }

        /// <summary>
        /// get in expression for <paramref name="alfaRefs"/> as string. Example: "'1','20', '3', '2000'"
        /// </summary>
        /// <param name="alfaRefs"></param>
        /// <returns></returns>
        public virtual string GetInExpressionForAlfaReferenceList(IEnumerable<AlfaReference> alfaRefs)
        {
            // With null or no references the result is the literal '' so the SQL "IN ('')" stays
            // valid and matches nothing.
            var inExpression = "''";
            if (alfaRefs != null)
            {
                var enumerable = alfaRefs.ToList();

                // A count of zero keeps the empty-string fallback; one reference skips the join.
                switch (enumerable.Count)
                {
                    case 1:
                        inExpression = enumerable[0].ToSqlString();
                        break;
                    case > 1:
                        // This joins the original sequence again rather than the list, so a lazy
                        // sequence is enumerated a second time here.
                        inExpression = string.Join(",", alfaRefs.Select(r => r.ToSqlString()));
                        break;
                }
            }
            return inExpression;
        }

        /// <summary>
        /// Splits <paramref name="alfaRefs"/> into chunks no larger than <see cref="MaxNumberElementsInInExpression"/>, or returns them whole if there is no limit.
        /// </summary>
        /// <param name="alfaRefs"></param>
        /// <returns></returns>
        public IEnumerable<IEnumerable<AlfaReference>> GetSizeAwareSequenceChunksForInExpression(IEnumerable<AlfaReference> alfaRefs)
        {
            // A limit of zero or less means no chunking: the whole sequence comes back as one
            // chunk.
            var inChunkSize = MaxNumberElementsInInExpression;
            if (inChunkSize > 0)
            {
                // With a limit of 1000 and 2500 references this yields chunks of 1000, 1000 and
                // 500, one IN list each.
                foreach (var chunk in alfaRefs.Chunk(inChunkSize))
                {
                    yield return chunk;
                }
            }
            else
            { yield return alfaRefs; }
        }
        public IEnumerable<string> GetSizeAwareInExpressions(IEnumerable<AlfaReference> alfaRefs)
        {
            // Chunking is lazy, so nothing is enumerated until the caller iterates the returned IN
            // lists.
            foreach (var chunk in GetSizeAwareSequenceChunksForInExpression(alfaRefs))
            {
                yield return GetInExpressionForAlfaReferenceList(chunk);
            }
        }
        public (string, StringBuilder) GetTemporaryTableQuery(IEnumerable<AlfaReference> values, bool bGeneratePrimaryKey = false)
        {
            return GetTemporaryTableQuery(values, null, bGeneratePrimaryKey);
        }
        /// <summary>
        /// returns the temporary table query for common db platforms with the queries : create table #table_name (VALUE VARCHAR(20)); and insert into #table_name select .... If another platform needs other queries, then need to be overridden in the corresponding objects (ex: AlfaOracleDatabase.cs)
        /// </summary>
        /// <param name="values"></param>
        /// <param name="bGeneratePrimaryKey">bGeneratePrimaryKey</param>
        /// <returns>
        /// list of items : first item = table name and second item = string builder with queries
        /// </returns>
        public virtual (string, StringBuilder) GetTemporaryTableQuery(IEnumerable<AlfaReference> values, string tempTableEnding, bool bGeneratePrimaryKey = false)
        {
            // Without an explicit ending the table is named after the transaction ID, so two calls
            // in the same transaction without an ending produce the same table name.
            var tempTableName = $"#{tempTableEnding ?? transactionID}";

            var primaryKeyQuery = string.Empty;
            if (bGeneratePrimaryKey)
            {
                // A primary key makes the insert fail on duplicate references.
                primaryKeyQuery = " PRIMARY KEY ";
            }

            // VALUE is VARCHAR(20), so every reference SQL string must fit into 20 characters.
            var builder = new StringBuilder($" CREATE TABLE ").Append(tempTableName).Append("(VALUE VARCHAR(20)").Append(primaryKeyQuery).AppendLine(");")
                .AppendLine($" INSERT INTO ").AppendLine(tempTableName).Append(" SELECT ");

            var valuesUnion = " UNION ALL SELECT ";

            // Values are joined as "SELECT a UNION ALL SELECT b ...". An empty sequence leaves a
            // bare SELECT, which is not a valid statement.
            builder.AppendJoin(valuesUnion, values.Select(el => el.ToSqlString())).AppendLine(";");
            return (tempTableName, builder);
        }
        /// <summary>
        /// Creates the view that calculates the properties after an ALG
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="queryText"></param>
        public virtual void CreateCalculatedPropertyView(string viewName, string queryText)
        {
            ArgumentException.ThrowIfNullOrEmpty(viewName, nameof(viewName));
            ArgumentException.ThrowIfNullOrEmpty(queryText, nameof(queryText));
            // The view is dropped first so that calling this again replaces the definition instead
            // of failing on an existing name.
            DeleteView(viewName);
            // Closing brackets in the name are doubled so the bracket-quoted identifier cannot be
            // ended early.
            string strSQL = "CREATE VIEW [" + viewName.Replace("]", "]]") + "] AS " + queryText + ";";
            ExecuteSql(strSQL);
        }

        /// <summary>
        /// Marked obsolete as an error, so any call fails to compile. The tempTableName argument is
        /// ignored.
        /// </summary>
        [Obsolete("use GetTemporaryTableQuery", true)]
        public StringBuilder GetTemporaryTableQuery(string tempTableName, IEnumerable<AlfaReference> values)
        {
            return GetTemporaryTableQuery(values).Item2;
        }

    }

}
