/*
 * Stores and reads rows of the ALFA_OFFLINE_EXECUTION_RESULTS table, each row tracking one offline
 * execution and found by REFSTR, EVENT_REF or ACCESS_TOKEN. An instance fixes a WHERE clause when
 * it is built: by record reference, by validated access token, or by an arbitrary condition
 * through CreateWithCondition. Every SQL statement the instance issues appends that clause, so all
 * reads and writes of one repository hit the same rows. New rows are described through
 * OfflineRecordBuilder, filled later by SaveResult and UpdateAuxiliaryData, read back by GetResult
 * and the other getters, and removed by the delete methods. Static helpers either query by event
 * reference or run named utility reports through GeneralQueryExecutor instead of using a stored
 * clause.
 */
using System;
using System.IO;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Events;
using System.Linq;
namespace PrideRen.OfflineExecution
{
    /// <summary>
    /// Repository for storing and retrieving the offline execution results
    /// </summary>
    internal class OfflineDataRepository : OfflineExecutionStateManager.IOfflineDataStore
    {
        /// <summary>
        /// Column and property names shared by the SQL text built here and by OfflineRecordBuilder,
        /// which writes the *PropName values as instance properties; renaming one changes both the
        /// queries and the stored property.
        /// </summary>
        const string TableName = "ALFA_OFFLINE_EXECUTION_RESULTS";
        const string ResultContentColumnName = "RESULT_CONTENT";
        const string ResultAuxiliaryContentColumnName = "RESULT_AUX_CONTENT";
        const string ExpirationTimeColumnName = "EXPIRATION_TIME";
        const string ResultSuccessColumnName = "RESULT_SUCCESS";
        const string ErrorMessageColumnName = "ERROR_MESSAGE";
        const string RefstrColumnName = "REFSTR";
        const string SerializedContextPropName = "EXEC_CONTEXT";
        const string EventRefPropName = "EVENT_REF";
        const string ExecRefPropName = "EXECUTABLE_REF";
        const string ResultCaptionPropName = "RESULT_CAPTION";
        const string CompletionMessagePropName = "COMPLETION_MESSAGE";
        const string AccessTokenPropName = "ACCESS_TOKEN";
        const string ExecutionTypePropName = "EXEC_TYPE";
        /// <summary>
        /// Utility reports looked up by name through the report manager; when they are not defined,
        /// GetExecutionResults returns null and TryGettingOfflineResult throws.
        /// </summary>
        const string CompletedExecutionsReportName = "CompletedOfflineExecutions_Report";
        const string GetExecutionResultReportName = "OfflineExecutionResult_Report";

        /// <summary>
        /// Parameter names for UpdateResultSql; each appears after '@' in the SQL text and as a key
        /// in SaveResult's parameter collection, so the two must stay equal.
        /// </summary>
        const string ResultStatusParamName = "ResultStatus";
        const string ErrorMessageParamName = "ErrorMessage";
        const string ExpirationTimeParamName = "ExpirationTime";
        const string ResultContentParamName = "ResultContent";
        const string AuxiliaryResultContentParamName = "AuxiliaryResultContent";
        const string EventRefParamName = "EventRef";

        /// <summary>
        /// Built once; the column order is part of the contract with GetExecutionEnvironmentData,
        /// which reads the row by position (0 context, 1 executable ref, 2 type, 3 REFSTR, 4 token,
        /// 5 event ref).
        /// </summary>
        private static readonly string ExecutionEnvironmentDataSelect = "SELECT " +
            string.Join(",", new string[]
            {
                SerializedContextPropName,
                ExecRefPropName,
                ExecutionTypePropName,
                RefstrColumnName,
                AccessTokenPropName,
                EventRefPropName
            }) + " FROM " + TableName;

        /// <summary>
        /// Not readonly because CreateWithCondition assigns it after the private constructor has
        /// run; it starts with " WHERE " and is appended to every statement this instance issues.
        /// </summary>
        private string _whereClause;
        private readonly AlfaDatabase _db;

        internal OfflineDataRepository(AlfaDatabase aDb, AlfaReference aRecordRef) 
        {
            _db = aDb;

            // The reference's SQL string form is concatenated directly after '=' and qualified
            // with the table name.
            var refstr = aRecordRef.ToSqlString();
            _whereClause = " WHERE " + TableName + "." + RefstrColumnName + "=" + refstr;
        }

        private static string GetValidatedExecutionToken(string anExecutionToken)
        {
            // Returns the token unchanged when Base36Utility accepts it; otherwise logs an error
            // and returns a single space, so a caller's filter then compares against " " instead
            // of the supplied text.
            string calculatedAccessToken = " ";

            if (Base36Utility.ValidBase36(anExecutionToken))
            {
                calculatedAccessToken = anExecutionToken;
            }
            else
            {
                LogHelper.WriteError(LogSubjects.General, Tr.Translate("Attempt to access the offline result with hazardous execution ID"));
            }
            return calculatedAccessToken;
        }

        internal OfflineDataRepository(AlfaDatabase aDb, string anExecutionToken)
        {
            _db = aDb;
            var calculatedRefToken = GetValidatedExecutionToken(anExecutionToken);
            // The token, or the single-space substitute, is placed between quotes in the filter on
            // ACCESS_TOKEN.
            _whereClause = " WHERE " + TableName + "." + AccessTokenPropName + "='" + calculatedRefToken + "'";
        }

        /// <summary>
        /// Leaves _whereClause null; only CreateWithCondition calls it, and it sets the clause in
        /// the same expression.
        /// </summary>
        private OfflineDataRepository(AlfaDatabase aDb) 
        {
            _db = aDb;
        }

        ///<summary>Class name</summary>
        private static string ClassName { get { return TableName; } }

        private string UpdateResultSql
        {
            get
            {
                return "UPDATE " + TableName + " SET " +
                        " " + ResultSuccessColumnName + "=@" + ResultStatusParamName +
                        " ," + ErrorMessageColumnName + "=@" + ErrorMessageParamName +
                        " ," + ExpirationTimeColumnName + "=" +
                        (_db.DriverType == AlfaDbDriverType.SqlServer ? "DATEADD(HOUR,@" + ExpirationTimeParamName + ",GETDATE())" : "sysdate + (1/24 * @" + ExpirationTimeParamName + ")") +
                        " ," + ResultContentColumnName + "=@" + ResultContentParamName +
                        " ," + ResultAuxiliaryContentColumnName + "=@" + AuxiliaryResultContentParamName +
                        _whereClause;
            }
        }

        /// <summary>
        /// Column list for GetResult, which reads the fields by name, so their order here carries
        /// no meaning.
        /// </summary>
        private static string GetResultSelectClause()
        {
            var fieldList = string.Join(",", new[]
            {
                ResultSuccessColumnName,
                ErrorMessageColumnName,
                ExpirationTimeColumnName,
                ResultContentColumnName,
                SerializedContextPropName
            }.ToEnumerable());
            return "SELECT " + fieldList + " FROM " + TableName;
        }

        /// <summary>
        /// Translated anew on each access.
        /// </summary>
        private static string OfflineExecutionRecordNotFoundMessage 
        { 
            get { return Tr.Translate("Offline execution record was not found"); } 
        }

        /// <summary>
        /// Filters on EVENT_REF without a table prefix and reads the first matching row's
        /// environment data; throws when no row matches.
        /// </summary>
        internal static OfflineExecutionStateManager.ExecutionEnvironmentRestoreData GetExecutionEnvironmentDataForEvent(AlfaDatabase aDb, AlfaReference anEventRef)
        {
            return CreateWithCondition(aDb, EventRefPropName + "=" + anEventRef.ToSqlString()).GetExecutionEnvironmentData();
        }

        internal static OfflineExecutionStateManager.ExecutionEnvironmentRestoreData GetExecutionEnvironmentDataForOfflineExecInst(AlfaDatabase aDb, 
            AlfaReference anInstRef)
        {
            // Gives the same clause text the reference constructor builds for the same reference.
            string whereCondition = TableName + "." + RefstrColumnName + "=" + anInstRef.ToSqlString();
            return CreateWithCondition(aDb, whereCondition).GetExecutionEnvironmentData();
        }

        /// <summary>
        /// The object initializer runs right after the private constructor, so the returned
        /// repository carries the caller's condition; aWhereCondition must be SQL text without the
        /// WHERE keyword.
        /// </summary>
        private static OfflineDataRepository CreateWithCondition(AlfaDatabase aDb,  string aWhereCondition)
        {
            return new OfflineDataRepository(aDb) { _whereClause = " WHERE " + aWhereCondition };
        }

        /// <summary>
        /// Only the first row of the result is used when the filter matches several; none at all
        /// throws TorlafenOfflineResultException.
        /// </summary>
        internal OfflineExecutionStateManager.ExecutionEnvironmentRestoreData GetExecutionEnvironmentData()
        {
            // Combines the fixed column order of ExecutionEnvironmentDataSelect with this
            // instance's filter.
            string selectSql = ExecutionEnvironmentDataSelect + _whereClause;

            AlfaDataSet ds = _db.GetDataSet(selectSql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                throw new AlfaOfflineResultException(OfflineExecutionRecordNotFoundMessage);
            }
            var row = ds[0];
            OfflineExecutionType execType;
            // Column 2 holds EXEC_TYPE; an empty or unknown name falls back to Report, e.g.
            // "Publication" parses to Publication while "" gives Report.
            if (!Enum.TryParse(row.GetString(2, false), out execType)) execType = OfflineExecutionType.Report;
            // REFSTR of the row is reused both as the environment instance ref and as the key of
            // the new repository in DataRepository, so later SaveResult calls through that
            // repository update this same row.
            var execRef = row.GetReference(3);

            // The cast of column 0 requires the context column of this row to hold an
            // AlfaBufferValue.
            var result = new OfflineExecutionStateManager.ExecutionEnvironmentRestoreData
            {
                SerializedState = ((AlfaBufferValue)row[0]).Datum,
                ExecutableReference = row.GetReference(1),
                ExecutionType = execType,
                ExecutionEnvirontmentInstanceRef = execRef,
                DataRepository = new OfflineDataRepository(_db, execRef),
                AccessToken = row.GetString(4),
                EventReference = row.GetReference(5)
            };
            return result;
        }

        /// <summary>
        /// Data holder filled by GetResultRecordForEvent and read by
        /// OfflineExecutionResultsHandler.GetResultInfo.
        /// </summary>
        internal class OfflineExecutionResultRecord
        {
            /// <summary>
            /// Reference of the offline execution record
            /// </summary>
            internal AlfaReference RecordRef { get; set; }

            /// <summary>
            /// Caption of the execution that generated the result (report caption, object type caption, etc.)
            /// </summary>
            internal string Caption { get; set; }
            

            /// <summary>
            /// Result message
            /// </summary>
            internal string Message { get; set; }

            private bool _isSuccessful;
            /// <summary>
            /// Denotes whether execution has completed successfully
            /// </summary>
            internal bool IsSuccessful { get => _isSuccessful; set => _isSuccessful = value; }

            /// <summary>
            /// Reference of the executable that was executed as a part of the execution
            /// </summary>
            internal AlfaReference ExecutableRef { get; set; }

            /// <summary>
            /// Type of the execution (report, publication, etc.)
            /// </summary>
            internal OfflineExecutionType ExecutionType { get; set; }

            /// <summary>
            /// Error message that was returned by execution (if any)
            /// </summary>
            internal string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Throws TorlafenOfflineResultException when no row has this event reference; otherwise
        /// reads only the first row.
        /// </summary>
        internal static OfflineExecutionResultRecord GetResultRecordForEvent(
            AlfaDatabase aDb, 
            AlfaReference anEventRef)
        {
            // The columns are later read by name, not by position.
            var fieldList = string.Join(",", new[]
            {
                RefstrColumnName,
                ResultSuccessColumnName,
                ResultCaptionPropName,
                CompletionMessagePropName,
                ExecRefPropName,
                ExecutionTypePropName,
                ResultContentColumnName,
                ErrorMessageColumnName
            });
            // The event reference's SQL string form goes straight into the condition.
            var sql = "SELECT " + fieldList + " FROM " + TableName + " WHERE " + EventRefPropName + "=" + anEventRef.ToSqlString();
            AlfaDataSet ds = aDb.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                throw new AlfaOfflineResultException(OfflineExecutionRecordNotFoundMessage);
            }
            // GetEnum is given Report as its default, so the execution type is Report when
            // EXEC_TYPE cannot be read as the enum.
            OfflineExecutionResultRecord result = new OfflineExecutionResultRecord
            {
                Message = ds.GetString(0, CompletionMessagePropName),
                IsSuccessful = ds.GetBool(0, ResultSuccessColumnName),
                ExecutableRef = ds.GetReference(0, ExecRefPropName),
                ExecutionType = ds.GetEnum(0, ExecutionTypePropName, OfflineExecutionType.Report),
                ErrorMessage = ds.GetString(0, ErrorMessageColumnName)
            };

            //publications did not have a refstr front in previous version, so Caption should be dug from ResultContent property of the offline execution object
            //and RecordRef should be extracted from the caption. That's why there are different extraction methods
            if (result.ExecutionType == OfflineExecutionType.Publication || result.ExecutionType == OfflineExecutionType.ObjectPublication)
            {
                // For both publication types the caption and record reference come from a
                // deserialized AlfaRefImage rather than from the REFSTR and RESULT_CAPTION
                // columns.
                var refImage = new AlfaRefImage();
                var content = ds.GetValue(0, ResultContentColumnName);
                // With no stored content, the caption and record reference come from an empty
                // TorlafenRefImage.
                if (content.Defined())
                {
                    // The buffer wrapping the stored bytes is disposed as soon as GetFromBuffer
                    // has read the image.
                    using (var buf = new AlfaBuffer(((AlfaBufferValue)content).Datum))
                    {
                        refImage.GetFromBuffer(buf);
                    }
                }

                result.Caption = refImage.Image;
                result.RecordRef = refImage.Reference;
            }
            else
            {
                // Every other execution type reads the reference and caption directly from their
                // columns.
                result.RecordRef = ds.GetReference(0, RefstrColumnName);
                result.Caption = ds.GetString(0, ResultCaptionPropName);
            }

            return result;
        }

        /// <summary>
        /// Collects the values of a new offline execution record through properties whose getters
        /// are private, so only Build reads them back before writing them into a fresh instance.
        /// </summary>
        internal class OfflineRecordBuilder
        {
            /// <summary>
            /// Caption and message default to empty strings, so Build writes an empty value when
            /// the caller sets none.
            /// </summary>
            internal string ResultCaption { 
                private get; 
                set; } = String.Empty;
            internal string CompletionMessage { 
                private get; 
                set; } = String.Empty;

            /// <summary>
            /// Build checks only EventReference, SerializedContext and ExecutionType;
            /// ExecutableReference and AccessToken are written as given, without a check.
            /// </summary>
            internal AlfaReference EventReference { private get; set; }
            internal AlfaReference ExecutableReference { private get; set; }
            internal AlfaBufferValue SerializedContext { private get; set; }
            internal string AccessToken { private get; set; }
            internal OfflineExecutionType ExecutionType { private get; set; }

            /// <summary>
            /// Checks the three required values in order and throws AlfaSystemException on the
            /// first one missing, then creates an instance of the class named ClassName through the
            /// model source context and puts every property. Result columns such as RESULT_SUCCESS
            /// are not set here; in this class only SaveResult writes them.
            /// </summary>
            internal void Build(AlfaModelSource aMs)
            {
                if (EventReference == null)
                {
                    throw new AlfaSystemException(Tr.Translate("Event reference must be provided."));
                }
                if (SerializedContext == null)
                {
                    throw new AlfaSystemException(Tr.Translate("Serialized context must be provided."));
                }
                // OfflineExecutionType.None counts as not provided.
                if (ExecutionType == OfflineExecutionType.None)
                {
                    throw new AlfaSystemException(Tr.Translate("Execution type must be provided."));
                }

                AlfaInstance instance = aMs.Context.CreateInstance(ClassName);
                instance.PutValue(EventRefPropName, EventReference);
                instance.PutValue(ExecRefPropName, ExecutableReference);
                instance.PutValue(SerializedContextPropName, SerializedContext);
                instance.PutValue(ResultCaptionPropName, ResultCaption);
                instance.PutValue(CompletionMessagePropName, CompletionMessage);
                instance.PutValue(AccessTokenPropName, AccessToken);
                // Stored as the enum name, the form Enum.TryParse reads back in
                // GetExecutionEnvironmentData and TryGettingOfflineResult.
                instance.PutValue(ExecutionTypePropName, ExecutionType.ToString());
            }
        }

        /// <summary>
        /// One shared zero-length array, written in place of null buffers by SaveResult and
        /// UpdateAuxiliaryData.
        /// </summary>
        private static readonly byte[] _emptyBinaryContent = new byte[] { };
        
        /// <summary>
        /// Saves result of offline execution to a database together with all of the written-back data (if any)
        /// </summary>
        /// <param name="anExecResult">Execution result</param>
        /// <param name="anAuxiliaryResultContent">
        /// String containing written-back data of an execution 
        /// (for example, values of variables, whose types allow writing back, in a report execution)
        /// </param>
        public void SaveResult(OfflineExecutionResult anExecResult, AlfaBuffer anAuxiliaryResultContent)
        {
            try
            { 
                // Converts the absolute expiration into hours from now for the SQL expression; an
                // expiration 90 minutes ahead gives 1.5, and a time already past gives a negative
                // number.
                double numHours = (anExecResult.ExpirationDateTime - DateTime.Now).TotalHours;

                // Both buffer casts require MemoryStream instances, and ToArray copies their whole
                // contents regardless of the stream position; a null buffer is written as the
                // shared empty array.
                var paramValues = new AlfaNameObjectCollection()
                {
                    { ResultStatusParamName, anExecResult.IsSuccessful },
                    { ErrorMessageParamName, anExecResult.ErrorMessage },
                    { ExpirationTimeParamName, numHours },
                    { ResultContentParamName, anExecResult.Result == null ? _emptyBinaryContent : ((MemoryStream)anExecResult.Result).ToArray() },
                    { AuxiliaryResultContentParamName, anAuxiliaryResultContent == null ? _emptyBinaryContent : ((MemoryStream)anAuxiliaryResultContent).ToArray() }
                };
                // An UPDATE on the filtered rows only; if no row matches, nothing is written and
                // no row is inserted.
                _db.ExecuteSqlWithParams(UpdateResultSql, paramValues);
                LogHelper.WriteDebug(LogSubjects.Debug, "Saved execution results: " + _whereClause);
            }
            catch (Exception e)
            {
                // Logs the filter text with the message and rethrows, so the caller still receives
                // the original exception.
                LogHelper.WriteDebug(LogSubjects.Debug, "Exception while saving the offline results for the execution ref '" + _whereClause + "': " + e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Gets an acces token from an offline execution result
        /// </summary>
        public string GetAccesToken()
        {
            // Reads ACCESS_TOKEN from the first matching row; throws AlfaOfflineResultException
            // when no row matches.
            var fieldList = string.Join(",", new[] { AccessTokenPropName });
            string sql = "SELECT " + fieldList + " FROM " + TableName + _whereClause;
            AlfaDataSet ds = _db.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                throw new AlfaOfflineResultException(OfflineExecutionRecordNotFoundMessage);
            }
            
            return ds.GetString(0, AccessTokenPropName);
        }

        /// <summary>
        /// Adds a distributive to a result of report execution 
        /// (contains values of variables, search formula, selection formula and pagination)
        /// </summary>
        /// <param name="aData">Auxiliary data</param>
        public void UpdateAuxiliaryData(byte[] aData)
        {
            // The parameter is named after the column itself, so '@RESULT_AUX_CONTENT' and the
            // collection key must stay equal.
            string updateSql = "UPDATE " + TableName + " SET " + ResultAuxiliaryContentColumnName + "=@" +
                               ResultAuxiliaryContentColumnName + _whereClause;

            // A null argument is written as the shared empty array.
            var paramValues = new AlfaNameObjectCollection()
            {
                { ResultAuxiliaryContentColumnName, aData is null ? _emptyBinaryContent : aData }
            };
            _db.ExecuteSqlWithParams(updateSql, paramValues);
        }

        /// <summary>
        /// Gets contents of a distributive of a report's offline execution result.
        /// Distributive of the report is saved in the database on the return of write-back values.
        /// </summary>
        /// <returns></returns>
        public byte[] GetAuxiliaryData()
        {
            string sql = "SELECT " + ResultAuxiliaryContentColumnName + " FROM " + TableName + _whereClause;
            AlfaDataSet ds = _db.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                throw new AlfaOfflineResultException(OfflineExecutionRecordNotFoundMessage);
            }

            AlfaValue val = ds.GetValue(0, ResultAuxiliaryContentColumnName);
            // Returns null when the column holds no defined value and the stored bytes otherwise,
            // so an existing record without auxiliary data differs from a missing record, which
            // throws.
            return !val.Defined() ? null : ((AlfaBufferValue) val).Datum;
        }

        /// <summary>
        /// Stamps LAST_VIEWED_TIME on the filtered rows with the application's local current time,
        /// not the database clock used for EXPIRATION_TIME.
        /// </summary>
        private void UpdateLastViewed()
        {
            const string LastViewed = "LastViewed";
            var sql = "UPDATE " + TableName + " SET LAST_VIEWED_TIME=@" + LastViewed  + _whereClause;

            var param = new AlfaNameObjectCollection{ { LastViewed, DateTime.Now } };
            _db.ExecuteSqlWithParams(sql, param);
        }
        
        /// <summary>
        /// Gets execution result from the offline execution state.
        /// </summary>
        /// <returns>Execution result</returns>
        public OfflineExecutionResult GetResult()
        {
            string sql = GetResultSelectClause() + _whereClause;
            AlfaDataSet ds = _db.GetDataSet(sql);

            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                throw new AlfaOfflineResultException(OfflineExecutionRecordNotFoundMessage);
            }

            // In this class only SaveResult writes RESULT_SUCCESS, so a record read before
            // SaveResult comes back as NotReady, with no other fields filled.
            bool hasResult = ds.GetValue(0, ResultSuccessColumnName).Defined();
            if (!hasResult)
            {
                return new OfflineExecutionResult { Completion = OfflineExecutionResult.CompletionStatus.NotReady };
            }

            OfflineExecutionResult res = new OfflineExecutionResult
            {
                Completion = OfflineExecutionResult.CompletionStatus.Ready,
                IsSuccessful = ds.GetBool(0, ResultSuccessColumnName),
                ErrorMessage = ds.GetString(0, ErrorMessageColumnName),
                ExpirationDateTime = ds.GetDate(0, ExpirationTimeColumnName)
            };

            AlfaValue val = ds.GetValue(0, ResultContentColumnName);
            // RESULT_CONTENT is wrapped in AlfaSerializedDataSet whatever the execution type,
            // unlike TryGettingOfflineResult, which picks the wrapper by type.
            var res1 = val.Defined() ? new AlfaSerializedDataSet(((AlfaBufferValue)val).Datum) : null;
            res.Result = res1;

            val = ds.GetValue(0, SerializedContextPropName);
            if (val.Defined())
            {
                res.SerializedExcutionState = ((AlfaBufferValue)val).Datum;
            }
            
            // Runs after all reads, so the stamp is written only when a ready result is returned;
            // the NotReady path returns before it.
            UpdateLastViewed();
            return res;
        }

        internal static void DeleteExpiredRecords(AlfaDatabase aDb)
        {
            // Compares against the database's own clock (GETDATE for SQL Server, sysdate
            // otherwise), the same clock UpdateResultSql used when storing EXPIRATION_TIME.
            string condition = ExpirationTimeColumnName + " < " + (aDb.DriverType == AlfaDbDriverType.SqlServer ? "GETDATE()" : "sysdate");
            DeleteByCondition(condition, aDb);
        }

        internal static void DeleteExecutionRecord(string anAccessToken, AlfaDatabase aDb)
        {
            // An invalid token is replaced by a single space before the condition is built, so the
            // delete then filters on a token of " ".
            anAccessToken = GetValidatedExecutionToken(anAccessToken);
            var condition = AccessTokenPropName + "='" + anAccessToken + "'";
            DeleteByCondition(condition, aDb);
        }

        /// <summary>
        /// Deletes only this instance's result rows; unlike DeleteByCondition it leaves the related
        /// ALFA_EVENT_BUS rows in place.
        /// </summary>
        internal void DeleteOfflineExecutionRecord()
        {
            string sql = "DELETE FROM " + TableName + _whereClause;
            _db.ExecuteSql(sql);
        }

        private static void DeleteByCondition(string aCondition, AlfaDatabase aDb)
        {
            const string EventTableName = "ALFA_EVENT_BUS";

            string whereCondition = " WHERE " + aCondition;

            // Event rows are found through the EVENT_REF values of the result rows about to be
            // removed, so this statement must run first; in the reverse order the subquery would
            // find no rows and the events would stay.
            string deleteEventsSql = "DELETE FROM " + EventTableName + " WHERE " + RefstrColumnName + " IN " +
                                     "(" + "SELECT " + EventRefPropName + " FROM " + TableName + whereCondition + ")";
            string deleteResultRecordsSql = "DELETE FROM " + TableName + whereCondition;
            // Both deletes share one transaction; success stays false if either statement throws,
            // and the finally block passes that flag to EndTransaction.
            aDb.StartTransaction();
            bool success = false;
            try
            {
                aDb.ExecuteSql(deleteEventsSql);
                aDb.ExecuteSql(deleteResultRecordsSql);
                success = true;
            }
            finally
            {
                aDb.EndTransaction(success);
            }
        }

        /// <summary>
        /// Runs the query of the completed-executions report and returns its data set, or null
        /// after a debug log entry when that report is not defined.
        /// </summary>
        internal static AlfaDataSet GetExecutionResults(AlfaModelSource aMs, AlfaReference aReportRef)
        {
            const string ExecRefParamName = "EXEC_REF";

            AlfaReport report = aMs.ReportManager.GetReport(CompletedExecutionsReportName);
            if (report == null)
            {
                LogHelper.WriteDebug(LogSubjects.General, Tr.Translate("Offline execution utility report was not found."));
                return null;
            }

            string reportRef = aReportRef.ToSqlString();
            // The same reference text is supplied under both ':EXEC_REF' and '@EXEC_REF'; with a
            // null or empty reference the query gets no parameters at all.
            AlfaNameValueCollection queryParams = (!AlfaReference.IsNullOrEmpty(aReportRef))
                ? new AlfaNameValueCollection
                {
                    { ":" + ExecRefParamName, reportRef },
                    { "@" + ExecRefParamName, reportRef}
                }
                : new AlfaNameValueCollection();
            
            GeneralQueryExecutor executor = new GeneralQueryExecutor(aMs);
            return executor.ExecuteQuery(report.Query, string.Empty, AlfaReference.Empty, AlfaReference.Empty, queryParams);
        }

        internal static OfflineExecutionResult TryGettingOfflineResult(AlfaModelSource aMs, string aResultAccessToken, bool bWithContent)
        {
            // A null or empty token returns null, while a non-empty token that fails Base36
            // validation throws, unlike GetValidatedExecutionToken, which substitutes a space.
            if (aResultAccessToken.IsEmptyOrNull())
            {
                return null;
            }
            if (!Base36Utility.ValidBase36(aResultAccessToken))
            {
                throw new AlfaSystemException(Tr.Translate("Offline result access token is not valid."));
            }

            AlfaReport report = aMs.ReportManager.GetReport(GetExecutionResultReportName);
            if (report == null)
            {
                string message = Tr.Translate("Offline execution utility report was not found.");
                LogHelper.WriteDebug(LogSubjects.General, message);
                throw new AlfaOfflineResultException(message);
            }
            
            // The quotes become part of the parameter value, e.g. token ABC12 is passed as 'ABC12'
            // with the quote characters included.
            string accessTokenWithType = "'" + aResultAccessToken  + "'";
            var queryParams = new AlfaNameValueCollection
            {
                { ":" + AccessTokenPropName, accessTokenWithType },
                { "@" + AccessTokenPropName, accessTokenWithType }
            };
            
            GeneralQueryExecutor executor = new GeneralQueryExecutor(aMs);
            AlfaDataSet resultDs = executor.ExecuteQuery(report.Query, string.Empty, AlfaReference.Empty, AlfaReference.Empty, queryParams);

            if (AlfaDataSet.IsNullOrEmpty(resultDs))
            {
                throw new AlfaOfflineResultException(OfflineExecutionRecordNotFoundMessage);
            }

            // Same readiness rule as GetResult: an undefined RESULT_SUCCESS gives NotReady with
            // nothing else filled.
            bool hasResult = resultDs.GetValue(0, ResultSuccessColumnName).Defined();
            if (!hasResult)
            {
                return new OfflineExecutionResult { Completion = OfflineExecutionResult.CompletionStatus.NotReady };
            }

            OfflineExecutionResult res = new OfflineExecutionResult
            {
                Completion = OfflineExecutionResult.CompletionStatus.Ready,
                IsSuccessful = resultDs.GetBool(0, ResultSuccessColumnName),
                ErrorMessage = resultDs.GetString(0, ErrorMessageColumnName),
                ExpirationDateTime = resultDs.GetDate(0, ExpirationTimeColumnName)
            };

            // An unparsable type falls back to Report, which also decides the content wrapper
            // below.
            OfflineExecutionType execType;
            if (!Enum.TryParse(resultDs.GetString(0, ExecutionTypePropName), out execType))
                execType = OfflineExecutionType.Report;
            res.OfflineResultType = execType;
            
            AlfaValue val = resultDs.GetValue(0, SerializedContextPropName);
            if (val.Defined())
            {
                res.SerializedExcutionState = ((AlfaBufferValue) val).Datum;
            }

            // Content is read only on request; if RESULT_CONTENT is undefined, the result is
            // returned without Result being set.
            if (bWithContent)
            {
                val = resultDs.GetValue(0, ResultContentColumnName);
                if (!val.Defined()) return res;
                AlfaBuffer result = null;
                // Report content becomes a serialized data set and Publication or ViewSnapshot
                // content a plain buffer; any other type, such as ObjectPublication, leaves result
                // null.
                switch (execType)
                {
                    case OfflineExecutionType.Report:
                        result = new AlfaSerializedDataSet(((AlfaBufferValue)val).Datum);
                        break;
                    case OfflineExecutionType.Publication:
                    case OfflineExecutionType.ViewSnapshot:
                        result = new AlfaBuffer(((AlfaBufferValue)val).Datum);
                        break;
                }
                res.Result = result;
            }
            // Unlike GetResult, this path leaves LAST_VIEWED_TIME unchanged.
            return res;
        }

        /// <summary>
        /// Gets a stored context from an offline execution result
        /// </summary>
        /// <returns></returns>
        public byte[] GetSerializedContext()
        {
            // Throws AlfaSolutionException, not the offline result exception used elsewhere, both
            // when no row matches and when the context column is undefined; each message includes
            // the filter text.
            string sql = "SELECT " + SerializedContextPropName + " FROM " + TableName + " " + _whereClause;
            AlfaDataSet ds = _db.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                throw new AlfaSolutionException(Tr.Translate("Offline context was not found for ") + _whereClause);
            }

            var context = ds.GetValue(0, SerializedContextPropName);
            if (!context.Defined())
            {
                throw new AlfaSolutionException(Tr.Translate("Offline context is null for " + _whereClause));
            }

            return ((AlfaBufferValue)context).Datum;
        }

        /// <summary>
        /// Reads a window of RESULT_AUX_CONTENT into a new array of exactly count bytes; a count of
        /// 0 returns an empty array before any query, and a negative count throws.
        /// </summary>
        public byte[] GetAuxiliaryResult(long anOffset, int count)
        {
            if (count == 0) return new byte[0];
            if (count < 0)
            {
                throw new AlfaSolutionException(Tr.Translate("bytes count cannot be negative."));
            }

            // REFSTR sits at position 0, so the column index 1 passed to GetBlobSlice selects
            // RESULT_AUX_CONTENT.
            var sql = "SELECT " + string.Join(", ", new[] { RefstrColumnName,  ResultAuxiliaryContentColumnName   }) +
                      " FROM " + TableName + " " + _whereClause;
            bool eof;
            byte[] chunk = new byte[count];
            // With offset 8192 and count 4096, up to 4096 bytes are requested from byte 8192 of
            // the blob into chunk starting at index 0; if only 100 arrive and eof is false, the
            // check below throws.
            int readByteCount = _db.GetBlobSlice(sql, 1, anOffset, chunk, 0, count, out eof);
            
            // A short read is an error. GetBlobSlice's flag (eof here) is set only when the
            // auxiliary column is NULL and nothing was read; then the method returns null.
            if(!eof && readByteCount < count)
            {
                throw new AlfaOfflineResultException(Tr.Translate("Cannot read requested number of bytes from auxiliary buffer."));
            }

            return eof ? null : chunk;
        }
    }
}
