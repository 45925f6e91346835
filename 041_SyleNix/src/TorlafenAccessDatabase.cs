/*
 * Adapts the OLE DB driver base to an Access database file. It supplies the connection string,
 * maps column types and index definitions to SQL this engine accepts, rewrites UPPER/LOWER calls,
 * and hands out the Access cursor, reader and writer. Transactions are begun on the shared
 * connection and kept in the trans field, which each command built here picks up. Server-side
 * features such as locks, restricted mode, triggers and stored procedures are empty overrides that
 * return silently, while others the engine cannot serve throw NotSupportedException. Long columns
 * map to 32-bit integers, and the cursor, reader and writer follow that same mapping.
 */
using System;
using System.Data;
using System.Data.OleDb;

using QuanoLix;
using AlfaCore;

namespace SyleNix
{
    /// <summary>
    /// This class represents the Microsoft® Access database.
    /// </summary>
    public class AlfaAccessDatabase : AlfaOleDbDatabase
    {
        /// <summary>
        /// Returns null instead of an audit manager, so this database hands no audit manager object
        /// to whoever asks for one.
        /// </summary>
        public override DBAuditManager CreateAuditManager()
        {
            return null;
        }

        /// <summary>
        /// There is no global-id system part here, so any call throws NotSupportedException.
        /// </summary>
        public override AlfaDbSystemInfo GetGlobalIdSystemPart()
        {
            throw new NotSupportedException();
        }

        #region Specific system methods

        /// <summary>
        /// Every method in this region returns at once, so a caller running the usual check, lock,
        /// work, release sequence completes without any access check, locking or login record
        /// taking place.
        /// </summary>
        public override void CheckDatabaseAccess()
        {
            return;
        }

        public override void SetRestrictedMode()
        {
            return;
        }

        public override void SetDBLock()
        {
            return;
        }

        public override void ReleaseDBLock(String newGuid)
        {
            return;
        }

        public override void ReleaseRestrictedMode()
        {
            return;
        }

        public override void WriteUserLoginTracking(String anUsername, String aProfile, String aProfileType)
        {
            return;
        }
        #endregion

        /// <summary>
        /// No provider-specific connection setup runs before connecting.
        /// </summary>
        protected override void InitConnectionSettings()
        {
        }

        /// <summary>
        /// Restore preparation, driver objects and the stored-procedure steps below are empty, so
        /// setup routines that call them add nothing for this engine.
        /// </summary>
        public override void BeforeRestoreDatabase()
        {
        }

        public override void CreateDriverSpecificObjects()
        {
        }

        public override void CreateSP_ReserveInstanceID()
        {
        }

        public override void CreateSP_Licensing()
        {
        }

        /// <summary>
        /// Any connection state other than Open yields false.
        /// </summary>
        public override bool IsOpen()
        {
            return conn.State == ConnectionState.Open;
        }

        public override void PrepareForBatchOperations()
        {
        }

        /// <summary>
        /// Trigger toggling is ignored, so batch code that disables triggers around its work sees
        /// neither an effect nor an error.
        /// </summary>
        public override void EnableTrigger(String aTableName, String aTriggerName, bool bFlag)
        {
        }

        public override void SetDataFormat()
        {
        }

        public override void PrepareDatabaseForBriritorOperations()
        {
        }

        /// <summary>
        /// Array execution is unavailable and throws.
        /// </summary>
        public override int ExecuteArray(IDbCommand cmd, int aCount)
        {
            throw new NotSupportedException();
        }

        public override String GetConnectionDbUser(IDbConnection connection)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the query unchanged, so resMaxCount does not cap the rows; a limit of 10 still
        /// yields every matching row.
        /// </summary>
        public override string GetSqlWithLimit(string selectSql, int resMaxCount)
        {
            return selectSql;
        }

        /// <summary>
        /// The parameterless form throws; parameters come from the named overloads in the OLE DB
        /// base class.
        /// </summary>
        public override IDbDataParameter CreateParameterObject()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a command on the given connection and attaches whatever transaction is current in
        /// trans; when none has been started, the cast of null leaves the command without a
        /// transaction.
        /// </summary>
        protected override IDbCommand CreateCommandObject(IDbConnection dbConnection)
        {
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = (OleDbConnection)dbConnection;
            cmd.Transaction = (OleDbTransaction)trans;
            return cmd;
        }

        /// <summary>
        /// Begins a transaction on the shared connection and keeps it in trans for the commands
        /// created afterwards.
        /// </summary>
        public override void StartTransactionInternal()
        {
            try
            {
                trans = conn.BeginTransaction();
            }
            catch (Exception ex)
            {
                // A failure on a connection that is not open is reported as a DB_CONNECTION_CLOSED
                // error instead of the provider's exception; both paths record the thrown
                // exception in lastException before throwing.
                if (conn.State != ConnectionState.Open)
                {
                    lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                    throw lastException;
                }
                lastException = ex;
                // A bare throw rethrows the provider exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Same steps as the overload above, with the requested isolation level passed to the
        /// provider.
        /// </summary>
        public override void StartTransactionInternal(IsolationLevel anIsolationLevel)
        {
            try
            {
                trans = conn.BeginTransaction(anIsolationLevel);
            }
            catch (Exception ex)
            {
                if (conn.State != ConnectionState.Open)
                {
                    lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                    throw lastException;
                }
                else
                {
                    lastException = ex;
                    throw;
                }
            }
        }

        /// <summary>
        /// Parameterised execution through a name/value collection throws NotSupportedException.
        /// </summary>
        public override int ExecuteSqlWithParams(String anSql, AlfaNameObjectCollection aParams)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the string from the full database path held in the alias field, followed by a
        /// provider name and an OLE DB services setting.
        /// </summary>
        public override String GetConnectionString(AlfaMSAlias dbAlias)
        {
            String str = "";
            str += "Data Source=" + alias.DatabaseFullName + @";";
            str += @"Provider=Microsoft.Jet.OLEDB.4.0;";
            str += @"OLE DB Services=-4;";

            return str;
        }

        /// <summary>
        /// Maps an abstract column type to this engine's SQL type name; integer, floating, boolean,
        /// date, money and blob types have fixed names.
        /// </summary>
        public override String GetColumnTypeSqlName(AlfaDbColumnType aType, int aLength, bool bAllowNulls)
        {
            String databaseTypeName;
            switch (aType)
            {
                case AlfaDbColumnType.Short:
                    databaseTypeName = "SHORT"; break;
                case AlfaDbColumnType.Integer:
                    databaseTypeName = "INTEGER"; break;
                case AlfaDbColumnType.Long:
                    databaseTypeName = "LONG"; break;
                case AlfaDbColumnType.Double:
                    databaseTypeName = "DOUBLE"; break;
                case AlfaDbColumnType.Bool:
                    databaseTypeName = "YESNO"; break;
                case AlfaDbColumnType.Timestamp:
                    databaseTypeName = "DATETIME"; break;
                case AlfaDbColumnType.Money:
                    databaseTypeName = "CURRENCY"; break;
                case AlfaDbColumnType.Blob:
                    databaseTypeName = "LONGBINARY"; break;
                case AlfaDbColumnType.Binary:
                    // A positive length is written into the type, e.g. 16 gives VARBINARY(16);
                    // zero or negative gives plain VARBINARY.
                    if (aLength > 0)
                        databaseTypeName = "VARBINARY(" + aLength.ToString() + ")";
                    else
                        databaseTypeName = "VARBINARY";
                    break;
                case AlfaDbColumnType.String:
                    // Lengths above 255 switch to MEMO: 300 gives MEMO, 50 gives VARCHAR(50), and
                    // 0 gives VARCHAR with no length.
                    if (aLength > 255)
                        databaseTypeName = "MEMO";
                    else if (aLength > 0)
                        databaseTypeName = "VARCHAR(" + aLength.ToString() + ")";
                    else databaseTypeName = "VARCHAR";
                    break;
                // Uses the same 255 threshold as String, with NVARCHAR for the bounded cases; both
                // string kinds become MEMO above it.
                case AlfaDbColumnType.UnicodeString:
                    if (aLength > 255)
                        databaseTypeName = "MEMO";
                    else if (aLength > 0)
                        databaseTypeName = "NVARCHAR(" + aLength.ToString() + ")";
                    else databaseTypeName = "NVARCHAR";
                    break;
                default:
                    // A type with no case yields its enum member name as the SQL type name.
                    databaseTypeName = aType.ToString();
                    break;
            }
            return databaseTypeName;
        }

        /// <summary>
        /// Builds the constraint clause for one index by joining its column names with ", ";
        /// columns A and B of a primary index give PRIMARY KEY(A, B). Index types with no case, and
        /// indexes with no columns, yield an empty string.
        /// </summary>
        protected override String GetTableIndexCreateSql(AlfaDbIndex anIndex)
        {
            String str = "";
            // The cast assumes ColumnNames is a TorlafenStrArray; any other type throws
            // InvalidCastException.
            AlfaStrArray aList = (AlfaStrArray)anIndex.ColumnNames;
            int iCount = aList.Count;
            switch (anIndex.IndexType)
            {
                case AlfaDbIndexType.Primary:
                    if (iCount > 0)
                    {
                        str = "PRIMARY KEY(";
                        for (int j = 0; j < iCount; j++)
                        {
                            if (j > 0)
                                str += ", " + aList[j];
                            else str += aList[j];
                        }
                        str += ")";
                    }
                    break;
                case AlfaDbIndexType.Unique:
                    if (iCount > 0)
                    {
                        str = "UNIQUE (";
                        for (int j = 0; j < iCount; j++)
                        {
                            if (j > 0)
                                str += ", " + aList[j];
                            else str += aList[j];
                        }
                        str += ")";
                    }
                    break;
                case AlfaDbIndexType.Foreign:
                    // A foreign key needs one referenced column per local column and a referenced
                    // table name; otherwise the clause stays empty.
                    if ((anIndex.ReferencedColumnNames.Count != iCount) || anIndex.ReferencedTable.Equals(""))
                        break;

                    if (iCount > 0)
                    {
                        str = "FOREIGN KEY (";
                        for (int j = 0; j < iCount; j++)
                        {
                            if (j > 0)
                                str += ", " + aList[j];
                            else str += aList[j];
                        }
                        // Local columns A and B against table T columns X and Y give FOREIGN KEY
                        // (A, B) REFERENCES T(X, Y).
                        str += ") REFERENCES " + anIndex.ReferencedTable + "(";
                        for (int j = 0; j < iCount; j++)
                        {
                            if (j > 0)
                                str += ", " + anIndex.ReferencedColumnNames[j];
                            else str += anIndex.ReferencedColumnNames[j];
                        }
                        str += ")";
                    }
                    break;
            }
            return str;
        }

        /// <summary>
        /// Long maps to Int32, matching the Int32 checks in the Access cursor, reader and writer;
        /// every other type uses the base mapping.
        /// </summary>
        public override Type ToType(AlfaDbColumnType aType)
        {
            if (aType == AlfaDbColumnType.Long)
                return Type.GetType("System.Int32");
            else return base.ToType(aType);
        }

        /// <summary>
        /// Rewrites UPPER( and LOWER( to UCASE( and LCASE(; "SELECT UPPER(NAME)" becomes "SELECT
        /// UCASE(NAME)". String.Replace is ordinal and case-sensitive, so a lower-case "upper(" is
        /// left as it is.
        /// </summary>
        public override String GetDriverSpecificSql(String sql)
        {
            String upperCase = sql.Replace("UPPER(", "UCASE(");
            String lowerCase = upperCase.Replace("LOWER(", "LCASE(");

            return lowerCase;
        }

        /// <summary>
        /// Renaming, class and document integrity triggers, row length and e-mail validation all
        /// throw NotSupportedException for this engine.
        /// </summary>
        public override void RenameTable(String anOldName, String aNewName)
        {
            throw new NotSupportedException();
        }

        public override void RenameColumn(String aTableName, String anOldName, String aNewName)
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

        /// <summary>
        /// Relation triggers and key add/delete are silent no-ops rather than exceptions.
        /// </summary>
        public override void CreateRelationsIntegrityTrigger()
        {
        }

        public override int GetTableRowMaxLength(String dbTableName)
        {
            throw new NotSupportedException();
        }

        public override string GetInvalidEmailValidation(string dbColName)
        {
            throw new NotSupportedException();
        }

        public override void CreateSF_ValidateEmail()
        {
            throw new NotSupportedException();
        }

        public override void AddKey(AlfaClass aClass, AlfaClassKey aKey)
        {
        }

        public override void DeleteKey(AlfaClass aClass, AlfaClassKey aKey)
        {
        }

        /// <summary>
        /// Listing and deleting views both throw NotSupportedException.
        /// </summary>
        public override string GetAllViewNamesSql()
        {
            throw new NotSupportedException();
        }

        public override int DeleteView(String aView)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The factories hand this database to the Access cursor, reader and writer, whose
        /// long-field handling matches the Int32 mapping in ToType.
        /// </summary>
        public override AlfaDbCursor CreateCursor()
        {
            return new AlfaAccessDbCursor(this);
        }

        public override AlfaDbReader CreateReader()
        {
            return new AlfaAccessDbReader(this);
        }

        /// <summary>
        /// Replaces the OLE DB base factory, so writes go through the Access writer and its Int32
        /// check for long fields.
        /// </summary>
        public override AlfaDbWriter CreateWriter(DbWriteOperation anOperation)
        {
            return new AlfaAccessDbWriter(this, anOperation);
        }

        /// <summary>
        /// Lists table names from the system object table, skipping names that start with "~" or
        /// "Msys" and keeping only the object type tested for, sorted by name.
        /// </summary>
        protected override string GetAllTablesSqlQuery()
        {
            return "SELECT MSysObjects.Name FROM MsysObjects WHERE (Left$([Name],1)<>'~') AND (Left$([Name],4) <> 'Msys') AND (MSysObjects.Type)=1 ORDER BY MSysObjects.Name";
        }
    }
}
