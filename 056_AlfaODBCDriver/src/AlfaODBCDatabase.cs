/*
 * Adapts the framework's database abstraction to an ODBC connection. The conn field holds the
 * OdbcConnection and trans the current transaction. Every command built by CreateCommandObject is
 * bound to both, so a transaction started through StartTransactionInternal covers the commands
 * created after it. Reading, writing and cursor work goes to the ODBC reader, writer and cursor
 * classes, which each receive this instance. Most schema, trigger, locking and maintenance members
 * are empty or throw, and column types are mapped to SQL type names for DDL text.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;

namespace AlfaODBCDriver
{
    /// <summary>
    /// Class for manipulating data from AlfaODBC Database.
    /// </summary>
    public class AlfaODBCDatabase : AlfaDatabase
    {
        #region RunTime

        public AlfaODBCDatabase()
        {
            // The connection is created without a connection string, so IsOpen and the transaction
            // methods can read conn.State before any connection is made; a new connection reports
            // Closed.
            conn = new OdbcConnection();
        }
        #endregion

        public override AlfaDbSystemInfo GetGlobalIdSystemPart()
        {
            throw new NotSupportedException();
        }

        public override void CheckDatabaseAccess()
        {
        }

        public override void SetRestrictedMode()
        {
        }

        #region  NOTIMPORTANT

        public override void SetDBLock()
        {
        }
        #endregion

        public override void ReleaseDBLock(string newGuid)
        {
        }

        public override void UpdateMetamodelID(string newGuid)
        {
        }

        public override void ReleaseRestrictedMode()
        {
        }
        public override void EnableTrigger(string aTableName, string aTriggerName, bool bFlag)
        {
        }

        public override void SetDataFormat()
        {
        }

        #region RunTime

        public override void AddKey(AlfaClass aClass, AlfaClassKey aKey)
        {
        }

        #endregion

        public override void DeleteKey(AlfaClass aClass, AlfaClassKey aKey)
        {
        }

        public override IDbDataAdapter CreateAdapterObject()
        {
            // Throws a plain Exception with a translated message rather than
            // NotSupportedException, so handlers that catch only NotSupportedException do not
            // catch it.
            throw new Exception(Tr.Translate("AlfaODBCDatabase: CreateAdapterObject is not implemented."));
        }

        public override void StartTransactionInternal()
        {
            try
            {
                // The new transaction is stored in trans, so commands created afterwards are
                // enlisted in it.
                trans = conn.BeginTransaction();
            }
            catch (Exception e)
            {
                // We might acquired the transaction successfully, but the connection got lost before 
                // the connection started. This way probably he would be able to do some work but not to startup a transaction, I guess ...
                if (conn.State != ConnectionState.Open)
                {
                    // A failure on a connection that is no longer open is reported as a
                    // connection-closed error, and that replacement is kept in lastException as
                    // well as thrown.
                    lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                    throw lastException;
                }
                lastException = e;
                // Any other failure is recorded in lastException and rethrown with throw, which
                // keeps the original stack trace.
                throw;
            }
        }

        public override void StartTransactionInternal(IsolationLevel anIsolationLevel)
        {
            try
            {
                trans = conn.BeginTransaction(anIsolationLevel);
            }
            catch (Exception e)
            {
                // We might acquired the transaction successfully, but the connection got lost before 
                // the connection started. This way probably he would be able to do some work but not to startup a transaction, I guess ...
                if (conn.State != ConnectionState.Open)
                {
                    lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                    throw lastException;
                }
                lastException = e;
                throw;
            }
        }

        public override int ExecuteSqlWithParams(string anSql, AlfaNameObjectCollection aParams)
        {
            // Not used in the AlfaODBC.
            throw new NotSupportedException();
        }


        public override string GetConnectionString(AlfaMSAlias dbAlias)
        {
            throw new Exception(Tr.Translate("GetConnectionString is not implemented."));
        }



        public override int ExecuteArray(IDbCommand cmd, int aCount)
        {
            throw new NotSupportedException();
        }


        #region RunTime

        /// <summary>
        /// Gets the user part of the dbConnection via the connection's connetionString property.
        /// Can not use the UserID property because it's always returns a empty string.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public override string GetConnectionDbUser(IDbConnection connection)
        {
            // The connection is cast to OdbcConnection, so any other IDbConnection type throws
            // InvalidCastException; the builder splits the string into key/value pairs.
            OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(((OdbcConnection)connection).ConnectionString);

            string user = "uid";

            foreach (string k in builder.Keys)
            {
                // Keys are lower-cased before comparing, so UID, Uid and uid all match, and the
                // builder indexer ignores case too; for example "DSN=x;UID=reader" yields
                // "reader".
                if (String.Compare(k.ToLowerInvariant(), "uid", StringComparison.Ordinal) == 0)
                {
                    user = builder["uid"].ToString();
                }
            }

            return user;
        }

        public override DBAuditManager CreateAuditManager()
        {
            // No audit manager exists for this driver, so callers receive null.
            return null;
        }


        public override string GetSqlWithLimit(string selectSql, int resMaxCount)
        {
            // The query is returned unchanged and resMaxCount is not applied, so the SQL text
            // itself does not limit the row count.
            string limitedSql = selectSql;
            return limitedSql;
        }

        public override IDbDataParameter CreateParameterObject()
        {
            // This overload always throws; only the five-argument overload below creates
            // parameters.
            throw new Exception(Tr.Translate("The creation of the parameter object was not executed by the driver."));
        }

        public override bool IsBlobManageable
        {
            get
            {
                return true;
            }
        }

        public override char ParamPrefix
        {
            get
            {
                // ODBC binds parameters by position with '?' markers; the writer appends this
                // character after each column name, and CreateParameterObject prefixes it to
                // parameter names.
                return '?';
            }
        }

        public override void PrepareDatabaseForBriritorOperations()
        {
        }

        protected override IDbConnection CreateConnectionObject(string aConnString)
        {
            // Any existing transaction belongs to the previous connection, so it is cleared first;
            // otherwise commands made later would be bound to another connection's transaction.
            trans = null;

            return new OdbcConnection(aConnString);
        }

        public override AlfaDbCursor CreateCursor()
        {
            return new AlfaOdbcCursor(this);
        }

        public override AlfaDbReader CreateReader()
        {
            return new AlfaODBCReader(this);
        }

        public override AlfaDbWriter CreateWriter(DbWriteOperation anOperation)
        {
            return new AlfaODBCWriter(this, anOperation);
        }

        public override string GetDriverSpecificSql(string sql)
        {
            return sql;
        }

        public override void RenameTable(string anOldName, string aNewName)
        {

            throw new NotSupportedException();
        }

        public override void RenameColumn(string aTableName, string anOldName, string aNewName)
        {


            throw new NotSupportedException();
        }

        public override void CreateClassIntegrityTrigger(AlfaClass aClass)
        {
            throw new NotSupportedException();
        }

        public override void CreateIDocumentIntegrityTrigger(AlfaClass aClass)
        {
            throw new NotSupportedException();
        }

        public override void CreateRelationsIntegrityTrigger()
        {
        }

        public override int GetTableRowMaxLength(string dbTableName)
        {
            throw new NotSupportedException();
        }

        #region NOTIMPORTANT
        public override string GetInvalidEmailValidation(string dbColName)
        {
            throw new NotSupportedException();
        }

        public override void CreateSF_ValidateEmail()
        {
            throw new NotSupportedException();
        }
        #endregion

        protected override IDbCommand CreateCommandObject()
        {
            // An OdbcCommand on a connection with a pending local transaction must name that
            // transaction or execution fails, so trans is attached; a null trans means no
            // transaction.
            return new OdbcCommand() { Connection = (OdbcConnection)Connection, Transaction = (OdbcTransaction)trans };
        }

        protected override IDbCommand CreateCommandObject(IDbConnection dbConnection)
        {
            // Still takes trans, so whenever trans is not null it must belong to dbConnection.
            return new OdbcCommand() { Connection = (OdbcConnection)dbConnection, Transaction = (OdbcTransaction)trans };
        }

        public override IDbDataParameter CreateParameterObject(string parName, string srcClnName, int aProviderType, int aSize, bool isNullable)
        {
            OdbcParameter par = new OdbcParameter();
            par.IsNullable = isNullable;
            // For example, parName "ID" gives "?ID"; with positional ODBC markers, the parameter's
            // position in the collection decides where it is bound, not its name.
            par.ParameterName = ParamPrefix + parName;
            par.SourceColumn = srcClnName;
            // aProviderType is cast straight to OdbcType without any range check, so callers must
            // pass an OdbcType value.
            par.OdbcType = (OdbcType)aProviderType;
            // A size of zero or less leaves Size unset, so the provider infers it from the value.
            if (aSize > 0)
            {
                par.Size = aSize;
            }

            return par;
        }

        public override void WriteUserLoginTracking(string anUsername, string aProfile, string aProfileType)
        {
            throw new NotSupportedException();
        }

        protected override void InitConnectionSettings()
        {
        }

        public override AlfaDbExceptionType GetExceptionType(Exception ex)
        {
            // Every exception is reported as Unknown, so no error is classified for this driver.
            return AlfaDbExceptionType.Unknown;
        }

        public override void BeforeRestoreDatabase()
        {
            throw new NotSupportedException();
        }

        public override void CreateDriverSpecificObjects()
        {
            // nop
        }

        public override void CreateSP_ReserveInstanceID()
        {
            // nop
        }

        public override bool IsOpen()
        {
            // States such as Connecting or Broken count as not open.
            return conn.State == ConnectionState.Open;
        }


        #endregion

        public override void PrepareForBatchOperations()
        {
        }

        public override string ConvertColumnTypeToSqlDataTypeName(AlfaDbColumnType aType, int aLength)
        {
            // Both Timestamp and Date map to DATETIME, and Bool maps to YESNO.
            switch (aType)
            {
                case AlfaDbColumnType.Short: return "SHORT";
                case AlfaDbColumnType.Integer: return "INTEGER";
                case AlfaDbColumnType.Long: return "LONG";
                case AlfaDbColumnType.Double: return "DOUBLE";
                case AlfaDbColumnType.Bool: return "YESNO";
                case AlfaDbColumnType.Timestamp: return "DATETIME";
                case AlfaDbColumnType.Date: return "DATETIME";
                case AlfaDbColumnType.Money: return "CURRENCY";
                case AlfaDbColumnType.Blob: return "LONGBINARY";
                // Binary has no upper bound: length 16 gives VARBINARY(16), while zero or less
                // gives plain VARBINARY.
                case AlfaDbColumnType.Binary:
                    if (aLength > 0)
                    {
                        return "VARBINARY(" + aLength.ToString() + ")";
                    }
                    return "VARBINARY";
                case AlfaDbColumnType.String:
                    // Strings longer than 255 become MEMO: length 300 gives MEMO, 50 gives
                    // VARCHAR(50), and 0 or less gives VARCHAR without a length; Unicode strings
                    // below follow the same limits with NVARCHAR.
                    if (aLength > 255) return "MEMO";
                    else if (aLength > 0)
                    {
                        return "VARCHAR(" + aLength.ToString() + ")";
                    }
                    return "VARCHAR";
                case AlfaDbColumnType.UnicodeString:
                    if (aLength > 255) return "MEMO";
                    else if (aLength > 0)
                    {
                        return "NVARCHAR(" + aLength.ToString() + ")";
                    }
                    return "NVARCHAR";
                // Any other column type falls back to the name of its enum member.
                default: return aType.ToString();
            }

        }



        public override string GetColumnTypeSqlName(AlfaDbColumnType aType, int aLength, bool bAllowNulls)
        {
            // bAllowNulls is not used, so the returned name carries no NULL or NOT NULL clause.
            return ConvertColumnTypeToSqlDataTypeName(aType, aLength);
        }

    }
}
