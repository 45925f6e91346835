namespace AlfaPostgreSqlDriver
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;

	using Npgsql;
	using NpgsqlTypes;

	using QuanoLix;

	using AlfaCore;

	/// <summary>
	/// The Briritor repository on PostgreSQL (AlfaDbDriverType.PostgreSQL), through Npgsql.
	/// The core writes SQL Server's SQL; where it goes through the driver's hooks
	/// (GetDriverSpecificSql, GetSqlWithLimit, the column type names) this class gives PostgreSQL's
	/// form. The functions that given SQL calls (ISNULL, GETDATE, + on strings) are created in the
	/// repository schema. PostgreSQL folds unquoted names to lower case: the readers this driver
	/// hands out give the column names in upper case, as the core asks for them.
	/// </summary>
	public class AlfaPostgreSqlDatabase : AlfaDatabase
	{
		/// <summary>
		/// The stored function that reserves instance ids (ALFAINSTID), created by
		/// CreateSP_ReserveInstanceID and by the repository schema.
		/// </summary>
		private const string SpReserveInstanceId = "spReserveInstanceID";
		// a LIKE's pattern term: a literal, a parameter, or a function call or parenthesis around one
		private const string LikeTerm = @"'(?:[^']|'')*'|[@:]\w+|(?:\w+\s*)?\((?>'(?:[^']|'')*'|[^()']+|\((?<d>)|\)(?<-d>))*(?(d)(?!))\)";

		/// <summary>
		/// PostgreSQL takes a parameter list as long as the memory allows; the core's batches stay
		/// below this.
		/// </summary>
		private const int MAX_POSTGRESQL_IN_ELEMENTS = 10000;

		public override int MaxNumberElementsInInExpression => MAX_POSTGRESQL_IN_ELEMENTS;

		/// <summary>
		/// The core hands DateTime values of every kind to timestamp columns, as SQL Server takes
		/// them; Npgsql's legacy timestamp behaviour takes them too (set before Npgsql first runs).
		/// </summary>
		static AlfaPostgreSqlDatabase()
		{
			AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
		}

		/// <summary>
		/// The backend process id, the connection's id in the database.
		/// </summary>
		public override string UniqueConnectionIdentifierInDatabase => "CAST(pg_backend_pid() AS VARCHAR(30))";

		public override string GetConnectionID(IDbConnection connection)
		{
			var npgConn = connection as NpgsqlConnection;
			if (npgConn == null || npgConn.State != ConnectionState.Open)
				return "";
			return npgConn.ProcessID.ToString();
		}

		public override void PrepareDatabaseForBriritorOperations()
		{
		}

		public override int ExecuteArray(IDbCommand cmd, int aCount)
		{
			return ExecuteNonQuery(cmd);
		}

		public override string GetConnectionDbUser(IDbConnection connection)
		{
			if (connection == null)
				return "";
			return new NpgsqlConnectionStringBuilder(connection.ConnectionString).Username;
		}

		public override DBAuditManager CreateAuditManager()
		{
			return new AlfaPostgreSqlAuditManager(this);
		}

		/// <summary>
		/// Date literals are read as day-month-year, as the SQL Server driver sets them (SET
		/// DATEFORMAT dmy).
		/// </summary>
		public override void SetDataFormat()
		{
			ExecuteSql("SET DateStyle TO 'ISO, DMY'");
		}

		public override void EnableTrigger(string aTableName, string aTriggerName, bool bFlag)
		{
			string sqlText = "ALTER TABLE " + aTableName + (bFlag ? " ENABLE" : " DISABLE") + " TRIGGER " + aTriggerName;
			ExecuteSql(sqlText);
		}

		public override AlfaDbSystemInfo GetGlobalIdSystemPart()
		{
			return null;
		}

		/// <summary>
		/// Briritor users can work with the database when its state (ALFADBSYS.DBSTATE) is Active;
		/// the metamodel id is read from ALFA_MMINFO.
		/// </summary>
		public override void CheckDatabaseAccess()
		{
			IDataReader rdr = null;
			IDbCommand sqlCmd = null;
			try
			{
				sqlCmd = CreateCommandObject("SELECT MM_GUID FROM ALFA_MMINFO WHERE EXISTS (SELECT DBNAME FROM ALFADBSYS WHERE DBSTATE = @DBSTATE)");
				AddParameter(sqlCmd, "@DBSTATE", DatabaseStates.Active.ToString());
				rdr = ExecuteReader(sqlCmd, CommandBehavior.SequentialAccess);
				if (rdr.Read())
					mmGuid = rdr.GetString(0);
				else
					throw new AlfaDBException(AlfaError.DB_LOCKED);
			}
			catch (AlfaDBException)
			{
				mmGuid = string.Empty;
				throw;
			}
			catch (Exception exception)
			{
				mmGuid = string.Empty;
				if (modelSource?.CancelToken.IsCancellationRequested == true)
					throw new OperationCanceledException();
				throw new AlfaDBException(AlfaError.DB_MMINFO_ERROR, exception.Message);
			}
			finally
			{
				rdr?.Close();
				rdr?.Dispose();
				sqlCmd?.Dispose();
			}
		}

		/// <summary>
		/// Restriction is the DBSTATE value in ALFADBSYS: Active becomes Locked.
		/// </summary>
		public override void SetRestrictedMode()
		{
			if (UsageMode != AlfaDatabase.UsageModes.Admin)
				throw new AlfaDBException(AlfaError.DB_LOCK_INVALID_USAGEMODE);

			try
			{
				if (IsTableInDatabase("ALFADBSYS"))
				{
					ExecuteSql($"UPDATE ALFADBSYS SET DBSTATE = '{DatabaseStates.Locked}' WHERE DBSTATE = '{DatabaseStates.Active}'");
				}
				dbInfo.State = DatabaseStates.Locked;
			}
			catch (Exception exception)
			{
				LogHelper.WriteError(LogSubjects.Database, "Exception: " + exception.Message, exception);
				throw new AlfaDBException(AlfaError.DB_MMINFO_ERROR, exception);
			}
		}

		public override void SetDBLock()
		{
		}

		public override void ReleaseDBLock(string newGuid)
		{
			if (!string.IsNullOrWhiteSpace(newGuid))
				UpdateMetamodelID(newGuid);
		}

		public override void UpdateMetamodelID(string newGuid)
		{
			StartTransactionInternal();
			bool commit = false;
			try
			{
				IDbCommand cmd = CreateCommandObject("UPDATE ALFA_MMINFO SET MM_GUID = @MM_GUID");
				try
				{
					AddParameter(cmd, "@MM_GUID", newGuid);
					ExecuteNonQuery(cmd);
				}
				finally
				{
					cmd.Dispose();
				}
				commit = true;
			}
			finally
			{
				EndTransactionInternal(commit);
			}
		}

		public override void ReleaseRestrictedMode()
		{
			try
			{
				ExecuteSql($"UPDATE ALFADBSYS SET DBSTATE = '{DatabaseStates.Active}' WHERE DBSTATE = '{DatabaseStates.Locked}'");
				dbInfo.State = DatabaseStates.Active;
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
		}

		public override void WriteUserLoginTracking(string anUsername, string aProfile, string aProfileType)
		{
			IDbCommand cmd = CreateCommandObject("INSERT INTO " + USER_LOGINTRACKING_TABLENAME +
				" (LOGIN_TIME, USER_NAME, USER_PROFILE, PROFILE_TYPE) VALUES (LOCALTIMESTAMP, @USER_NAME, @USER_PROFILE, @PROFILE_TYPE)");
			try
			{
				AddParameter(cmd, "@USER_NAME", anUsername);
				AddParameter(cmd, "@USER_PROFILE", aProfile);
				AddParameter(cmd, "@PROFILE_TYPE", aProfileType);
				ExecuteNonQuery(cmd);
			}
			finally
			{
				cmd.Dispose();
			}
		}

		protected override void InitConnectionSettings()
		{
			if (alias == null)
				return;
			try
			{
				SetDataFormat();
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
		}

		/// <summary>
		/// The kind of a PostgreSQL error by its SQLSTATE: 23505 (unique violation) and 23503
		/// (foreign key) are key violations, 42P07/42710 (duplicate table/object) an existing key,
		/// 42704/42P01 (undefined object/table) a missing key, 42501 a denied access.
		/// </summary>
		public override AlfaDbExceptionType GetExceptionType(Exception ex)
		{
			PostgresException pgErr = ex as PostgresException ?? ex?.InnerException as PostgresException;
			if (pgErr == null)
				return AlfaDbExceptionType.Unknown;

			switch (pgErr.SqlState)
			{
				case "23505":
				case "23503":
					return AlfaDbExceptionType.KeyViolation;
				case "42P07":
				case "42710":
					return AlfaDbExceptionType.KeyExist;
				case "42704":
				case "42P01":
					return AlfaDbExceptionType.KeyNotFound;
				case "42501":
				case "28P01":
				case "28000":
					return AlfaDbExceptionType.AccessDenied;
				default:
					return AlfaDbExceptionType.Unknown;
			}
		}

		public override void BeforeRestoreDatabase()
		{
		}

		/// <summary>
		/// The instance-id function and the SQL Server functions and operator that the core's SQL
		/// calls (ISNULL, GETDATE, + on text), as the repository schema script creates them.
		/// </summary>
		public override void CreateDriverSpecificObjects()
		{
			CreateSP_ReserveInstanceID();
			ExecuteSql("CREATE OR REPLACE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)'");
			ExecuteSql("CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP::timestamp'");
			ExecuteSql("DO $$ BEGIN\n" +
			           "  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN\n" +
			           "    CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);\n" +
			           "  END IF;\n" +
			           "END $$");
		}

		/// <summary>
		/// spReserveInstanceID(aClassId, aCount): adds aCount to the class's INSTCOUNTER in
		/// ALFAINSTID under a row lock and returns the counter as it was before.
		/// </summary>
		public override void CreateSP_ReserveInstanceID()
		{
			string sqlText = "CREATE OR REPLACE FUNCTION " + SpReserveInstanceId + "(aClassId INTEGER, aCount INTEGER) RETURNS INTEGER AS $$\n" +
			                 "DECLARE OLDID INTEGER;\n" +
			                 "BEGIN\n" +
			                 "  SELECT INSTCOUNTER INTO OLDID FROM ALFAINSTID WHERE CLASSID = aClassId FOR UPDATE;\n" +
			                 "  UPDATE ALFAINSTID SET INSTCOUNTER = INSTCOUNTER + aCount WHERE CLASSID = aClassId;\n" +
			                 "  RETURN OLDID;\n" +
			                 "END;\n" +
			                 "$$ LANGUAGE plpgsql";
			ExecuteSql(sqlText);
		}

		/// <summary>
		/// sfBriritorValidateEmail(email): 1 for a plain address (name@domain.tld), else 0.
		/// </summary>
		public override void CreateSF_ValidateEmail()
		{
			string sqlText = "CREATE OR REPLACE FUNCTION " + SF_VALIDATEEMAILDBFUNCTION + "(email VARCHAR) RETURNS INTEGER AS $$\n" +
			                 "  SELECT CASE WHEN email ~ '^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$' THEN 1 ELSE 0 END\n" +
			                 "$$ LANGUAGE sql IMMUTABLE";
			ExecuteSql(sqlText);
		}

		/// <summary>
		/// Returns the first id of aCount reserved for the class: the ids from it up to, not
		/// including, it plus aCount are the caller's.
		/// </summary>
		public override int RunSP_ReserveInstanceID(int aClassId, int aCount)
		{
			IDbCommand cmd = null;
			try
			{
				cmd = CreateCommandObject("SELECT " + SpReserveInstanceId + "(@aClassId, @aCount)");
				cmd.Parameters.Add(new NpgsqlParameter("@aClassId", NpgsqlDbType.Integer) { Value = aClassId });
				cmd.Parameters.Add(new NpgsqlParameter("@aCount", NpgsqlDbType.Integer) { Value = aCount });
				object oldId = ExecuteScalar(cmd);
				if (oldId == null || oldId == DBNull.Value)
					throw new AlfaPostgreSqlDatabaseException($"Can't reserve instance id for class {aClassId}. Record is not found.");
				return Convert.ToInt32(oldId);
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// The tables of the current schema, upper case as the core names them.
		/// </summary>
		protected override string GetAllTablesSqlQuery()
		{
			return "SELECT UPPER(table_name) FROM information_schema.tables WHERE table_schema = current_schema() AND table_type = 'BASE TABLE'";
		}

		/// <summary>
		/// The indexes of the audit table besides its primary key and its system indexes: the
		/// custom audit indexes (PostgreSQL's form of the base class's query).
		/// </summary>
		public override AlfaStrArray GetClassAuditIndexes(string anAuditTableName)
		{
			AlfaStrArray ret = new AlfaStrArray();
			using IDbCommand cmd = CreateCommandObject("SELECT i.relname FROM pg_index x JOIN pg_class i ON i.oid = x.indexrelid JOIN pg_class t ON t.oid = x.indrelid"
				+ " WHERE t.relname = LOWER(@aTable) AND t.relnamespace = current_schema()::regnamespace AND NOT x.indisprimary");
			cmd.Parameters.Add(new NpgsqlParameter("@aTable", NpgsqlDbType.Varchar) { Value = anAuditTableName });
			using IDataReader reader = ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			while (reader.Read())
			{
				string name = reader.GetString(0);
				if (!IsAuditSysIndexName(name))
					ret.Add(name);
			}
			return ret;
		}

		public override bool IsOpen()
		{
			return conn != null && conn.State == ConnectionState.Open;
		}

		public override bool Ping()
		{
			using IDbCommand cmd = CreateCommandObject("SELECT 1");
			try
			{
				cmd.ExecuteScalar();
			}
			catch (Exception exception)
			{
				LogHelper.WriteError(LogSubjects.Database, Tr.Translate("Trying to access closed connection."), exception);
				return false;
			}
			return true;
		}

		public override void PrepareForBatchOperations()
		{
		}

		public override void StartTransactionInternal()
		{
			StartTransactionInternal(IsolationLevel.ReadCommitted);
		}

		public override void StartTransactionInternal(IsolationLevel anIsolationLevel)
		{
			try
			{
				trans = conn.BeginTransaction(anIsolationLevel);
				transactionID = trans.GetTransactionId();
			}
			catch (Exception e)
			{
				if (conn.State != ConnectionState.Open)
				{
					lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
					throw lastException;
				}
				lastException = e;
				throw;
			}
		}

		/// <summary>
		/// The readers of this driver give the column names in upper case (see
		/// PostgreSqlUpperCaseDataReader).
		/// </summary>
		protected override IDataReader ExecuteReaderImpl(IDbCommand cmd, CommandBehavior commandBehavior)
		{
			return new PostgreSqlUpperCaseDataReader(cmd.ExecuteReader(commandBehavior));
		}

		public override int ExecuteSqlWithParams(string anSql, AlfaNameObjectCollection aParams)
		{
			IDbCommand pCmd = null;
			try
			{
				pCmd = CreateCommandObject(GetDriverSpecificSql(anSql));
				pCmd.CommandType = CommandType.Text;
				for (int i = 0; i < aParams.Count; i++)
				{
					var pParam = new NpgsqlParameter();
					pParam.ParameterName = "@" + aParams.GetKey(i);
					pParam.Direction = ParameterDirection.Input;
					object value = aParams[i];
					if (value == null || (value is byte[] bytes && bytes.Length == 0))
						pParam.Value = DBNull.Value;
					else
						pParam.Value = value;
					pCmd.Parameters.Add(pParam);
				}
				return ExecuteNonQueryImpl(pCmd);
			}
			catch (Exception e)
			{
				lastException = e;
				throw;
			}
			finally
			{
				pCmd?.Dispose();
			}
		}

		/// <summary>
		/// Host, port, database, user and password of the alias; Host defaults to this machine.
		/// </summary>
		public override string GetConnectionString(AlfaMSAlias anAlias)
		{
			if (anAlias is null)
				throw new AlfaPostgreSqlDatabaseException(Tr.Translate("The database alias is empty."));
			if (anAlias.DatabaseName == "")
				throw new AlfaPostgreSqlDatabaseException(Tr.Translate("The database name is empty."));

			var builder = new NpgsqlConnectionStringBuilder();
			builder.Host = string.IsNullOrWhiteSpace(anAlias.DatabaseHost) ? "localhost" : anAlias.DatabaseHost;
			if (int.TryParse(anAlias.DatabasePort, out int port) && port > 0)
				builder.Port = port;
			builder.Database = anAlias.DatabaseName;
			if (!string.IsNullOrWhiteSpace(anAlias.DatabaseUserName))
				builder.Username = anAlias.DatabaseUserName;
			if (!string.IsNullOrEmpty(anAlias.DatabaseUserPassword))
				builder.Password = anAlias.DatabaseUserPassword;
			builder.Pooling = true;
			if (anAlias.ServerOptions.DatabaseConMin is not null && anAlias.ServerOptions.DatabaseConMin.Value > 0)
				builder.MinPoolSize = anAlias.ServerOptions.DatabaseConMin.Value;
			if (anAlias.ServerOptions.DatabaseConMax is not null && anAlias.ServerOptions.DatabaseConMax.Value > 0)
				builder.MaxPoolSize = anAlias.ServerOptions.DatabaseConMax.Value;
			builder.Timeout = Math.Min(connTimeOut, 1024);
			if (anAlias.ServerOptions.DefaultExecutionTimeout is not null && anAlias.ServerOptions.DefaultExecutionTimeout.Value > 0)
				builder.CommandTimeout = anAlias.ServerOptions.DefaultExecutionTimeout.Value;
			builder.ApplicationName = anAlias.Name;
			return builder.ConnectionString;
		}

		/// <summary>
		/// Gives a SELECT at most resMaxCount rows: a TOP n the statement carries already is taken
		/// out (PostgreSQL has none) and LIMIT n goes at its end.
		/// </summary>
		public override string GetSqlWithLimit(string selectSql, int resMaxCount)
		{
			var statement = GetDriverSpecificSql(selectSql.Trim()).TrimEnd(';', ' ', '\r', '\n', '\t');
			if (statement.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase) == -1)
				return statement;
			if (Regex.IsMatch(statement, @"\bLIMIT\s+\d+\s*$", RegexOptions.IgnoreCase))
				return statement;
			return statement + " LIMIT " + resMaxCount;
		}

		/// <summary>
		/// The temporary table of the references, which the caller's statements read or join by its
		/// name: a table of the session (PostgreSQL has no #table), named as in SQL Server with one
		/// character before the ending. It is made here, on the connection that runs the caller's
		/// statements, and no statements come back: every command is prepared before it runs
		/// (ExecuteReader), and PostgreSQL prepares each statement of a command before the first runs,
		/// so a table the command itself created would not be there yet. A pooled connection keeps
		/// the last table: it goes first (pg_temp: only the session's own).
		/// </summary>
		public override (string, StringBuilder) GetTemporaryTableQuery(IEnumerable<AlfaReference> values, string tempTableEnding, bool bGeneratePrimaryKey = false)
		{
			string tableName = "_" + (tempTableEnding ?? transactionID);
			ExecuteSql("DROP TABLE IF EXISTS pg_temp." + tableName);
			ExecuteSql("CREATE TEMPORARY TABLE " + tableName + " (VALUE VARCHAR(20)" + (bGeneratePrimaryKey ? " PRIMARY KEY" : "") + ")");
			using IDbCommand cmd = CreateCommandObject("INSERT INTO " + tableName + " SELECT UNNEST(@aValues)");
			cmd.Parameters.Add(new NpgsqlParameter("@aValues", NpgsqlDbType.Array | NpgsqlDbType.Varchar) { Value = values.Select(el => el.ToString()).ToArray() });
			ExecuteNonQuery(cmd);
			return (tableName, new StringBuilder());
		}

		protected override IDbConnection CreateConnectionObject(string aConnString)
		{
			trans = null;
			return new NpgsqlConnection(aConnString);
		}

		public override IDbDataAdapter CreateAdapterObject()
		{
			return new NpgsqlDataAdapter();
		}

		/// <summary>
		/// providerDataType is the NpgsqlDbType of the column (GetColumnTypeSqlVal).
		/// </summary>
		public override IDbDataParameter CreateParameterObject(string parName, string srcColumnName, int providerDataType, int aSize, bool isNullable)
		{
			var param = new NpgsqlParameter();
			param.IsNullable = isNullable;
			param.ParameterName = "@" + parName;
			param.SourceColumn = srcColumnName;
			param.NpgsqlDbType = (NpgsqlDbType)providerDataType;
			if (aSize > 0)
				param.Size = aSize;
			return param;
		}

		public override IDbDataParameter CreateParameterObject()
		{
			return new NpgsqlParameter();
		}

		public override int GetColumnTypeSqlVal(AlfaDbColumnType columnType)
		{
			switch (columnType)
			{
				case AlfaDbColumnType.Short:
					return (int)NpgsqlDbType.Smallint;
				case AlfaDbColumnType.Integer:
					return (int)NpgsqlDbType.Integer;
				case AlfaDbColumnType.Long:
					return (int)NpgsqlDbType.Bigint;
				case AlfaDbColumnType.Double:
					return (int)NpgsqlDbType.Double;
				case AlfaDbColumnType.Money:
					return (int)NpgsqlDbType.Numeric;
				case AlfaDbColumnType.Bool:
					return (int)NpgsqlDbType.Smallint;
				case AlfaDbColumnType.Date:
				case AlfaDbColumnType.Timestamp:
					return (int)NpgsqlDbType.Timestamp;
				case AlfaDbColumnType.Blob:
				case AlfaDbColumnType.Binary:
					return (int)NpgsqlDbType.Bytea;
				case AlfaDbColumnType.Text:
					return (int)NpgsqlDbType.Text;
				default:
					return (int)NpgsqlDbType.Varchar;
			}
		}

		protected override IDbCommand CreateCommandObject()
		{
			return CreateCommandObject(Connection);
		}

		protected override IDbCommand CreateCommandObject(IDbConnection dbConnection)
		{
			try
			{
				var npgConn = (NpgsqlConnection)dbConnection;
				if (npgConn.State == ConnectionState.Closed)
					npgConn.Open();
				NpgsqlCommand res = npgConn.CreateCommand();
				res.Transaction = (NpgsqlTransaction)trans;
				if (commandTimeOut.HasValue)
					res.CommandTimeout = commandTimeOut.Value;
				return res;
			}
			catch (Exception e)
			{
				LogHelper.WriteError(LogSubjects.Database, "A SQL connection error from CreateCommandObject().", e);
				throw GetDatabaseError(e);
			}
		}

		/// <summary>
		/// The PostgreSQL type of a column. Bool is SMALLINT (0/1), as the core's SQL compares
		/// flags with numbers (SQL Server's BIT).
		/// </summary>
		public override string ConvertColumnTypeToSqlDataTypeName(AlfaDbColumnType aType, int aLength)
		{
			switch (aType)
			{
				case AlfaDbColumnType.Short:
					return "SMALLINT";
				case AlfaDbColumnType.Integer:
					return "INTEGER";
				case AlfaDbColumnType.Long:
					return "BIGINT";
				case AlfaDbColumnType.Bool:
					return "SMALLINT";
				case AlfaDbColumnType.Double:
					return "DOUBLE PRECISION";
				case AlfaDbColumnType.Money:
					return "NUMERIC(19,4)";
				case AlfaDbColumnType.Date:
				case AlfaDbColumnType.Timestamp:
					return "TIMESTAMP";
				case AlfaDbColumnType.String:
				case AlfaDbColumnType.UnicodeString:
					return $"VARCHAR({(aLength <= 0 ? defaultStringLength : aLength)})";
				case AlfaDbColumnType.Text:
					return "TEXT";
				default:
					return "BYTEA";
			}
		}

		public override string GetColumnTypeSqlName(AlfaDbColumnType aType, int aLength, bool bAllowNulls)
		{
			string res = ConvertColumnTypeToSqlDataTypeName(aType, aLength);
			if (!bAllowNulls)
				res += " NOT NULL";
			return res;
		}

		public override void AddKey(AlfaClass aClass, AlfaClassKey aKey)
		{
			if (aKey.Content.Count == 0)
				return;

			string tableName = GetClassTableName(aClass);
			var sqlCode = new StringBuilder("CREATE ");
			var filterText = new StringBuilder(" WHERE ");
			if (aKey.Unique)
				sqlCode.Append("UNIQUE");
			sqlCode.Append(" INDEX ").Append(aKey.TechName).Append(" ON ").Append(tableName).Append(" (");

			int cnt = 0;
			foreach (string itemStr in aKey.Content)
			{
				AlfaProperty prop = aClass.GetProperty(itemStr);
				if (prop == null)
					throw new AlfaPostgreSqlDatabaseException(Tr.Translate("Index property " + itemStr + " is not found in class " + aClass.Name));

				string propName = aClass.DBFieldName(prop);
				if (cnt > 0)
				{
					sqlCode.Append(", ");
					filterText.Append(" AND ");
				}
				sqlCode.Append(propName);
				filterText.Append(propName).Append(" IS NOT NULL");
				cnt++;
			}

			sqlCode.Append(")");
			if (!aKey.AllowNulls)
				sqlCode.Append(filterText);
			ExecuteSql(sqlCode.ToString());
		}

		public override void DeleteKey(AlfaClass aClass, AlfaClassKey aKey)
		{
			try
			{
				ExecuteSql("DROP INDEX IF EXISTS " + aKey.TechName);
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
		}

		public override string GetAllViewNamesSql()
		{
			return "SELECT UPPER(table_name) FROM information_schema.views WHERE table_schema = current_schema()";
		}

		public override string GetInvalidEmailValidation(string dbColName)
		{
			return $" {SF_VALIDATEEMAILDBFUNCTION}({dbColName}) = 0 ";
		}

		public override int DeleteView(string aView)
		{
			return ExecuteSql("DROP VIEW IF EXISTS " + aView);
		}

		public override AlfaDbCursor CreateCursor()
		{
			return new AlfaDbPostgreSqlCursor(this);
		}

		/// <summary>
		/// One reader per database stays open, as in the other drivers: a new one closes the last.
		/// </summary>
		public override AlfaDbReader CreateReader()
		{
			if (DbReader != null)
			{
				DbReader.Close();
				DbReader.Dispose();
			}
			DbReader = new AlfaDbPostgreSqlReader(this);
			return DbReader;
		}

		public override AlfaDbWriter CreateWriter(DbWriteOperation anOperation)
		{
			return new AlfaDbPostgreSqlWriter(this, anOperation);
		}

		/// <summary>
		/// The portable ALFA_ tokens and SQL Server's forms that PostgreSQL has no function or
		/// operator for: square brackets become double quotes (upper-case names stay as they are
		/// meant, so bracketed names are folded to lower case like the unquoted ones), TOP n becomes
		/// LIMIT n, WITH (NOLOCK) goes, N'..' literals lose the N, bitand(a, b) becomes (a &amp; b), a LIKE
		/// takes a column as text (SQL Server's LIKE converts a number, PostgreSQL's has no operator for
		/// it), and a LIKE without ESCAPE takes ESCAPE '' after its pattern, whether a literal, a parameter,
		/// UPPER(..) or (..), or these joined by || (SQL Server's LIKE has no escape character,
		/// PostgreSQL's is the backslash, which the repository's paths hold: IDOC:\SYSTEM\...).
		/// ISNULL, GETDATE and + on strings are functions and an operator of the schema.
		/// </summary>
		public override string GetDriverSpecificSql(string sql)
		{
			if (string.IsNullOrEmpty(sql))
				return sql;

			sql = sql.Replace("ALFA_CONCAT", "||");
			sql = sql.Replace("ALFA_CHAR(", "CHR(");
			sql = sql.Replace("ALFA_SYSTIMESTAMP", "LOCALTIMESTAMP");
			sql = sql.Replace("ALFA_SUBSTR(", "SUBSTRING(");

			// [NAME] -> NAME (PostgreSQL folds it to lower case like the unquoted names)
			sql = Regex.Replace(sql, @"\[([A-Za-z_][A-Za-z0-9_ ]*)\]", m => m.Groups[1].Value.Contains(" ") ? "\"" + m.Groups[1].Value + "\"" : m.Groups[1].Value);
			sql = Regex.Replace(sql, @"\s+WITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"(?<![A-Za-z0-9_'])N'", "'");
			sql = Regex.Replace(sql, @"\bbitand\(\s*([^,()]+)\s*,\s*([^()]+?)\s*\)", "($1 & $2)", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\b(?!NOT\b)([A-Za-z_][\w.]*)(\s+(?:NOT\s+)?LIKE\b)", "$1::text$2", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bLIKE\s+((?>(?:" + LikeTerm + @")(?:\s*\|\|\s*(?:" + LikeTerm + @"))*))(?!\s*ESCAPE\b)", "LIKE $1 ESCAPE ''", RegexOptions.IgnoreCase);

			// SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n (a single, outer TOP)
			Match top = Regex.Match(sql, @"^\s*SELECT\s+(DISTINCT\s+|ALL\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
			if (top.Success)
			{
				string rest = sql.Substring(top.Length).TrimEnd(';', ' ', '\r', '\n', '\t');
				sql = "SELECT " + top.Groups[1].Value + rest + " LIMIT " + top.Groups[2].Value;
			}
			return sql;
		}

		/// <summary>
		/// The key clauses of CREATE TABLE in PostgreSQL's form: a constraint takes the columns
		/// without ASC/DESC.
		/// </summary>
		protected override string GetTableIndexCreateSql(AlfaDbIndex anIndex)
		{
			AlfaStrArray columns = anIndex.ColumnNames;
			if (columns.Count == 0)
				return "";
			string constraint = anIndex.Name != "" ? "CONSTRAINT " + anIndex.Name + " " : "";
			switch (anIndex.IndexType)
			{
				case AlfaDbIndexType.Primary:
					return constraint + "PRIMARY KEY (" + columns.ToCommaString() + ")";
				case AlfaDbIndexType.Unique:
					return constraint + "UNIQUE (" + columns.ToCommaString() + ")";
				case AlfaDbIndexType.Foreign:
					if (anIndex.ReferencedColumnNames.Count != columns.Count || anIndex.ReferencedTable == "")
						return "";
					return constraint + "FOREIGN KEY (" + columns.ToCommaString() + ") REFERENCES " + anIndex.ReferencedTable +
					       " (" + anIndex.ReferencedColumnNames.ToCommaString() + ")";
				default:
					return "";
			}
		}

		/// <summary>
		/// Creates the table as the base class does, each ordinary index in a statement of its own
		/// (PostgreSQL takes no list of CREATE INDEX statements joined by commas); an old table goes
		/// with DROP TABLE IF EXISTS, as a failed statement would abort the open transaction.
		/// </summary>
		public override void CreateTable(AlfaDbTable aTable)
		{
			if (aTable.ColumnsCount() == 0)
				throw new AlfaCoreException(Tr.Translate("The number of columns must be greater than 0 when you create a table."));

			ExecuteSql("DROP TABLE IF EXISTS " + aTable.Name);
			ExecuteSql(GetTableCreateSqlQuery(aTable));
			for (int i = 0; i < aTable.IndicesCount(); i++)
			{
				AlfaDbIndex anIndex = aTable.GetIndex(i);
				if (anIndex.ColumnNames.Count > 0 && anIndex.IndexType == AlfaDbIndexType.Ordinary)
					ExecuteSql(GetIndexCreateSqlQuery(anIndex, aTable));
			}
		}

		/// <summary>
		/// DROP TABLE IF EXISTS: a missing table is no error, which in PostgreSQL would abort the
		/// open transaction that the callers (the schema steps) go on with.
		/// </summary>
		public override void DeleteTableIfExists(string aTableName)
		{
			ExecuteSql("DROP TABLE IF EXISTS " + aTableName);
		}

		public override void RenameTable(string anOldName, string aNewName)
		{
			ExecuteSql($"ALTER TABLE {anOldName} RENAME TO {aNewName}");
		}

		public override void RenameColumn(string aTableName, string anOldName, string aNewName)
		{
			ExecuteSql($"ALTER TABLE {aTableName} RENAME COLUMN {anOldName} TO {aNewName}");
		}

		/// <summary>
		/// The integrity of the class tables is kept by the core (as in the thin drivers); no
		/// trigger.
		/// </summary>
		public override void CreateClassIntegrityTrigger(AlfaClass aClass)
		{
		}

		public override void CreateIDocumentIntegrityTrigger(AlfaClass aClass)
		{
		}

		public override void CreateRelationsIntegrityTrigger()
		{
		}

		/// <summary>
		/// The sum of the column widths of the table (variable columns by their declared length).
		/// </summary>
		public override int GetTableRowMaxLength(string dbTableName)
		{
			IDbCommand cmd = CreateCommandObject(
				"SELECT SUM(COALESCE(character_maximum_length, 8)) FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = LOWER(@TABLE_NAME)");
			try
			{
				AddParameter(cmd, "@TABLE_NAME", dbTableName);
				object maxLength = ExecuteScalar(cmd);
				return maxLength == null || maxLength is DBNull ? 1 : Convert.ToInt32(maxLength);
			}
			finally
			{
				cmd.Dispose();
			}
		}

		/// <summary>Adds a text parameter to a command.</summary>
		private static void AddParameter(IDbCommand cmd, string aName, string aValue)
		{
			cmd.Parameters.Add(new NpgsqlParameter(aName, NpgsqlDbType.Varchar) { Value = (object)aValue ?? DBNull.Value });
		}
	}
}
