/*
 * Implements the Oracle side of the AlfaDatabase abstraction on top of the Devart Oracle driver:
 * it builds connection strings, prepares each session, translates driver errors, and generates the
 * DDL and PL/SQL the rest of the system relies on (integrity triggers, event/email polling
 * procedures, instance-id reservation, e-mail validation). After a connection opens,
 * InitConnectionSettings sets the schema and the session user through the ALFA_INTEGRA package,
 * then SetDataFormat applies formats and the module name. That module name is what
 * spCloseAllConnections filters on when SetDBLock takes the database lock through a second
 * connection held in LockConn. Most statements go through ExecuteSql or ExecuteNonQuery, which
 * count failures and map them through GetDatabaseError. Process-wide driver formats are applied
 * once, guarded by the static flag and lock object.
 */
namespace BrasaTo
{
    using System;
    using System.Data;
    using System.Text;

    using QuanoLix;
    using AlfaCore;

    using Devart.Data.Oracle;

    /// <summary>
    /// Represents a connection to an Oracle data store.
    /// </summary>
    public class AlfaOraDevArtDatabase : AlfaDatabase
    {
        /// <summary>
        /// Set once the driver's global date and number formats have been applied.
        /// Guarded by the lock object so that the initialization runs only once.
        /// </summary>
        private static bool _bInitialized;
        /// <summary>
        /// Process-wide monitor for SetDriverGlobalDateFormat. Because it is static, every instance
        /// in the process contends on the same object, so the driver-global formats are set from
        /// one thread at a time.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Second database object that carries the transaction used while the database is locked. A
        /// non-null value means this instance holds the lock (see IsDBLocker). SetDBLock assigns
        /// it, and ReleaseDBLock or a failed SetDBLock sets it back to null.
        /// </summary>
        protected AlfaDatabase LockConn;

        /// <summary>
        /// Schema name used by SetCurrentScheme. The DBOwner getter fills it lazily, and that
        /// getter is the only place in the class that assigns it.
        /// </summary>
        private string dbOwner;

        /// <summary>
        /// Sets commandTimeOut to 0 and asks SetDriverGlobalDateFormat for the process-wide
        /// formats. Every instance makes the call, but only the first successful one does any work.
        /// </summary>
        public AlfaOraDevArtDatabase()
        {
            this.commandTimeOut = 0;
            this.SetDriverGlobalDateFormat();
        }

        /// <summary>
        /// Only for an AlfaDbRestrictedModelSource does the getter fill the cached owner, and only
        /// while it is blank, from the main source alias's user name. For any other model source it
        /// returns the field unchanged, which stays null because nothing else assigns it.
        /// </summary>
        public string DBOwner
        {
            get
            {
                if (this.modelSource is AlfaDbRestrictedModelSource)
                {
                    if (string.IsNullOrWhiteSpace(this.dbOwner))
                        this.dbOwner = this.modelSource.MainSource.Alias.DatabaseUserName;
                }

                return this.dbOwner;
            }
        }

        public override char ParamPrefix
        {
            get => ':';
        }

        /// <summary>
        /// Checks liveness with a server round trip (Ping) rather than the local connection state.
        /// Any exception, including an invalid cast when conn is not an OracleConnection, is logged
        /// at debug level and reported as false.
        /// </summary>
        public override bool IsOpen()
        {
            bool result;
            try
            {
                result = ((OracleConnection)this.conn).Ping();
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }

            result = false;
            return result;
        }

        /// <summary>
        /// Picks how to reach the server. A service name overrides a SID when both are set: with
        /// SID "ORCL" and service "svc", tempDdbService becomes "svc" and bUseSID is false. Host,
        /// port and service together select a direct connection; otherwise DatabaseName is used as
        /// the server (alias) name.
        /// </summary>
        public override string GetConnectionString(AlfaMSAlias msAlias)
        {
            string tempDdbService = "";
            bool bUseSID = false;

            if (!string.IsNullOrWhiteSpace(msAlias.DatabaseSID))
            {
                tempDdbService = msAlias.DatabaseSID;
                bUseSID = true;
            }

            if (!string.IsNullOrWhiteSpace(msAlias.DatabaseService))
            {
                tempDdbService = msAlias.DatabaseService;
                bUseSID = false;
            }

            // Throws only when DatabaseName is empty and the direct triple is also incomplete. A
            // non-empty DatabaseName alone is enough to pass.
            if (msAlias.DatabaseName == "" && ((msAlias.DatabaseHost == "" || msAlias.DatabasePort == "") || tempDdbService == ""))
            {
                string s = Tr.Translate("The database connection string is incomplete. The Data Source and Host/Port/(SID or Service Name) are undefined.");
                throw new Exception(s);
            }

            OracleConnectionStringBuilder csb = new OracleConnectionStringBuilder();
            // The pool size is set, but pooling is switched off just below, so each
            // OracleConnection opens its own physical session. This is what lets per-session state
            // such as the module name and ALFA_INTEGRA package variables belong to one instance.
            csb.MaxPoolSize = 250;

            csb.ConnectionTimeout = this.connTimeOut;
            csb.Unicode = true;

            csb.Pooling = false;

            if (msAlias.DatabaseHost != "" && msAlias.DatabasePort != "" && tempDdbService != "")
            {
                csb.Direct = true;

                csb.Server = msAlias.DatabaseHost;
                // int.Parse throws a FormatException for a non-numeric port, so a malformed alias
                // fails here rather than at connect time.
                csb.Port = int.Parse(msAlias.DatabasePort);
                if (bUseSID)
                {
                    csb.Sid = msAlias.DatabaseSID;
                } else
                {
                    csb.ServiceName = msAlias.DatabaseService;
                }
            } else
            {
                csb.Server = msAlias.DatabaseName;
            }

            csb.UserId = msAlias.DatabaseUserName;
            // The password is only written when non-empty, so an empty password leaves the
            // builder's default in place.
            if (!msAlias.DatabaseUserPassword.Equals(""))
                csb.Password = msAlias.DatabaseUserPassword;

            return csb.ConnectionString;
        }

        /// <summary>
        /// Runs after each connect, through InitConnectionSettings. For restricted sources it first
        /// switches the current schema, so the unqualified ALFA_INTEGRA resolves in the owner's
        /// schema. It then stores this.id in the package variable SESS_USER, where GetUser can read
        /// it for the rest of the session. It requires the package from CreateIntegrityPackage, and
        /// errors propagate to the caller.
        /// </summary>
        protected void SetSessionUser()
        {
            if (this.modelSource is AlfaDbRestrictedModelSource)
            {
                this.SetCurrentScheme();
            }

            IDbCommand myCommand = null;
            try
            {
                string myCommandText = "ALFA_INTEGRA.SetUser";
                myCommand = this.CreateCommandObject(myCommandText);
                myCommand.CommandType = CommandType.StoredProcedure;
                OracleParameter param;

                // The parameter name matches the package procedure's argument aUser.
                param = new OracleParameter("aUser", OracleDbType.VarChar, ParameterDirection.Input);
                param.Value = this.id;
                myCommand.Parameters.Add(param);

                LogHelper.WriteInfo(LogSubjects.Database, "Running " + myCommandText + ": " + this.id);

                this.ExecuteNonQuery(myCommand);
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        /// <summary>
        /// ALTER SESSION SET CURRENT_SCHEMA makes unqualified object names resolve in DBOwner's
        /// schema while the login user stays unchanged. The name is appended as is, so a null
        /// DBOwner produces an incomplete statement that Oracle rejects.
        /// </summary>
        private void SetCurrentScheme()
        {
            IDbCommand myCommand = null;
            try
            {
                string myCommandText = "ALTER SESSION SET CURRENT_SCHEMA="+ this.DBOwner;
                myCommand = this.CreateCommandObject(myCommandText);
                myCommand.CommandType = CommandType.Text;

                this.ExecuteNonQuery(myCommand);
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        /// <summary>
        /// Session-user errors are only logged, so a database without the ALFA_INTEGRA package can
        /// still be used. SetDataFormat always runs afterwards, and its ALTER SESSION errors are
        /// not caught here. OnConnectionFailover calls this again so the new session gets the same
        /// settings.
        /// </summary>
        protected override void InitConnectionSettings()
        {
            try
            {
                this.SetSessionUser();
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            this.SetDataFormat();
        }

        /// <summary>
        /// Writes one tracking row per call. SYSTIMESTAMP(9) is the database server's time with
        /// nine fractional-second digits, not the client's clock. Each text value passes through
        /// AlfaSql.GetSqlString before being placed between single quotes.
        /// </summary>
        public override void WriteUserLoginTracking(string anUser, string aProfile, string aProfileType)
        {
            StringBuilder myStr = new StringBuilder();

            myStr.AppendLine("INSERT INTO ALFA_USERLOGIN_TRACKING");
            myStr.AppendLine("(LOGIN_TIME, USER_NAME, USER_PROFILE, PROFILE_TYPE)");
            myStr.AppendLine("VALUES(SYSTIMESTAMP(9), '" + AlfaSql.GetSqlString(anUser) + "', '" + AlfaSql.GetSqlString(aProfile) + "', '" + AlfaSql.GetSqlString(aProfileType) + "')");

            string sql = myStr.ToString();
            base.ExecuteSql(sql);
        }

        /// <summary>
        /// CREATE TABLE ... AS SELECT copies the column definitions and all rows. Indexes, keys and
        /// triggers of the source are not created on the new table. Both names are inserted
        /// verbatim.
        /// </summary>
        public override int CloneTable(string srcTable, string newTable)
        {
            string sql = "CREATE TABLE " + newTable + " AS SELECT * FROM " + srcTable;
            return base.ExecuteSql(sql);
        }

        /// <summary>
        /// The same column list is used for the target and the select, so every listed column must
        /// exist under the same name in both tables. Example: columns "A, B" gives INSERT INTO T2
        /// (A, B) SELECT A, B FROM T1.
        /// </summary>
        public override int CopyTable(string srcTable, string trgTable, string columns)
        {
            string sql = "INSERT INTO " + trgTable + " (" + columns + ") SELECT " + columns + " FROM " + srcTable;
            return base.ExecuteSql(sql);
        }

        public override DBAuditManager CreateAuditManager()
        {
            return new AlfaOracleAuditManager(this);
        }

        #region database specific

        /// <summary>
        /// The three ALTER SESSION settings match the driver-global formats set in
        /// SetDriverGlobalDateFormat, so strings built on the client and parsed by the server
        /// agree. Example: a date literal '14/12/2005 18:53:30' is read with DD/MM/YYYY HH24:MI:SS,
        /// and '.' is the decimal separator.
        /// </summary>
        public override void SetDataFormat()
        {
            IDbCommand aCommand = null;
            try
            {
                // The command text for setting the date time format in Oracle. The restrictions are defined below.

                // Setting Dates (TO_DATE function)
                // ---------------------------------
                // The standard date format is DD/MM/YYYY HH24:mm:SS, e.g. 14/12/2005 18:53:30
                // (however this format can be changed by a session or a system administrator)
                // Note: For compatibility reasons this format can also be passed specifying a
                // language, e.g. '14. Dez. 2005 18:53:30' => TO_DATE('14. Dez. 2002 18:53:30','DD. MM. YYYY HH:MI:SS', 'NLS_DATE_LANGUAGE = GERMAN')
                string sqlStr = "alter session set nls_date_format='DD/MM/YYYY HH24:MI:SS'";
                // The command's own ExecuteNonQuery is called here, not this.ExecuteNonQuery, so
                // failures are neither counted nor mapped through GetDatabaseError; they propagate
                // as raw driver exceptions.
                aCommand = this.CreateCommandObject(sqlStr);
                aCommand.ExecuteNonQuery();
                aCommand.Dispose();

                // Setting Timestamp (TO_TIMESTAMP function)
                // ------------------------------------------
                // The standard timestamp format is DD/MM/YYYY HH24:mm:SSXFF, e.g. 14/12/2005 18:53:30
                // (however this format can be changed by a session or a system administrator)

                sqlStr = "alter session set NLS_TIMESTAMP_FORMAT='DD/MM/YYYY HH24:MI:SSXFF'";
                aCommand = this.CreateCommandObject(sqlStr);
                aCommand.ExecuteNonQuery();
                aCommand.Dispose();

                // Setting Currency (TO_NUMBER, TO_CHAR)
                // -------------------------------------
                // The standard currency format is $,999,999.00 where $ is the currency symbol;
                // the leftmost two numbers are the integer component, and the rightmost two numbers
                // 00 are the fractional component of the money value,
                // e.g. to_number('$1,234.56', '$999,999.00', 'nls_numeric_characters = ''.,''')

                sqlStr = "alter session set NLS_NUMERIC_CHARACTERS = \'.,\'";
                aCommand = this.CreateCommandObject(sqlStr);
                aCommand.ExecuteNonQuery();
                aCommand.Dispose();
            }
            finally
            {
                // Covers the case where a statement throws before its explicit Dispose; after a
                // normal run it disposes the last command a second time.
                aCommand?.Dispose();
            }

            // set module name. As alfa is identified in database only by the module name 
            // a) we can track briritor sessions
            // b) the connection check multiplicity works => is needed for stubbed login and licensing
            try
            {
                ((OracleConnection)this.conn).ModuleName = this.id;
            }
            catch (Exception e)
            {
                // The module name equals this.id. spCloseAllConnections uses it to recognise and
                // spare the calling session, so a failure here is only logged, but that session
                // then falls outside the module filter.
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        /// <summary>
        /// Maps driver errors for callers that rethrow them, such as ExecuteNonQuery. The four
        /// listed codes, all meaning the session is gone, become DB_CONNECTION_CLOSED so the caller
        /// can reconnect. Any other Oracle error is rewrapped with the connection id, for example
        /// "connectionID : &lt;ConnId&gt;, &lt;message&gt;\r\nNumber: 942". Non-Oracle exceptions
        /// are returned unchanged.
        /// </summary>
        public override Exception GetDatabaseError(Exception ex)
        {
            if (ex is OracleException tmp)
            {
                switch (tmp.Code)
                {
                    case (int)OracleError.ORA00028_YOUR_SESSION_HAS_BEEN_KILLED:
                    case (int)OracleError.ORA01012_NOT_LOGGED_ON:
                    case (int)OracleError.ORA03113_END_OF_FILE_ON_COMMUNICATION_CHANNEL:
                    case (int)OracleError.ORA03114_NOT_CONNECTED_TO_ORACLE:
                        // Session has lost -> do reconnect
                        return new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                }

                string errStr = tmp.Message + "\r\n" + "Number: " + tmp.Code;
                // The new exception carries the message and code as text only; the OracleException
                // is not attached as an inner exception.
                return new Exception("connectionID : " + this.ConnId + ", " + errStr);
            }
            else
                return ex;
        }

        /// <summary>
        /// Installs the server-side objects that other methods call by name. A failure creating the
        /// package is logged and ignored. The two procedures use CREATE OR REPLACE, so running this
        /// again overwrites them, and errors from those two statements propagate.
        /// </summary>
        public override void CreateDriverSpecificObjects()
        {
            // -------------------
            // create integrity package if does not exist  
            // -------------------
            try
            {
                this.CreateIntegrityPackage();
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            // -------------------
            // create sp_readmminfo if not exist
            // -------------------
            StringBuilder myStr = new StringBuilder();

            // spReadMMInfo counts locks on ALFA_MMINFO among the current user's objects in
            // v$locked_object. Only when no lock exists does it read MM_GUID; otherwise the OUT
            // value stays NULL, which CheckDatabaseAccess turns into DB_LOCKED. SELECT INTO raises
            // when ALFA_MMINFO has no row or more than one, so the table is expected to hold
            // exactly one row.
            myStr.AppendLine("CREATE OR REPLACE procedure spReadMMInfo (MMGUID OUT VARCHAR2) AS");
            myStr.AppendLine("BEGIN");
            myStr.AppendLine("DECLARE LOCK_COUNT NUMBER;");
            myStr.AppendLine("BEGIN");
            myStr.AppendLine("SELECT COUNT(session_id) INTO LOCK_COUNT");
            myStr.AppendLine("FROM v$locked_object l, user_objects o");
            myStr.AppendLine("WHERE l.object_id=o.object_id");
            myStr.AppendLine("AND OBJECT_NAME LIKE UPPER('ALFA_MMINFO');");
            myStr.AppendLine("IF ( LOCK_COUNT = 0 )");
            myStr.AppendLine("THEN");
            myStr.AppendLine("SELECT MM_GUID INTO MMGUID FROM ALFA_MMINFO;");
            myStr.AppendLine("END IF;");
            myStr.AppendLine("END;");
            myStr.AppendLine("END spReadMMInfo;");

            string sql = myStr.ToString();
            this.ExecuteSql(sql);

            // -------------------
            // create spCloseAllConnections if not exist
            // -------------------
            myStr = new StringBuilder();

            // spCloseAllConnections builds 'sid,serial#' strings, each part cut to five
            // characters, and disconnects sessions in the current schema whose module starts with
            // alfaConn. The session whose module equals CONNID is skipped. In LIKE, the underscore
            // also matches any single character. ALTER SYSTEM DISCONNECT SESSION needs the
            // matching system privilege.
            myStr.AppendLine("CREATE OR REPLACE procedure spCloseAllConnections (CONNID IN VARCHAR2) AS");
            myStr.AppendLine("BEGIN");
            myStr.AppendLine("\t   FOR x in (");
            myStr.AppendLine("\t\t   SELECT concat(concat(substr(b.sid,1,5),','), substr(b.serial#,1,5)) sess_id");
            myStr.AppendLine("        FROM v$session b");
            myStr.AppendLine("        WHERE b.Module LIKE 'alfaConn_%' AND b.Module <> CONNID and SCHEMANAME = sys_context( 'userenv', 'current_schema' )");
            myStr.AppendLine("    ) LOOP");
            myStr.AppendLine("EXECUTE IMMEDIATE  'ALTER SYSTEM DISCONNECT SESSION '''|| x.sess_id || ''' IMMEDIATE';  ");
            myStr.AppendLine("END LOOP;");
            myStr.AppendLine("END spCloseAllConnections;");

            sql = myStr.ToString();
            this.ExecuteSql(sql);
        }

        /// <summary>
        /// Reads one row joining V$DATABASE with V$CONTAINERS on the container DBID. Each column
        /// that comes back NULL stays "". On any failure the exception is logged and null is
        /// returned instead of an AlfaDbSystemInfo. It uses its own OracleDevArtReader instead of
        /// CreateReader, so the shared DbReader is not replaced.
        /// </summary>
        public override AlfaDbSystemInfo GetGlobalIdSystemPart()
        {
            AlfaDbSystemInfo res = null;

            string dbUID = "";
            string conDbUID = "";
            string contUID = "";
            string contGuid = "";
            string dbUqName = "";
            string srvHost = "";
            string contName = "";
            string curSchema = "";
            string srvName = "";

            OracleDevArtReader rdr = null;
            try
            {
                rdr = new OracleDevArtReader(this);

                string sql = "select \r\n" +
                             "\tdb.DBID,\r\n" +
                             "\tdb.CON_DBID,\r\n" +
                             "\tcont.GUID,\r\n" +
                             "\tdb.DB_UNIQUE_NAME,\r\n" +
                             "\tsys_context('userenv', 'SERVER_HOST') db_SERVER_HOST,\r\n" +
                             "\tcont.NAME,\r\n" +
                             "\tsys_context('userenv', 'CURRENT_SCHEMA') cur_schema,\r\n" +
                             "\tsys_context('userenv', 'SERVICE_NAME') db_SERVICE_NAME\r\n" +
                             "from V$DATABASE db,V$CONTAINERS cont\r\n" +
                             "where cont.DBID = db.CON_DBID";
                rdr.Execute(sql);
                if (rdr.NextRecord())
                {
                    string sValue;
                    bool isNull;

                    sValue = rdr.GetStringField(0, out isNull);
                    if (!isNull)
                    {
                        dbUID = sValue;
                    }

                    sValue = rdr.GetStringField(1, out isNull);
                    if (!isNull)
                    {
                        conDbUID = sValue;
                    }

                    byte[] guidValue = rdr.GetBytesField(2, out isNull);
                    if (!isNull)
                    {
                        // System.Guid(byte[]) reads the first three groups of the raw 16 bytes in
                        // little-endian order, so the resulting text can differ from the hex form
                        // Oracle displays for the same RAW value.
                        System.Guid g = new System.Guid(guidValue);
                        sValue = g.ToString();
                        contGuid = sValue;
                    }

                    sValue = rdr.GetStringField(3, out isNull);
                    if (!isNull)
                    {
                        dbUqName = sValue;
                    }

                    sValue = rdr.GetStringField(4, out isNull);
                    if (!isNull)
                    {
                        srvHost = sValue;
                    }

                    sValue = rdr.GetStringField(5, out isNull);
                    if (!isNull)
                    {
                        contName = sValue;
                    }

                    sValue = rdr.GetStringField(6, out isNull);
                    if (!isNull)
                    {
                        curSchema = sValue;
                    }

                    sValue = rdr.GetStringField(7, out isNull);
                    if (!isNull)
                    {
                        srvName = sValue;
                    }
                }

                // The two keys are underscore-joined composites. Example: DBID 123, CON_DBID 456,
                // unique name ORCL, service S1, host H1, schema APP gives "123_456_ORCL" and
                // "S1_H1_APP".
                res = new AlfaDbSystemInfo(dbUID + "_" + conDbUID + "_" + dbUqName, srvName + "_" + srvHost + "_" + curSchema, contName, contGuid);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, "Exception in GetGlobalIdSystemPart: " + ex.Message, ex);
            }
            finally
            {
                rdr.Close();
            }

            return res;
        }

        /// <summary>
        /// Verifies the database is reachable and not locked, and caches the MM_GUID in mmGuid. A
        /// NULL output from spReadMMInfo means another session locks ALFA_MMINFO and raises
        /// DB_LOCKED. Every other failure, such as a missing procedure, missing privileges or a
        /// missing row, becomes DB_CONREFUSED carrying the original message.
        /// </summary>
        public override void CheckDatabaseAccess()
        {
            IDbCommand myCommand = null;
            try
            {
                myCommand = this.CreateCommandObject("spReadMMInfo");
                myCommand.CommandType = CommandType.StoredProcedure;

                OracleParameter param = null;

                param = new OracleParameter(":MMGUID", OracleDbType.VarChar);
                param.Direction = ParameterDirection.Output;
                param.Value = "";
                myCommand.Parameters.Add(param);

                this.ExecuteNonQuery(myCommand);

                if (param.Value == DBNull.Value)
                    throw new AlfaDBException(AlfaError.DB_LOCKED);

                this.mmGuid = (string)param.Value;
            }
            catch (Exception e)
            {
                if (e is AlfaDBException)
                    throw;

                throw new AlfaDBException(AlfaError.DB_CONREFUSED, e.Message);
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        /// <summary>
        /// No action for this driver; exclusive access goes through SetDBLock and ReleaseDBLock
        /// instead.
        /// </summary>
        public override void SetRestrictedMode()
        {
        }

        public override void ReleaseRestrictedMode()
        {
        }

        public override bool IsDBLocker
        {
            get { return (this.LockConn != null); }
        }

        /// <summary>
        /// Takes the database lock: only allowed in Admin usage mode. It opens a separate lock
        /// connection from a cloned alias, starts a transaction there, locks ALFA_MMINFO with
        /// NOWAIT, then disconnects the other sessions. NOWAIT makes the LOCK TABLE fail at once if
        /// another session already holds a lock, rather than queueing.
        /// </summary>
        public override void SetDBLock()
        {
            if ((int) this.UsageMode != (int) UsageModes.Admin)
                throw new AlfaDBException(AlfaError.DB_LOCK_INVALID_USAGEMODE);

            // The clone gives the lock connection its own alias object, so changes made through
            // LockConn do not touch this.alias.
            AlfaMSAlias LMSAlias = this.alias.Clone();
            this.LockConn = AlfaDatabase.CreateDatabaseObject(LMSAlias, "alfaLock_");
            try
            {
                string connStr = this.LockConn.GetConnectionString(LMSAlias);
                this.LockConn.OpenConnection(connStr);
            }
            catch (Exception e)
            {
                try
                {
                    // The result of this call is only logged; the method then always throws
                    // DB_CONREFUSED with the connection error as inner exception.
                    this.CheckDatabaseAccess(); //to force exception for locked database
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, "Exception: " + ex.Message, ex);
                }
                throw new AlfaDBException(AlfaError.DB_CONREFUSED, e);
            }

            this.LockConn.StartTransactionInternal();

            try
            {
                // Issued through this instance's ExecuteSql, so it runs on this object's own
                // connection.
                string sql = "LOCK TABLE ALFA_MMINFO IN EXCLUSIVE MODE NOWAIT";
                this.ExecuteSql(sql);

                // Runs only after the lock statement succeeded. It removes every other alfaConn
                // session in the schema except this one, identified by module name.
                this.CloseAllDBConnections();
            }
            catch (Exception e)
            {
                try
                {
                    // Rolls back and closes the lock connection so that no half-acquired lock
                    // remains, then clears LockConn so IsDBLocker reports false.
                    this.LockConn.EndTransactionInternal(false);
                    this.LockConn.Close();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, "Exception: " + ex.Message, ex);
                }
                this.LockConn = null;

                try
                {
                    this.CheckDatabaseAccess(); //to force exception for locked database
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, "Exception: " + ex.Message, ex);
                }

                // An AlfaDBException, for example DB_CONNECTION_CLOSED from ExecuteNonQuery, keeps
                // its specific error. Anything else, such as the failing NOWAIT lock, is reported
                // as DB_LOCKED.
                if (e is AlfaDBException)
                {
                    throw;
                }
                else
                {
                    throw new AlfaDBException(AlfaError.DB_LOCKED);
                }
            }
        }

        /// <summary>
        /// Passes this.id as CONNID. Because SetDataFormat set the same value as this session's
        /// module name, the procedure disconnects the other application sessions but not this one.
        /// </summary>
        protected void CloseAllDBConnections()
        {
            IDbCommand myCommand = null;
            try
            {
                myCommand = this.CreateCommandObject("spCloseAllConnections");
                myCommand.CommandType = CommandType.StoredProcedure;
                OracleParameter param;

                param = new OracleParameter("@CONNID", OracleDbType.VarChar, ParameterDirection.Input);
                param.Value = this.id;
                myCommand.Parameters.Add(param);

                this.ExecuteNonQuery(myCommand);
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        /// <summary>
        /// Ends the lock taken by SetDBLock. A non-blank newGuid is written to ALFA_MMINFO on the
        /// lock connection and committed; a blank one rolls back. The connection is then closed and
        /// cleared. Any exception is logged and LockConn is still cleared, so the caller never sees
        /// an error from these steps.
        /// </summary>
        public override void ReleaseDBLock(string newGuid)
        {
            try
            {
                if (this.LockConn != null)
                {
                    if (this.LockConn.Transaction != null)
                    {
                        if (!string.IsNullOrWhiteSpace(newGuid))
                        {
                            // Single quotes are doubled so a GUID string cannot end the literal;
                            // for example a'b becomes 'a''b'.
                            string sql = "UPDATE ALFA_MMINFO SET MM_GUID = '" + newGuid.Replace("'", "''") + "'";
                            this.LockConn.ExecuteSql(sql);

                            this.LockConn.EndTransactionInternal(true);
                        }
                        else
                            this.LockConn.EndTransactionInternal(false);
                    }

                    this.LockConn.Close();
                    this.LockConn = null;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                this.LockConn = null;
            }
        }

        /// <summary>
        /// Sets the driver's application-wide date, timestamp and numeric formats to the same
        /// values SetDataFormat uses per session. _bInitialized is set only after
        /// SetApplicationInfo succeeds, so a failed attempt is logged and retried by the next
        /// constructed instance.
        /// </summary>
        private void SetDriverGlobalDateFormat()
        {
            if (!_bInitialized)
            {
                lock (_lockObject)
                {
                    try
                    {
                        OracleGlobalization oGlob = OracleGlobalization.GetApplicationInfo();
                        oGlob.DateFormat = "DD/MM/YYYY HH24:MI:SS";
                        oGlob.TimeStampFormat = "DD/MM/YYYY HH24:MI:SSXFF";
                        oGlob.NumericCharacters = ".,";
                        OracleGlobalization.SetApplicationInfo(oGlob);
                        _bInitialized = true;
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a stored procedure with one VarChar parameter in the default input direction.
        /// Errors pass through ExecuteNonQuery's mapping.
        /// </summary>
        public override void ExecuteStoredProcedure(string aCallStr, string aParamName, string aParamValue)
        {
            IDbCommand myCommand = null;
            try
            {
                string myCommandText = aCallStr;
                myCommand = this.CreateCommandObject(myCommandText);
                myCommand.CommandType = CommandType.StoredProcedure;

                OracleParameter param = new OracleParameter(aParamName, OracleDbType.VarChar);
                param.Value = aParamValue;
                myCommand.Parameters.Add(param);

                this.ExecuteNonQuery(myCommand);
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        #endregion database specific

        #region Briritor specific methods

        public override void PrepareDatabaseForBriritorOperations()
        {
        }

        #endregion Briritor specific methods
        #region Batchsupport

        /// <summary>
        /// COMMIT_WRITE = BATCH,NOWAIT lets commits return without waiting for the redo write,
        /// which speeds up many small commits in bulk loads for this session. If the setting is
        /// rejected, the error is only logged and batch work continues with normal commits.
        /// </summary>
        public override void PrepareForBatchOperations()
        {
            try
            {
                base.ExecuteSql("ALTER SESSION SET COMMIT_WRITE = BATCH,NOWAIT");
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        /// <summary>
        /// Array binding: the command must be an OracleCommand whose parameters hold arrays of at
        /// least aCount elements. It executes the statement aCount times in one call. Any other
        /// command type fails with InvalidCastException.
        /// </summary>
        public override int ExecuteArray(IDbCommand cmd, int aCount)
        {
            return ((OracleCommand)cmd).ExecuteArray(aCount);
        }

        #endregion Batchsupport

        #region user handling

        /// <summary>
        /// For non-Oracle connections it returns a fixed placeholder name. GetTableRowMaxLength
        /// uppercases this value and uses it as the OWNER filter.
        /// </summary>
        public override string GetConnectionDbUser(IDbConnection connection)
        {
            if (connection is OracleConnection oraConn)
                return oraConn.UserId;

            return "OracleConnectionUser";
        }

        /// <summary>
        /// Classifies Oracle errors for callers: unique-constraint and duplicate-key index errors
        /// become KeyViolation, name-already-used becomes ObjectExist, and missing index becomes
        /// KeyNotFound. Every other code, and every non-Oracle exception, becomes Unknown.
        /// </summary>
        public override AlfaDbExceptionType GetExceptionType(Exception ex)
        {
            if (!(ex is OracleException))
                return AlfaDbExceptionType.Unknown;

            OracleException oraEx = (OracleException)ex;

            switch (oraEx.ErrorCode)
            {
                case (int)OracleError.ORA00001_UNIQUE_CONSTRAINT_VIOLATED:
                case (int)OracleError.ORA01452_CANNOT_CREATE_UNIQUE_INDEX_DUPLICATE_KEYS_FOUND:
                    return AlfaDbExceptionType.KeyViolation;
                case (int)OracleError.ORA00955_NAME_IS_ALREADY_USED_BY_AN_EXISTING_OBJECT:
                    return AlfaDbExceptionType.ObjectExist;
                case (int)OracleError.ORA01418_SPECIFIED_INDEX_DOES_NOT_EXIST:
                    return AlfaDbExceptionType.KeyNotFound;
            }

            return AlfaDbExceptionType.Unknown;
        }

        #endregion user handling

        #region Backup/Restore

        public override void BeforeRestoreDatabase()
        {
        }

        #endregion Backup/Restore
        #region transactions

        /// <summary>
        /// The leading COMMIT ends whatever the auto-committing connection has pending before the
        /// explicit transaction starts; its failure is only logged. The transaction is stored in
        /// trans, which CreateCommandObject attaches to every new command.
        /// </summary>
        public override void StartTransactionInternal()
        {
            try
            {
                base.ExecuteSql("COMMIT");
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            try
            {
                this.trans = ((OracleConnection)this.conn).BeginTransaction(IsolationLevel.ReadCommitted);
            }
            catch (Exception e)
            {
                // A failure on a closed connection becomes DB_CONNECTION_CLOSED, so callers can
                // reconnect; otherwise the original exception is rethrown. Either way it is stored
                // in lastException.
                if (this.conn.State != ConnectionState.Open)
                {
                    this.lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                    throw this.lastException;
                }
                else
                {
                    this.lastException = e;
                    throw;
                }
            }
        }

        /// <summary>
        /// Registers the current transaction reference for this instance in the audit transaction
        /// table and returns it. An empty id returns "" and writes nothing; an empty user name is
        /// replaced by BRIRITOR. The write runs inside SetGlobalLock/ReleaseGlobalLock and its own
        /// transaction. If the write fails, the exception propagates after rollback and no
        /// reference is returned.
        /// </summary>
        public override string PrepareTransaction()
        {
            if (this.id == "")
                return "";

            if (this.userName == "")
                this.userName = "BRIRITOR";

            string transRef = AlfaGuid.New();
            SetGlobalLock();
            try
            {
                bool bSucceded = false;

                try
                {
                    this.StartTransactionInternal();

                    // The handler swallows only a missing table (SQLCODE -942); any other error is
                    // raised again, so bSucceded stays false and the transaction is rolled back.
                    const string FORMAT_TXT = "BEGIN " +
                                              "EXECUTE IMMEDIATE 'MERGE INTO {0} A1 " +
                                              "USING (SELECT 1 FROM DUAL) ON (A1.ALFA_WSID = ''{1}'')\n" +
                                              "WHEN MATCHED THEN UPDATE SET ALFA_TR = ''{2}'', ALFA_USER = ''{3}'', RP_COUNT = {5} WHERE ALFA_WSID = ''{1}''\n" +
                                              "WHEN NOT MATCHED THEN INSERT (ALFA_WSID, ALFA_USER, ALFA_TR, CREATION_DATE, RP_COUNT) " +
                                              "VALUES (''{1}'',''{3}'',''{2}'','{4}',{5})'; " +
                                              "EXCEPTION WHEN OTHERS THEN " +
                                              "   IF SQLCODE != -942 THEN " +
                                              "      RAISE; " +
                                              "   END IF; " +
                                              "END;";
                    // Placeholders: {0} audit table, {1} this.id as the ALFA_WSID key, {2} the new
                    // reference, {3} the user, {4} the creation-time SQL, {5} reopenCount. The
                    // MERGE updates the row for this id or inserts it once.
                    var sql = string.Format(FORMAT_TXT, this.auditTrTable, this.id, transRef, AlfaSql.GetSqlString(this.userName), AlfaSql.GetDateTimeSql(DateTime.Now, this.driverType), this.reopenCount);
                    base.ExecuteSql(sql);
                    bSucceded = true;
                }
                finally
                {
                    try
                    {
                        // Commits when the MERGE succeeded and rolls back otherwise. A failure
                        // while ending the transaction is only logged, so the global lock is still
                        // released by the outer finally.
                        base.EndTransactionInternal(bSucceded);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                    }
                }
            }
            finally
            {
                ReleaseGlobalLock();
            }

            return transRef;
        }

        #endregion transactions

        /// <summary>
        /// Creates the session-scoped helper package used by the integrity triggers and
        /// SetSessionUser. Package variables live per database session, so each connection has its
        /// own delHash list and SESS_USER. The specification is created before the body because the
        /// body is compiled against it.
        /// </summary>
        protected void CreateIntegrityPackage()
        {
            // -------------------
            // create package definition
            // -------------------
            string sql = "CREATE OR REPLACE PACKAGE ALFA_INTEGRA AS\n" +
                         "TYPE Hashtable IS TABLE OF VARCHAR2(20) INDEX BY PLS_INTEGER;\n" +
                         "delHash Hashtable;\n" +
                         "SESS_USER VARCHAR(64);\n" +
                         "\n" +
                         "PROCEDURE AddRef(aRef IN VARCHAR2);\n" +
                         "FUNCTION GetItem(iPos IN PLS_INTEGER) RETURN VARCHAR2;\n" +
                         "FUNCTION Count RETURN NUMBER;\n" +
                         "PROCEDURE Clear;\n" +
                         "PROCEDURE SetUser(aUser IN VARCHAR2);\n" +
                         "FUNCTION GetUser RETURN VARCHAR2;\n" +
                         "END ALFA_INTEGRA;";
            base.ExecuteSql(sql);

            // -------------------
            // create package body
            // -------------------

            sql = "CREATE OR REPLACE PACKAGE BODY ALFA_INTEGRA AS\n" +
                  "PROCEDURE AddRef(aRef IN VARCHAR2) IS\n" +
                  "BEGIN\n" +
                  "  delHash(delHash.Count+1) := aRef;\n" +
                  "END AddRef;\n" +
                  "\n" +
                  "FUNCTION GetItem(iPos IN PLS_INTEGER) RETURN VARCHAR2 IS\n" +
                  "BEGIN\n" +
                  "  RETURN delHash(iPos);\n" +
                  "END GetItem;\n" +
                  "\n" +
                  "FUNCTION Count RETURN NUMBER IS\n" +
                  "BEGIN\n" +
                  "  RETURN delHash.COUNT;\n" +
                  "END Count;\n" +
                  "\n" +
                  "PROCEDURE Clear IS\n" +
                  "BEGIN\n" +
                  "   delHash.DELETE;\n" +
                  "END Clear;\n" +
                  "\n" +
                  "PROCEDURE SetUser(aUser IN VARCHAR2) IS\n" +
                  "BEGIN\n" +
                  "  SESS_USER := aUser;\n" +
                  "END SetUser;\n" +
                  "\n" +
                  "FUNCTION GetUser RETURN VARCHAR2 IS\n" +
                  "BEGIN\n" +
                  "  RETURN SESS_USER;\n" +
                  "END GetUser;\n" +
                  "\n" +
                  "END ALFA_INTEGRA;";
            base.ExecuteSql(sql);
        }

        #region Misc

        /// <summary>
        /// Enables or disables a trigger by name. The loop over user_triggers runs once when the
        /// trigger exists and zero times when it does not, so a missing trigger is not an error.
        /// </summary>
        public override void EnableTrigger(string aTableName, string aTriggerName, bool bFlag)
        {
            string enableText;
            if (bFlag)
            {
                enableText = "begin for x in (select distinct table_name from user_triggers where TRIGGER_NAME = '" + aTriggerName + "') loop execute immediate 'ALTER TRIGGER " + aTriggerName + " ENABLE'; end loop; end;";
                base.ExecuteSql(enableText);
            }
            else
            {
                enableText = "begin for x in (select distinct table_name from user_triggers where TRIGGER_NAME = '" + aTriggerName + "') loop execute immediate 'ALTER TRIGGER " + aTriggerName + " DISABLE'; end loop; end;";
                base.ExecuteSql(enableText);
            }
        }

        /// <summary>
        /// Drops both trigger names that may exist for the class. Each drop is attempted
        /// separately, so the second runs even if the first fails.
        /// </summary>
        public override void DeleteClassIntegrityTrigger(AlfaClass aClass)
        {
            // delete old integration stuff
            string triggerName = "C" + aClass.Id + "_INTEGRITY";
            try
            {
                this.DeleteTrigger(triggerName);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            triggerName = "C" + aClass.Id + "_INTEGRITY_2";
            try
            {
                this.DeleteTrigger(triggerName);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        /// <summary>
        /// Drops the trigger only if user_triggers lists it. Example: "C12_INTEGRITY" gives the
        /// block with DROP TRIGGER C12_INTEGRITY. Failures are logged and reported as -1; otherwise
        /// the ExecuteSql result for the anonymous block is returned.
        /// </summary>
        public override int DeleteTrigger(string aTriggerName)
        {
            const string WHERE_CLAUSE = "begin for x in (select distinct table_name from user_triggers where TRIGGER_NAME = '{0}') loop execute immediate 'DROP TRIGGER {0}'; end loop; end;";
            int res = -1;
            try
            {
                res = base.ExecuteSql(string.Format(WHERE_CLAUSE, aTriggerName));
            }
            catch (Exception e)
            {
                // Ignore not-existent triggers here
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            return res;
        }

        /// <summary>
        /// Rebuilds the delete-integrity triggers for a class: it drops old ones and recreates
        /// them. ALFA_IDOCUMENT gets a single row trigger that also removes its binary data. Other
        /// classes get a row trigger that collects deleted references and a statement trigger that
        /// cascades over the collected list.
        /// </summary>
        public override void CreateClassIntegrityTrigger(AlfaClass aClass)
        {
            this.DeleteClassIntegrityTrigger(aClass);

            // -------------------
            // create trigger for class
            // -------------------
            if (aClass.Name.Equals("ALFA_IDOCUMENT"))
            {
                this.CreateIDocumentIntegrityTrigger(aClass);
            }
            else
            {
                this.CreateClassIntegrityTriiger1(aClass);
                this.CreateClassIntegrityTriiger2(aClass);
            }
        }

        /// <summary>
        /// Row-level AFTER DELETE trigger, created only for classes with AutoRefIntegrity. Each
        /// deleted row's REFSTR is appended to ALFA_INTEGRA's session list for the statement
        /// trigger, and RELATIONS rows pointing to or from it are removed. Example: class id 12 on
        /// table T12 gives trigger C12_INTEGRITY on T12.
        /// </summary>
        public void CreateClassIntegrityTriiger1(AlfaClass aClass)
        {
            if (!aClass.AutoRefIntegrity)
                return;

            // -------------------
            // create trigger for class
            // -------------------
            string tableName = aClass.DBTableName;
            string triggerName = "C" + aClass.Id + "_INTEGRITY";
            string sql = "CREATE OR REPLACE TRIGGER " + triggerName + " AFTER DELETE ON " + tableName + "\n" +
                         "FOR EACH ROW\n";
            sql += "BEGIN\n" +
                   "   ALFA_INTEGRA.AddRef(:OLD.REFSTR);\n" +
                   "   DELETE FROM RELATIONS WHERE (FROMREF = :OLD.REFSTR OR TOREF = :OLD.REFSTR);\n" +
                   "END;";

            base.ExecuteSql(sql);
        }

        /// <summary>
        /// Builds the statement-level trigger that acts on the references collected by the row
        /// trigger. delHashStr deletes rows of dependent classes; updateHashStr clears or trims
        /// references held in related tables. If both fragments are empty, no trigger is created.
        /// </summary>
        public void CreateClassIntegrityTriiger2(AlfaClass aClass)
        {
            // -------------------
            // create trigger for class
            // -------------------
            string delHashStr = "";
            IntegrityInfoArray iiArray = aClass.GetFullIntegrityInfo();
            for (int i = 0; i < iiArray.Count; i++)
            {
                IntegrityInfo ii = iiArray[i];
                // An entry bound to a master class applies only when that class is an ancestor of
                // aClass; entries without a master always apply.
                if (!string.IsNullOrEmpty(ii.MasterClassName) && !aClass.HasParent(ii.MasterClassName))
                    continue;

                AlfaClass cl = this.modelSource.FindClassByName(ii.ClassName);
                if (cl == null || !cl.HasTable)
                    continue;

                AlfaStrArray fieldStr = new AlfaStrArray();
                for (int j = 0; j < ii.PropNames.Count; j++)
                {
                    AlfaProperty prop = cl.GetProperty(ii.PropNames[j]);
                    // Only persistent, non-static reference properties can hold a deleted REFSTR,
                    // so other properties are skipped.
                    if (prop == null || prop.IsStatic || !prop.IsPersistent || prop.Type != AlfaValueType.Reference)
                        continue;

                    fieldStr.Adjoin(cl.DBFieldName(prop));
                }
                if (fieldStr.Count > 0)
                {
                    // One block per dependent class, with its reference columns joined by OR.
                    // Example: columns CUST_REF and OWNER_REF on ORDERS give "BEGIN DELETE FROM
                    // ORDERS WHERE CUST_REF = aDelRef OR OWNER_REF = aDelRef; END;".
                    delHashStr += @"   BEGIN DELETE FROM " + cl.DBTableName + " WHERE ";
                    for (int j = 0; j < fieldStr.Count; j++)
                    {
                        if (j > 0) delHashStr += " OR ";
                        delHashStr += fieldStr[j] + " = aDelRef";
                    }
                    delHashStr += "; END;\n";
                }
            }

            string updateHashStr = "";
            if (aClass.AutoRefIntegrity)
            {
                for (int i = 0; i < aClass.RelationsInfo.Count; i++)
                {
                    ClassRelationInfo ri = aClass.RelationsInfo[i];
                    // A single reference is set to NULL. A reference array, stored as
                    // space-separated text, loses " " plus the reference: with aDelRef R2, " R1 R2
                    // R3" becomes " R1 R3".
                    if (!ri.IsRefArray)
                        updateHashStr += "   BEGIN UPDATE " + ri.TableName + " SET " + ri.FieldName + " = NULL WHERE " + ri.FieldName + " = aDelRef; END;\n";
                    else
                        updateHashStr += "   BEGIN UPDATE " + ri.TableName + " SET " + ri.FieldName + " = REPLACE(" + ri.FieldName + ", ' ' || aDelRef, '') WHERE " + ri.FieldName + " IS NOT NULL; END;\n";
                }
            }

            if (delHashStr == "" && updateHashStr == "")
                return;

            string tableName = aClass.DBTableName;
            string triggerName = $"C{aClass.Id}_INTEGRITY2";

            // No FOR EACH ROW, so this trigger fires once per DELETE statement, after the row
            // trigger has collected every deleted REFSTR.
            string sql = "CREATE OR REPLACE TRIGGER " + triggerName + " AFTER DELETE ON " + tableName + "\n" +
                         "DECLARE\n" +
                      "aDelRef VARCHAR2(20);\n";

            sql += "TYPE RefHashtable IS TABLE OF VARCHAR2(20) INDEX BY PLS_INTEGER;\n";
            sql += "aRefHash RefHashtable;\n";
            sql += "iCount PLS_INTEGER;\n";
            sql += "iLoop PLS_INTEGER;\n";

            sql += "\n" +
                   "BEGIN \n";

            // Copies the session list into the local aRefHash, one index at a time. Example:
            // iCount 3 loads indices 1, 2, 3, then exits when iLoop reaches 3.
            sql += "iCount := ALFA_INTEGRA.Count;\n";
            sql += "iLoop := 0;\n";
            sql += "LOOP\n";
            sql += "IF iLoop >= (iCount) THEN EXIT; END IF;\n";
            sql += "   iLoop := iLoop + 1;\n";
            sql += "   aRefHash(iLoop) := ALFA_INTEGRA.GetItem(iLoop);\n";
            sql += "END LOOP;\n";

            // The list is cleared before the cascading statements run. Those deletes can fire
            // other classes' row triggers, which AddRef into the same session list, so they start
            // empty instead of seeing these references again.
            sql += "ALFA_INTEGRA.Clear;\n";

            if (delHashStr != "")
            {
                sql += "iCount := aRefHash.Count;\n";
                sql += "iLoop := 0;\n";
                sql += "LOOP\n";
                sql += "   IF iLoop >= (iCount) THEN EXIT; END IF;\n";
                sql += "   iLoop := iLoop + 1;\n";
                sql += "   aDelRef := aRefHash(iLoop);\n";
                sql += delHashStr;
                sql += "END LOOP;\n";
            }

            if (updateHashStr != "")
            {
                sql += "iCount := aRefHash.Count;\n";
                sql += "iLoop := 0;\n";
                sql += "LOOP\n";
                sql += "   IF iLoop >= (iCount) THEN EXIT; END IF;\n";
                sql += "   iLoop := iLoop + 1;\n";
                sql += "   aDelRef := aRefHash(iLoop);\n";
                sql += updateHashStr;
                sql += "END LOOP;\n";
            }

            sql += "\nEND;";

            base.ExecuteSql(sql);
        }

        #endregion Misc

        /// <summary>
        /// Unlike IsOpen, exceptions from the cast or the round trip propagate to the caller.
        /// </summary>
        public override bool Ping()
        {
            OracleConnection oraCon = (OracleConnection)this.conn;
            return oraCon.Ping();
        }

        // gibt eine String-Darstellung aller Parameter
        // eines Kommandos zurueck
        protected override string ParseParams(IDbCommand cmd)
        {
            // A null command yields an empty string.
            if (cmd == null)
            {
                return "";
            }

            StringBuilder res = new StringBuilder();
            OracleCommand oraCmd = (OracleCommand)cmd;
            foreach (OracleParameter param in oraCmd.Parameters)
            {
                try
                {
                    // Any parameter whose name contains PASSWORD in any letter case is masked, so
                    // its value never reaches the log text. A parameter whose value cannot be read
                    // is skipped by the empty catch.
                    if (param.ParameterName.ToUpperInvariant().Contains("PASSWORD"))
                    {
                        res.AppendLine(param.ParameterName + ":************");
                    }
                    else
                    {
                        res.AppendLine($"{param.ParameterName}:{param.OracleValue}");
                    }
                }
                catch
                {
                }
            }

            return res.ToString();
        }

        #region Support and Audit

        /// <summary>
        /// Collects four diagnostic sections from the dynamic performance views. Each section has
        /// its own try, and its header is appended only after the query succeeds, so a missing
        /// privilege on one view just drops that section. Each CreateReader call also replaces the
        /// shared DbReader.
        /// </summary>
        public override string GetDatabaseSystemInfo()
        {
            string result = string.Empty;

            AlfaDbReader reader = null;
            try
            {
                reader = this.CreateReader();
                reader.Execute("select PLATFORM_NAME from v$database");
                result += Environment.NewLine + Environment.NewLine + "Operating System : ";
                while (reader.NextRecord())
                {
                    var isNull = false;
                    var propertyValue = reader.GetStringField(0, out isNull);
                    if (!isNull)
                    {
                        result += Environment.NewLine + propertyValue;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
            finally
            {
                reader?.Dispose();
            }

            try
            {
                reader = this.CreateReader();
                reader.Execute("SELECT * FROM v$osstat");
                result += Environment.NewLine + Environment.NewLine + "OS Infos : ";
                while (reader.NextRecord())
                {
                    var isNull = false;
                    // Reads the fields at positions 1 and 3 of SELECT *. isNull is overwritten by
                    // the second read, so only that field's null state decides whether the line is
                    // added.
                    var statValue = reader.GetInt64Field(1, out isNull);
                    var statName = reader.GetStringField(3, out isNull);
                    if (!isNull)
                    {
                        result += $"{Environment.NewLine}{statName} {statValue}";
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
            finally
            {
                reader?.Dispose();
            }

            try
            {
                reader = this.CreateReader();
                reader.Execute("SELECT * FROM v$version");
                result += Environment.NewLine + Environment.NewLine + "Versions : ";
                while (reader.NextRecord())
                {
                    var isNull = false;
                    var statValue = reader.GetStringField(0, out isNull);
                    if (!isNull)
                    {
                        result += Environment.NewLine + statValue;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
            finally
            {
                reader?.Dispose();
            }

            try
            {
                reader = this.CreateReader();
                reader.Execute("select * from v$nls_parameters");
                result += Environment.NewLine + Environment.NewLine + "NLS Parameters : ";
                while (reader.NextRecord())
                {
                    var isNull = false;
                    var statName = reader.GetStringField(0, out isNull);
                    // As above, isNull reflects only the value column; the name is appended even
                    // if it was null.
                    var statValue = reader.GetStringField(1, out isNull);
                    if (!isNull)
                    {
                        result += Environment.NewLine + statName + " : " + statValue;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
            finally
            {
                reader?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Creates three audit indexes for a class. For class id 7 they are AU_7_KEY on (AUDIT_TR,
        /// REFSTR), AU_7_KEY1 on (AUDIT_TIME2, REFSTR) and AU_7_KEY2 on ALFA_INSTID. Each is
        /// guarded separately, so an index that already exists does not stop the others.
        /// </summary>
        public override void CreateAuditSysIndexes(AlfaClass aClass)
        {
            // audit stuff

            string indexName = "AU_" + aClass.Id + "_KEY";
            string sql = "CREATE INDEX " + indexName + " ON " + aClass.AuditTableName + " (AUDIT_TR,REFSTR)";
            try
            {
                this.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            indexName = "AU_" + aClass.Id + "_KEY1";
            sql = "CREATE INDEX " + indexName + " ON " + aClass.AuditTableName + " (AUDIT_TIME2, REFSTR)";
            try
            {
                this.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            // Create index for the audit table's ALFA_INSTID
            indexName = "AU_" + aClass.Id + "_KEY2";
            sql = "CREATE INDEX " + indexName + " ON " + aClass.AuditTableName + " (ALFA_INSTID)";
            try
            {
                this.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        #endregion Support and Audit
        #region Conversions

        /// <summary>
        /// Returns an SQL expression that reads the old column as the new property's type, for use
        /// when data is copied into a changed table. It returns "" when no conversion is offered.
        /// The old column name first gets the culture and rich-text suffix from
        /// AddCultureDependentFieldNameSuffix.
        /// </summary>
        public override string ConvertField(AlfaClass newClass, AlfaProperty newProp, AlfaClass oldClass, AlfaProperty oldProp, int iCulture, bool bRichTextField)
        {
            string oldFieldName = this.AddCultureDependentFieldNameSuffix(oldClass.DBFieldName(oldProp), iCulture, bRichTextField);

            // same type
            if (newProp.Type == oldProp.Type && (newProp.Type != AlfaValueType.String || newProp.Size >= oldProp.Size))
                return oldFieldName;

            // compatible date types
            if (newProp.IsDateTime && oldProp.IsDateTime)
                return oldFieldName;

            // ToString
            if (newProp.Type == AlfaValueType.String)
            {
                switch (oldProp.Type)
                {
                    case AlfaValueType.Date:
                    case AlfaValueType.Boolean:
                    case AlfaValueType.Classification:
                    case AlfaValueType.Integer:
                    case AlfaValueType.Decimal:
                    case AlfaValueType.Reference:
                    case AlfaValueType.String:
                    case AlfaValueType.Memo:
                    case AlfaValueType.DateTime:
                    case AlfaValueType.ByteArray:
                    case AlfaValueType.Text:
                    case AlfaValueType.RichText:
                        // Every listed source type becomes text cut to the new size. Example: an
                        // integer column F into a String of size 10 gives SUBSTR(TO_CHAR(F), 1,
                        // 10).
                        return $"SUBSTR(TO_CHAR({oldFieldName}), 1, {newProp.Size})";
                    default:
                        return "";
                }
            }

            // ToMemo
            if (newProp.Type == AlfaValueType.Memo || newProp.Type == AlfaValueType.RichText || newProp.Type == AlfaValueType.ByteArray || newProp.Type == AlfaValueType.Text)
            {
                switch (oldProp.Type)
                {
                    case AlfaValueType.Date:
                    case AlfaValueType.Boolean:
                    case AlfaValueType.Integer:
                    case AlfaValueType.Decimal:
                    case AlfaValueType.DateTime:
                        // Scalar values go through TO_CHAR first, so the large-text column
                        // receives their default text form, for example TO_NCLOB(TO_CHAR(F)).
                        return $"TO_NCLOB(TO_CHAR({oldFieldName}))";
                    case AlfaValueType.Classification:
                    case AlfaValueType.Reference:
                    case AlfaValueType.String:
                    case AlfaValueType.Text:
                    case AlfaValueType.Memo:
                    case AlfaValueType.ByteArray:
                    case AlfaValueType.RichText:
                        return $"TO_NCLOB({oldFieldName})";
                }

                return "";
            }

            // ToInt
            if (newProp.Type == AlfaValueType.Integer)
            {
                switch (oldProp.Type)
                {
                    case AlfaValueType.Decimal:
                        // Only Decimal is converted, to CAST(F AS INTEGER). Every other source
                        // type, listed or not, falls through to "".
                        return $"CAST({oldFieldName} AS {GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true)})";
                    case AlfaValueType.Boolean:
                    case AlfaValueType.Integer:
                    case AlfaValueType.Classification:
                    case AlfaValueType.String:
                    case AlfaValueType.Memo:
                    case AlfaValueType.RichText:
                    case AlfaValueType.ByteArray:
                    case AlfaValueType.Reference:
                    case AlfaValueType.Date:
                        break;
                }

                return "";
            }

            // ToFloat
            if (newProp.Type == AlfaValueType.Decimal)
            {
                switch (oldProp.Type)
                {
                    case AlfaValueType.Integer:
                        // Only Integer is converted, to CAST(F AS FLOAT); all other sources return
                        // "".
                        return $"CAST({oldFieldName} AS {GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true)})";
                    case AlfaValueType.Date:
                    case AlfaValueType.Boolean:
                    case AlfaValueType.Classification:
                    case AlfaValueType.String:
                    case AlfaValueType.Decimal:
                    case AlfaValueType.Memo:
                    case AlfaValueType.RichText:
                    case AlfaValueType.ByteArray:
                    case AlfaValueType.Reference:
                        break;
                }

                return "";
            }

            return "";
        }

        #endregion Conversions
        #region SQL related
        /// <summary>
        /// When a model source is present, NativeSqlParser adds the row limit; without one, the SQL
        /// is returned unchanged with no limit applied.
        /// </summary>
        public override string GetSqlWithLimit(string aStr, int resMaxCount)
        {
            if (this.modelSource != null)
            {
                NativeSqlParser resultParams = new NativeSqlParser(this.modelSource);
                return resultParams.SetLimit(aStr, resMaxCount);
            }
            return aStr;
        }


        /// <summary>
        /// Returns the position of the last "ORDER BY" if it comes after startIdx and no quote
        /// character follows it; otherwise -1. The match is case-sensitive. The scan starts 9
        /// characters in, past "ORDER BY" and one space. A ' or " later in the text rejects the
        /// match. Example: "SELECT A FROM T ORDER BY A" with startIdx 0 gives 16; with " 'x'"
        /// appended it gives -1.
        /// </summary>
        public int GetOrderByIndex(int startIdx, string aSql)
        {
            int res = aSql.LastIndexOf("ORDER BY", StringComparison.Ordinal);
            if (res == -1 || !(res > startIdx))
                return -1;

            int i = res + 9;
            while (i < aSql.Length)
            {
                if (aSql[i] == '\'' || aSql[i] == '"')
                {
                    break;
                }
                i++;
            }
            if (i == aSql.Length)
                return res;

            return -1;
        }

        #endregion SQL related

        #region Table/column schema object related

        /// <summary>
        /// Maps abstract column types to Oracle types. All integer sizes and Bool become INTEGER,
        /// Double becomes FLOAT, and unknown types become BLOB. A length of 0 or less falls back to
        /// defaultStringLength for strings and RAW(1) for binary. Example: (String, 40, false)
        /// gives "VARCHAR2(40) NOT NULL".
        /// </summary>
        public override string GetColumnTypeSqlName(AlfaDbColumnType aType, int aLength, bool bAllowNulls)
        {
            string s;
            switch (aType)
            {
                case AlfaDbColumnType.Integer:
                    s = "INTEGER";
                    break;
                case AlfaDbColumnType.Long:
                    s = "INTEGER";
                    break;
                case AlfaDbColumnType.Short:
                    s = "INTEGER";
                    break;
                case AlfaDbColumnType.Timestamp:
                    s = "TIMESTAMP(9)";
                    break;
                case AlfaDbColumnType.Double:
                    s = "FLOAT";
                    break;
                case AlfaDbColumnType.Bool:
                    s = "INTEGER";
                    break;
                case AlfaDbColumnType.String:
                    if (aLength > 0)
                        s = $"VARCHAR2({aLength})";
                    else
                        s = $"VARCHAR2({this.defaultStringLength})";
                    break;
                case AlfaDbColumnType.UnicodeString:
                    if (aLength > 0)
                        s = $"NVARCHAR2({aLength})";
                    else
                        s = $"NVARCHAR2({this.defaultStringLength})";
                    break;
                case AlfaDbColumnType.Binary:
                    if (aLength > 0)
                        s = $"RAW({aLength})";
                    else
                        s = "RAW(1)";
                    break;
                case AlfaDbColumnType.Text:
                    s = "NCLOB";
                    break;
                case AlfaDbColumnType.Blob:
                    s = "BLOB";
                    break;
                default:
                    s = "BLOB";
                    break;
            }

            if (!bAllowNulls)
                s += " NOT NULL";

            return s;
        }

        public override string GetColumnTypeSqlName(AlfaDbColumn aCln)
        {
            return this.GetColumnTypeSqlName(aCln.DbType, aCln.Size, aCln.AllowNulls);
        }

        /// <summary>
        /// Builds a CREATE TABLE with inline constraints. Example: columns ID Integer not null and
        /// NAME String(50), plus a primary index PK_T on ID, gives "CREATE TABLE T ( ID INTEGER NOT
        /// NULL, NAME VARCHAR2(50), CONSTRAINT PK_T PRIMARY KEY (ID) )  STORAGE (INITIAL 4K NEXT
        /// 4K)". Indices are emitted only when the table has columns.
        /// </summary>
        public override string GetTableCreateSqlQuery(AlfaDbTable aTable)
        {
            string resSql = "CREATE TABLE " + aTable.Name;

            int iCount = aTable.ColumnsCount();
            if (iCount > 0)
            {
                resSql += " ( ";

                for (int i = 0; i < iCount; i++)
                {
                    AlfaDbColumn aCln = aTable.GetColumn(i);
                    resSql += aCln.Name;

                    resSql += " " + this.GetColumnTypeSqlName(aCln);

                    if (i < iCount - 1)
                        resSql += ", ";
                }

                iCount = aTable.IndicesCount();
                for (int i = 0; i < iCount; i++)
                {
                    AlfaDbIndex anIdx = aTable.GetIndex(i);
                    if (anIdx.ColumnNames.Count <= 0)
                        continue;

                    string keyDef = this.GetTableIndexCreateSql(anIdx);
                    // GetTableIndexCreateSql returns "" for types it does not emit and for
                    // incomplete foreign keys, and those are left out.
                    if (keyDef != "")
                        resSql += ", " + keyDef;
                }

                resSql += " ) ";
            }

            resSql += " STORAGE (INITIAL 4K NEXT 4K)";

            return resSql;
        }

        /// <summary>
        /// Row-level trigger for ALFA_IDOCUMENT. It removes RELATIONS rows and the ALFA_BINDATA row
        /// whose BINDATAGUID equals the deleted row's BINDATA. It does not call AddRef, so deleted
        /// documents are not added to the ALFA_INTEGRA session list.
        /// </summary>
        public override void CreateIDocumentIntegrityTrigger(AlfaClass aClass)
        {
            // -------------------
            // create trigger for class
            // -------------------
            string tableName = aClass.DBTableName;
            string triggerName = $"C{aClass.Id}_INTEGRITY";
            string sql = "CREATE OR REPLACE TRIGGER " + triggerName + " AFTER DELETE ON " + tableName + "\n" +
                         "FOR EACH ROW\n";
            sql += "BEGIN\n" +
                   "   DELETE FROM RELATIONS WHERE (FROMREF = :OLD.REFSTR OR TOREF = :OLD.REFSTR);\n" +
                   "   DELETE FROM ALFA_BINDATA WHERE BINDATAGUID = :OLD.BINDATA;\n" +
                   "END;";

            base.ExecuteSql(sql);
        }

        /// <summary>
        /// No relations trigger is created for this driver.
        /// </summary>
        public override void CreateRelationsIntegrityTrigger()
        {
        }

        /// <summary>
        /// Adds up the DATA_LENGTH of every column of the table owned by the connection user,
        /// hidden columns included since all_tab_cols lists them. Example: a VARCHAR2(50) column
        /// plus a NUMBER column (length 22) gives 72. When no column matches, SUM is NULL and 1 is
        /// returned.
        /// </summary>
        public override int GetTableRowMaxLength(string dbTableName)
        {
            var resultObj = this.ExecuteScalar("SELECT SUM(DATA_LENGTH) FROM all_tab_cols " +
                                               " WHERE TABLE_NAME = '" + dbTableName?.Replace("'", "''") + "' AND OWNER = '" +
                                               this.GetConnectionDbUser(this.conn).ToUpperInvariant().Replace("'", "''") + "'");
            int retVal = 1;
            if (!(resultObj is DBNull))
                retVal = Convert.ToInt32(resultObj);

            return retVal;
        }

        #endregion Table/column schema object related

        protected override string GetAllTablesSqlQuery()
        {
            // user_tables lists the tables owned by the login user, independent of any
            // CURRENT_SCHEMA switch.
            return "select table_name from user_tables";
        }

        #region Index related

        /// <summary>
        /// Returns the inline constraint clause for one index, or "" for other index types.
        /// Example: primary index PK_T on A and B gives "CONSTRAINT PK_T PRIMARY KEY (A, B)". A
        /// foreign key is emitted only when its referenced columns match the local columns in count
        /// and a referenced table is named.
        /// </summary>
        protected override string GetTableIndexCreateSql(AlfaDbIndex anIndex)
        {
            string sql = "";
            AlfaStrArray sl = anIndex.ColumnNames;
            int cnt = sl.Count;

            switch (anIndex.IndexType)
            {
                case AlfaDbIndexType.Primary:
                    if (cnt > 0)
                    {
                        sql = "CONSTRAINT " + anIndex.Name + " PRIMARY KEY (";
                        for (int i = 0; i < cnt; i++)
                        {
                            if (i > 0)
                                sql = sql + ", " + sl[i];
                            else
                                sql += sl[i];
                        }
                        sql += ")";
                    }

                    break;
                case AlfaDbIndexType.Unique:
                    if (cnt > 0)
                    {
                        sql = "CONSTRAINT " + anIndex.Name + " UNIQUE (";
                        for (int i = 0; i < cnt; i++)
                        {
                            if (i > 0)
                                sql = sql + ", " + sl[i];
                            else
                                sql += sl[i];
                        }
                        sql += ")";
                    }

                    break;
                case AlfaDbIndexType.Foreign:

                    if (anIndex.ReferencedColumnNames.Count != cnt || anIndex.ReferencedTable.Equals(""))
                        break;

                    if (cnt > 0)
                    {
                        sql = "CONSTRAINT " + anIndex.Name + " FOREIGN KEY (";
                        for (int i = 0; i < cnt; i++)
                        {
                            if (i > 0)
                                sql = sql + ", " + sl[i];
                            else
                                sql += sl[i];
                        }
                        sql = sql + ") REFERENCES " + anIndex.ReferencedTable + "(";
                        for (int i = 0; i < cnt; i++)
                        {
                            if (i > 0)
                                sql = sql + ", " + anIndex.ReferencedColumnNames[i];
                            else
                                sql += anIndex.ReferencedColumnNames[i];
                        }
                        sql += ")";
                    }

                    break;
            }

            return sql;
        }

        /// <summary>
        /// Creates the index for a class key; a key with no properties does nothing. Every property
        /// must exist and pass IsKeyPropertyValid, otherwise a translated exception is thrown
        /// before any SQL is run. The Descending flag applies to every column of the key.
        /// </summary>
        public override void AddKey(AlfaClass aClass, AlfaClassKey aKey)
        {
            if (aKey.Content.Count == 0)
                return;

            string tableName = this.GetClassTableName(aClass);
            string indexName = aKey.TechName;

            string sql = "CREATE " + (aKey.Unique ? "UNIQUE" : "") + " INDEX " + indexName + " ON " + tableName + " (";
            int i = 0;
            string conditionStr = "";
            for (int j = 0; j < aKey.Content.Count; j++)
            {
                AlfaProperty prop = aClass.GetProperty(aKey.Content[j]);
                if (prop == null)
                    throw new Exception(string.Format(Tr.Translate("Index property {0} is not found in class {1}"), aKey.Content[j], aClass.Name));

                if (!AlfaClassKey.IsKeyPropertyValid(prop))
                    throw new Exception(string.Format(Tr.Translate("Invalid index property {0}."), prop.Name));

                string fieldName = aClass.DBFieldName(prop);
                if (i > 0)
                    sql += ", ";

                // With AllowNulls, plain columns are used and a constant 1 is appended after the
                // loop. Oracle B-tree indexes skip rows whose key columns are all null, so the
                // constant makes every row part of the index.
                if (aKey.AllowNulls)
                    sql += fieldName;
                else
                {
                    if (!string.IsNullOrEmpty(conditionStr))
                        conditionStr += " AND ";
                    conditionStr = conditionStr + " " + fieldName + " IS NOT NULL ";
                    // Without AllowNulls, each column becomes CASE WHEN <all columns not null>
                    // THEN f ELSE NULL END. A row with any null column then gets an all-null key,
                    // stays out of the index, and escapes the UNIQUE check. The placeholder is
                    // used because the full condition is known only after the loop.
                    sql = sql + " CASE WHEN <conditionTmp> THEN " + fieldName + " ELSE NULL END ";
                }

                if (aKey.Descending)
                    sql += " DESC ";
                else
                    sql += " ASC ";

                i++;
            }

            if (aKey.AllowNulls)
                sql += ", 1";

            sql += ")";

            // Example for A and B: the placeholder becomes " A IS NOT NULL  AND  B IS NOT NULL ",
            // and each column expression uses that same condition.
            if (!aKey.AllowNulls)
                sql = sql.Replace("<conditionTmp>", conditionStr);

            this.ExecuteSql(sql);
        }

        /// <summary>
        /// Drops the key's index by its TechName; a failure, for example a missing index, is only
        /// logged.
        /// </summary>
        public override void DeleteKey(AlfaClass aClass, AlfaClassKey aKey)
        {
            string indexName = aKey.TechName;
            string sql = "DROP INDEX " + indexName;
            try
            {
                this.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        /// <summary>
        /// Rebuilds NORMAL indexes with ALTER INDEX ... REBUILD, one EXECUTE IMMEDIATE per index. A
        /// blank name rebuilds all of the user's indexes. Otherwise the name is compared exactly
        /// with the dictionary's TABLE_NAME, so its letter case must match. Errors are logged as
        /// errors and not rethrown.
        /// </summary>
        public override void RebuildTableIndices(string aTableName = "")
        {
            LogHelper.WriteInfo(LogSubjects.Database, string.Format(Tr.Translate("Rebuild indexes for the database table '{0}'."), aTableName));
            try
            {
                StringBuilder myStr = new StringBuilder();
                myStr.AppendLine("DECLARE");
                myStr.AppendLine("BEGIN");
                myStr.AppendLine("FOR index_entry IN (select INDEX_NAME");
                myStr.AppendLine("\tfrom user_indexes");
                myStr.AppendLine("\twhere index_type='NORMAL'");
                
                if(!string.IsNullOrWhiteSpace(aTableName))
                    myStr.AppendLine("\tand table_name ='" + aTableName.Replace("'", "''") + "'");
                
                myStr.AppendLine(")");
                myStr.AppendLine("LOOP");
                myStr.AppendLine("EXECUTE IMMEDIATE 'ALTER INDEX ' || index_entry.INDEX_NAME || ' REBUILD';");
                myStr.AppendLine("END LOOP;");
                myStr.AppendLine("END;");

                string sql = myStr.ToString();
                this.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.Database, nameof(RebuildTableIndices), e);
            }
        }

        #endregion Index related

        #region Event Polling and Email Polling

        public override void CreateSP_ReadVisibleResponseEvents()
        {
            // The procedure takes the newest ALFA_USER_ADDITIONAL_PROPS row of the user, by
            // highest ALFA_INSTID. If there is none, it raises -20001, which WHEN OTHERS turns
            // into an empty cursor. The start of the window is the older of the last check and one
            // day ago: a check three days ago gives three days, a check two hours ago gives 24
            // hours. The last check time is then set to now, and at most 300 rows, newest callback
            // first, are returned. ISNEW is '1' for rows at or after the previous check.
            string sql = @"CREATE OR REPLACE PROCEDURE SP_READVISIBLERESPONSEEVENTS
								( P_CURRENT_USER IN ALFA_USER_ADDITIONAL_PROPS.USER_REF%type
								, P_REF_CURSOR OUT SYS_REFCURSOR						
							) AS
								
								ex_empty_cursor EXCEPTION;
								PRAGMA EXCEPTION_INIT( ex_empty_cursor, -20001 );
	
								V_LAST_USER_DATE    ALFA_USER_ADDITIONAL_PROPS.LASTCHECKEVENTSDATE%type;
								V_CURRENT_DATE      ALFA_USER_ADDITIONAL_PROPS.LASTCHECKEVENTSDATE%type := SYSDATE;
								V_FROM_DATE      ALFA_USER_ADDITIONAL_PROPS.LASTCHECKEVENTSDATE%type;
								V_LAST24H_DATE      ALFA_USER_ADDITIONAL_PROPS.LASTCHECKEVENTSDATE%type;
								V_AREF			    ALFA_USER_ADDITIONAL_PROPS.REFSTR%type;
	
							BEGIN
	
								FOR I IN (SELECT REFSTR, LASTCHECKEVENTSDATE
										    FROM ALFA_USER_ADDITIONAL_PROPS 
										   WHERE USER_REF = P_CURRENT_USER 
										   ORDER BY ALFA_INSTID DESC) LOOP
									V_LAST_USER_DATE := I.LASTCHECKEVENTSDATE;
									V_AREF := I.REFSTR;
									EXIT;
								END LOOP;
							
								IF ( V_AREF IS NULL ) THEN
									-- nothing to return
									-- user does not exist in ALFA_USER_ADDITIONAL_PROPS
									raise_application_error( -20001, 'Nothing to return' );
								END IF;
								
								V_LAST24H_DATE := V_CURRENT_DATE - 1;
								
								IF ( V_LAST_USER_DATE < V_LAST24H_DATE ) THEN
									V_FROM_DATE := V_LAST_USER_DATE;
								ELSE
									V_FROM_DATE := V_LAST24H_DATE;
								END IF;

								UPDATE ALFA_USER_ADDITIONAL_PROPS SET LASTCHECKEVENTSDATE = V_CURRENT_DATE WHERE REFSTR = V_AREF; 
								
								OPEN P_REF_CURSOR FOR
									SELECT REFSTR, EVT_REFSTR, ISNEW
									FROM (
									SELECT REFSTR, EVENT_BUS_REFSTR AS EVT_REFSTR, CASE WHEN CALLBACK_TIME >= V_LAST_USER_DATE THEN '1' ELSE '0' END AS ISNEW
                                    ,ROW_NUMBER() OVER (ORDER BY TMP.CALLBACK_TIME DESC ) RNK
									FROM ( 
										SELECT REFSTR, REFSTR AS EVENT_BUS_REFSTR, COMPLETION_TIME AS CALLBACK_TIME
											FROM ALFA_EVENT_BUS 
										WHERE USER_ID = P_CURRENT_USER
											AND CASE WHEN COMPLETION_TIME > V_FROM_DATE AND COMPLETION_TIME <= V_CURRENT_DATE THEN 1 ELSE 0 END = 1
												AND STATE IN ('ERROR','EXECUTION_ERROR','CANCELED')		
											AND CALLBACK_TIME IS NULL
											AND CALLBACK_MESSAGE IS NULL
											AND RESULT_VISIBLE_RESPONSE = 1
										UNION
										SELECT REFSTR, REFSTR AS EVENT_BUS_REFSTR, CALLBACK_TIME
											FROM ALFA_EVENT_BUS 
										WHERE USER_ID = P_CURRENT_USER
											AND CASE WHEN CALLBACK_TIME > V_FROM_DATE
											AND CALLBACK_TIME <= V_CURRENT_DATE THEN 1 ELSE 0 END = 1
											AND CALLBACK_TIME IS NOT NULL
											AND RESULT_VISIBLE_RESPONSE = 1
											AND EVENT_TYPE <> 'Offline_Execution'
										UNION
										SELECT ALFA_OFFLINE_EXECUTION_RESULTS.REFSTR AS REFSTR, ALFA_EVENT_BUS.REFSTR AS EVENT_BUS_REFSTR, CALLBACK_TIME
											FROM ALFA_EVENT_BUS
											INNER JOIN ALFA_OFFLINE_EXECUTION_RESULTS ON ALFA_EVENT_BUS.REFSTR = ALFA_OFFLINE_EXECUTION_RESULTS.EVENT_REF
											WHERE  USER_ID = P_CURRENT_USER
											AND (CASE WHEN CALLBACK_TIME > V_FROM_DATE AND CALLBACK_TIME <= V_CURRENT_DATE THEN 1 ELSE 0 END) = 1
											AND CALLBACK_TIME IS NOT NULL
											AND RESULT_VISIBLE_RESPONSE = 1
											AND EVENT_TYPE = 'Offline_Execution'
										) TMP
									) WHERE RNK < 301;

							EXCEPTION
								WHEN OTHERS THEN
									-- return empty cursor
									OPEN P_REF_CURSOR FOR 
										SELECT REFSTR, REFSTR AS EVT_REFSTR, '0' ISNEW
										FROM ALFA_EVENT_BUS
										WHERE 1 = 0;
							END SP_READVISIBLERESPONSEEVENTS;	";
            ExecuteSql(sql);
        }

        /// <summary>
        /// Runs SP_READVISIBLERESPONSEEVENTS for one user and loads the returned cursor into a
        /// dataset. An empty user reference returns null without contacting the database. The
        /// procedure's own error handler returns an empty cursor rather than failing.
        /// </summary>
        public override AlfaDataSet RunSP_ReadVisibleResponseEvents(AlfaReference aCurrentUser)
        {
            if (AlfaReference.IsNullOrEmpty(aCurrentUser))
                return null;

            IDbCommand myCommand = null;
            IDataReader dr = null;
            AlfaDataSet myDs = null;
            try
            {
                myCommand = this.CreateCommandObject("SP_READVISIBLERESPONSEEVENTS");
                myCommand.CommandType = CommandType.StoredProcedure;
                OracleParameter param;

                param = new OracleParameter(":P_CURRENT_USER", OracleDbType.NVarChar);
                param.Direction = ParameterDirection.Input;
                param.Value = aCurrentUser.ToString();
                myCommand.Parameters.Add(param);

                using (new DbCommandCancellationSource(myCommand, this))
                {
                    AlfaDbReader reader = null;
                    try
                    {
                        reader = this.CreateReader();
                        // The reader comes from CreateReader, so any earlier shared DbReader of
                        // this instance is closed before the procedure runs.
                        reader.ExecuteSelectStoredProcedure(myCommand);

                        // Create dataset only because events do not have Audit aspect
                        myDs = this.ModelSource.CreateDataSetFromReader(reader);
                    }
                    finally
                    {
                        dr?.Dispose();
                        reader?.Dispose();
                        dr = null; //For SonarQube
                        reader = null; //For SonarQube
                    }
                }

                return myDs;
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        /// <summary>
        /// Runs SP_READPENDINGEMAILS, which claims a batch of pending e-mails for this server and
        /// returns their REFSTR values as a dataset. The parameters are added in the procedure's
        /// declared order. When nothing can be claimed, the table is busy or the procedure fails,
        /// the cursor is simply empty.
        /// </summary>
        public override AlfaDataSet RunSP_ReadPendingEmails(string execServer, string internalServerId, int maxNumEmails)
        {
            AlfaDataSet myDs = null;
            IDbCommand myCommand = null;
            IDataReader dr = null;

            try
            {
                myCommand = this.CreateCommandObject("SP_READPENDINGEMAILS");
                myCommand.CommandType = CommandType.StoredProcedure;
                OracleParameter param;

                param = new OracleParameter(":P_EXEC_SERVER", OracleDbType.NVarChar);
                param.Direction = ParameterDirection.Input;
                param.Value = execServer;
                myCommand.Parameters.Add(param);

                param = new OracleParameter(":P_INTERNAL_SERVER_ID", OracleDbType.NVarChar);
                param.Direction = ParameterDirection.Input;
                param.Value = internalServerId;
                myCommand.Parameters.Add(param);

                param = new OracleParameter(":P_MAX_NUM_EMAILS", OracleDbType.Integer);
                param.Direction = ParameterDirection.Input;
                param.Value = maxNumEmails;
                myCommand.Parameters.Add(param);

                using (new DbCommandCancellationSource(myCommand, this))
                {
                    AlfaDbReader reader = null;
                    try
                    {
                        reader = this.CreateReader();
                        reader.ExecuteSelectStoredProcedure(myCommand);
                        myDs = this.ModelSource.CreateDataSetFromReader(reader);
                    }
                    finally
                    {
                        dr?.Dispose();
                        reader?.Dispose();
                        dr = null; //For SonarQube
                        reader = null; //For SonarQube
                    }
                }

                return myDs;
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        public override void CreateSP_ReadPendingEmails()
        {
            // Throttle: V_NEXT_BLOCK is the maximum minus the e-mails handled recently. An e-mail
            // counts if it completed or started within the last minute, or started within five
            // minutes and has not completed; 1/1440 of a day is one minute. Example: maximum 10
            // and 4 recent gives 6; after the +1, RNK < 7 claims the 6 oldest pending e-mails. The
            // COMMIT releases the table lock, which is waited on for at most one second.
            string sql = @"CREATE OR REPLACE PROCEDURE SP_READPENDINGEMAILS
							( P_EXEC_SERVER IN ALFA_EMAIL_BUS.EXECUTING_SERVER%type
							, P_INTERNAL_SERVER_ID IN ALFA_EMAIL_BUS.ALFASERVER_GUID%type
							, P_MAX_NUM_EMAILS IN ALFA_EMAIL_BUS.ALFA_INSTID%type
							, P_REF_CURSOR OUT SYS_REFCURSOR						
							) AS
    resource_busy exception;
    pragma        exception_init(resource_busy, -54); 
    
    ex_noemails EXCEPTION;
    PRAGMA EXCEPTION_INIT( ex_noemails, -20001 );
  
    V_NEXT_BLOCK    ALFA_EMAIL_BUS.ALFA_INSTID%type;
    V_NUM_LAST_MINUTE    ALFA_EMAIL_BUS.ALFA_INSTID%type;
    V_EVREF			ALFA_EMAIL_BUS.REFSTR%type;

    V_DATE_IN	DATE := SYSDATE;
	/*to get emails processed in the last minute*/ 
    V_LASTMIN	DATE := V_DATE_IN - (1/1440);

	/*to get emails not finished in the last 5 minutes*/ 
    V_LAST_5MIN	DATE := V_DATE_IN - (5/1440);
BEGIN
    -- wait for only 1 second
    LOCK TABLE ALFA_EMAIL_BUS IN EXCLUSIVE MODE WAIT 1;


    -- check for an email to send
	-- exit function if not found
    -- note: ROW_NUMBER() has better performance than rownum in big tables
    V_EVREF := NULL;
    FOR I IN (SELECT T.REFSTR FROM 
                (SELECT REFSTR, ROW_NUMBER() 
                    OVER (ORDER BY OCCURRENCE_TIME ASC ) RNK
                    FROM ALFA_EMAIL_BUS
                    WHERE STATE = 'PENDING' AND EXECUTION_TIME IS NULL) T
            WHERE T.RNK < 2) LOOP
        V_EVREF := I.REFSTR;
        EXIT;
    END LOOP;

    IF ( V_EVREF IS NULL ) THEN
		-- nothing to send
        raise_application_error( -20001, 'No emails to send' );
    END IF;

    SELECT P_MAX_NUM_EMAILS - COUNT(1) INTO V_NEXT_BLOCK 
        FROM ALFA_EMAIL_BUS E
        WHERE E.STATE != 'PENDING' AND E.STATE != 'NOT_VALID'
            AND ( E.COMPLETION_TIME >= V_LASTMIN
                OR E.EXECUTION_TIME >= V_LASTMIN
                OR ( E.COMPLETION_TIME IS NULL AND E.EXECUTION_TIME >= V_LAST_5MIN )
            );

    IF ( V_NEXT_BLOCK < 1 ) THEN
		-- nothing to send
        raise_application_error( -20001, 'No emails to send' );
    END IF;

    V_NEXT_BLOCK := V_NEXT_BLOCK + 1;

    UPDATE ALFA_EMAIL_BUS 
            SET ALFASERVER_GUID = P_INTERNAL_SERVER_ID, EXECUTING_SERVER = P_EXEC_SERVER, EXECUTION_TIME = SYSDATE, STATE = 'EXECUTING'
        WHERE REFSTR IN (
            SELECT T.REFSTR FROM 
                (SELECT REFSTR, ROW_NUMBER() 
                    OVER (ORDER BY OCCURRENCE_TIME ASC ) RNK
                    FROM ALFA_EMAIL_BUS
                    WHERE STATE = 'PENDING' AND EXECUTION_TIME IS NULL) T
            WHERE T.RNK < V_NEXT_BLOCK
        );

    COMMIT;

    OPEN P_REF_CURSOR FOR 
        SELECT REFSTR FROM ALFA_EMAIL_BUS 
            WHERE STATE = 'EXECUTING' 
			AND EXECUTION_TIME >= V_DATE_IN
            AND ALFASERVER_GUID = P_INTERNAL_SERVER_ID 
            AND EXECUTING_SERVER = P_EXEC_SERVER;
EXCEPTION
    WHEN OTHERS THEN
        -- resource_busy, ex_noemails or any exception: return empty cursor
        ROLLBACK;
        OPEN P_REF_CURSOR FOR 
            SELECT REFSTR FROM ALFA_EMAIL_BUS WHERE 1 = 0;
END SP_READPENDINGEMAILS;";
            // Creation errors, for example a missing referenced table in %type declarations, are
            // only logged.
            try
            {
                base.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        /// <summary>
        /// Any older object of the same name created as a FUNCTION is dropped first, because CREATE
        /// OR REPLACE PROCEDURE cannot replace an object of another type. That drop's error is only
        /// logged when no such function exists.
        /// </summary>
        public override void CreateSP_ReadPendingEvents()
        {
            try
            {
                base.ExecuteSql("DROP FUNCTION spReadPendingEvents");
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            // The procedure picks a pending, due event by priority and then start time. It skips
            // events sharing a table with an executing event whose ALFA_EVENT_TABLE row has
            // USAGE_MODE 2, then marks the chosen one EXECUTING for EXEC_SERVER. It waits for the
            // exclusive table lock and does not commit, so the lock ends with the calling
            // session's commit or rollback.
            string sql = @"CREATE OR REPLACE PROCEDURE spReadPendingEvents
(
	EXEC_SERVER IN VARCHAR2,
	RESULT OUT VARCHAR 
) 
AS                               
 EVREF VARCHAR(20);
BEGIN
    LOCK TABLE ALFA_EVENT_BUS IN EXCLUSIVE MODE;
    
	BEGIN
	SELECT REFSTR INTO EVREF 
    FROM ALFA_EVENT_BUS AEB1 
    WHERE STATE = 'PENDING' 
        AND (START_TIME IS NULL OR START_TIME <= Sysdate) 
        AND NOT EXISTS (SELECT AEB2.REFSTR 
                            FROM ALFA_EVENT_BUS AEB2, 
                                ALFA_EVENT_TABLE AET1, 
                                ALFA_EVENT_TABLE AET2 
                            WHERE AEB2.STATE = 'EXECUTING' 
                            AND AEB2.REFSTR = AET2.EVENT 
                            AND AEB1.REFSTR = AET1.EVENT 
                            AND AET1.TABLE_NAME = AET2.TABLE_NAME 
                            AND AET2.USAGE_MODE = 2) 
        ORDER BY PRIORITY DESC, START_TIME 
           OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY;                                       
       EXCEPTION 
           when no_data_found then
       EVREF := null;
       END;    

    IF EVREF IS NOT NULL THEN
    UPDATE ALFA_EVENT_BUS SET
            STATE = 'EXECUTING',
            EXECUTION_TIME = SYSDATE,			
            EXECUTING_SERVER = EXEC_SERVER
    WHERE REFSTR = EVREF;
                 RESULT := EVREF;
             ELSE
                 RESULT := '';
    END IF;
END;";
            base.ExecuteSql(sql);
        }

        /// <summary>
        /// Claims the next pending event for execServer and returns its reference. The procedure
        /// name is written in upper case, matching the name Oracle stores for the unquoted
        /// identifier.
        /// </summary>
        public override AlfaReference RunSP_ReadPendingEvents(string execServer)
        {
            IDbCommand myCommand = null;
            try
            {
                myCommand = this.CreateCommandObject("SPREADPENDINGEVENTS");
                myCommand.CommandType = CommandType.StoredProcedure;
                OracleParameter param;

                param = new OracleParameter(":EXEC_SERVER", OracleDbType.NVarChar);
                param.Direction = ParameterDirection.Input;
                param.Value = execServer;
                myCommand.Parameters.Add(param);

                param = new OracleParameter(":RESULT", OracleDbType.VarChar);
                param.Direction = ParameterDirection.Output;
                myCommand.Parameters.Add(param);

                this.ExecuteNonQuery(myCommand);

                // Oracle treats the empty string the procedure assigns as NULL, so "no event"
                // arrives here as DBNull and yields Empty. Text that AlfaReference.TryParse
                // rejects also yields Empty.
                if (param.Value == DBNull.Value)
                    return AlfaReference.Empty;

                AlfaReference resRef;
                bool bRes = AlfaReference.TryParse(param.Value.ToString(), out resRef);
                if (bRes)
                {
                    return resRef;
                }
                else
                {
                    return AlfaReference.Empty;
                }
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        /// <summary>
        /// Like CreateSP_ReadPendingEvents, it drops any same-named function first. The procedure
        /// moves the highest-priority unsolved event (SOLVED 0 or NULL) from CHECK_STATE to
        /// SET_STATE under an exclusive table lock and returns its REFSTR, or '' when none matches.
        /// </summary>
        public override void CreateSP_ReadFailedEvents()
        {
            try
            {
                base.ExecuteSql("DROP FUNCTION spReadFailedEvents");
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            string sql = @"CREATE OR REPLACE PROCEDURE spReadFailedEvents
(
   CHECK_STATE IN VARCHAR2 ,
   SET_STATE IN VARCHAR2,
   RESULT OUT VARCHAR 
) 
AS                               
 EVREF VARCHAR(20);
BEGIN
    LOCK TABLE ALFA_EVENT_BUS IN EXCLUSIVE MODE;
	
	BEGIN
    SELECT REFSTR into EVREF FROM ALFA_EVENT_BUS
    WHERE STATE = CHECK_STATE AND (SOLVED = 0 OR SOLVED IS NULL)
            ORDER BY PRIORITY DESC, START_TIME OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY; 
	EXCEPTION 
        when no_data_found then
			EVREF := null;
    END;

    IF EVREF IS NOT NULL
    THEN                
        UPDATE ALFA_EVENT_BUS SET
            STATE = SET_STATE
            WHERE REFSTR = EVREF;
        RESULT := EVREF;
    ELSE
        RESULT := '';        
    END IF;
    
END;";
            base.ExecuteSql(sql);
        }

        /// <summary>
        /// Moves one unsolved event from checkStatus to setStatus and returns its reference. It
        /// returns Empty when nothing matched, since the empty result arrives as DBNull, or when
        /// the text does not parse.
        /// </summary>
        public override AlfaReference RunSP_ReadFailedEvents(string checkStatus, string setStatus)
        {
            IDbCommand myCommand = null;
            try
            {
                myCommand = this.CreateCommandObject("SPREADFAILEDEVENTS");
                myCommand.CommandType = CommandType.StoredProcedure;
                OracleParameter param;

                param = new OracleParameter(":CHECK_STATE", OracleDbType.NVarChar);
                param.Direction = ParameterDirection.Input;
                param.Value = checkStatus;
                myCommand.Parameters.Add(param);

                param = new OracleParameter(":SET_STATE", OracleDbType.NVarChar);
                param.Direction = ParameterDirection.Input;
                param.Value = setStatus;
                myCommand.Parameters.Add(param);

                param = new OracleParameter(":RESULT", OracleDbType.VarChar);
                param.Direction = ParameterDirection.Output;
                myCommand.Parameters.Add(param);

                this.ExecuteNonQuery(myCommand);

                if (param.Value == DBNull.Value)
                    return AlfaReference.Empty;

                AlfaReference resRef;
                bool bRes = AlfaReference.TryParse(param.Value.ToString(), out resRef);
                if (bRes)
                {
                    return resRef;
                }
                else
                {
                    return AlfaReference.Empty;
                }
            }
            finally
            {
                myCommand?.Dispose();
            }
        }
        #endregion Event Polling and Email Polling

        public override string GetAllViewNamesSql()
        {
            return "select VIEW_NAME from user_views";
        }

        /// <summary>
        /// Produces a WHERE fragment that selects invalid addresses via the function from
        /// CreateSF_ValidateEmail. Example: column MAIL gives " sfBriritorValidateEmail(MAIL) = 0 "
        /// plus a line break. NULL values return 1 from that function and are therefore not
        /// selected.
        /// </summary>
        public override string GetInvalidEmailValidation(string dbColName)
        {
            StringBuilder whereClause = new StringBuilder();

            string validateFunctionName = "sfBriritorValidateEmail";

            whereClause.AppendLine(" " + validateFunctionName + "(" + dbColName + ") = 0 ");

            return whereClause.ToString();
        }

        /// <summary>
        /// A missing view (SQLCODE -942) is swallowed by the PL/SQL handler and any other error is
        /// raised again. The command's own ExecuteNonQuery is used, so errors are not mapped
        /// through GetDatabaseError.
        /// </summary>
        public override int DeleteView(string aView)
        {
            string sql = "BEGIN EXECUTE IMMEDIATE 'DROP VIEW " + aView + "'; EXCEPTION WHEN OTHERS THEN IF SQLCODE <> -942 THEN RAISE; END IF; END;";

            IDbCommand myCommand = this.CreateCommandObject(sql);
            try
            {
                myCommand.CommandType = CommandType.Text;
                return myCommand.ExecuteNonQuery();
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        /// <summary>
        /// Drops every secondary index GetClassTableSecondaryIndexes reports, which excludes
        /// CLASS_KEY-prefixed indexes. Each DROP is guarded separately, so one failure does not
        /// stop the rest.
        /// </summary>
        public override void DropClassKeys(AlfaClass aClass)
        {
            // delete all keys for the class
            AlfaStrArray secKeys = this.GetClassTableSecondaryIndexes(aClass.DBTableName);
            for (int i = 0; i < secKeys.Count; i++)
            {
                string sql;
                sql = "DROP INDEX " + secKeys[i];
                try
                {
                    this.ExecuteSql(sql);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }
            }
        }

        public override void RenameTable(string anOldName, string aNewName)
        {
            // Names are inserted verbatim, so they must already be valid Oracle identifiers in the
            // intended case.
            string sql = "ALTER TABLE " + anOldName + " RENAME TO " + aNewName;
            this.ExecuteSql(sql);
        }

        public override void RenameColumn(string aTableName, string anOldName, string aNewName)
        {
            string sql = "ALTER TABLE " + aTableName + " RENAME COLUMN " + anOldName + " TO " + aNewName;
            this.ExecuteSql(sql);
        }

        /// <summary>
        /// Lists indexes on the table owned by the alias user, in upper case. FUNCTION-BASED NORMAL
        /// is included because keys built by AddKey with CASE expressions are function-based.
        /// CLASS_KEY-prefixed names are excluded. A blank user compares TABLE_OWNER with '', which
        /// Oracle treats as NULL, so the list comes back empty. Read errors propagate.
        /// </summary>
        public override AlfaStrArray GetClassTableSecondaryIndexes(string aTableName)
        {
            AlfaStrArray res = new AlfaStrArray();

            string dbUser = "";
            if (this.alias != null && this.alias.DatabaseUserName != "")
                dbUser = this.alias.DatabaseUserName;

            dbUser = dbUser.ToUpperInvariant();
            const string SQL_TEXT = "SELECT INDEX_NAME FROM USER_INDEXES WHERE " +
                                    "(INDEX_TYPE = 'NORMAL' OR INDEX_TYPE = 'FUNCTION-BASED NORMAL') AND " +
                                    "TABLE_OWNER = '{0}' AND TABLE_NAME = '{1}'";
            string sql = string.Format(SQL_TEXT, dbUser.Replace("'", "''"), aTableName?.Replace("'", "''"));
            IDbCommand cmd = null;
            IDataReader dr = null;

            try
            {
                cmd = this.CreateCommandObject(sql);
                dr = this.ExecuteReader(cmd);
                while (dr.Read())
                {
                    string colName = dr.GetString(0);
                    if (!colName.StartsWith("CLASS_KEY"))
                        res.Adjoin(colName);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }

                cmd?.Dispose();
            }

            return res;
        }

        /// <summary>
        /// Returns only NORMAL indexes whose names start with AUC_. Unlike the secondary-index
        /// lookup, errors are logged and whatever was collected so far is returned.
        /// </summary>
        public override AlfaStrArray GetClassAuditIndexes(string aTableName)
        {
            AlfaStrArray res = new AlfaStrArray();

            string dbUser = "";
            if (this.alias != null && this.alias.DatabaseUserName != "")
                dbUser = this.alias.DatabaseUserName;

            dbUser = dbUser.ToUpperInvariant();
            string sql = "SELECT INDEX_NAME FROM USER_INDEXES WHERE " +
                         "INDEX_TYPE = 'NORMAL' AND " +
                         "TABLE_OWNER = '" + dbUser.Replace("'", "''") + "' AND TABLE_NAME = '" + aTableName?.Replace("'", "''") + "'";
            IDbCommand cmd = null;
            IDataReader dr = null;

            try
            {
                cmd = this.CreateCommandObject(sql);
                dr = this.ExecuteReader(cmd);
                while (dr.Read())
                {
                    string colName = dr.GetString(0);

                    if (colName.StartsWith("AUC_"))
                        res.Adjoin(colName);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }

                cmd?.Dispose();
            }

            return res;
        }

        #region Instance IDs

        /// <summary>
        /// Seeds the counter row with 1 for a class that has none. ExecuteScalar returns null when
        /// the SELECT finds no row, and that triggers the insert. An existing row is left
        /// untouched.
        /// </summary>
        public override void InsertInstanceId(AlfaClass aClass)
        {
            string sql = string.Format("SELECT INSTCOUNTER FROM ALFAINSTID WHERE CLASSID = '{0}'", aClass.Id);
            object obj = this.ExecuteScalar(sql);
            if (obj == null) // not exist -> insert
            {
                sql = string.Format("INSERT INTO ALFAINSTID (CLASSID, INSTCOUNTER) VALUES( '{0}', '{1}' )", aClass.Id, 1);
                this.ExecuteSql(sql);
            }
        }

        /// <summary>
        /// Overwrites the counter; if no row exists for the class, the UPDATE affects nothing and
        /// no error is raised.
        /// </summary>
        public override void SetInstanceCounter(int aClassId, int anId)
        {
            string sql = string.Format("UPDATE ALFAINSTID SET INSTCOUNTER = '{0}' WHERE CLASSID = '{1}'", anId, aClassId);
            this.ExecuteSql(sql);
        }

        public override void CreateSP_ReserveInstanceID()
        {
            // The procedure returns the counter before adding aCount: with 100 stored and aCount
            // 10, OLDCOUNT is 100 and the row holds 110. The exclusive lock and FOR UPDATE
            // serialise concurrent reservations. Its COMMIT also commits anything else pending in
            // the calling session. Any failure rolls back and raises -20500.
            string sql = @"CREATE OR REPLACE procedure spReserveInstanceID(aClassId IN NUMBER, aCount IN NUMBER, OLDCOUNT OUT NUMBER) AS
BEGIN
  LOCK TABLE ALFAINSTID IN EXCLUSIVE MODE;
  SELECT INSTCOUNTER INTO OLDCOUNT FROM ALFAINSTID WHERE CLASSID = aClassId FOR UPDATE;
  UPDATE ALFAINSTID SET INSTCOUNTER = (INSTCOUNTER + aCount) WHERE CLASSID = aClassId;
  COMMIT;
  EXCEPTION
	WHEN OTHERS THEN BEGIN
    ROLLBACK;
    raise_application_error (-20500, 'Cannot reserve instance id');
  END;
END spReserveInstanceID;";
            this.ExecuteSql(sql);
        }

        #endregion Instance IDs
        #region Licensing

        /// <summary>
        /// Creates a function that inserts one ALFA_USERLOGIN_DETAIL_AU row per day from STARTDATE
        /// through ENDDATE inclusive. INSTGUID runs StubbedLogin1, StubbedLogin2 and so on; a
        /// two-day span gives three rows. The policy and profile lookups use SELECT INTO, so a
        /// missing name raises NO_DATA_FOUND. Creation errors are logged.
        /// </summary>
        public override void CreateSP_Licensing()
        {
            string functionName = "spInsertAlfaUserLoginDetailAU";

            try
            {
                string sql = @"CREATE OR REPLACE FUNCTION " + functionName + @"
                             (LoginUserREF IN VARCHAR2 := 'NILL',                       
                             AlfaLicPolicyName IN VARCHAR2 := 'NILL',    
                             AlfaLoginProfileName IN VARCHAR2 := 'NILL',
                             STARTDATE IN TIMESTAMP,
                             ENDDATE IN TIMESTAMP) 
                            RETURN INT
                            AS                               
                             Counter INT:=1;
                             DATECOUNTER TIMESTAMP := STARTDATE;
                             ALFALICENEREF VARCHAR2(50);
                             ALFAPROILEREF VARCHAR2(256);
                             V_INSTGUID VARCHAR2(256);
                            BEGIN  
                             --- SET FEEDBACK OFF 
                             select REFSTR into ALFALICENEREF from ALFA_LICENSE_DETAILS where NAME_POLICYITEM = AlfaLicPolicyName;
                             select REFSTR into ALFAPROILEREF from ALFA_USERPROFILE where NAME = AlfaLoginProfileName;
                             
                             WHILE DATECOUNTER <= ENDDATE LOOP 
                                V_INSTGUID := CONCAT('StubbedLogin',cast(Counter as VarChar2));
                                INSERT INTO ALFA_USERLOGIN_DETAIL_AU (A_USER, LASTLOGIN, ALFA_LICENSE_POLICY, LASTUSERPROFILE, INSTGUID, AUDIT_TIME1, AUDIT_TIME2, AUDIT_USER, REFSTR, LOGIN_SESSIONID)
                                VALUES (LoginUserREF, DATECOUNTER, ALFALICENEREF, ALFAPROILEREF, V_INSTGUID, sysdate - interval '0' minute, sysdate - interval '5' minute, 'LIC_TESTUSER', 'LIC-TST-0', 'LIC_TESTLOGINSESSIONID');
	                              Counter := Counter + 1;
                                  DATECOUNTER := DATECOUNTER + interval '1' day;
                                END LOOP;
                                return '1';
                             END;";

                LogHelper.WriteDebug(LogSubjects.Database, "Trying to create SQL SP " + sql);

                this.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }

        public override void CreateSF_ValidateEmail()
        {
            string functionName = "sfBriritorValidateEmail";

            // The pattern is embedded in a PL/SQL string literal, which is why its single quotes
            // appear doubled.
            string EmailValidationRegExpression = "^(([a-zA-Z0-9!#$%&''*+-/=?^_`{|}}~]+)((\\.)([a-zA-Z0-9!#$%&''*+-/=?^_`{|}~]+))*)@(([a-zA-Z]([a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)((\\.)([a-zA-Z]([a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?))*)$";
            try
            {
                // The function returns 1 for NULL, and 0 when the pattern does not match or any
                // error occurs. It also returns 0 when the address exceeds 256 characters, the
                // part before '@' exceeds 64, or the part after exceeds 255. Example: a
                // 70-character local part returns 0 even if the pattern matches.
                string sql = @"CREATE OR REPLACE FUNCTION " + functionName + @" 
                               (EMAIL IN VARCHAR2)
										RETURN NUMBER
										AS
										 V_PATTERN VARCHAR2(1000):= '" + EmailValidationRegExpression + @"';
										 V_LEFT VARCHAR2(1000);
										 V_RIGHT VARCHAR2(1000);
 
										 V_RES INT:=0;
										BEGIN

											 IF (EMAIL IS NULL) 
											 THEN RETURN 1;
											 END IF;
    
											SELECT COUNT(1) INTO V_RES 
											 FROM DUAL 
											 WHERE REGEXP_LIKE(EMAIL, V_PATTERN);
    
											 IF (V_RES = 0)
											 THEN RETURN V_RES;
											 END IF;
    
											 IF (LENGTH(EMAIL) > 256) 
											 THEN RETURN 0;
											 END IF;
    
											 V_LEFT := SUBSTR(EMAIL, 1, INSTR(EMAIL,'@')-1);
											 IF (LENGTH(V_LEFT) > 64) 
											 THEN RETURN 0;
											 END IF;
    
											 V_RIGHT := SUBSTR(EMAIL, INSTR(EMAIL,'@')+1);
											 IF (LENGTH(V_RIGHT) > 255) 
											 THEN RETURN 0;
											 END IF;
    
											 RETURN 1;
    
										EXCEPTION WHEN OTHERS THEN 
											 RETURN 0;
										END; ";

                LogHelper.WriteDebug(LogSubjects.Database, "Trying to create SQL SF " + sql);

                this.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
        }
        #endregion Licensing

        /// <summary>
        /// Replaces neutral tokens with Oracle syntax by plain text replacement, so matches inside
        /// literals are replaced too. Example: "A ALFA_CONCAT B" becomes "A || B".
        /// ALFA_SYSTIMESTAMP becomes SYSDATE, a date with whole seconds.
        /// </summary>
        public override string GetDriverSpecificSql(string sql)
        {
            sql = sql.Replace("ALFA_CONCAT", "||");
            sql = sql.Replace("ALFA_CHAR(", "CHR(");
            sql = sql.Replace("ALFA_SYSTIMESTAMP", "SYSDATE");
            sql = sql.Replace("ALFA_SUBSTR(", "SUBSTR(");
            return sql;
        }

        /// <summary>
        /// As in DeleteView, a missing table (SQLCODE -942) is ignored and other errors are raised
        /// again. The statement text is logged at info level before it runs.
        /// </summary>
        public override int DeleteTable(string aTableName)
        {
            string sql = "BEGIN EXECUTE IMMEDIATE 'DROP TABLE " + aTableName + "'; EXCEPTION WHEN OTHERS THEN IF SQLCODE <> -942 THEN RAISE; END IF; END;";
            IDbCommand myCommand = this.CreateCommandObject(sql);
            try
            {
                myCommand.CommandType = CommandType.Text;

                LogHelper.WriteInfo(LogSubjects.Database, "DeleteTable Executing SQL : " + myCommand.CommandText);
                return myCommand.ExecuteNonQuery();
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        #region private stuff

        /// <summary>
        /// Oracle offers only READ COMMITTED and SERIALIZABLE, so any other level is mapped to
        /// ReadCommitted; RepeatableRead, for example, runs as ReadCommitted. The preceding
        /// COMMIT's failure is only logged. Unlike the parameterless overload, a BeginTransaction
        /// failure is not converted.
        /// </summary>
        public override void StartTransactionInternal(IsolationLevel anIsolationLevel)
        {
            try
            {
                string sql = "COMMIT";
                this.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }

            if (anIsolationLevel != IsolationLevel.ReadCommitted && anIsolationLevel != IsolationLevel.Serializable)
                anIsolationLevel = IsolationLevel.ReadCommitted;
            this.trans = this.conn.BeginTransaction(anIsolationLevel);
        }

        /// <summary>
        /// Creates an unopened connection. trans is reset because a new connection cannot use the
        /// old transaction. AutoCommit commits each statement run outside an explicit transaction.
        /// The Failover handler reapplies session settings once a failover ends.
        /// </summary>
        protected override IDbConnection CreateConnectionObject(string aConnString)
        {
            this.trans = null;
            OracleConnection oraConn = new OracleConnection();
            oraConn.AutoCommit = true;
            oraConn.ConnectionString = aConnString;
            oraConn.Failover += this.OnConnectionFailover;
            return oraConn;
        }

        /// <summary>
        /// Handles driver failover events only while conn is set. When failover ends,
        /// InitConnectionSettings runs again for the new session. On Error, Retry asks the driver
        /// to try again. Begin, Abort and Reauth need no action.
        /// </summary>
        protected void OnConnectionFailover(object sender, OracleFailoverEventsArgs args)
        {
            if (this.conn != null)
                switch (args.State)
                {
                    case OracleFailoverState.Begin:
                        break;
                    case OracleFailoverState.End:
                        try
                        {
                            this.InitConnectionSettings();
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                        }
                        break;
                    case OracleFailoverState.Error:
                        args.Retry = true;
                        break;
                    case OracleFailoverState.Abort:
                        break;
                    case OracleFailoverState.Reauth:
                        break;
                }
        }

        public override IDbDataAdapter CreateAdapterObject()
        {
            OracleDataAdapter adapter = new OracleDataAdapter();
            return adapter;
        }

        /// <summary>
        /// Builds a bound parameter: the name gets the ':' prefix, aProviderType is taken as an
        /// OracleDbType value, and Size is set only when positive so the driver can size other
        /// values itself.
        /// </summary>
        public override IDbDataParameter CreateParameterObject(string parName, string aColumnName, int aProviderType, int aSize, bool isNullable)
        {
            OracleParameter res = new OracleParameter();
            res.ParameterName = ":" + parName;
            res.SourceColumn = aColumnName;
            res.OracleDbType = (OracleDbType)aProviderType;
            if (aSize > 0)
                res.Size = aSize;
            return res;
        }

        public override IDbDataParameter CreateParameterObject()
        {
            OracleParameter res = new OracleParameter();
            return res;
        }

        /// <summary>
        /// Every command is bound to the current connection and the open transaction, if any.
        /// FetchSize 10000 sets how many rows the driver fetches per round trip.
        /// </summary>
        protected override IDbCommand CreateCommandObject()
        {
            OracleCommand res = new OracleCommand();
            res.Connection = (OracleConnection)this.Connection;
            res.Transaction = (OracleTransaction)this.trans;
            res.FetchSize = 10000;
            if (this.commandTimeOut != null)
                this.commandTimeOut = int.Parse(this.commandTimeOut.ToString());
            return res;
        }

        /// <summary>
        /// Same as the parameterless overload, but for a caller-supplied connection; it still
        /// attaches this instance's transaction.
        /// </summary>
        protected override IDbCommand CreateCommandObject(IDbConnection dbConnection)
        {
            OracleCommand res = new OracleCommand();
            res.Connection = (OracleConnection)dbConnection;
            res.Transaction = (OracleTransaction)this.trans;
            res.FetchSize = 10000;
            if (this.commandTimeOut != null)
                this.commandTimeOut = int.Parse(this.commandTimeOut.ToString());
            return res;
        }

        #endregion private stuff
        #region cursor handling

        public override AlfaDbCursor CreateCursor()
        {
            return new OracleDevArtCursor(this);
        }

        #endregion cursor handling

        #region user handling

        /// <summary>
        /// Creates a table with two NOT NULL NVARCHAR2(40) columns. It returns true on success; a
        /// failure propagates from the command's own ExecuteNonQuery without GetDatabaseError
        /// mapping.
        /// </summary>
        public override bool CreatePpaTable(string tableName)
        {
            IDbCommand myCommand = this.CreateCommandObject();
            myCommand.CommandType = CommandType.Text;
            myCommand.CommandText = @"
	       CREATE TABLE " + tableName + @"
            (
              TESTUSERID  NVARCHAR2(40) NOT NULL,
              TESTROLEID  NVARCHAR2(40) NOT NULL
            )";
            myCommand.ExecuteNonQuery();
            return true;
        }

        #endregion user handling

        #region reader/writer handling

        /// <summary>
        /// Keeps one shared reader per instance: the previous DbReader is closed and disposed
        /// before the new one is stored. A caller still holding an earlier reader from this method
        /// loses it.
        /// </summary>
        public override AlfaDbReader CreateReader()
        {
            if (this.DbReader != null)
            {
                this.DbReader.Close();
                this.DbReader.Dispose();
            }

            this.DbReader = new OracleDevArtReader(this);

            return this.DbReader;
        }

        public override AlfaDbWriter CreateWriter(DbWriteOperation anOperation)
        {
            return new OracleDevArtWriter(this, anOperation);
        }
        #endregion reader/writer handling

        #region sp handling

        /// <summary>
        /// Reserves aCount instance ids for a class through spReserveInstanceID and returns the
        /// counter value from before the reservation. A NULL output raises an exception naming the
        /// class id.
        /// </summary>
        public override int RunSP_ReserveInstanceID(int aClassId, int aCount)
        {
            IDbCommand myCommand = null;
            try
            {
                myCommand = this.CreateCommandObject("spReserveInstanceID");
                myCommand.CommandType = CommandType.StoredProcedure;

                OracleParameter param = null;

                param = new OracleParameter(":aClassId", OracleDbType.Integer);
                param.Direction = ParameterDirection.Input;
                param.Value = aClassId;
                myCommand.Parameters.Add(param);

                param = new OracleParameter(":aCount", OracleDbType.Integer);
                param.Direction = ParameterDirection.Input;
                param.Value = aCount;
                myCommand.Parameters.Add(param);

                param = new OracleParameter(":OLDID", OracleDbType.Integer);
                param.Direction = ParameterDirection.Output;
                param.Value = 0;
                myCommand.Parameters.Add(param);

                this.ExecuteNonQuery(myCommand);

                if (param.Value == DBNull.Value)
                    throw new Exception($"Can't reserve instance id for class {aClassId}. Record is not found.");

                return Convert.ToInt32(param.Value);
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        #endregion sp handling
        #region needs optimization
        /// <summary>
        /// Central execution path for commands: each call increments drabeDexCount, and each
        /// failure increments failedSQLStatements and is logged with the SQL text. On an open
        /// connection the error is mapped through GetDatabaseError; on a closed or missing one it
        /// becomes DB_CONNECTION_CLOSED. Both are stored in lastException before being thrown.
        /// </summary>
        public override int ExecuteNonQuery(IDbCommand cmd)
        {
            try
            {
                this.drabeDexCount++;
                using (new DbCommandCancellationSource(cmd, this))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                this.failedSQLStatements++;
                LogHelper.WriteDebug(LogSubjects.Database, "Exception: " + e.Message + Environment.NewLine + "while executing: " + cmd?.CommandText, e);
                if (this.conn != null && this.conn.State == ConnectionState.Open)
                {
                    this.lastException = this.GetDatabaseError(e);
                    throw this.lastException;
                }
                else
                {
                    this.lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                    throw this.lastException;
                }
            }
        }

        public override int ExecuteSqlWithParams(string anSql, AlfaNameObjectCollection aParams)
        {
            IDbCommand myCommand = null;
            try
            {
                myCommand = this.CreateCommandObject(anSql);
                myCommand.CommandType = CommandType.Text;
                for (int i = 0; i < aParams.Count; i++)
                {
                    OracleParameter param = new OracleParameter();
                    param.Value = aParams[i];
                    string paramName = aParams.GetKey(i);
                    anSql = anSql.Replace("@" + paramName, ":" + paramName);
                    param.ParameterName = $":{aParams.GetKey(i)}";
                    param.Direction = ParameterDirection.Input;
                    myCommand.Parameters.Add(param);

                    if (aParams[i] == null)
                    {
                        param.Value = DBNull.Value;
                        continue;
                    }

                    Type valueType = aParams[i].GetType();

                    if (valueType == Type.GetType("System.String"))
                        param.OracleDbType = OracleDbType.NVarChar;
                    else if (valueType == Type.GetType("System.Int32"))
                        param.OracleDbType = OracleDbType.Integer;
                    else if (valueType == Type.GetType("System.Int16"))
                        param.OracleDbType = OracleDbType.Int16;
                    else if (valueType == Type.GetType("System.Double"))
                        param.OracleDbType = OracleDbType.Double;
                    else if (valueType == Type.GetType("System.Float"))
                        param.OracleDbType = OracleDbType.Float;
                    else if (valueType == Type.GetType("System.DateTime"))
                        param.OracleDbType = OracleDbType.TimeStamp;
                    else if (valueType == Type.GetType("System.Boolean"))
                        param.OracleDbType = OracleDbType.Boolean;
                    else if (valueType == Type.GetType("System.Byte[]"))
                    {
                        param.OracleDbType = OracleDbType.Blob;
                        if (((byte[]) aParams[i]).Length == 0)
                            param.Value = DBNull.Value;
                    }
                }

                // The rewritten text replaces the original given to CreateCommandObject, so the
                // :name bindings match the added parameters.
                myCommand.CommandText = anSql;
                LogHelper.WriteInfo(LogSubjects.Database, "ExecuteSqlWithParams Executing SQL : " + myCommand.CommandText);
                return myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.lastException = e;
                throw;
            }
            finally
            {
                myCommand?.Dispose();
            }
        }

        /// <summary>
        /// Inserts all relations from one object in a single INSERT ALL statement, with one INTO
        /// clause per relation. INSERT ALL requires a subquery, hence the closing SELECT 1 FROM
        /// DUAL. Nothing is written when the source class cannot be found. PropId indexes the
        /// class's GlobalProperties to obtain the property name stored in PROPERTY.
        /// </summary>
        public override void InsertRelationsBulk(AlfaReference fromRef, AlfaRelationArray toAddBulk)
        {
            //Gets from ref
            AlfaClass anFromClass = this.modelSource.FindClassById(fromRef.ClassId);
            if (anFromClass == null)
                return;

            StringBuilder allInsertsInAll = new StringBuilder();

            allInsertsInAll.AppendLine("INSERT ALL");

            for (int i = 0; i < toAddBulk.Count; i++)
            {
                AlfaProperty anFromProp = anFromClass.GlobalProperties[toAddBulk[i].PropId];
                allInsertsInAll.AppendLine("INTO RELATIONS (FROMREF, PROPERTY, TOREF) VALUES(N" + fromRef.ToSqlString() +
                                           ", '" + anFromProp.Name + "', " + toAddBulk[i].ToRef.ToSqlString() + ")");
            }

            allInsertsInAll.AppendLine("select 1 from dual");

            string sql = allInsertsInAll.ToString();

            this.ExecuteSql(sql);
        }

        #endregion
    }
}
