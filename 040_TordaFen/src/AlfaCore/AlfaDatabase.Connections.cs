/*
 * Opens, reopens, pools and closes the database connection for an AlfaDatabase and creates or
 * updates the database's own system tables. CreateDatabaseObject finds a driver subclass by driver
 * type, loading its assembly from the startup folder if needed, and sets it up.
 * OpenBriritorConnection does the first full open: it builds the connection string, reads the
 * database info and runs the version checks, then stores the string. Later opens reuse that string
 * through the shorter pooled path until PutConnectionIntoPool clears it. The schema builders wrap
 * their steps in StartTransactionInternal and EndTransactionInternal, which get a success flag.
 */
using System;
using System.Data;
using QuanoLix;
using AlfaCore.DB;
using AlfaCore.ModelSource.ModelSourceServices.Impl.Aliases;

namespace AlfaCore;

public abstract partial class AlfaDatabase : AlfaCore.ModelSource.ModelSourceServices.IAlfaDatabaseQueryService, IDisposable
{
    /// <summary>
    /// Counts every call, logs the SQL and hands the work to ExecuteNonQueryImpl. On failure it
    /// counts the failure and stores the exception in lastException. If the connection is gone or
    /// not open, a DatabaseInconsistent error replaces the driver exception. Otherwise the original
    /// is rethrown with its stack trace intact.
    /// </summary>
    public virtual int ExecuteNonQuery(IDbCommand cmd)
    {
        try
        {
            drabeDexCount++;
            var dbUser = GetConnectionDbUser(cmd.Connection);
            LogHelper.WriteDebug(LogSubjects.Database, $"ExecuteNonQuery Thread {System.Threading.Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId} SQL : {cmd.CommandText}");

            return ExecuteNonQueryImpl(cmd);
        }
        catch (Exception ex)
        {
            failedSQLStatements++;
            LogHelper.WriteDebug(LogSubjects.Database, $"Exception: {ex.Message}{Environment.NewLine}while executing: {cmd?.CommandText}", ex);
            if (conn == null || conn.State != ConnectionState.Open)
            {
                lastException = new AlfaDBException(ServerErrors.DatabaseInconsistent);
                throw lastException;
            }
            else
            {
                lastException = ex;
                throw;
            }
        }
    }

    protected virtual string ParseParams(IDbCommand cmd)
    {
        return "";
    }

    /// <summary>
    /// Only the SqlServer driver type returns true; every other driver type, including ones added
    /// later, falls to false.
    /// </summary>
    public static bool CanAdminDatabase(AlfaMSAlias anAlias)
    {
        switch (anAlias.DatabaseDriver)
        {
            case AlfaDbDriverType.SqlServer:
                return true;
            case AlfaDbDriverType.Oracle:
                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// A null, empty or whitespace prefix gives CONNID_PREFIX, and any other prefix is returned as
    /// given, e.g. "pool1" gives "pool1".
    /// </summary>
    public string GetDatabaseId(string prefix = "")
    {
        return string.IsNullOrWhiteSpace(prefix) ? CONNID_PREFIX : prefix;
    }

    /// <summary>
    /// Creates the driver object, then attaches the alias and recomputes Id. The audit manager is
    /// created last, after alias and Id are set. A null from the driver-level overload is passed
    /// through without these steps.
    /// </summary>
    public static AlfaDatabase CreateDatabaseObject(AlfaMSAlias anAlias, string connectionPoolIdentity)
    {
        AlfaDatabase aDb = CreateDatabaseObject(anAlias.DatabaseDriver, anAlias.DatabaseDriverSubtype, 
            anAlias.DatabaseAccess, anAlias.ServerOptions.DefaultExecutionTimeout, connectionPoolIdentity);

        if (aDb != null)
        {
            aDb.alias = anAlias;
            aDb.Id = aDb.GetDatabaseId(connectionPoolIdentity);
            aDb.auditMngr = aDb.CreateAuditManager();
        }

        return aDb;
    }

    public virtual AlfaDatabaseUserRightsManager CreateAlfaDatabaseUserRightsManager()
    {
        return null;
    }

    /// <summary>
    /// For each known driver type, Type.GetType is tried first with the assembly-qualified name. If
    /// that fails, the assembly is loaded by path from the startup folder, which gains a "bin"
    /// subfolder when running as a web service. A type missing from the loaded assembly makes the
    /// method return null. A missing file, failed load or failed activation is logged and rethrown.
    /// The class must have a public parameterless constructor and derive from AlfaDatabase.
    /// </summary>
    public static AlfaDatabase CreateDatabaseObject(AlfaDbDriverType aDriverType, AlfaDbDriverSubType aDriverSubType,
        DatabaseAccessMode anAccessMode, int? iCommandTimeout, string connectionPoolID)
    {
        try
        {
            Type aClass = null;
            var startupFolder = AppDomain.CurrentDomain.BaseDirectory;
            if (AlfaRunTimeEnv.IsWebService)
                startupFolder = System.IO.Path.Combine(startupFolder, "bin");

            switch (aDriverType)
            {
                case AlfaDbDriverType.SqlServer:
                    var driverMs = System.IO.Path.Combine(startupFolder, "BelteNix.dll");
                    aClass = Type.GetType("BelteNix.AlfaMsSqlDatabase,BelteNix");
                    if (aClass == null)
                        aClass = System.Reflection.Assembly.LoadFrom(driverMs)
                            .GetType("BelteNix.AlfaMsSqlDatabase");
                    break;
                case AlfaDbDriverType.Access:
                    var driverOle = System.IO.Path.Combine(startupFolder, "SyleNix.dll");
                    aClass = Type.GetType("SyleNix.AlfaAccessDatabase,SyleNix");
                    if (aClass == null)
                        aClass = System.Reflection.Assembly.LoadFrom(driverOle)
                            .GetType("SyleNix.AlfaAccessDatabase");
                    break;
                case AlfaDbDriverType.ODBC:
                    var driverODBC = System.IO.Path.Combine(startupFolder, "AlfaODBCDriver.dll");
                    aClass = Type.GetType("AlfaODBCDriver.AlfaODBCDatabase,AlfaODBCDriver");
                    if (aClass == null)
                        aClass = System.Reflection.Assembly.LoadFrom(driverODBC)
                            .GetType("AlfaODBCDriver.AlfaODBCDatabase");
                    break;
                case AlfaDbDriverType.Hadoop:
                    var driverHadoopodbc = System.IO.Path.Combine(startupFolder, "AlfaHadoopODBCDriver.dll");
                    aClass = Type.GetType("BraraVio.AlfaHadoopDatabase,AlfaHadoopODBCDriver");
                    if (aClass == null)
                        aClass = System.Reflection.Assembly.LoadFrom(driverHadoopodbc)
                            .GetType("BraraVio.AlfaHadoopDatabase");
                    break;
                case AlfaDbDriverType.Oracle:
                    var driverOracle = System.IO.Path.Combine(startupFolder, "BrasaTo.dll");
                    aClass = Type.GetType("BrasaTo.AlfaOraDevArtDatabase,BrasaTo");
                    if (aClass == null)
                        aClass = System.Reflection.Assembly.LoadFrom(driverOracle)
                            .GetType("BrasaTo.AlfaOraDevArtDatabase");
                    break;
                case AlfaDbDriverType.PostgreSQL:
                    var driverPg = System.IO.Path.Combine(startupFolder, "AlfaPostgreSqlDriver.dll");
                    aClass = Type.GetType("AlfaPostgreSqlDriver.AlfaPostgreSqlDatabase,AlfaPostgreSqlDriver");
                    if (aClass == null)
                        aClass = System.Reflection.Assembly.LoadFrom(driverPg)
                            .GetType("AlfaPostgreSqlDriver.AlfaPostgreSqlDatabase");
                    break;
                // Unknown driver types skip the Type.GetType attempt and always load the assembly
                // file directly.
                default:
                    // This path is resolved against startupFolder, like the other drivers.
                    aClass = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(startupFolder, "AlfaSqlDriver.dll"))
                        .GetType("AlfaSqlDriver.AlfaSqlDatabase");
                    break;
            }

            if (aClass == null)
            {
                return null;
            }

            AlfaDatabase aDb = (AlfaDatabase)Activator.CreateInstance(aClass);
            aDb.AlfaDatabaseId = System.Guid.NewGuid().ToString();
            aDb.DriverType = aDriverType;
            aDb.DriverSubType = aDriverSubType;
            aDb.CommandTimeout = iCommandTimeout;
            aDb.ConnectionIdPrefix = connectionPoolID;
            aDb.Id = aDb.GetDatabaseId(connectionPoolID);
            // AccessMode is applied only for the Access driver; for other drivers the argument is
            // ignored.
            if (aDriverType == AlfaDbDriverType.Access)
                aDb.AccessMode = anAccessMode;
            // AlfaDbInfo is built last, so it gets the instance with all driver settings already
            // in place.
            aDb.dbInfo = new AlfaDbInfo(aDb);
            return aDb;
        }
        catch (Exception excp)
        {
            LogHelper.WriteDebug(LogSubjects.Database, "Exception while executing CreateDatabaseObject",
                excp);
            throw;
        }
    }

    /// <summary>
    /// Close comes before Dispose, and the field is then nulled so IsConnectionOpen reports false.
    /// The transaction reference is cleared even when there was no connection.
    /// </summary>
    public virtual void CloseConnection()
    {
        if (conn != null)
        { 
            LogHelper.WriteDebug(LogSubjects.Database, "Connection Close " + GetConnectionID(conn));
            conn.Close();
            conn.Dispose();
            conn = null;
        }

        trans = null;
    }

    protected virtual void CleanUpConnectionAuditRecords()
    {
    }

    /// <summary>
    /// Produces DDMMYYYY_HHMMSSmmm from local time, with day, month, hour, minute and second padded
    /// to two digits and milliseconds to three. A four-digit year is unaffected by its D2 format.
    /// </summary>
    protected string GetDateTimeStamp()
    {
        DateTime dt = DateTime.Now;
        string s = dt.Day.ToString("D2") + dt.Month.ToString("D2") + dt.Year.ToString("D2") + "_" +
                   dt.Hour.ToString("D2") + dt.Minute.ToString("D2") + dt.Second.ToString("D2") +
                   dt.Millisecond.ToString("D3");
        return s;
    }

    public void EnableIntegrityTriggers(bool bFlag)
    {
        // A failure on the RELATIONS trigger is only logged, so the per-class loop still runs.
        try
        {
            EnableTrigger("RELATIONS", "RELATIONS_INTEGRITY", true);
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
        }

        int iCnt = modelSource.Classes.Count;
        int i;
        // Only classes with a table are touched, and each trigger is named after its table plus
        // "_INTEGRITY", e.g. ORDERS gives ORDERS_INTEGRITY. Each failure is logged and skipped, so
        // one table cannot stop the rest.
        for (i = 0; i < iCnt; i++)
        {
            AlfaClass cls = modelSource.Classes[i];
            if (cls.HasTable)
                try
                {
                    EnableTrigger(cls.DBTableName, cls.DBTableName + "_INTEGRITY", bFlag);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }
        }
    }

    public virtual Exception GetDatabaseError(Exception ex) => ex;

    public virtual string GetConnectionID(IDbConnection connection)
    {
        return "";
    }

    /// <summary>
    /// A stored lastConnectionString sends the call down the short pooled path. Otherwise it does a
    /// full open: connect, apply session settings, read the database info, run the version-gated
    /// lock and compatibility checks, then pick the usage mode. Any failure resets the mode to
    /// Admin, maps the error through GetDatabaseError, closes the connection while ignoring close
    /// errors, and throws the mapped exception.
    /// </summary>
    public void OpenBriritorConnection(bool bUseAsAdmin)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(lastConnectionString))
            {
                OpenSqlConnectionFromPool(bUseAsAdmin);
            }
            else
            {
                var connString = GetConnectionString(alias);
                CloseConnection();

                // The base CheckDbRunning returns null, so a new connection is created and opened
                // unless a driver supplies an existing one.
                conn = CheckDbRunning(connString);

                if (conn == null)
                {
                    conn = CreateConnectionObject(connString);
                    OpenSqlConnectionImpl(conn);
                }

                InitConnectionSettings();
                // The string is stored only after the connection is open and initialised, so a
                // failed open leaves the next call on the full path.
                lastConnectionString = connString;

                reopenCount++;

                try
                {
                    // Errors reading the database info are logged and ignored, except
                    // access-denied, which becomes DatabaseAccessDenied. A restricted instance
                    // skips the read, leaving DbVersion as it was.
                    if (!IsRestricted)
                    {
                        dbInfo.Read();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                    if (GetExceptionType(ex) == AlfaDbExceptionType.AccessDenied)
                        throw new AlfaSystemException(ServerErrors.DatabaseAccessDenied);
                }

                // An unparsable or missing version leaves iVersion at 0, which skips both the lock
                // check here and the switch to user mode below.
                iVersion = 0;
                int.TryParse(dbInfo.DbVersion, out iVersion);
                if (iVersion >= 970000 && bCheckDBLock)
                {
                    CheckDatabaseAccess();
                }

                if (bCheckDbCompatibility)
                {
                    // A compatibility failure closes the connection and rethrows. The outer catch
                    // then logs it again and passes it through GetDatabaseError.
                    try
                    {
                        CheckDatabaseCompatibility();
                    }
                    catch (Exception e1)
                    {
                        LogHelper.WriteError(LogSubjects.Database, e1.Message, e1);
                        lastException = e1;
                        CloseConnection();
                        throw;
                    }
                }

                // The mode is reset to Admin on every full open. It drops to User only for
                // versions at or above 971000 when the caller did not ask for admin use.
                usageMode = UsageModes.Admin;
                if (iVersion >= 971000 && !bUseAsAdmin)
                {
                    UseAsUser();
                }
            }
        }
        catch (Exception ex)
        {
            usageMode = UsageModes.Admin;
            LogHelper.WriteError(LogSubjects.Database,
                "A SQL connection error from OpenBriritorConnection().", ex);
            // Only an exception whose exact type is AggregateException is unwrapped, and only one
            // level, to its InnerException.
            Exception dbEx = ex.GetType() == typeof(AggregateException)
                ? GetDatabaseError(ex.InnerException)
                : GetDatabaseError(ex);
            try
            {
                CloseConnection();
            }
            catch
            {
            }

            throw dbEx;
        }
    }

    // get a SQL connection from the pool and initialize it
    private void OpenSqlConnectionFromPool(bool bUseAsAdmin)
    {
        LogHelper.WriteDebug(LogSubjects.Database, "OpenSqlConnectionFromPool");
        for (int i = 2; i > 0; i--)
        {
            // Cleared at the start of each attempt so only errors recorded during this attempt
            // decide success.
            lastException = null;
            conn = CreateConnectionObject(lastConnectionString);
            OpenSqlConnectionImpl(conn);

            InitConnectionSettings();

            if (lastException == null && IsConnectionOpen())
            {
                if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Database))
                {
                    // i counts down from 2, so the attempt number 2 - i + 1 gives 1 on the first
                    // pass and 2 on the second.
                    LogHelper.WriteDebug(LogSubjects.Database, $@"A SQL connection was obtained from the pool on the attempt # {2 - i + 1}.");
                }

                // reset the connection mode
                if (iVersion >= 971000 && !bUseAsAdmin)
                {
                    UseAsUser();
                }

                return;
            }

            LogHelper.WriteDebug(LogSubjects.Database, "Getting a SQL connection from the pool was not successful, retrying...");
            // A failed attempt is closed before the next one, so a half-opened connection is not
            // reused.
            CloseConnection();
        }

        if (lastException != null)
        {
            throw lastException;
        }

        throw new AlfaDBException(ServerErrors.DatabaseInconsistent);
    }

    protected virtual void OpenSqlConnectionImpl(IDbConnection connection)
    {
        LogHelper.WriteDebug(LogSubjects.Database, "Connection opened from pool", null);
        connection.Open();
    }

    public virtual IDbConnection CheckDbRunning(string aConnString)
    {
        return null;
    }

    public virtual bool Ping()
    {
        return true;
    }

    /// <summary>
    /// Returns true when the connection exists and Ping succeeds, with no other action. Otherwise
    /// it closes everything, logging close errors. When asked, it makes a single reopen as a
    /// non-admin user. The result is true only if that reopen succeeds. Close keeps
    /// lastConnectionString, so after a successful open the reopen takes the pooled path.
    /// </summary>
    public virtual bool PingReopen(string reopenMsg, bool bReopenIfRequired = true)
    {
        var pingOk = true;
        if (conn == null || !Ping())
        {
            pingOk = false;
            try
            {
                Close();
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.Exception, "AlfaDatabase.PingReopen.Close", e);
            }

            if (bReopenIfRequired)
                for (int i = 1; i <= 1; i++)
                {
                    try
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, $"{nameof(AlfaDatabase)}.{nameof(PingReopen)}\r\n" + reopenMsg);
                        OpenBriritorConnection(false);
                        pingOk = true;
                        break;
                    }
                    catch (Exception e)
                    {
                        // After a failed reopen the field is nulled, so the next call sees no
                        // connection and tries again.
                        conn = null;
                        LogHelper.WriteError(LogSubjects.Exception,
                            "AlfaDatabase.PingReopen.OpenBriritorConnection", e);
                    }
                }
        }

        return pingOk;
    }

    public void OpenConnection(string aConnString)
    {
        // Any open connection is closed first, so the new one replaces it. The open skips the
        // database-info read and the version checks of the full path.
        CloseConnection();
        conn = CreateConnectionObject(aConnString);
        OpenSqlConnectionImpl(conn);
        // Storing the string makes later calls to OpenBriritorConnection take the pooled path.
        lastConnectionString = aConnString;
        SetDataFormat();
    }

    public bool IsConnectionOpen()
    {
        return conn != null && conn.State == ConnectionState.Open;
    }

    /// <summary>
    /// Any error from the probe query, whatever its cause, becomes one translated generic error;
    /// the original is only logged.
    /// </summary>
    public void CheckDatabaseStructure()
    {
        try
        {
            string sql = "SELECT * FROM ALFACLASS";
            ExecuteSql(sql);
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            throw new AlfaCoreException(Tr.Translate("The database seems to be an incorrect Briritor database."));
        }
    }

    /// <summary>
    /// The stored version must equal AlfaDBVersion.Version exactly. A value that fails to convert
    /// counts as 0 and so always mismatches, reporting both the expected and the found version.
    /// </summary>
    public void CheckDatabaseCompatibility()
    {
        int adbVersion = 0;
        try
        {
            adbVersion = Convert.ToInt32(dbInfo.DbVersion);
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
        }

        if (adbVersion != AlfaDBVersion.Version)
        {
            LogHelper.WriteDebug(LogSubjects.Database,
                $"adbVersion = {adbVersion}\tAlfaDBVersion = {AlfaDBVersion.Version}");
            throw new AlfaDBException(ServerErrors.DatabaseIcompatible, AlfaDBVersion.Version.ToString(),
                adbVersion.ToString());
        }
    }

    /// <summary>
    /// Drops and recreates the table, then stores the single GUID. bOK turns true only after every
    /// step, so any exception ends the transaction with false.
    /// </summary>
    public void CreateMMInfoTable(string aGuid)
    {
        bool bOK = false;

        try
        {   
            StartTransactionInternal();
            DeleteTableIfExists(MM_INFO_TABLENAME);
            AlfaDbTable aTable = new AlfaDbTable(MM_INFO_TABLENAME);
            AlfaDbColumn aCol = new AlfaDbColumn("MM_GUID", AlfaDbColumnType.String, 64);
            aTable.AddColumn(aCol);
            string aSql = GetTableCreateSqlQuery(aTable);
            ExecuteSql(aSql);
            // Single quotes are doubled for the SQL literal, e.g. a'b is stored as a''b. A null
            // GUID inserts an empty string.
            aSql = "INSERT INTO ALFA_MMINFO(MM_GUID) VALUES ('" + aGuid?.Replace("'", "''") + "')";
            ExecuteSql(aSql);
            bOK = true;
        }
        finally
        {
            EndTransactionInternal(bOK);
        }
    }

    /// <summary>
    /// Returns null when there is no row, the value is DBNull, or the value is not a string.
    /// </summary>
    public string ReadMMGuid()
    {
        string aSql = "SELECT MM_GUID FROM ALFA_MMINFO";
        object aScalar = ExecuteScalar(aSql);
        if (aScalar == null || aScalar is DBNull)
            return null;
        return aScalar as string;
    }

    /// <summary>
    /// Dropping first means every recorded session is lost whenever the table is recreated.
    /// </summary>
    public virtual void CreateUserSessionTable()
    {
        bool bOK = false;
        try
        {
            StartTransactionInternal();
            DeleteTableIfExists(USER_SESSION_TABLENAME);
            AlfaDbTable aTable = new AlfaDbTable(USER_SESSION_TABLENAME);
            aTable.AddColumn(new AlfaDbColumn("USER_ID", AlfaDbColumnType.String, 64));
            aTable.AddColumn(new AlfaDbColumn("USER_TYPE", AlfaDbColumnType.String, 64));
            aTable.AddColumn(new AlfaDbColumn("PROD_TYPE", AlfaDbColumnType.String, 64));
            aTable.AddColumn(new AlfaDbColumn("PROD_ID", AlfaDbColumnType.String, 64));
            aTable.AddColumn(new AlfaDbColumn("SESSION_ID", AlfaDbColumnType.String, 64));
            aTable.AddColumn(new AlfaDbColumn("SESSION_START", AlfaDbColumnType.Date));
            aTable.AddColumn(new AlfaDbColumn("SESSION_LASTACK", AlfaDbColumnType.Date));
            string aSql = GetTableCreateSqlQuery(aTable);
            ExecuteSql(aSql);
            bOK = true;
        }
        finally
        {
            EndTransactionInternal(bOK);
        }
    }

    public virtual void RegisterUserSession(AlfaUserSessionInfo anInfo)
    {
    }

    /// <summary>
    /// Doubles single quotes like CreateMMInfoTable. A null id becomes an empty literal and deletes
    /// only rows whose SESSION_ID is empty.
    /// </summary>
    public virtual void UnregisterUserSession(string sessionID)
    {
        string aSql = $@"DELETE FROM {USER_SESSION_TABLENAME}
								WHERE SESSION_ID = '{sessionID?.Replace("'", "''")}'";
        ExecuteSql(aSql);
    }

    public string GetGlobalIDMetamodelPart()
    {
        return "";
    }

    public string CreateGlobalIDMetamodelPart()
    {
        return "";
    }

    public virtual bool IsDBLocker => false;

    public virtual void BeginDatabaseOperation(DatabaseOperations oper)
    {
    }

    public virtual void EndDatabaseOperation(string errMsg = "")
    {
    }

    protected string ConnID
    {
        get => ConnId;
        set => ConnId = value;
    }

    public virtual void UseAsAdmin()
    {
        usageMode = UsageModes.Admin;
    }

    public virtual void UseAsUser()
    {
        usageMode = UsageModes.User;
    }

    /// <summary>
    /// Passing false gives User, not Admin; admin rights come back only through UseAsAdmin.
    /// </summary>
    public virtual void SetReadOnlyMode(bool bReadOnly)
    {
        usageMode = bReadOnly ? UsageModes.ReadOnlyUser : UsageModes.User;
    }

    /// <summary>
    /// Each index is created in its own try, so a failing index is logged without rolling back the
    /// table. bOK is still set and the transaction ends with true.
    /// </summary>
    public void CreateMMChangesTable()
    {
        bool bOK = false;
        try
        {
            StartTransactionInternal();
            DeleteTableIfExists(MM_CHANGES_TABLENAME);
            AlfaDbTable aTable = new AlfaDbTable(MM_CHANGES_TABLENAME);
            aTable.AddColumn(new AlfaDbColumn("ACTION_TIME", AlfaDbColumnType.Timestamp, 0));
            aTable.AddColumn(new AlfaDbColumn("ACTION", AlfaDbColumnType.UnicodeString, 128));
            aTable.AddColumn(new AlfaDbColumn("USER_NAME", AlfaDbColumnType.UnicodeString, 256));
            aTable.AddColumn(new AlfaDbColumn("OBJECT_TYPE", AlfaDbColumnType.UnicodeString, 128));
            aTable.AddColumn(new AlfaDbColumn("OBJECT_NAME", AlfaDbColumnType.UnicodeString, 256));
            string aSql = GetTableCreateSqlQuery(aTable);
            ExecuteSql(aSql);
            try
            {
                aSql = "CREATE INDEX KEY_ACTION_TIME ON ALFA_MMCHANGES_LOG (ACTION_TIME)";
                ExecuteSql(aSql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            try
            {
                aSql = "CREATE INDEX KEY_ACTION ON ALFA_MMCHANGES_LOG (ACTION)";
                ExecuteSql(aSql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            try
            {
                aSql = "CREATE INDEX KEY_USER_NAME ON ALFA_MMCHANGES_LOG (USER_NAME)";
                ExecuteSql(aSql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            try
            {
                aSql = "CREATE INDEX KEY_OBJECT_TYPE ON ALFA_MMCHANGES_LOG (OBJECT_TYPE)";
                ExecuteSql(aSql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            bOK = true;
        }
        finally
        {
            EndTransactionInternal(bOK);
        }
    }

    /// <summary>
    /// Builds the table description only; nothing is sent to the database here.
    /// </summary>
    public AlfaDbTable CreateUserLoginTrackingTableInfo()
    {
        AlfaDbTable aTable = new AlfaDbTable(USER_LOGINTRACKING_TABLENAME);
        aTable.AddColumn(new AlfaDbColumn("LOGIN_TIME", AlfaDbColumnType.Timestamp, 0));
        aTable.AddColumn(new AlfaDbColumn("USER_NAME", AlfaDbColumnType.UnicodeString, 256));
        aTable.AddColumn(new AlfaDbColumn("USER_PROFILE", AlfaDbColumnType.UnicodeString, 256));
        aTable.AddColumn(new AlfaDbColumn("PROFILE_TYPE", AlfaDbColumnType.String, 64));
        AlfaDbIndex aIndex = new AlfaDbIndex("KEY_LOGIN_TIME", AlfaDbIndexType.Ordinary);
        aTable.AddIndex(aIndex);
        aIndex = new AlfaDbIndex("ALFA_USERLOGIN_TRACKING_KEY_USER_NAME", AlfaDbIndexType.Ordinary);
        aTable.AddIndex(aIndex);
        aIndex = new AlfaDbIndex("ALFA_USERLOGIN_TRACKING_KEY_USER_PROFILE", AlfaDbIndexType.Ordinary);
        aTable.AddIndex(aIndex);
        aIndex = new AlfaDbIndex("ALFA_USERLOGIN_TRACKING_KEY_PROFILE_TYPE", AlfaDbIndexType.Ordinary);
        aTable.AddIndex(aIndex);
        return aTable;
    }

    /// <summary>
    /// Rebuilds the table with the current layout: copy to a temporary table, recreate, copy back,
    /// drop the copy. Only LOGIN_TIME, USER_NAME and USER_PROFILE are copied back, so PROFILE_TYPE
    /// starts empty for existing rows. Return values of CloneTable and CopyTable are not checked,
    /// and the base versions return -1.
    /// </summary>
    public void UpdateUserLoginTrackingTable()
    {
        bool bOK = false;
        try
        {
            StartTransactionInternal();
            string sTmp = "TMP_ALFA_USERLOGIN_TRACKING";
            DeleteTableIfExists(sTmp);
            CloneTable(USER_LOGINTRACKING_TABLENAME, sTmp);
            AlfaDbTable aTable = CreateUserLoginTrackingTableInfo();
            CreateTable(aTable);
            CopyTable(sTmp, USER_LOGINTRACKING_TABLENAME, "LOGIN_TIME, USER_NAME, USER_PROFILE");
            DeleteTable(sTmp);
            bOK = true;
        }
        finally
        {
            EndTransactionInternal(bOK);
        }
    }

    public virtual int CloneTable(string srcTable, string newTable) => -1;

    public virtual int CopyTable(string srcTable, string trgTable, string columns) => -1;

    /// <summary>
    /// A failure closing the reader is logged and does not stop the connection from closing.
    /// lastConnectionString is kept, so the next OpenBriritorConnection uses the pooled path.
    /// </summary>
    public void Close()
    {
        try
        {
            if (DbReader != null)
            {
                DbReader.Close();
                DbReader.Dispose();
            }
        }
        catch (Exception e)
        {
            LogHelper.WriteError(LogSubjects.Database, "Close DbReader", e);
        }

        CloseConnection();
        lastException = null;
        trans = null;
    }

    /// <summary>
    /// Clearing the string forces OpenBriritorConnection down the full path, with the info read and
    /// version checks, opening as a non-admin user.
    /// </summary>
    public void PutConnectionIntoPool()
    {
        // reset database to return to the pool
        lastConnectionString = "";

        OpenBriritorConnection(false);
    }

    /// <summary>
    /// The model source's cancel token is swapped for None during the open so a pending
    /// cancellation cannot abort it; the finally restores it. modelSource must be non-null here.
    /// </summary>
    public void GetConnectionFromPool()
    {
        var cancelTokenBackup = modelSource.CancelToken;
        try
        {
            modelSource.CancelToken = System.Threading.CancellationToken.None;
            OpenBriritorConnection(false);
        }
        finally
        {
            modelSource.CancelToken = cancelTokenBackup;            
        }
    }

    // return database connection to the pool and reset to the default role user
    public void ReleaseConnectionToPool()
    {
        var cancelTokenBackup = modelSource?.CancelToken ?? System.Threading.CancellationToken.None;
        try
        {
            if (modelSource != null)
                modelSource.CancelToken = System.Threading.CancellationToken.None;

            // restore to the default user
            if (Connection?.State == System.Data.ConnectionState.Open)
            {
                UseAsAdmin();
            }

            Close();
        }
        finally
        {
            if (modelSource != null)
                modelSource.CancelToken = cancelTokenBackup;
        }
    }

    /// <summary>
    /// Builds the default creation schema and delegates to CreateNewSchema.
    /// </summary>
    public void CreateNewAlfaModelBase()
    {
        AlfaDbCreationSchema dbSchema = new AlfaDbCreationSchema();
        dbSchema.InitDefaultSchema();
        CreateNewSchema(dbSchema);
    }

    /// <summary>
    /// Empties the database first and then creates the schema's tables in index order. The fixed
    /// system tables, stored procedures and driver-specific objects follow, ending with the
    /// table-index rebuild procedure.
    /// </summary>
    public void CreateNewSchema(AlfaDbCreationSchema dbSchema)
    {
        EmptyDatabase(dbSchema);
        for (int i = 0; i < dbSchema.GetTablesCount(); i++)
        {
            AlfaDbTable aTable = dbSchema.GetTable(i);
            CreateTable(aTable);
        }

        AlfaDbInfo aInfo = new AlfaDbInfo(this);
        aInfo.CreateTable();

        AlfaRelationManager aRelMan = new AlfaRelationManager(modelSource, this);
        aRelMan.CreateTable();

        CreateUserSessionTable();
        CreateSP_ReserveInstanceID();
        CreateSF_ValidateEmail();

        CreateAuditTransactionTable();
        CreateMMInfoTable(AlfaGuid.New());
        CreateMMChangesTable();
        CreateDriverSpecificObjects();
        AlfaDbTable aUT = CreateUserLoginTrackingTableInfo();
        CreateTable(aUT);

        CreateADIFImportJobTable();
        CreateDWBMainRefsTable();
        CreateSP_RebuildTableIndices();
    }

    /// <summary>
    /// Reruns the creators that drop and recreate their tables, so sessions and change log rows are
    /// cleared and the model GUID is replaced on every update. The import job table is created if
    /// missing, or has its columns renamed when the stored version is below 980004. Failures in the
    /// MM stored procedures are only logged.
    /// </summary>
    public void UpdateScheme(int curDbVersion)
    {
        CreateUserSessionTable();
        CreateSP_ReserveInstanceID();
        CreateSF_ValidateEmail();

        CreateAuditTransactionTable();
        CreateMMInfoTable(AlfaGuid.New());
        CreateMMChangesTable();
        CreateDriverSpecificObjects();

        if (!IsTableInDatabase(ADIF_StandardImportManager.ImportJobTable))
        {
            CreateADIFImportJobTable();
        }
        else if (curDbVersion < 980004)
        {
            RenameColumn(ADIF_StandardImportManager.ImportJobTable, "UID", "A_UID");
            RenameColumn(ADIF_StandardImportManager.ImportJobTable, "COMMENT", "A_COMMENT");
        }

        CreateSP_RebuildTableIndices();

        try
        {
            CreateMMRelatedStoredProcedures();
        }
        catch (Exception e1)
        {
            LogHelper.WriteDebug(LogSubjects.Exception, e1.Message, e1);
        }

        UpdateIgnoreDuplicateIndex("UAT", "UAT_KEY", "UAT_KEY");
    }

    /// <summary>
    /// Failures in the first two procedures propagate to the caller. Each later step is guarded
    /// separately, so one failure is logged and the rest still run.
    /// </summary>
    public void CreateMMRelatedStoredProcedures()
    {
        CreateSP_ReadPendingEvents();
        CreateSP_ReadFailedEvents();

        try
        {
            CreateSP_ReadVisibleResponseEvents();
        }
        catch (Exception e)
        {
            LogHelper.WriteError(LogSubjects.Exception, e.Message, e);
        }

        try
        {
            CreateSP_ReadPendingEmails();
        }
        catch (Exception e)
        {
            LogHelper.WriteError(LogSubjects.Exception, e.Message, e);
        }

        try
        {
            CreateSP_CheckComputationRules();
        }
        catch (Exception e)
        {
            LogHelper.WriteError(LogSubjects.Exception, e.Message, e);
        }

        try
        {
            CreateType_TempTableRefs();
        }
        catch (Exception e)
        {
            LogHelper.WriteError(LogSubjects.Exception, e.Message, e);
        }
    }
}
