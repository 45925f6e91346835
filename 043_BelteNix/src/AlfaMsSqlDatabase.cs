namespace BelteNix
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using Microsoft.Data.SqlClient;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;

	using QuanoLix;

	using AlfaCore;
	using AlfaCore.DB;
	using AlfaCore.SystemDiagnostic;

	/// <summary>
	/// CAlfaDatabase is class for Briritor application database.
	/// This class represents a Briritor related SQL-Server database.
	/// </summary>
	public class AlfaMsSqlDatabase : AlfaDatabase
	{
		/// <summary>
		/// Database user name.
		/// </summary>
		private const string DbRuntimeUsername = "AlfaRuntimeUser";

		/// <summary>
		/// Database readonly user name.
		/// </summary>
		private const string DbReadonlyUsername = "AlfaReadOnlyUser";

		/// <summary>
		/// Avoid read db version on every connection
		/// </summary>
		private bool _isDbVersionRead;

		/// <summary>
		/// Maximum number of SQL Server IN elements.
		/// </summary>
		private const int MAX_SQL_SERVER_IN_ELEMENTS = 10000;

		// for LCIDs over 4096 (Windows Vista, Windows Server 2008) reference https://learn.microsoft.com/en-us/openspecs/office_standards/ms-oe376/6c085406-a698-4e12-9d4d-c3b0ee3dbc4a
		private readonly Dictionary<int, string> _collationsNamesMap = new Dictionary<int, string>()
			                                                               {
				                                                               { 1033, "SQL_Latin1_General_CP1_CI_AS" }, // Fall back collection for EN-US
				                                                               { 1025, "Arabic_CI_AS" },
				                                                               { 1031, "SQL_Latin1_General_CP1_CI_AS" },
				                                                               { 1036, "French_CI_AS" },
				                                                               { 1045, "Polish_CI_AS" },
				                                                               { 1046, "SQL_Latin1_General_CP1_CI_AS" },
				                                                               { 1049, "Cyrillic_General_CI_AS" },
			                                                               };

		/// <summary>
		/// AlfaMsSqlDatabase constructor.
		/// </summary>
		public AlfaMsSqlDatabase()
		{
			// Zero is the SqlCommand convention for no time limit; because commandTimeOut then has
			// a value, CreateCommandObject copies it onto every command it makes, replacing the
			// 30-second CommandTimeout that GetConnectionString places in the connection string.
			commandTimeOut = 0;
		}

        /// <summary>
        /// Callers that build IN lists read this bound of 10000 elements, taken from
        /// MAX_SQL_SERVER_IN_ELEMENTS.
        /// </summary>
        public override int MaxNumberElementsInInExpression => MAX_SQL_SERVER_IN_ELEMENTS;

        /// <summary>
		/// Uses database with runtime permitions.
		/// </summary>
		public override void UseAsUser()
		{
			// The usageMode check means this method never stacks a second EXECUTE AS on top of the
			// first: a call while already in User mode sends nothing, so one REVERT in UseAsAdmin
			// undoes it.
			if (usageMode == UsageModes.Admin)
			{
				// Switches the session's security context to the database user AlfaRuntimeUser,
				// which CreateDriverSpecificObjects creates WITHOUT LOGIN; if the statement fails,
				// usageMode stays Admin because the assignment below is not reached.
				string s = $"EXECUTE AS user = N'AlfaRuntimeUser'";
				base.ExecuteSql(s);
				usageMode = UsageModes.User;
			}
		}

		/// <summary>
		/// Tears down the current connection in a fixed order: audit rows keyed by this session are
		/// deleted and the impersonation is reverted while the connection is still open, because
		/// both are statements that need it, and only then is the connection closed, disposed and
		/// cleared. trans is cleared even when conn was already null.
		/// </summary>
		public override void CloseConnection()
		{
			if (conn != null)
			{
				SqlConnection msConn = (SqlConnection)conn;
				LogHelper.WriteDebug(LogSubjects.Database, $"Connection Close {msConn.ClientConnectionId}");
                // Must run before Close: the rows are matched by
                // UniqueConnectionIdentifierInDatabase, which the server evaluates from this
                // session's host name and SPID, so the same statement sent on another session
                // would match other rows.
                CleanUpConnectionAuditRecords();
				// REVERT is sent only when UseAsUser had switched to the runtime user; in Admin
				// mode this call sends nothing.
				UseAsAdmin();
				conn.Close();
				conn.Dispose();
				conn = null;
			}

            trans = null;
		}

		/// <summary>
		/// In Connection
		/// </summary>
		public override string UniqueConnectionIdentifierInDatabase => "( HOST_NAME() + '_'  + CAST (@@SPID AS VARCHAR(30)) )";

        /// <summary>
        /// Removes the ALFA_USER_AUDIT rows that PrepareTransaction wrote for this session; the IF
        /// OBJECT_ID guard turns the delete into a no-op on databases without the table.
        /// </summary>
        protected override void CleanUpConnectionAuditRecords()
		{
			// AtLeastOneTransactionPrepared is set by PrepareTransaction, so sessions that never
			// prepared a transaction skip the round trip.
			if (!AtLeastOneTransactionPrepared)
			{
				return;
			}

			// The WHERE compares ALFA_WSID with the host-and-SPID expression evaluated by the
			// server, the same expression PrepareTransaction writes.
			string sqlStatement = $"IF OBJECT_ID('ALFA_USER_AUDIT', 'U') IS NOT NULL\r\n\tDELETE FROM ALFA_USER_AUDIT WHERE ALFA_WSID = {UniqueConnectionIdentifierInDatabase};\r\n";

			ExecuteSql(sqlStatement);
		}

		/// <summary>
		/// Uses database with enhanced permitions.
		/// </summary>
		public override void UseAsAdmin()
		{
			if (usageMode == UsageModes.User)
			{
				ExecuteSql("REVERT;");
				usageMode = UsageModes.Admin;
			}
		}

		/// <summary>
		/// Pings the database (not supported in SQL-Server).
		/// </summary>
		/// <returns>True if connection is ok.</returns>
		/// <param name="reopenMsg">Reopen message.</param>
		/// <param name="bReopenIfRequired">If true reopen database connetion.</param>
		public override bool PingReopen(string reopenMsg, bool bReopenIfRequired = true)
		{
			// No statement is sent to the server: an existing conn counts as healthy whatever its
			// State, and only a null conn leads to a reopen attempt. The result is false only when
			// conn is null and reopening is either disabled or fails.
			bool result = true;
			if (conn == null)
			{
				result = false;

				if (bReopenIfRequired)
				{
					try
					{
						LogHelper.WriteDebug(LogSubjects.Database, "AlfaDatabase.PingReopen\r\n" + reopenMsg);

						OpenBriritorConnection(false);
						result = true;
					}
					catch (Exception excp)
					{
						// On failure conn is reset to null so a later call starts again from
						// scratch, and the exception is logged rather than rethrown.
						conn = null;
						LogHelper.WriteError(LogSubjects.Database, "AlfaDatabase.PingReopen.OpenBriritorConnection", excp);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the client-side ClientConnectionId GUID as text for log lines; a connection that
		/// is not a SqlConnection, including null, gives an empty string.
		/// </summary>
		public override string GetConnectionID(IDbConnection connection)
		{
			SqlConnection connectionMs = connection as SqlConnection;
			if (connectionMs != null)
			{
				return connectionMs.ClientConnectionId.ToString();
			}
			else
				return "";
		}

		/// <summary>
		/// Check if database is running
		/// </summary>
		public override IDbConnection CheckDbRunning(string aConnString)
		{
			SqlConnection dbConn;
			try
			{
				// A fresh connection is created from aConnString and opened; it is not stored in
				// conn, so the caller owns the returned object and must close it. Any failure,
				// including a malformed connection string, is logged and reported as
				// DB_CONREFUSED, so the original exception type does not reach the caller.
				dbConn = CreateConnectionObject(aConnString) as SqlConnection;
				dbConn?.Open();
				LogHelper.WriteDebug(LogSubjects.Database, $"Connection opened {dbConn?.ClientConnectionId}");
			}
			catch (Exception excp)
			{
				LogHelper.WriteError(LogSubjects.Database, excp.Message);
				throw new AlfaException(AlfaError.DB_CONREFUSED);
			}

			return dbConn;
		}

		/// <summary>
		/// Begin database operation.
		/// </summary>
		/// <param name="operation">The operation.</param>
		public override void BeginDatabaseOperation(DatabaseOperations operation)
		{
			// Only ReadWrite access records the running operation; the UPDATE has no WHERE, so
			// every ALFADBSYS row gets it, and dbInfo mirrors the value until EndDatabaseOperation
			// clears it.
			if (AccessMode == DatabaseAccessMode.ReadWrite)
			{
				string sqlStatement = $"UPDATE ALFADBSYS SET LAST_OPERATION = '{operation}'";
				ExecuteSql(sqlStatement);
				dbInfo.LastOperation = operation;
				dbInfo.LastError = "";
			}
		}

		/// <summary>
		/// Clones specified table.
		/// </summary>
		/// <param name="srcTable">Source table name.</param>
		/// <param name="newTable">Clone table name.</param>
		/// <returns>The number of rows affected.</returns>
		public override int CloneTable(string srcTable, string newTable)
		{
			// SELECT INTO creates newTable with the columns and rows of srcTable and fails if
			// newTable already exists; indexes and constraints are not carried over. Both names
			// are spliced in as given, so they must already be valid identifiers.
			return ExecuteSql($"SELECT * INTO {newTable} FROM {srcTable}");
		}

		/// <summary>
		/// Copies the content of table.
		/// </summary>
		/// <param name="srcTable">The source table.</param>
		/// <param name="trgTable">The target table.</param>
		/// <param name="columns">The columns.</param>
		/// <returns>The number of rows affected.</returns>
		public override int CopyTable(string srcTable, string trgTable, string columns)
		{
			// The same columns text is used both as the target column list and as the SELECT list,
			// so every column must exist with compatible types in both tables; for example "A, B"
			// gives INSERT INTO T (A, B) SELECT A, B FROM S;.
			string sqlStatement = "INSERT INTO " + trgTable + " (" + columns + ") SELECT " + columns + " FROM " + srcTable + ";";
			return ExecuteSql(sqlStatement);
		}

		/// <summary>
		/// Create an Briritor instance table.
		/// </summary>
		/// <param name="aClass">An Briritor class.</param>
		/// <param name="aTableName">A table name. Note: The name is not necessarily the same as the DBTableName of Class.</param>
		/// <param name="bCreatePrimaryKey">True for secondary or audit tables. False for base and temporary tables.</param>
		public override void CreateInstanceTable(AlfaClass aClass, string aTableName, bool bCreatePrimaryKey)
		{
			// Any existing table of that name is dropped first, so its data is lost; the new table
			// is then built as one CREATE TABLE string.
			DeleteTableIfExists(aTableName);

			string colsExpLn = $"CREATE TABLE {aTableName} (";
			// Every instance table starts with REFSTR VARCHAR(20) NOT NULL and a nullable INSTGUID
			// VARCHAR(33), in that order, before any property column.
			colsExpLn = colsExpLn + "REFSTR " + GetColumnTypeSqlName(AlfaDbColumnType.String, 20, false) + ",";
			colsExpLn = colsExpLn + "INSTGUID " + GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true) + ",";

			AlfaPropertyArray modelProperties = aClass.GlobalProperties;
			var columnCollation = string.Empty;
			// DataCultures supplies the suffixes for translated columns; the same list is passed
			// to GetRichTextFieldNames further down.
			var translationsLcidList = modelSource.SourceManager.MultiCultureManager.DataCultures;
			for (int i = 0; i < modelProperties.Count; i++)
			{
				AlfaProperty aProp = modelProperties[i];
				// Only stored, per-instance, non-calculated properties become columns; reference
				// arrays with HasRefSupport and shadow RefStr_ properties also get no column here.
				if (!aProp.IsPersistent || aProp.IsStatic || aProp.IsCalculated)
					continue;
				if (aProp.Type == AlfaValueType.ReferenceArray && aProp.HasRefSupport)
					continue;
				if (aProp.Type == AlfaValueType.RefStr_ && aProp.IsShadow)
					continue;
				var propertySize = aProp.Size;
				var propertyDbFieldName = aClass.DBFieldName(aProp);
				// Only some branches of the switch assign this variable; the translated and
				// rich-text columns added after the switch reuse whatever value it holds for the
				// current property.
				var propertyDbFieldColumnDataTypeName = string.Empty;
				switch (aProp.Type)
				{
					case AlfaValueType.Integer:
						colsExpLn += propertyDbFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ",";
						break;
					case AlfaValueType.Real:
						colsExpLn += propertyDbFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true) + ",";
						break;
					case AlfaValueType.String:
						// String columns are one character longer than the property size, so a
						// Size of 50 gives NVARCHAR(51).
						propertyDbFieldColumnDataTypeName = GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, propertySize + 1, true);
						colsExpLn += propertyDbFieldName + " " + propertyDbFieldColumnDataTypeName + ",";
						break;
					case AlfaValueType.Reference:
						// References are stored as VARCHAR(33), the width of INSTGUID, while
						// RefStr_ values use VARCHAR(20) like the REFSTR key.
						propertyDbFieldColumnDataTypeName = GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true);
						colsExpLn += propertyDbFieldName + " " + propertyDbFieldColumnDataTypeName + ",";
						break;
					case AlfaValueType.RefStr_:
						colsExpLn += propertyDbFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.String, 20, true) + ",";
						break;
					case AlfaValueType.Date:
					case AlfaValueType.DateTime:
					case AlfaValueType.Time:
						// Date, DateTime and Time all share one DATETIME column.
						colsExpLn += propertyDbFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, true) + ",";
						break;
					case AlfaValueType.Boolean:
						colsExpLn += propertyDbFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true) + ",";
						break;
					case AlfaValueType.Currency:
					case AlfaValueType.Money:
						// Currency, Money, ShortDate, ReferenceArray and the array types all map
						// to AlfaDbColumnType.Text, which GetColumnTypeSqlName turns into
						// NVARCHAR(max), or NTEXT when version is below 2005.
						propertyDbFieldColumnDataTypeName = GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
						colsExpLn += propertyDbFieldName + " " + propertyDbFieldColumnDataTypeName + ",";
						break;
					case AlfaValueType.ShortDate:
						propertyDbFieldColumnDataTypeName = GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
						colsExpLn += propertyDbFieldName + " " + propertyDbFieldColumnDataTypeName + ",";
						break;
					case AlfaValueType.Text:
						// Text properties get a fixed NVARCHAR(513) rather than the Text column
						// type.
						colsExpLn += propertyDbFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 513, true) + ",";
						break;
					case AlfaValueType.ReferenceArray:
						propertyDbFieldColumnDataTypeName = GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
						colsExpLn += propertyDbFieldName + " " + propertyDbFieldColumnDataTypeName + ",";
						break;
					case AlfaValueType.DateArray:
					case AlfaValueType.DateTimeArray:
					case AlfaValueType.IntegerArray:
					case AlfaValueType.ByteArray:
					case AlfaValueType.StringArray:
					case AlfaValueType.TimeArray:
						propertyDbFieldColumnDataTypeName = GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
						colsExpLn += propertyDbFieldName + " " + propertyDbFieldColumnDataTypeName + ",";
						break;
					default:
						// Any value type not listed above falls to the Blob mapping, an IMAGE
						// column.
						propertyDbFieldColumnDataTypeName = GetColumnTypeSqlName(AlfaDbColumnType.Blob, 0, true);
						colsExpLn += propertyDbFieldName + " " + propertyDbFieldColumnDataTypeName + ",";
						break;
				}

				// Create multiple columns for translation
				if (aClass.EnableInstanceTranslation && aProp.IsTranslatable)
				{
					// One extra column per data culture, named field_culture: for a property NAME
					// and cultures whose values are 1031 and 1036, this appends NAME_1031 and
					// NAME_1036 with the same type.
					foreach (var dataCulture in translationsLcidList)
					{
						colsExpLn += $"{propertyDbFieldName}_{dataCulture} {propertyDbFieldColumnDataTypeName},";
					}
				}

				if (aClass.GetEffectiveHasRichText(aProp))
				{
					// The rich-text columns are named from a base data language: the default
					// culture's BaseCulture, or, when that equals the invariant culture's LCID,
					// the BaseCulture of the first MM culture if any exists.
					var dataLang = modelSource.MultiCultureManager.DefaultCulture.BaseCulture;

					// If defualt culture is Invariant, then it should be replaced with the first actually available MM culture
					if (dataLang == CultureInfo.InvariantCulture.LCID)
					{
						if (modelSource.MultiCultureManager.MMCultures?.Count > 0)
						{
							dataLang = modelSource.MultiCultureManager.MMCultures[0].BaseCulture;
						}
					}

					// GetRichTextFieldNames receives the field name, the culture list, whether
					// translation applies and the chosen language, and each name it returns is
					// appended as a column of the current property's type.
					colsExpLn += string.Concat(DBSchemeManager.GetRichTextFieldNames(propertyDbFieldName, translationsLcidList, aClass.EnableInstanceTranslation && aProp.IsTranslatable, dataLang).Select(fName => fName + " " + propertyDbFieldColumnDataTypeName + ","));
				}
			}

			// New fields for Mandate Dimensions
			colsExpLn += "MANDATEMASK " + GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ",";

			// ALFA_INSTID is always the last column and NOT NULL; whether a separator follows
			// depends on the primary key constraint being added.
			colsExpLn += "ALFA_INSTID " + GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, false) + " ";
			if (bCreatePrimaryKey)
			{
				colsExpLn += ", ";
				string keyName = aClass.DBPrimaryKey;
				// The constraint takes its name from aClass.DBPrimaryKey and covers only
				// ALFA_INSTID; constraint names must be unique within a schema, so two tables
				// built with the same key name would clash.
				colsExpLn = colsExpLn + "CONSTRAINT " + keyName + " PRIMARY KEY (ALFA_INSTID)";
			}
			colsExpLn = colsExpLn + ")";
			if (columnCollation.Length > 0)
			{
				colsExpLn += columnCollation;
			}

			ExecuteSql(colsExpLn);

			// Create default index for base table and temp tables
			if (bCreatePrimaryKey)
			{
				// The REFSTR index is named CLASS_KEY_ plus the class id plus _REF, a prefix
				// GetClassTableSecondaryIndexes skips; a failure here is logged at debug level and
				// does not undo the table creation.
				var idxNameRef = $"CLASS_KEY_{aClass.Id}_REF";
				colsExpLn = $"CREATE INDEX {idxNameRef} ON {aTableName} (REFSTR)";
				try
				{
					ExecuteSql(colsExpLn);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
				}
			}
		}

		/// <summary>
		/// Create A PPA table.
		/// </summary>
		/// <param name="tableName">The table name.</param>
		public override bool CreatePpaTable(string tableName)
		{
			// Creates a table with two NVARCHAR(40) NOT NULL id columns; the command is run with
			// cmd.ExecuteNonQuery directly rather than through ExecuteNonQueryImpl, so
			// OperationCanellationToken does not apply. Errors propagate; otherwise the result is
			// true.
			IDbCommand cmd = CreateCommandObject();

			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "\r\n\t        CREATE TABLE " + tableName + " (\r\n\t        \tTESTUSERID [nvarchar](40) NOT NULL,\r\n\t        \tTESTROLEID [nvarchar](40) NOT NULL,\r\n\t        )";

			LogHelper.WriteDebug(LogSubjects.Database, $"Create Command Object Thread {Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId}, Using Connection with ID {GetConnectionID(conn)}");
			cmd.ExecuteNonQuery();
			return true;
		}

		/// <summary>
		/// Deletes the specified table.
		/// </summary>
		/// <param name="aTableName">The name of the table to delete.</param>
		/// <returns>Affected rows number or zero if no rows are affected.</returns>
		public override int DeleteTable(string aTableName)
		{
			// A null or blank name returns -1 without touching the server.
			if (string.IsNullOrWhiteSpace(aTableName))
				return -1;

			string sqlStatement;
			// Owner-qualified names use the form GetAllTableNamesWithCreators produces: for
			// "[dbo].ORDERS" the first part loses its first and last characters to give dbo, and
			// the existence check filters on both schema and table name. The stripping expects
			// exactly one delimiter character on each side of the owner.
			string[] strTemp = aTableName.Split('.');
			if (strTemp.Length > 1)
			{
				string strTableOwner = strTemp[0].Remove(strTemp[0].Length - 1, 1).Remove(0, 1);
				string strTableName = strTemp[1];
				sqlStatement = $"IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = '{strTableOwner}' AND TABLE_NAME = N'{strTableName}') DROP TABLE {aTableName}";
			}
			else
			{
				// An unqualified name matches a table of that name in any schema, while DROP TABLE
				// resolves the bare name through the session's default schema.
				sqlStatement = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'" + aTableName + "') DROP TABLE " + aTableName;
			}

			// The IF EXISTS guard means a missing table is not an error.
			return ExecuteSql(sqlStatement);
		}

		/// <summary>
		/// Returns the names from viewNames that exist as views whose first column is REFSTR and
		/// second is VALUE, compared case-insensitively; a null or empty input gives an empty list.
		/// Errors are logged and return the views accepted so far.
		/// </summary>
		public override AlfaStrArray GetValidCalculatedPropertyDbViews(AlfaStrArray viewNames)
		{
			var validViewNames = new AlfaStrArray();
			if (viewNames == null || viewNames.Count == 0)
				return validViewNames;

			// Only the first two columns of each candidate view are read, ordered by view name and
			// then column id, so each view contributes a column_id 1 row followed by a column_id 2
			// row.
			string sqlStatement = "SELECT s.name, c.name as column_name, c.column_id \r\n" +
			                      "FROM sys.objects s, sys.all_columns c\r\n" +
			                      "WHERE  c.object_id = s.object_id\r\n" +
			                      "AND s.NAME IN " + viewNames.ToString_NativeSql() + " \r\n" +
			                      "AND s.TYPE_DESC = 'VIEW'\r\n" +
			                      "AND c.column_id < 3\r\n" +
			                      "ORDER BY s.name, c.column_id ASC";

			try
			{
				AlfaDataSet result = GetDataSet(sqlStatement);
				string previousViewName = string.Empty;
				int previousViewCol = -1;
				
				var invalidViewNamesList = new AlfaStrArray();
				for (int i = 0; i < result.Count; i++)
				{
					var viewName = result.GetString(i, "name");
					var columnName = result.GetString(i, "column_name");
					var columnId = result.GetInt(i, "column_id");

					// A change of view name closes the previous view, which is accepted if it
					// reached column 2 and was not marked invalid. For rows (V1, REFSTR, 1), (V1,
					// VALUE, 2), (V2, REFSTR, 1), the first V2 row adds V1 because previousViewCol
					// is still 2.
					if (previousViewName != viewName && !invalidViewNamesList.Contains(previousViewName))
					{
						if (!string.IsNullOrEmpty(previousViewName) && previousViewCol == 2)
							validViewNames.Add(previousViewName);
						previousViewName = viewName;
					}

					// A wrong name for column 1 or column 2 puts the view held in previousViewName
					// on the invalid list.
					if (columnId == 1)
					{
						if (!columnName.Equals("REFSTR", StringComparison.InvariantCultureIgnoreCase))
							invalidViewNamesList.Add(previousViewName);
						// else Ok - view has right refstr field
					}
					else if (columnId == 2)
					{
						if (!columnName.Equals("VALUE", StringComparison.InvariantCultureIgnoreCase))
							invalidViewNamesList.Add(previousViewName);
						// else Ok - view has right value field
					}
					// else irrelevant field

					previousViewCol = columnId;
				}

				// The loop closes a view only when the next name appears, so the last view is
				// checked here with the same rules.
				if (!string.IsNullOrEmpty(previousViewName) && !invalidViewNamesList.Contains(previousViewName) && previousViewCol == 2)
					validViewNames.Add(previousViewName);
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}

			return validViewNames;
		}

		/// <summary>
		/// Executes the SQL statement to delete the specified trigger.
		/// </summary>
		/// <param name="aTriggerName">The name of the trigger to delete.</param>
		/// <returns>Affected rows number or zero if no rows are affected.</returns>
		public override int DeleteTrigger(string aTriggerName)
		{
			// OBJECT_ID with type 'TR' limits the drop to an existing trigger of that name, so a
			// missing trigger is not an error.
			string sqlStatement = "IF OBJECT_ID('" + aTriggerName + "', 'TR') IS NOT NULL DROP TRIGGER " + aTriggerName;

			IDbCommand command = null;
			int ret;

			try
			{
				// This statement goes through GetDriverSpecificSql and the inherited
				// ExecuteNonQuery wrapper, and the command is disposed even when execution throws.
				sqlStatement = GetDriverSpecificSql(sqlStatement);
				command = CreateCommandObject(sqlStatement);

				ret = ExecuteNonQuery(command);
			}
			finally
			{
				command?.Dispose();
			}

			return ret;
		}

		/// <summary>
		/// Empty the current database.
		/// </summary>
		/// <param name="dbSchema"></param>
		public override void EmptyDatabase(AlfaDbCreationSchema dbSchema)
		{
			// Views are dropped before any table; then each user table returned by
			// GetAllTableNamesWithCreators is dropped one at a time through DeleteTable.
			DeleteAllDbViews();

			AlfaStrArray tableNames = GetAllTableNamesWithCreators();
			// A null list ends the method after the views have been removed.
			if (tableNames == null)
				return;

			string auditTablePrefix = AlfaAuditManager.AuditTablePrefix;

			foreach (string tableName in tableNames)
			{
				// ALFADBLOCK survives both in its bare form and as "[owner].ALFADBLOCK"; the
				// suffix test is ordinal, so only that exact letter case is kept.
				if (tableName == "ALFADBLOCK" || tableName.EndsWith("].ALFADBLOCK", StringComparison.Ordinal))
					continue;
				// Delete audit tables only if clear audit is activated, otherwise delete only business tables
				if (dbSchema.ClearAudit || (tableName.IndexOf(auditTablePrefix, StringComparison.Ordinal) == -1))
					DeleteTable(tableName);
			}
		}

		/// <summary>
		/// End database operation.
		/// </summary>
		/// <param name="errMsg">Error message.</param>
		public override void EndDatabaseOperation(string errMsg = "")
		{
			// Only ReadWrite access writes operation state.
			if (AccessMode == DatabaseAccessMode.ReadWrite)
			{
				string sqlStatement;
				if (string.IsNullOrWhiteSpace(errMsg))
				{
					// Success clears both LAST_OPERATION and LAST_ERROR on every ALFADBSYS row.
					sqlStatement = @"UPDATE ALFADBSYS SET LAST_OPERATION = NULL, LAST_ERROR = NULL";
					ExecuteSql(sqlStatement);
					dbInfo.LastOperation = DatabaseOperations.None;
					dbInfo.LastError = "";
				}
				else
				{
					// On failure the database state becomes Error and the message is stored with
					// quotes escaped by AlfaSql.GetSqlString; LAST_OPERATION and
					// dbInfo.LastOperation keep the operation that failed.
					sqlStatement = $"UPDATE ALFADBSYS SET DBSTATE = '{DatabaseStates.Error}', LAST_ERROR = '{AlfaSql.GetSqlString(errMsg)}'";
					ExecuteSql(sqlStatement);
					dbInfo.LastError = errMsg;
				}
			}
		}

		/// <summary>
		/// Executes a stored procedure with a single string parameter.
		/// </summary>
		/// <param name="aCallStr">The stored procedure name.</param>
		/// <param name="aParamName">The parameter name.</param>
		/// <param name="aParamValue">The parameter value.</param>
		public override void ExecuteStoredProcedure(string aCallStr, string aParamName, string aParamValue)
		{
			IDbCommand cmd = null;
			try
			{
				// aCallStr is used as the procedure name with CommandType.StoredProcedure, and the
				// single value is sent as an NVARCHAR parameter rather than spliced into SQL text.
				string sqlText = aCallStr;
				cmd = CreateCommandObject(sqlText);
				cmd.CommandType = CommandType.StoredProcedure;

				var param = new SqlParameter(aParamName, SqlDbType.NVarChar) { Value = aParamValue };
				cmd.Parameters.Add(param);

				LogHelper.WriteDebug(LogSubjects.Database, $"ExecuteStoredProcedure Thread {Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId}, Using Connection with ID {GetConnectionID(conn)}");
				// Runs directly on the command, outside ExecuteNonQueryImpl; a failure is stored
				// in lastException and then rethrown unchanged.
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				lastException = e;
				throw;
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Get all table names with creators.
		/// </summary>
		private AlfaStrArray GetAllTableNamesWithCreators()
		{
			// sysobjects rows of type 'U' are user tables; user_name(uid) gives the owning
			// database user that qualifies each name.
			string sqlStatement = "select name, user_name(uid) from sysobjects where type='U' order by name";
			AlfaStrArray ret = new AlfaStrArray();

			IDataReader reader = null;
			IDbCommand cmd = null;
			try
			{
				cmd = CreateCommandObject(sqlStatement);
				reader = ExecuteReader(cmd, CommandBehavior.SequentialAccess);

				while (reader.Read())
				{
					string tableName = reader.GetString(0);
					string creator = reader.GetString(1);

					// A non-empty owner produces "[owner].name", the shape DeleteTable splits at
					// the dot; an empty owner leaves the bare name.
					if (creator != "")
						tableName = "[" + creator + "]." + tableName;

					ret.Add(tableName);
				}
			}
			catch (Exception _Exception)
			{
				// Any failure is rethrown as AlfaMsSqlDatabaseException carrying only the message,
				// so the original type and stack are not kept.
				throw new AlfaMsSqlDatabaseException(_Exception.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();

				reader?.Dispose();
				cmd?.Dispose();
			}

			return ret;
		}

		/// <summary>
		/// Gets the sql query for all existing tables.
		/// </summary>
		/// <returns>The sql query for all existing tables.</returns>
		protected override string GetAllTablesSqlQuery()
		{
			// User tables only, excluding dtproperties, ordered by the first selected column, the
			// table name.
			return "SELECT tab.name table_name FROM sysobjects tab  WHERE tab.xtype = 'U' AND tab.name <> 'dtproperties' ORDER BY 1";
		}

		/// <summary>
		/// Get class audit indexes.
		/// </summary>
		/// <param name="aTableName">The name of the class.</param>
		/// <returns>An array of all indexes for a class.</returns>
		public override AlfaStrArray GetClassAuditIndexes(string aTableName)
		{
			// Reads the SqlConnection Indexes schema collection filtered by table name, the third
			// restriction, and keeps constraint_name values starting with AUC_. Any error,
			// including conn not being a SqlConnection, is logged and the names gathered so far
			// are returned.
			AlfaStrArray indexNames = new AlfaStrArray();

			try
			{
				var restrictions = new[] { null, null, aTableName };
				var isc = ((SqlConnection)conn).GetSchema("Indexes", restrictions);
				foreach (DataRow isr in isc.Rows)
				{
					// Columns are scanned until constraint_name is reached; both branches then
					// break, so each row adds at most one name.
					foreach (DataColumn info in isc.Columns)
					{
						var key = info.ColumnName;
						var val = isr[info].ToString();

						if (key == "constraint_name")
						{
							if (!val.StartsWith("AUC_"))
								break;

							indexNames.Add(val);
							break;
						}
					}
				}
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}

			return indexNames;
		}

		/// <summary>
		/// Gets all secondary indexes for specified class.
		/// </summary>
		/// <param name="aTableName">The class name.</param>
		/// <returns>An array of all indexes for a class.</returns>
		public override AlfaStrArray GetClassTableSecondaryIndexes(string aTableName)
		{
			// Same schema lookup as GetClassAuditIndexes, but keeps every index name except those
			// prefixed CLASS_KEY, such as the REFSTR index CreateInstanceTable adds. There is no
			// try here, so errors reach the caller.
			AlfaStrArray indexNames = new AlfaStrArray();

			var restrictions = new[] { null, null, aTableName };
			var isc = ((SqlConnection)conn).GetSchema("Indexes", restrictions);
			foreach (DataRow isr in isc.Rows)
			{
				foreach (DataColumn info in isc.Columns)
				{
					var key = info.ColumnName;
					var val = isr[info].ToString();

					if (key == "constraint_name")
					{
						// Skip autodenerated indexes
						if (val.StartsWith("CLASS_KEY"))
							break;

						indexNames.Add(val);
						break;
					}
				}
			}

			return indexNames;
		}

		/// <summary>
		/// Gets native database column type.
		/// </summary>
		/// <param name="columnType">The Alfa database column type.</param>
		/// <returns>Native database column type.</returns>
		public override int GetColumnTypeSqlVal(AlfaDbColumnType columnType)
		{
			// Returns a SqlDbType cast to int, which CreateParameterObject casts back. Short
			// shares Int with Integer, Text maps to NVarChar, and Blob and any unlisted value give
			// Image.
			switch (columnType)
			{
				case AlfaDbColumnType.Integer:
				{
					return (int)SqlDbType.Int;
				}

				case AlfaDbColumnType.Bool:
				{
					return (int)SqlDbType.Bit;
				}

				case AlfaDbColumnType.Long:
				{
					return (int)SqlDbType.BigInt;
				}

				case AlfaDbColumnType.Double:
				{
					return (int)SqlDbType.Float;
				}

				case AlfaDbColumnType.Short:
				{
					return (int)SqlDbType.Int;
				}

				case AlfaDbColumnType.String:
				{
					return (int)SqlDbType.VarChar;
				}

				case AlfaDbColumnType.UnicodeString:
				{
					return (int)SqlDbType.NVarChar;
				}

				case AlfaDbColumnType.Timestamp:
				{
					return (int)SqlDbType.DateTime;
				}

				case AlfaDbColumnType.Binary:
				{
					return (int)SqlDbType.VarBinary;
				}

				case AlfaDbColumnType.Blob:
				{
					return (int)SqlDbType.Image;
				}

				case AlfaDbColumnType.Text:
				{
					return (int)SqlDbType.NVarChar;
				}

				default:
				{
					return (int)SqlDbType.Image;
				}
			}
		}

		/// <summary>
		/// Gets database name & case sensitivity
		/// </summary>
		/// <returns>Native database collate and case sensitivity</returns>
		public override (string, DatabaseCaseSensitive) GetDatabaseCollation()
		{
			// DATABASEPROPERTYEX reads the collation of alias.DatabaseName, which is spliced into
			// the SQL literal as is.
			var sql = "SELECT DATABASEPROPERTYEX('" + alias.DatabaseName + "' , 'Collation')";
			AlfaDbReader reader = null;
			try
			{
				reader = CreateReader();
				reader.Execute(sql);

				// No row gives (empty string, Unspecified). For example
				// "SQL_Latin1_General_CP1_CI_AS" contains _CI and no _CS, so it is returned with
				// CaseInsensitive.
				if (reader.NextRecord())
				{
					var collname = reader.GetStringField(0, out bool wasnull);
					var cs = DatabaseCaseSensitive.Unspecified;

					// The "_CS" check comes first, so a name containing both "_CS" and "_CI"
					// counts as case-sensitive. Without either marker, or without a result, the
					// value is Unspecified.
					if (!wasnull && !string.IsNullOrWhiteSpace(collname))
					{
						if (collname.Contains("_CS"))
						{
							cs = DatabaseCaseSensitive.CaseSensitive;
						}
						else if (collname.Contains("_CI"))
						{
							cs = DatabaseCaseSensitive.CaseInsensitive;
						}
					}

					return (collname, cs);
				}
			}
			finally
			{
				reader?.Dispose();
			}

			return (string.Empty, DatabaseCaseSensitive.Unspecified);
		}

		/// <summary>
		/// Gets the converted native database error.
		/// </summary>
		/// <param name="ex">The native Exception.</param>
		/// <returns>The converted native database error.</returns>
		public override Exception GetDatabaseError(Exception ex)
		{
			// SqlException numbers are turned into a translated, readable message prefixed with
			// ConnId, so each wrapped error names its connection; numbers not listed keep the
			// server message followed by the number.
			if (ex is SqlException msSqlEx)
			{
				string packagedErr;
				int errorNumber = msSqlEx.Number;

				switch(errorNumber)
				{
					case 233:	// login failed
					case 18452:	// login failed NT Windows
					{
						packagedErr = Tr.Translate("The database connection has failed with the user name and password you have provided. Please review your user name, password, and user configuration if problems persist.");

						break;
					}

					case 18456:	// login failed - Mixed mode
					{
						packagedErr = AlfaError.DB_LOCKED_INTERMITTENTLY.GetDescription();

						break;
					}

					case 2:		// The SQL server doesn’t exist or access was denied.
					case 53:	// The server was not found or was not accessible.
					{
						packagedErr = Tr.Translate("Make sure that the database server service is running.\r\nContact your database administrator.");

						break;
					}

					case 4060:		// the database name is invalid
					{
						packagedErr = Tr.Translate("Invalid database.\r\nPlease contact your system administrator.");

						break;
					}

					case 10054:		// TCP channel or the sqlhost entry missing or incorrect
					{
						packagedErr = Tr.Translate("Database connection refused\r\nPlease contact your administrator.");

						break;
					}

					case 916:		// Backup file corrupted
						// This case alone returns an AlfaDBException with DB_LOCKED and no
						// connection prefix.
						return new AlfaDBException(AlfaError.DB_LOCKED);

					default:
					{
						packagedErr = msSqlEx.Message + "\r\nNumber: " + msSqlEx.Number;

						break;
					}
				}

				// to get a unique error description
				return new Exception($"connectionID : {ConnId}, {packagedErr}");
			}

			// InvalidOperationException is reported as an alias problem with the original message
			// appended; any other exception passes through unchanged.
			if (ex is InvalidOperationException)
			{
				return new Exception(Tr.Translate("The database alias parameters are incorrect or have not been initialized.") + " " + ex.Message);
			}

			// No conversion!
			return ex;
		}

		/// <summary>
		/// Gets specific database information.
		/// </summary>
		/// <returns>The specific database information.</returns>
		public override string GetDatabaseSystemInfo()
		{
			// Builds an XML report of two tables: dbiht is filled from sys.dm_os_sys_info and then
			// from the server's systeminfo command output, and dbidbt from xp_msver. Each of the
			// three steps catches its own errors and records them as an Error row, so a failure in
			// one still lets the next run.
			SysInfoXml xml = new SysInfoXml();
			SysInfoXmlTable table = xml.AddTable();
			AlfaDbReader reader = null;

			table.Caption = "dbiht";
			SysInfoXmlTable.Row headerRow = table.AddHeaderRow();
			headerRow.AddRowHeaderCell("Name");
			headerRow.AddCell("Value");

			try
			{
				reader = CreateReader();
				// On 2012 and later the memory columns are given in kilobytes, and on older
				// servers in bytes. Both are divided to produce megabytes.
				if (version >= 2012)
				{
					// Physical CPUs is cpu_count divided by hyperthread_ratio, for example 8 / 2 =
					// 4, and the literal '1' when the ratio is 1.
					reader.Execute("SELECT cpu_count AS [Logical CPUs], (case hyperthread_ratio when 1 then '1' else (cpu_count / hyperthread_ratio) end)AS [Physical CPUs], hyperthread_ratio ,physical_memory_kb / 1024 AS 'mem_MB' ,virtual_memory_kb / 1024 AS 'virtual_mem_MB' ,max_workers_count ,os_error_mode ,os_priority_class FROM sys.dm_os_sys_info ");
				}
				else
				{
					reader.Execute("SELECT cpu_count AS [Logical CPUs], (case hyperthread_ratio when 1 then '1' else (cpu_count / hyperthread_ratio) end)AS [Physical CPUs], hyperthread_ratio ,physical_memory_in_bytes / 1048576 AS 'mem_MB' ,virtual_memory_in_bytes / 1048576 AS 'virtual_mem_MB' ,max_workers_count ,os_error_mode ,os_priority_class FROM sys.dm_os_sys_info ");
				}

				// Columns are read by position in SELECT order; each figure is added only when not
				// NULL, the two memory values as 64-bit integers and the others as 32-bit.
				if (reader.NextRecord())
				{
					int? value = reader.GetIntField(0, out bool wasnull);
					if (!wasnull)
					{
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell("Logical CPUs");
						dataRow.AddCell(value.ToString());
					}

					value = reader.GetIntField(1, out wasnull);
					if (!wasnull)
					{
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell("Physical CPUs");
						dataRow.AddCell(value.ToString());
					}

					value = reader.GetIntField(2, out wasnull);
					if (!wasnull)
					{
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell("Hyperthread_ratio");
						dataRow.AddCell(value.ToString());
					}

					var int64Value = reader.GetInt64Field(3, out wasnull);
					if (!wasnull)
					{
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell("Memory MB");
						dataRow.AddCell(int64Value.ToString());
					}

					int64Value = reader.GetInt64Field(4, out wasnull);
					if (!wasnull)
					{
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell("Virtual memory MB");
						dataRow.AddCell(int64Value.ToString());
					}

					value = reader.GetIntField(5, out wasnull);
					if (!wasnull)
					{
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell("Max workers count");
						dataRow.AddCell(value.ToString());
					}

					value = reader.GetIntField(6, out wasnull);
					if (!wasnull)
					{
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell("OS error mode");
						dataRow.AddCell(value.ToString());
					}

					value = reader.GetIntField(7, out wasnull);
					if (!wasnull)
					{
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell("OS priority class");
						dataRow.AddCell(value.ToString());
					}
				}
			}
			catch (Exception exception)
			{
				// The message and stack trace become a row of the report instead of being thrown.
				SysInfoXmlTable.Row dataRow = table.AddRow();
				dataRow.AddRowHeaderCell("Error");
				dataRow.AddCell(exception.Message + Environment.NewLine + exception.StackTrace);
			}
			finally
			{
				reader?.Dispose();
			}

			IDbCommand firstIdbCmd = null;
			IDataReader dataReader = null;
			try
			{
				// Set advanced options of SQL Server

				string sqlText = "exec sp_configure 'show advanced options', 1";
				// xp_cmdshell can be configured only while 'show advanced options' is on, and each
				// sp_configure change takes effect only after RECONFIGURE, hence the four
				// statements before systeminfo can run.
				firstIdbCmd = CreateCommandObject(sqlText);
				ExecuteNonQuery(firstIdbCmd);

				sqlText = "reconfigure";
				firstIdbCmd = CreateCommandObject(sqlText);
				ExecuteNonQuery(firstIdbCmd);

				sqlText = "exec sp_configure 'xp_cmdshell', 1";
				firstIdbCmd = CreateCommandObject(sqlText);
				ExecuteNonQuery(firstIdbCmd);

				sqlText = "reconfigure";
				firstIdbCmd = CreateCommandObject(sqlText);
				ExecuteNonQuery(firstIdbCmd);

				sqlText = "exec xp_cmdshell 'systeminfo'";
				firstIdbCmd = CreateCommandObject(sqlText);

				// The systeminfo output arrives as one text line per row, and each line is split
				// at its first colon into name and value.
				dataReader = ExecuteReader(firstIdbCmd);
				try
				{
					while (dataReader.Read())
					{
						try
						{
							string line = dataReader.GetString(0);
							// A line without a colon gives an IndexOf of -1, so Substring throws;
							// the inner catch logs it and skips that line, as it does for NULL
							// rows, whose GetString throws.
							int separatorPosition = line.IndexOf(':');
							SysInfoXmlTable.Row dataRow = table.AddRow();
							dataRow.AddRowHeaderCell(line.Substring(0, separatorPosition));
							dataRow.AddCell(line.Substring(separatorPosition + 1));
						}
						catch (Exception exception)
						{
							LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
						}
					}
				}
				finally
				{
					dataReader?.Dispose();
					dataReader = null;
				}

				// Set default (hopefully...) options of SQL Server
				sqlText = "exec sp_configure 'xp_cmdshell', 0";
				// The two options are switched off again in reverse order, each followed by
				// RECONFIGURE.
				firstIdbCmd = CreateCommandObject(sqlText);
				ExecuteNonQuery(firstIdbCmd);

				sqlText = "reconfigure";
				firstIdbCmd = CreateCommandObject(sqlText);
				ExecuteNonQuery(firstIdbCmd);

				sqlText = "exec sp_configure 'show advanced options', 0";
				firstIdbCmd = CreateCommandObject(sqlText);
				ExecuteNonQuery(firstIdbCmd);

				sqlText = "reconfigure";
				firstIdbCmd = CreateCommandObject(sqlText);
				ExecuteNonQuery(firstIdbCmd);
			}
			catch (Exception exception)
			{
				SysInfoXmlTable.Row dataRow = table.AddRow();
				dataRow.AddRowHeaderCell("Error");
				dataRow.AddCell(exception.Message + Environment.NewLine + exception.StackTrace);
				try
				{
					// If any step failed, the options are turned off again, each through its own
					// ExecuteSql; a failure here is only logged so the Error row above stays the
					// reported result.
					ExecuteSql("exec sp_configure 'xp_cmdshell', 0");
					ExecuteSql("reconfigure");
					ExecuteSql("exec sp_configure 'show advanced options', 0");
					ExecuteSql("reconfigure");
				}
				catch (Exception exReset)
				{
					LogHelper.WriteDebug(LogSubjects.Database, exReset.Message, exReset);
				}
			}
			finally
			{
				dataReader?.Dispose();
				firstIdbCmd?.Dispose();
			}

			table = xml.AddTable();
			table.Caption = "dbidbt";
			SysInfoXmlTable.Row headerRow2 = table.AddHeaderRow();
			headerRow2.AddRowHeaderCell("Name");
			headerRow2.AddCell("Value");

			try
			{
				string sqlText = "exec xp_msver";
				// xp_msver returns one row per property; column 1 is read as the name and column 3
				// as the text value, and rows that fail to read are logged and skipped.
				firstIdbCmd = CreateCommandObject(sqlText);
				dataReader = ExecuteReader(firstIdbCmd);

				while (dataReader.Read())
				{
					try
					{
						string name = dataReader.GetString(1);
						string value = dataReader.GetString(3);
						SysInfoXmlTable.Row dataRow = table.AddRow();
						dataRow.AddRowHeaderCell(name);
						dataRow.AddCell(value);
					}
					catch (Exception exception)
					{
						LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
					}
				}
			}
			catch (Exception exception)
			{
				SysInfoXmlTable.Row dataRow = table.AddRow();
				dataRow.AddRowHeaderCell("Error");
				dataRow.AddCell(exception.Message + Environment.NewLine + exception.StackTrace);
			}
			finally
			{
				dataReader?.Dispose();
				firstIdbCmd?.Dispose();
			}

			return xml.GetXmlText();
		}

		/// <summary>
		/// Prepare the database for Briritor operations.
		/// </summary>
		public override void PrepareDatabaseForBriritorOperations()
		{
			try
			{
				// Read-committed snapshot is attempted first; any failure, including other
				// sessions being attached, is logged and does not stop the remaining settings.
				SetReadCommittedSnapshot();
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
				// if if the driver version doesn't support ALLOW_SNAPSHOT_ISOLATION and RECURSIVE_TRIGGERS ignore this part.
			}

			// Only Restricted access changes these database options; each ALTER runs in its own
			// try so one failure does not block the other.
			if (AccessMode == DatabaseAccessMode.Restricted)
			{
				// MS SQL DB can work in optimistic concurrency mode:
				// http://msdn.microsoft.com/en-us/library/tcbchxcb%28v=vs.80%29.aspx
				if (version >= 2005)
				{
					try
					{
						ExecuteSql("ALTER DATABASE [" + alias.DatabaseName + "] SET ALLOW_SNAPSHOT_ISOLATION ON");
					}
					catch (Exception exception)
					{
						LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
					}
				}

				try
				{
					ExecuteSql("ALTER DATABASE [" + alias.DatabaseName + "] SET RECURSIVE_TRIGGERS ON");
				}
				catch (Exception exception)
				{
					LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
				}
			}
		}

		// Check if connection is the only one connection to the database
		private void CheckSingleConnection()
		{
			// Without an alias there is no database name to check, so the method returns without
			// error.
			if (alias == null)
				return;

			// Lists every non-background session attached to this database from sys.sysprocesses,
			// oldest login first; the current connection is among them, so exactly one row is the
			// expected result.
			string sqlText = "select * from (select *,substring(case when dbid = 0 then null when dbid <> 0 then db_name(dbid) end,1,50) as DBName from sys.sysprocesses with (nolock)) as d where d.DBName='" + alias.DatabaseName + "' and status <> 'background' order by login_time";

			AlfaDbReader reader = null;
			try
			{
				reader = CreateReader();
				reader.Execute(sqlText);

				int cnt = 0;
				string programName = "???";
				string loginame = "???";

				var ndxProgramName = reader.GetFieldIndex("program_name");
				var ndxLogin = reader.GetFieldIndex("loginame");

				while (reader.NextRecord())
				{
					// The second row triggers the error; program_name and loginame are read from
					// that row just before the throw, so the message names the session on that
					// second row.
					cnt++;
					if (cnt > 1)
					{
						if (ndxProgramName != -1)
							programName = reader.GetStringField(ndxProgramName, out bool _).Trim();
						if (ndxLogin != -1)
							loginame = reader.GetStringField(ndxLogin, out bool _).Trim();

						throw new AlfaMsSqlDatabaseException(Tr.Translate("There are other connections to the database.") + "\r\n" +
																					string.Format(Tr.Translate("User {0}."), loginame) + "\r\n" +
																					string.Format(Tr.Translate("Program {0}."), programName) + "\r\n" +
																					Tr.Translate("Operation can't be executed."));
					}

					programName = "???";
					if (ndxProgramName != -1)
						programName = reader.GetStringField(ndxProgramName, out bool _).Trim();
					loginame = "???";
					if (ndxLogin != -1)
						loginame = reader.GetStringField(ndxLogin, out bool _).Trim();
				}
			}
			finally
			{
				reader?.Close();
			}
		}

		/// <summary>
		/// Gets DB user related to specified connection.
		/// </summary>
		/// <param name="connection">Db connection object.</param>
		/// <returns>DB user related to specified connection.</returns>
		public override string GetConnectionDbUser(IDbConnection connection)
		{
			// The user is parsed from the connection string rather than asked of the server; with
			// integrated security no User ID is set and the builder returns an empty string.
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connection.ConnectionString);
			return builder.UserID;
		}
		/// <summary>
		/// Creates database audit manager object.
		/// </summary>
		public override DBAuditManager CreateAuditManager()
		{
			return new AlfaMsSqlAuditManager(this);
		}
		/// <summary>
		/// Sets the session date format to day-month-year, so ambiguous date strings sent as text
		/// are read day first; InitConnectionSettings calls this once the engine version is known.
		/// </summary>
		public override void SetDataFormat()
		{
			IDbCommand cmd = null;
			try
			{
				string sql = "SET DATEFORMAT dmy";
				cmd = CreateCommandObject(sql);
				LogHelper.WriteDebug(LogSubjects.Database, $"SetDataFormat Thread {Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId}, Using Connection with ID {GetConnectionID(conn)}");
				// Runs on the command directly rather than through ExecuteNonQueryImpl.
				cmd.ExecuteNonQuery();
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Enables or disables aTriggerName on aTableName; the OBJECT_ID guard turns a missing
		/// trigger into a no-op, and both names are spliced into the SQL as given.
		/// </summary>
		public override void EnableTrigger(string aTableName, string aTriggerName, bool bFlag)
		{
			string sqlText;
			if (bFlag)
			{
				sqlText = "IF OBJECT_ID('" + aTriggerName + "', 'TR') IS NOT NULL  ENABLE TRIGGER " + aTriggerName + " ON " + aTableName;
				base.ExecuteSql(sqlText);
			}
			else
			{
				sqlText = "IF OBJECT_ID('" + aTriggerName + "', 'TR') IS NOT NULL  DISABLE TRIGGER " + aTriggerName + " ON " + aTableName;
				base.ExecuteSql(sqlText);
			}
		}

		public override AlfaDatabaseUserRightsManager CreateAlfaDatabaseUserRightsManager()
		{
			return new AlfaSQLMsDatabaseUserRightsManager(this);
		}

		public override AlfaDbSystemInfo GetGlobalIdSystemPart()
		{
			// Always returns null.
			return null;
		}

		/// <summary>
		/// Gets a SQL server global Id system part.
		/// </summary>
		/// <returns>An AlfaDbSystem that contains SQL server global Id system part.</returns>
		private AlfaDbSystemInfo GetSqlGlobalIdSystemPart()
		{
			// Collects the server name, instance name, database name and database GUID for the
			// current database from master.sys.database_recovery_status. Errors are logged and
			// return null, while a query without a row still returns an object holding empty
			// strings.
			AlfaDbSystemInfo ret = null;
			string sqlServerName = "";
			string serviceName = "";
			string databaseName = "";
			string databaseGuid = "";
			AlfaDbMsSqlReader reader = null;

			try
			{
				reader = new AlfaDbMsSqlReader(this);
				reader.Execute($"select @@servername as SERVERNAME, @@servicename as SERVICENAME , '{Connection.Database}' AS DBNAME , database_guid AS DBGUID from master.sys.database_recovery_status where database_id=DB_ID('{Connection.Database}')");
				if (reader.NextRecord())
				{
					string strValue = reader.GetStringField(0, out bool wasnull);
					if (!wasnull)
						sqlServerName = strValue;
					strValue = reader.GetStringField(1, out wasnull);
					if (!wasnull)
						serviceName = strValue;
					strValue = reader.GetStringField(2, out wasnull);
					if (!wasnull)
						databaseName = strValue;
					strValue = reader.GetGuidField(3, out wasnull);
					if (!wasnull)
						databaseGuid = strValue;
				}

				// The instance suffix is removed from the server name: for "HOST\INST" with
				// service name INST the result is HOST, and a server name without that suffix is
				// left as it is.
				ret = new AlfaDbSystemInfo(sqlServerName.Replace("\\" + serviceName, ""), serviceName, databaseName, databaseGuid);
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, "Exception in GetSqlGlobalIdSystemPart: " + ex.Message, ex);
			}
			finally
			{
				reader?.Close();
			}

			return ret;
		}

		/// <summary>
		/// Gets Azure SQL server global Id system part.
		/// </summary>
		/// <param name="sServerName">The server name.</param>
		/// <returns>An AlfaDbSystem that contains Azure SQL server global Id system part.</returns>
		private AlfaDbSystemInfo GetAzureGlobalIdSystemPart(string sServerName)
		{
			// Same shape as GetSqlGlobalIdSystemPart, but the GUID is service_broker_guid from
			// sys.databases, and sServerName is returned as the service name, so the suffix
			// removal strips a backslash plus that name when present.
			AlfaDbSystemInfo ret = null;
			AlfaDbMsSqlReader reader = null;
			string sqlServerName = "";
			string serviceName = "";
			string databaseName = "";
			string databaseGuid = "";

			try
			{
				reader = new AlfaDbMsSqlReader(this);
				reader.Execute($"select @@servername as SERVERNAME, '{sServerName}' as SERVICENAME , '{Connection.Database}' AS DBNAME , service_broker_guid AS DBGUID from sys.databases where name='{Connection.Database}'");
				if (reader.NextRecord())
				{
					string strValue = reader.GetStringField(0, out bool wasnull);
					if (!wasnull)
						sqlServerName = strValue;
					strValue = reader.GetStringField(1, out wasnull);
					if (!wasnull)
						serviceName = strValue;
					strValue = reader.GetStringField(2, out wasnull);
					if (!wasnull)
						databaseName = strValue;
					strValue = reader.GetGuidField(3, out wasnull);
					if (!wasnull)
						databaseGuid = strValue;
				}

				ret = new AlfaDbSystemInfo(sqlServerName.Replace("\\" + serviceName, ""), serviceName, databaseName, databaseGuid);
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, "Exception in GetAzureGlobalIdSystemPart: " + ex.Message, ex);
			}
			finally
			{
				reader?.Close();
			}

			return ret;
		}

		public override void CreateAuditSysIndexes(AlfaClass aClass)
		{
			// Builds the IF NOT EXISTS guard for one index name on the audit table, so running
			// this method again leaves existing indexes in place.
			StringBuilder initStringBuilder(AlfaClass alfaClass, string indexTruncated)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine($"if not exists (select * from sys.indexes where object_id=object_id('{alfaClass.AuditTableName}') and name='{indexTruncated}')");
				return stringBuilder;
			};

			// Three audit indexes are created, each in its own try so a failure is logged and the
			// others are still attempted: (AUDIT_TR, REFSTR), (AUDIT_TIME2, REFSTR) and
			// (ALFA_INSTID). For class id 7 the names are AU_7_KEY, AU_7_KEY1 and AU_7_KEY2.
			var idxName = $"AU_{aClass.Id}_KEY";
			StringBuilder sb = initStringBuilder(aClass, idxName);

			sb.AppendLine($"CREATE INDEX {idxName} ON {aClass.AuditTableName} (AUDIT_TR,REFSTR)");
			try
			{
				ExecuteSql(sb.ToString());
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
			}

			idxName = $"AU_{aClass.Id}_KEY1";
			sb = initStringBuilder(aClass, idxName);

			sb.AppendLine($"CREATE INDEX {idxName} ON {aClass.AuditTableName} (AUDIT_TIME2, REFSTR)");
			try
			{
				ExecuteSql(sb.ToString());
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
			}

			idxName = $"AU_{aClass.Id}_KEY2";
			sb = initStringBuilder(aClass, idxName);

			sb.AppendLine($"CREATE INDEX {idxName} ON {aClass.AuditTableName} (ALFA_INSTID)");
			try
			{
				ExecuteSql(sb.ToString());
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
			}
		}

		/// <summary>
		/// Checks the database to not be set to restricted user or read only mode.
		/// </summary>
		public override void CheckDatabaseAccess()
		{
			// On success mmGuid holds the MM_GUID read from ALFA_MMINFO; every failure path clears
			// it before throwing.
			IDataReader rdr = null;
			IDbCommand sqlCmd = null;
			try
			{
				string sqlText;
				// In Restricted mode the GUID is returned only while the database is MULTI_USER;
				// in other modes only while an ALFADBSYS row is Active. A database locked by
				// SetRestrictedMode therefore returns no row.
				if (AccessMode == DatabaseAccessMode.Restricted)
				{
					StringBuilder initStringBuilder = new StringBuilder();
					initStringBuilder.AppendLine("IF EXISTS (SELECT user_access_desc FROM sys.databases where name = N'" + alias.DatabaseName + "'");
					initStringBuilder.AppendLine("AND user_access_desc = 'MULTI_USER')");
					initStringBuilder.AppendLine("SELECT MM_GUID FROM ALFA_MMINFO");
					sqlText = initStringBuilder.ToString();
				}
				else
				{
					// Briritor users can work with database if dbstate is ok
					sqlText = $"IF EXISTS(SELECT DBNAME FROM ALFADBSYS where DBSTATE = '{DatabaseStates.Active}')\r\n" +
										"							SELECT MM_GUID FROM ALFA_MMINFO";
				}

				// Create command
				sqlCmd = CreateCommandObject(sqlText);
				rdr = ExecuteReader(sqlCmd, CommandBehavior.SequentialAccess);
				if (rdr.Read())
				{
					mmGuid = rdr.GetString(0);
				}
				else
				{
					// No row means the database is restricted or locked, reported as DB_LOCKED.
					throw new AlfaDBException(AlfaError.DB_LOCKED);
				}
			}
			catch (AlfaDBException)
			{
				mmGuid = string.Empty;

				// Throw to upper level
				throw;
			}
			catch (Exception exception)
			{
				mmGuid = string.Empty;
				// Errors after a cancellation request surface as OperationCanceledException; all
				// other non-AlfaDBException errors become DB_MMINFO_ERROR with the original
				// message.
				if (modelSource?.CancelToken.IsCancellationRequested == true)
					throw new OperationCanceledException();
				throw new AlfaDBException(AlfaError.DB_MMINFO_ERROR, exception.Message);
			}
			finally
			{
				if (rdr != null)
					rdr.Close();

				rdr?.Dispose();
				sqlCmd?.Dispose();
			}
		}

		/// <summary>
		/// Sets the database to restricted user or read only mode.
		/// </summary>
		public override void SetRestrictedMode()
		{
			// Locking is refused unless usageMode is Admin, that is, unless UseAsUser's
			// impersonation is not active.
			if (UsageMode != AlfaDatabase.UsageModes.Admin)
				throw new AlfaDBException(AlfaError.DB_LOCK_INVALID_USAGEMODE);

			IDataReader rdr = null;
			IDbCommand sqlCmd = null;
			try
			{
				string sqlText;
				// Restricted access switches the whole database to RESTRICTED_USER, rolling back
				// other sessions' open transactions immediately; other modes flip an Active
				// ALFADBSYS state to Locked, which CheckDatabaseAccess then refuses.
				if (AccessMode == DatabaseAccessMode.Restricted)
				{
					StringBuilder initializeStringBuilder = new StringBuilder();
					initializeStringBuilder.AppendLine("IF EXISTS (SELECT user_access_desc FROM sys.databases where name = N'" + alias.DatabaseName + "'");
					initializeStringBuilder.AppendLine("AND user_access_desc = 'MULTI_USER')");
					initializeStringBuilder.AppendLine("BEGIN");
					initializeStringBuilder.AppendLine("ALTER DATABASE [" + alias.DatabaseName + "] SET RESTRICTED_USER WITH ROLLBACK IMMEDIATE");
					initializeStringBuilder.AppendLine("SELECT 1 RES");
					initializeStringBuilder.AppendLine("END");
					sqlText = initializeStringBuilder.ToString();

					// Create command
					sqlCmd = CreateCommandObject(sqlText);
					rdr = ExecuteReader(sqlCmd, CommandBehavior.SequentialAccess);
					// SELECT 1 runs only when the change was made; a database already restricted
					// returns no row, Read is false and no error is raised, so the method still
					// records Locked.
					if (rdr.Read() && rdr.GetInt32(0) != 1)
						throw new AlfaDBException(AlfaError.DB_LOCKED);
				}
				else if (IsTableInDatabase("ALFADBSYS"))
				{
					// Briritor users can work with database if dbstate is 'SQL_NORMAL'
					sqlText = $"IF EXISTS (SELECT DBSTATE FROM ALFADBSYS WHERE DBSTATE = '{DatabaseStates.Active}')\r\n" +
										"\t\t\t\t\t\t\t\t\tBEGIN\r\n" +
										$"\t\t\t\t\t\t\t\t\tUPDATE ALFADBSYS SET DBSTATE = '{DatabaseStates.Locked}'\r\n" +
										"\t\t\t\t\t\t\t\t\tSELECT 1 RES;\r\n" +
										"\t\t\t\t\t\t\t\t\tEND";

					// Create command
					sqlCmd = CreateCommandObject(sqlText);
					rdr = ExecuteReader(sqlCmd, CommandBehavior.SequentialAccess);
					if (rdr.Read() && rdr.GetInt32(0) != 1)
						throw new AlfaDBException(AlfaError.DB_LOCKED);
				}

				// When ALFADBSYS is missing in non-restricted modes nothing changes on the server,
				// yet dbInfo.State still becomes Locked.
				dbInfo.State = DatabaseStates.Locked;
			}
			catch (Exception exception)
			{
				try
				{
					// CheckDatabaseAccess is called to refresh or clear mmGuid; its own exception
					// is only logged, so the original error is the one wrapped and rethrown.
					CheckDatabaseAccess();
				}
				catch (Exception exc)
				{
					LogHelper.WriteError(LogSubjects.Database, "Exception: " + exc.Message, exc);
					// Do nothing this error overshadow real one. Just log it for debug
				}

				LogHelper.WriteError(LogSubjects.Database, "Exception: " + exception.Message, exception);
				// Every failure, including the DB_LOCKED thrown above, is rethrown wrapped as
				// DB_MMINFO_ERROR.
				throw new AlfaDBException(AlfaError.DB_MMINFO_ERROR, exception);
			}
			finally
			{
				if (rdr != null)
					rdr.Close();

				rdr?.Dispose();
				sqlCmd?.Dispose();
			}
		}

		/// <summary>
		/// Set DB lock.
		/// </summary>
		public override void SetDBLock()
		{
		}

		/// <summary>
		/// Resets the Metamodel ID to match the one in the database
		/// </summary>
		/// <param name="newGuid">The MMID to set.</param>
		public override void ReleaseDBLock(string newGuid)
		{
			// A blank GUID leaves the metamodel id unchanged.
			if (!string.IsNullOrWhiteSpace(newGuid))
				UpdateMetamodelID(newGuid);
		}

		/// <summary>
		/// Updates the ID of the existing metamodel from the DB to the provided GUID. This is used to pass the MMID check
		/// after model source import operations so that other connected users won't need to reconnect. This should be used
		/// in combination with setting the DB in restricted mode so that the operation is completely atomic
		/// </summary>
		/// <param name="newGuid">The ID to set the existing metamodel to</param>
		public override void UpdateMetamodelID(string newGuid)
		{
			// The update runs in its own transaction, and commit becomes true only after
			// ExecuteSql returns, so a failing update reaches EndTransactionInternal with false.
			// The UPDATE has no WHERE, so every ALFA_MMINFO row gets the new GUID.
			StartTransactionInternal();
			bool commit = false;
			try
			{
				var query = "UPDATE ALFA_MMINFO SET MM_GUID = '" + newGuid + "'";
				ExecuteSql(query);
				commit = true;
			}
			finally
			{
				EndTransactionInternal(commit);
			}
		}

		/// <summary>
		/// Releases the restricted mode from the database.
		/// </summary>
		public override void ReleaseRestrictedMode()
		{
			// Errors are logged and swallowed, so after a failed release dbInfo.State is unchanged
			// and the caller is not told.
			try
			{
				string sqlText;
				if (AccessMode == DatabaseAccessMode.Restricted)
				{
					// Restricted mode is undone at database level with MULTI_USER; otherwise only
					// rows currently Locked are set back to Active.
					sqlText = "ALTER DATABASE [" + alias.DatabaseName + "] SET MULTI_USER";
				}
				else
				{
					// Release restricted mode
					sqlText = $"UPDATE ALFADBSYS SET DBSTATE = '{DatabaseStates.Active}' WHERE DBSTATE = '{DatabaseStates.Locked}'";
				}

				ExecuteSql(sqlText);
				dbInfo.State = DatabaseStates.Active;
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
		}

		/// <summary>
		/// Writes user login tracking.
		/// </summary>
		/// <param name="anUsername">The user name.</param>
		/// <param name="aProfile">The user profile.</param>
		/// <param name="aProfileType">The user profile type.</param>
		public override void WriteUserLoginTracking(string anUsername, string aProfile, string aProfileType)
		{
			// The login time comes from the server clock through GetDate(); the three values are
			// escaped with AlfaSql.GetSqlString before being placed in the literals.
			StringBuilder initStringBuilder = new StringBuilder();
			initStringBuilder.AppendLine("INSERT INTO ALFA_USERLOGIN_TRACKING");
			initStringBuilder.AppendLine("(LOGIN_TIME, USER_NAME, USER_PROFILE, PROFILE_TYPE)");
			initStringBuilder.AppendLine("VALUES(GetDate(), '" + AlfaSql.GetSqlString(anUsername) +
				"', '" + AlfaSql.GetSqlString(aProfile) + "', '" + AlfaSql.GetSqlString(aProfileType) + "')");
			var sqlStatement = initStringBuilder.ToString();
			base.ExecuteSql(sqlStatement);
		}

		/// <summary>
		/// Inits connection settings
		/// </summary>
		protected override void InitConnectionSettings()
		{
			// Without an alias nothing is set up.
			if (alias == null)
				return;

			// The engine version is read once per instance; while version stays -1,
			// _isDbVersionRead stays false and the read is retried on the next setup.
			if (!_isDbVersionRead)
			{
				// Try to establish SQL-server version
				try
				{
					ReadDatabaseEngineVersion();
				}
				catch (Exception exception)
				{
					LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
				}

				// if version not received we can't satrt defining other SQL parameters
				if (version != -1)
				{
					_isDbVersionRead = true;
				}
			}

			try
			{
				// The date format is set only after the version has been read, and its failures
				// are only logged.
				if (_isDbVersionRead)
				{
					SetDataFormat();
				}
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
		}

		/// <summary>
		/// Sets version from the major part of SERVERPROPERTY('ProductVersion') and IsAzure from
		/// the edition name, and rejects engines older than 2016 unless the edition mentions Azure.
		/// </summary>
		private void ReadDatabaseEngineVersion()
		{
			AlfaDbReader reader = null;

			try
			{
				reader = CreateReader();
				// version is reset to -1 before the query, so a missing row, an empty value or an
				// unknown major number leaves it at -1.
				version = -1;
				reader.Execute("SELECT SERVERPROPERTY('ProductVersion'), SERVERPROPERTY('Edition')");

				if (reader.NextRecord())
				{
					string strVersion = reader.GetStringField(0, out _);
					string edition = reader.GetStringField(1, out _);

					if (!string.IsNullOrEmpty(strVersion))
					{
						// Only the text before the first dot is parsed: a ProductVersion whose
						// first part is 13 becomes 2016, and a number outside the table keeps -1.
						if (int.TryParse(strVersion.Split('.')[0], out int versionNumb))
						{
							version = versionNumb switch
							{
								8 => 2000,
								9 => 2005,
								10 => 2008,
								11 => 2012,
								12 => 2014,
								13 => 2016,
								14 => 2017,
								15 => 2019,
								16 => 2022,
								_ => version,
							};
						}
						// else no changes to version - it remains -1

						// add flag that is this DB from AZURE
						if (!string.IsNullOrWhiteSpace(edition) && !string.IsNullOrEmpty(edition))
						{
							// This method only ever sets IsAzure to true; the test is
							// case-insensitive through ToLowerInvariant.
							if (edition.ToLowerInvariant().Contains("azure"))
							{
								IsAzure = true;
							}
						}

						// Enforce SQL server 2016 at least
						if (version < 2016)
						{
							// Allow Azure anyway
							if (string.IsNullOrWhiteSpace(edition) || string.IsNullOrEmpty(edition) || !edition.ToLowerInvariant().Contains("azure"))
							{
								// The exception is raised inside this method's try, so the catch
								// below logs it and clears _isDbVersionRead; version keeps the
								// year just mapped, so InitConnectionSettings still marks it as
								// read. A version of -1 is also below 2016 and reaches this throw
								// unless the edition names Azure.
								throw new AlfaMsSqlDatabaseException(Tr.Translate($"Support of SQL Server {version} reached End of Life, please use at least SQL Server 2016"));
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				LogHelper.WriteError(LogSubjects.Database, "Exception: " + exception.Message, exception);
				_isDbVersionRead = false;
			}
			finally
			{
				reader?.Dispose();
			}
		}

		/// <summary>
		/// Gets type of DB exception from Exception object.
		/// </summary>
		/// <param name="ex">DB exception object.</param>
		/// <returns>Type of DB eception.</returns>
		public override AlfaDbExceptionType GetExceptionType(Exception ex)
		{
			// Looks at the exception itself and then at its direct InnerException, so a
			// SqlException wrapped one level deep, as by an AggregateException from the blocking
			// async calls, is still classified; anything else is Unknown.
			SqlException sqlErr = null;

			if (ex is SqlException ex1)
				sqlErr = ex1;
			else if (ex.InnerException is SqlException ex2)
			{
				sqlErr = ex2;
			}

			if (sqlErr == null)
				return AlfaDbExceptionType.Unknown;

			// Server error numbers are grouped into key violation, existing key, missing key and
			// access denied; any number not listed returns Unknown.
			switch (sqlErr.Number)
			{
				case 1505:
				case 2512:
				case 2601:
				case 2627:
				{
					return AlfaDbExceptionType.KeyViolation;
				}

				case 1913:
				{
					return AlfaDbExceptionType.KeyExist;
				}

				case 3701:
				{
					return AlfaDbExceptionType.KeyNotFound;
				}

				case 229:
				{
					return AlfaDbExceptionType.AccessDenied;
				}

				default:
				{
					return AlfaDbExceptionType.Unknown;
				}
			}
		}

		/// <summary>
		/// Applies the read-committed snapshot setting through SetReadCommittedSnapshot, with its
		/// Restricted-mode and single-connection checks.
		/// </summary>
		public override void BeforeRestoreDatabase()
		{
			SetReadCommittedSnapshot();
		}

		/// <summary>
		/// Sets the read committed snapshot on.
		/// </summary>
		private void SetReadCommittedSnapshot()
		{
			// The setting changes only in Restricted access, only from version 2005 on, only when
			// it is off and only when an alias exists; a version of -1 therefore skips it.
			if (AccessMode == DatabaseAccessMode.Restricted)
			{
				if ((version >= 2005) && (IsReadCommittedSnapshotOn() == false) && (alias != null))
				{
					// only that connection can's be connection to the database
					CheckSingleConnection();

					// CheckSingleConnection runs first and throws if another session is attached;
					// without a rollback option this ALTER waits for exclusive access, so other
					// sessions would otherwise hold it up.
					base.ExecuteSql("ALTER DATABASE [" + alias.DatabaseName + "] SET READ_COMMITTED_SNAPSHOT ON");
				}
			}
		}

		/// <summary>
		/// True when sys.databases has a row for this database with is_read_committed_snapshot_on
		/// set; no alias gives false.
		/// </summary>
		private bool IsReadCommittedSnapshotOn()
		{
			if (alias == null)
				return false;

			string sqlText = "select * from sys.databases where (name = '" + alias.DatabaseName + "' and is_read_committed_snapshot_on = 1)";

			AlfaDbReader reader = null;
			try
			{
				reader = CreateReader();
				reader.Execute(sqlText);

				return reader.NextRecord();
			}
			finally
			{
				reader?.Dispose();
			}
		}

		/// <summary>
		/// Create database procedures that are specific for the current driver.
		/// Also some driver specific cleanup may also be preformed from here.
		/// </summary>
		public override void CreateDriverSpecificObjects()
		{
			try
			{
				// Two procedures are removed if present; failures are logged so setup continues.
				DeleteProcedure("spCloseAllConnections");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			
			try
			{
				DeleteProcedure("spReadMMInfo");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			
			// Create protection to drop database whilst briritor users are using database
			try
			{
				// The runtime user is dropped and recreated, so its role memberships are set
				// afresh each time; a failed drop, for instance when the user is absent, is only
				// logged.
				ExecuteSql($"DROP USER {DbRuntimeUsername}");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}

			// Use roles in new SQL server version
			StringBuilder initStringBuilder = new StringBuilder();

			// Version 2008 and older, including -1 when the version was not read, add role members
			// with sp_addrolemember, and newer engines use ALTER ROLE. Both give the user without
			// login the reader, writer and DDL roles plus EXECUTE; this is the user UseAsUser
			// impersonates. alias must be set, as its database name feeds the USE statement.
			if (version <= 2008)
			{
				initStringBuilder.AppendLine("USE [" + alias.DatabaseName + "]");
				initStringBuilder.AppendLine($"CREATE USER [{DbRuntimeUsername}] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[dbo]");
				initStringBuilder.AppendLine($"EXEC sp_addrolemember N'db_datareader', N'{DbRuntimeUsername}'");
				initStringBuilder.AppendLine($"EXEC sp_addrolemember N'db_datawriter', N'{DbRuntimeUsername}'");
				initStringBuilder.AppendLine($"EXEC sp_addrolemember N'db_ddladmin', N'{DbRuntimeUsername}'");
				initStringBuilder.AppendLine($"GRANT EXECUTE TO [{DbRuntimeUsername}]");
			}
			else
			{
				initStringBuilder.AppendLine("USE [" + alias.DatabaseName + "]");
				initStringBuilder.AppendLine($"CREATE USER [{DbRuntimeUsername}] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[dbo]");
				initStringBuilder.AppendLine($"ALTER ROLE [db_datareader] ADD MEMBER [{DbRuntimeUsername}]");
				initStringBuilder.AppendLine($"ALTER ROLE [db_datawriter] ADD MEMBER [{DbRuntimeUsername}]");
				initStringBuilder.AppendLine($"ALTER ROLE [db_ddladmin] ADD MEMBER [{DbRuntimeUsername}]");
				initStringBuilder.AppendLine($"GRANT EXECUTE TO [{DbRuntimeUsername}]");
			}

			var sqlStatement = initStringBuilder.ToString();

			// Errors from this CREATE batch propagate, and the read-only user below is then not
			// set up.
			ExecuteSql(sqlStatement);

			// Create protection to drop database
			try
			{
				ExecuteSql($"DROP USER {DbReadonlyUsername}");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}

			// Use roles in new SQL server version
			initStringBuilder = new StringBuilder();

			// The read-only user gets only db_datareader, with the same version split.
			if (version <= 2008)
			{
				initStringBuilder.AppendLine("USE [" + alias.DatabaseName + "]");
				initStringBuilder.AppendLine($"CREATE USER [{DbReadonlyUsername}] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[db_datareader]");
				initStringBuilder.AppendLine($"EXEC sp_addrolemember N'db_datareader', N'{DbReadonlyUsername}'");
			}
			else
			{
				initStringBuilder.AppendLine("USE [" + alias.DatabaseName + "]");
				initStringBuilder.AppendLine($"CREATE USER [{DbReadonlyUsername}] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[db_datareader]");
				initStringBuilder.AppendLine($"ALTER ROLE [db_datareader] ADD MEMBER [{DbReadonlyUsername}]");
			}

			sqlStatement = initStringBuilder.ToString();
			ExecuteSql(sqlStatement);
		}

		/// <summary>
		/// Drops a procedure only when sys.procedures has one of that name, so a missing procedure
		/// is not an error; the text still passes through GetDriverSpecificSql.
		/// </summary>
		private void DeleteProcedure(string procedureName)
		{
			string sqlText = $"IF EXISTS(SELECT 1 FROM sys.procedures \r\n" + 
                             $"            WHERE Name = '{procedureName}')\r\n" +
                             $"            BEGIN\r\n" +
                             $"                DROP PROCEDURE {procedureName}\r\n" +
                             $"            END";
			sqlText = GetDriverSpecificSql(sqlText);
			ExecuteSql(sqlText);
		}

		/// <summary>
		/// Create SP_ReserveInstanceID procedure
		/// </summary>
		public override void CreateSP_ReserveInstanceID()
		{
			string sqlText = "spReserveInstanceID";

			try
			{
				// The drop has no existence guard; its error is logged, so on a database without
				// the procedure setup continues to the create.
				ExecuteSql("DROP PROCEDURE " + sqlText);
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}

			// The procedure reads the class's INSTCOUNTER under UPDLOCK and adds @aCount in the
			// same transaction, returning the value before the increment, so two concurrent
			// callers cannot read the same counter. With XACT_ABORT ON an error rolls the
			// transaction back.
			sqlText = "CREATE PROCEDURE " + sqlText + "(@aClassId INT, @aCount INT, @OLDID INT OUTPUT)\r\n" +
			          "\tAS\r\n" +
			          "\t\tSET XACT_ABORT ON\r\n" +
			          "\t\tBEGIN\r\n" +
			          "\t\t\tBEGIN TRAN\r\n" +
			          "\t\t\t\tSELECT @OLDID = INSTCOUNTER FROM ALFAINSTID WITH (UPDLOCK) WHERE CLASSID = @aClassId\r\n" +
			          "\t\t\t\t\tUPDATE ALFAINSTID SET INSTCOUNTER = (INSTCOUNTER + @aCount) WHERE CLASSID = @aClassId\r\n" +
			          "\t\t\tCOMMIT TRAN\r\n" +
			          "\t\tEND\r\n" +
			          "\tRETURN @@ERROR";

			ExecuteSql(sqlText);
		}

		/// <summary>
		/// Creates store procedure which rebuilds tables indexes.
		/// </summary>
		public override void CreateSP_RebuildTableIndices()
		{
			string sqlText = "spRebuildIndices";

			try
			{
				// As in the other create methods, a failed unguarded drop is only logged.
				ExecuteSql("DROP PROCEDURE " + sqlText);
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}

			// Walks the current database's indexes whose fragmentation is at least 20 percent and
			// issues ALTER INDEX ... REORGANIZE for each at or above the threshold, where a NULL
			// threshold means 20; because the cursor already filters at 20, lower thresholds
			// behave like 20. When @table_name is given, only that table's indexes, compared by
			// name, are reorganised. Errors are re-raised with a [RebuildIndices] Line prefix.
			sqlText = @"CREATE PROCEDURE " + sqlText + " (@table_name nchar(128), @fragmentation_threshold int)\r\n\t\t\t\t\tWITH EXEC AS OWNER AS\r\n\t\t\t\t\tBEGIN TRY\r\n\t\t\t\t\tDECLARE FRAGMENTATION_CURSOR CURSOR\r\n\t\t\t\t\tFOR (\r\n\t\t\t\t\t\tSELECT\r\n\t\t  T.name as 'Table',\r\n\t\t  I.name as 'Index',\r\n\t\t  DDIPS.avg_fragmentation_in_percent  \r\n\t  FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, NULL) AS DDIPS\r\n\t\t  INNER JOIN sys.tables T on T.object_id = DDIPS.object_id\t\t\t\t   \r\n\t\t  INNER JOIN sys.schemas S on T.schema_id = S.schema_id\t\t\t\t\t   \r\n\t\t  INNER JOIN sys.indexes I ON I.object_id = DDIPS.object_id\t\t\t\t   \r\n\t\t  AND DDIPS.index_id = I.index_id\t\t\t\t\t\t\t\t\t\t   \r\n\t  WHERE DDIPS.database_id = DB_ID()\t\t\t\t\t\t\t\t\t\t\t   \r\n\t\t  AND I.name is not null\t\t\t\t\t\t\t\t\t\t\t\t   \r\n\t\t  AND DDIPS.avg_fragmentation_in_percent >= 20\r\n\t);\r\n\t\t\tDECLARE\r\n\t\t\t\t@TABLE NVARCHAR(80), \r\n\t\t\t\t@INDEX NVARCHAR(80),\r\n\t\t\t\t@FRAGMENTATION DECIMAL,\r\n\t\t\t\t@SQL_COMMAND NVARCHAR(540),\r\n\t\t\t\t@FRAGMENTATION_LEVEL INT;\r\n\t\t\tBEGIN\r\n\t\t\t  IF @fragmentation_threshold is NULL\r\n\t\t\t\tSET @FRAGMENTATION_LEVEL = 20;\r\n\t\t\tELSE\r\n\t\t\t  SET @FRAGMENTATION_LEVEL = @fragmentation_threshold;\r\n\r\n\t\t\tOPEN FRAGMENTATION_CURSOR;\r\n\r\n\t\t\t--fetch first record\r\n\r\n\t  FETCH NEXT FROM FRAGMENTATION_CURSOR INTO\r\n\t\t\t@TABLE,\r\n\t\t\t@INDEX,\r\n\t\t\t@FRAGMENTATION;\r\n\r\n\t\t\tWHILE @@FETCH_STATUS = 0\r\n\r\n\t\tBEGIN\r\n\t\tIF (@table_name IS NULL OR @table_name = '')\r\n\t\t  BEGIN\r\n\r\n\t\t\tIF @FRAGMENTATION >= @FRAGMENTATION_LEVEL\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tSET @SQL_COMMAND = 'ALTER INDEX ' + @INDEX + ' ON ' + @TABLE + ' REORGANIZE';\r\n\t\t\t\t\tEXEC(@SQL_COMMAND);\r\n\t\t\t\tEND;\r\n\t\t  END;\r\n\t\t\tELSE\r\n\t\t\t  BEGIN\t\r\n\t\t\tIF @table_name = @TABLE\r\n\t\t\t  BEGIN\r\n\t\t\t\tIF @FRAGMENTATION >= @FRAGMENTATION_LEVEL\r\n\t\t\t\t\tBEGIN\r\n\t\t\t\t\t\tSET @SQL_COMMAND = 'ALTER INDEX ' + @INDEX + ' ON ' + @TABLE + ' REORGANIZE';\r\n\t\t\t\t\t\tEXEC(@SQL_COMMAND);\r\n\t\t\t\t\tEND;\r\n\t\t\t\tEND;\r\n\t\t\tEND;\r\n\t\t\t--fetch next record\r\n\r\n\t\t  FETCH NEXT FROM FRAGMENTATION_CURSOR INTO\r\n\t\t\t@TABLE,\r\n\t\t\t@INDEX,\r\n\t\t\t@FRAGMENTATION;\r\n\t\t\tEND;\r\n\r\n\t\t\tCLOSE FRAGMENTATION_CURSOR;\r\n\t\t\tDEALLOCATE FRAGMENTATION_CURSOR;\r\n\t\t\tEND\r\n\t\tEND TRY\r\n\t\tBEGIN CATCH\r\n\t\t  DECLARE @ErrorMessage NVARCHAR(4000);\r\n\t\t\tDECLARE @ErrorSeverity INT;\r\n\t\t\tDECLARE @ErrorState INT;\r\n\t\t\tSELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n\t\t\tSET @ErrorMessage = '[RebuildIndices] Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n  RAISERROR(@ErrorMessage, @ErrorSeverity, @ErrorState);\r\n\t\t\tEND CATCH;";

			ExecuteSql(sqlText);
		}

		/// <summary>
		/// Rebuild SQL Server indexes.
		/// </summary>
		/// <param name="aTableName">The table name for which to rebuild indexes.</param>
		public override void RebuildTableIndices(string aTableName = "")
		{
			IDbCommand cmd = null;
			try
			{
				// Calls the spRebuildIndices procedure created above with threshold 20; an empty
				// or blank table name is sent as NULL, which covers every table.
				cmd = CreateCommandObject("spRebuildIndices");
				cmd.CommandType = CommandType.StoredProcedure;

				var param = new SqlParameter("@table_name", SqlDbType.NVarChar) { Direction = ParameterDirection.Input, Value = aTableName };
				if (String.IsNullOrEmpty(aTableName) || String.IsNullOrWhiteSpace(aTableName))
				{
					param.Value = DBNull.Value;
				}
				cmd.Parameters.Add(param);

				param = new SqlParameter("@fragmentation_threshold", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = 20 };
				cmd.Parameters.Add(param);

				ExecuteNonQuery(cmd);
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Create SP_CheckComputationRules procedure
		/// </summary>
		public override void CreateSP_CheckComputationRules()
		{
			try
			{
				// A failed drop is only logged, so setup continues to the create.
				ExecuteSql("DROP PROCEDURE SP_CHECKCOMPUTATIONRULES");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			
			// The procedure reads REFSTR and QUERIES from the given table, runs each query as
			// SELECT (query) AS TMPCOL, and sets ISVALID to 'F' for rows whose query fails; rows
			// whose query runs are left untouched. Errors outside the per-rule check, such as a
			// missing table, are caught and ignored.
			string sqlText =
				"CREATE PROCEDURE SP_CHECKCOMPUTATIONRULES\r\n( \r\n\t@TABLE_NAME AS NVARCHAR(250)\r\n)\r\nAS\r\nBEGIN\r\n\tBEGIN TRY \r\n\r\n\t\tdeclare @sql_cursor_statement nvarchar(max)\r\n\t\tdeclare @tmpQueryCheckRule nvarchar(max)\r\n\t\tdeclare @UpdateQuery nvarchar(max)\r\n\r\n\t\tDeclare @RuleRef varchar(20)\r\n\t\tDeclare @RuleQuery nvarchar(max)\r\n\r\n\t\tset @sql_cursor_statement = 'Declare  rules_cursor CURSOR FOR SELECT REFSTR, QUERIES FROM ' + @TABLE_NAME\r\n\r\n\t\texec sp_executesql @sql_cursor_statement\r\n\r\n\t\tOPEN rules_cursor\r\n\t\tFETCH NEXT FROM rules_cursor\r\n\t\tINTO @RuleRef,@RuleQuery \r\n\r\n\t\tWHILE @@FETCH_STATUS = 0\r\n\t\tBEGIN\r\n\t\t\t--Print 'RuleRef '+@RuleRef\r\n\r\n\t\t\t-- create tmp query\r\n\t\t\tset @tmpQueryCheckRule = 'SELECT ('+@RuleQuery+') AS TMPCOL'\r\n\t\r\n\t\t\t--Print @tmpQuery\r\n\t\t\tBEGIN TRY \r\n\t\t\t\t-- execute tmp query to check if rule is valid for flex computation\r\n\t\t\t\tExecute(@tmpQueryCheckRule) \r\n\t\t\t\t--Print 'Valid'\r\n\t\t\tEND TRY\r\n\t\t\tBEGIN CATCH  \r\n\t\t\t\t--Print 'Not Valid'\r\n\r\n\t\t\t\t-- update tmp table, rule is not valid for flex computation\r\n\t\t\t\tSet @UpdateQuery = 'Update '+@TABLE_NAME+' Set ISVALID = ''F'' Where REFSTR = '''+@RuleRef+''''\r\n\t\t\t\t--Print @oQuery\r\n\t\t\t\tExecute(@UpdateQuery)\r\n\t\t\tEND CATCH;  \r\n\r\n\t\t\tFETCH NEXT FROM rules_cursor --fetch next values\r\n\t\t\tINTO @RuleRef,@RuleQuery \r\n\r\n\t\tEND\r\n\t\tCLOSE rules_cursor\r\n\t\tDEALLOCATE rules_cursor\r\n\tEND TRY\r\n\tBEGIN CATCH\r\n\t\t-- table not found\r\n\t\t--print 'errors during execution'\r\n\tEND CATCH\r\n\t\t\r\nEND ";
			ExecuteSql(sqlText);
		}

		/// <summary>
		/// An empty table name returns at once; otherwise the name is sent as a VARCHAR parameter
		/// that the procedure splices into dynamic SQL.
		/// </summary>
		public override void RunSP_CheckComputationRules(string tableName)
		{
			if (string.IsNullOrEmpty(tableName))
				return;

			IDbCommand cmd = null;
			try
			{
				cmd = CreateCommandObject("SP_CHECKCOMPUTATIONRULES");
				cmd.CommandType = CommandType.StoredProcedure;

				var param = new SqlParameter("@TABLE_NAME", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = tableName };
				cmd.Parameters.Add(param);

				ExecuteNonQuery(cmd);
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Create SP_ReadVisibleResponseEvents procedure
		/// </summary>
		public override void CreateSP_ReadVisibleResponseEvents()
		{
			try
			{
				// A failed drop is only logged.
				ExecuteSql("DROP PROCEDURE SP_READVISIBLERESPONSEEVENTS");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			
			// The procedure takes the user's latest ALFA_USER_ADDITIONAL_PROPS row and, with none,
			// returns an empty result with the usual columns. It looks back from the earlier of
			// the last check time and 24 hours ago, so a last check three days ago widens the
			// window to three days while one an hour ago still gives 24 hours. It then stores now
			// as the last check and returns at most 300 events, newest callback first, with ISNEW
			// '1' for callbacks at or after the previous check.
			string sqlText =
				"CREATE PROCEDURE SP_READVISIBLERESPONSEEVENTS\r\n( \r\n\t@CURRENT_USER AS NVARCHAR(20)\r\n)\r\nAS\r\nBEGIN\r\n\tDECLARE @LAST_USER_DATE DATETIME, @CURRENT_DATE DATETIME, @AREF NVARCHAR(20), @FROM_DATE DATETIME, @LAST24H_DATE DATETIME;\r\n\r\n\t\r\n\tSELECT TOP 1 @AREF=REFSTR\r\n\t\t, @LAST_USER_DATE=LASTCHECKEVENTSDATE\r\n\tFROM ALFA_USER_ADDITIONAL_PROPS \r\n\tWHERE USER_REF = @CURRENT_USER \r\n\tORDER BY ALFA_INSTID DESC;\r\n\r\n\r\n\tIF ( @AREF IS  NULL )\r\n\tBEGIN\r\n\r\n\t\tSELECT REFSTR, REFSTR AS EVT_REFSTR, '0' ISNEW\r\n\t\tFROM ALFA_EVENT_BUS\r\n\t\tWHERE 1 = 0\r\n\r\n\t\tRETURN\r\n\tEND\r\n\r\n\tSET  @CURRENT_DATE=GETDATE() \r\n\tSET  @LAST24H_DATE=DATEADD(DAY, -1, @CURRENT_DATE)\r\n\r\n\tIF ( @LAST_USER_DATE < @LAST24H_DATE )\r\n\t\tSET @FROM_DATE = @LAST_USER_DATE\r\n\tELSE\r\n\t\tSET @FROM_DATE = @LAST24H_DATE\r\n\r\n\tUPDATE ALFA_USER_ADDITIONAL_PROPS SET LASTCHECKEVENTSDATE = @CURRENT_DATE WHERE REFSTR = @AREF; \r\n\r\n\tSELECT TOP 300 REFSTR, EVENT_BUS_REFSTR AS EVT_REFSTR, CASE WHEN CALLBACK_TIME >= @LAST_USER_DATE THEN '1' ELSE '0' END AS ISNEW \r\n\tFROM ( \r\n\t\tSELECT REFSTR, REFSTR AS EVENT_BUS_REFSTR, COMPLETION_TIME AS CALLBACK_TIME\r\n\t\t\tFROM ALFA_EVENT_BUS \r\n\t\tWHERE USER_ID = @CURRENT_USER\r\n\t\t\tAND CASE WHEN COMPLETION_TIME > @FROM_DATE AND COMPLETION_TIME <= @CURRENT_DATE THEN 1 ELSE 0 END = 1\r\n\t\t\t\tAND STATE IN ('ERROR','EXECUTION_ERROR','CANCELED')\t\t\r\n\t\t\tAND CALLBACK_TIME IS NULL\r\n\t\t\tAND CALLBACK_MESSAGE IS NULL\r\n\t\t\tAND RESULT_VISIBLE_RESPONSE = 1\r\n\t\tUNION\r\n\t\tSELECT REFSTR, REFSTR AS EVENT_BUS_REFSTR, CALLBACK_TIME\r\n\t\t\tFROM ALFA_EVENT_BUS \r\n\t\tWHERE USER_ID = @CURRENT_USER\r\n\t\t\tAND CASE WHEN CALLBACK_TIME > @FROM_DATE\r\n\t\t\tAND CALLBACK_TIME <= @CURRENT_DATE THEN 1 ELSE 0 END = 1\r\n\t\t\tAND CALLBACK_TIME IS NOT NULL\r\n\t\t\tAND RESULT_VISIBLE_RESPONSE = 1\r\n\t\t\tAND EVENT_TYPE <> 'Offline_Execution'\r\n\t\tUNION\r\n\t\tSELECT ALFA_OFFLINE_EXECUTION_RESULTS.REFSTR AS REFSTR, ALFA_EVENT_BUS.REFSTR AS EVENT_BUS_REFSTR, CALLBACK_TIME\r\n\t\t\tFROM ALFA_EVENT_BUS\r\n\t\t\tINNER JOIN ALFA_OFFLINE_EXECUTION_RESULTS ON ALFA_EVENT_BUS.REFSTR = ALFA_OFFLINE_EXECUTION_RESULTS.EVENT_REF\r\n\t\t\tWHERE  USER_ID = @CURRENT_USER\r\n\t\t\tAND (CASE WHEN CALLBACK_TIME > @FROM_DATE AND CALLBACK_TIME <= @CURRENT_DATE THEN 1 ELSE 0 END) = 1\r\n\t\t\tAND CALLBACK_TIME IS NOT NULL\r\n\t\t\tAND RESULT_VISIBLE_RESPONSE = 1\r\n\t\t\tAND EVENT_TYPE = 'Offline_Execution'\r\n\t\t) TMP\r\n\tORDER BY CALLBACK_TIME DESC\r\n\t\t\r\nEND ";
			ExecuteSql(sqlText);
		}

		public override AlfaDataSet RunSP_ReadVisibleResponseEvents(AlfaReference aCurrentUser)
		{
			// A null or empty user returns null rather than an empty data set.
			if (AlfaReference.IsNullOrEmpty(aCurrentUser))
				return null;

			IDbCommand cmd = null;
			IDataReader dataReader = null;
			AlfaDataSet ret = null;

			try
			{
				cmd = CreateCommandObject("SP_READVISIBLERESPONSEEVENTS");
				cmd.CommandType = CommandType.StoredProcedure;

				// The reference is sent in its ToString form as a VARCHAR parameter.
				var param = new SqlParameter("@CURRENT_USER", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = aCurrentUser.ToString() };
				cmd.Parameters.Add(param);

				AlfaDbReader rdr = null;
				try
				{
					// The data set is built from an AlfaDbReader through
					// modelSource.CreateDataSetFromReader; CreateReader first closes any reader
					// this instance handed out earlier.
					rdr = CreateReader();
					rdr.ExecuteSelectStoredProcedure(cmd);
					ret = modelSource.CreateDataSetFromReader(rdr);
				}
				finally
				{
					dataReader?.Dispose();
					rdr?.Dispose();
					dataReader = null;
					rdr = null;
				}

				return ret;
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Run SP_ReadPendingEmails procedure
		/// </summary>
		public override AlfaDataSet RunSP_ReadPendingEmails(string execServer, string internalServerId, int maxNumEmails)
		{
			AlfaDataSet ret = null;
			IDbCommand cmd = null;
			IDataReader dataReader = null;

			try
			{
				// Calls the procedure created by CreateSP_ReadPendingEmails and returns its REFSTR
				// rows as a data set; the procedure both claims emails and lists them, so each
				// call can change rows.
				cmd = CreateCommandObject("SP_READPENDINGEMAILS");
				cmd.CommandType = CommandType.StoredProcedure;

				var param = new SqlParameter("@EXEC_SERVER", SqlDbType.NVarChar) { Direction = ParameterDirection.Input, Value = execServer };
				cmd.Parameters.Add(param);

				param = new SqlParameter("@INTERNAL_SERVER_ID", SqlDbType.NVarChar) { Direction = ParameterDirection.Input, Value = internalServerId };
				cmd.Parameters.Add(param);

				param = new SqlParameter("@MAX_NUM_EMAILS", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = maxNumEmails };
				cmd.Parameters.Add(param);

				AlfaDbReader rdr = null;
				try
				{
					rdr = CreateReader();
					rdr.ExecuteSelectStoredProcedure(cmd);
					ret = modelSource.CreateDataSetFromReader(rdr);
				}
				finally
				{
					dataReader?.Dispose();
					rdr?.Dispose();
					dataReader = null;
					rdr = null;
				}

				return ret;
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Create TempTableRefsType type
		/// </summary>
		public override void CreateType_TempTableRefs()
		{
			try
			{
				// Both the drop and the create only log their errors.
				ExecuteSql("DROP TYPE dbo.TempTableRefsType");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			
			string sqlText = "CREATE TYPE dbo.TempTableRefsType AS TABLE (REFSTR VARCHAR(20))";
			try
			{
				ExecuteSql(sqlText);
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
		}

		/// <summary>
		/// Create SP_ReadPendingEmails procedure
		/// </summary>
		public override void CreateSP_ReadPendingEmails()
		{
			try
			{
				ExecuteSql("DROP PROCEDURE SP_READPENDINGEMAILS");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			
			// The procedure works under SERIALIZABLE with a one-second lock timeout. If any
			// pending email exists, it computes how many more may start: @MAX_NUM_EMAILS minus
			// those completed or started in the last minute, or started in the last five minutes
			// without completing. For 10 allowed and 4 recent this gives 6, and the oldest 6
			// pending rows are marked EXECUTING for this server. Errors roll the claim back, and
			// the final SELECT returns the rows this server marked since the call began.
			string sqlText = "CREATE PROCEDURE SP_READPENDINGEMAILS (\r\n" +
			                 "\t\t\t\t\t\t\t\t\t\t  @EXEC_SERVER VARCHAR(256)\r\n" +
			                 "\t\t\t\t\t\t\t\t\t\t, @INTERNAL_SERVER_ID VARCHAR(256)\r\n" +
			                 "\t\t\t\t\t\t\t\t\t\t, @MAX_NUM_EMAILS INT\r\n" +
			                 "\t\t\t\t\t\t\t\t\t\t) AS\r\n" +
			                 "\tSET XACT_ABORT ON\r\n" +
			                 "\tBEGIN\r\n" +
			                 "\r\n" +
			                 "\t/*V_LASTMIN_DATE is to get emails processed in the last minute*/ \r\n" +
			                 "\t/*V_LAST5MIN_DATE is to get emails processed in the last 5 minutes*/ \r\n" +
			                 "\r\n" +
			                 "\tDECLARE @V_NEXT_BLOCK INT,\t\r\n" +
			                 "\t\t@V_DATE_IN DATETIME, @V_LASTMIN_DATE DATETIME, @V_LAST5MIN_DATE DATETIME,\r\n" +
			                 "\t\t@EVREF VARCHAR(20);\r\n" +
			                 "\r\n" +
			                 "\r\n" +
			                 "\tSET TRANSACTION ISOLATION LEVEL SERIALIZABLE\r\n" +
			                 "\t\r\n" +
			                 "\t/* LOCK_TIMEOUT milliseconds only applies to this session*/\r\n" +
			                 "\t/* without timeout the procedure waits */\r\n" +
			                 "\tSET LOCK_TIMEOUT 1000\r\n" +
			                 "\t\t\t\t\t\r\n" +
			                 "\tBEGIN TRAN\r\n" +
			                 "\r\n" +
			                 "\tBEGIN TRY\r\n" +
			                 "\r\n" +
			                 "\t\tSET @V_DATE_IN = (SELECT GETDATE())\r\n" +
			                 "\t\t\r\n" +
			                 "\t\t-- check for an email to send and lock\r\n" +
			                 "\t\tSET @EVREF = (SELECT TOP 1 REFSTR FROM ALFA_EMAIL_BUS AEB1 WITH(UPDLOCK)\r\n" +
			                 "\t\t\t             WHERE STATE = 'PENDING' AND EXECUTION_TIME IS NULL\r\n" +
			                 "\t\t                 ORDER BY OCCURRENCE_TIME ASC)\r\n" +
			                 "\r\n" +
			                 "\t\tIF @EVREF IS NOT NULL\r\n" +
			                 "\t\tBEGIN\r\n" +
			                 "\t\t\tSET @V_LASTMIN_DATE = DATEADD(minute,-1,@V_DATE_IN)\r\n" +
			                 "\t\t\tSET @V_LAST5MIN_DATE = DATEADD(minute,-5,@V_DATE_IN)\r\n" +
			                 "\r\n" +
			                 "\t\t\tSET @V_NEXT_BLOCK = (SELECT @MAX_NUM_EMAILS - COUNT(1) FROM ALFA_EMAIL_BUS E\r\n" +
			                 "\t\t\t\tWHERE E.STATE != 'PENDING' AND E.STATE != 'NOT_VALID'\r\n" +
			                 "\t\t\t\t\tAND ( E.COMPLETION_TIME >= @V_LASTMIN_DATE\r\n" +
			                 "\t\t\t\t\t    OR E.EXECUTION_TIME >= @V_LASTMIN_DATE\r\n" +
			                 "\t\t\t\t\t    OR ( E.COMPLETION_TIME IS NULL AND E.EXECUTION_TIME >= @V_LAST5MIN_DATE)\r\n" +
			                 "\t\t\t\t\t)\r\n" +
			                 "\t\t\t\t)\r\n" +
			                 "\t\t\r\n" +
			                 "\t\t\tIF ( @V_NEXT_BLOCK > 0 ) \r\n" +
			                 "\t\t\tBEGIN\r\n" +
			                 "\r\n" +
			                 "\t\t\t\tUPDATE ALFA_EMAIL_BUS \r\n" +
			                 "\t\t\t\t\t\tSET ALFASERVER_GUID = @INTERNAL_SERVER_ID, EXECUTING_SERVER = @EXEC_SERVER, EXECUTION_TIME = GETDATE(), STATE = 'EXECUTING'\r\n" +
			                 "\t\t\t\t\tWHERE REFSTR IN (\r\n" +
			                 "\t\t\t\t\t\tSELECT TOP (@V_NEXT_BLOCK) REFSTR\r\n" +
			                 "\t\t\t\t\t\t  FROM ALFA_EMAIL_BUS\r\n" +
			                 "\t\t\t\t\t\t WHERE EXECUTION_TIME IS NULL\r\n" +
			                 "\t\t\t\t\t\t   AND STATE = 'PENDING'\r\n" +
			                 "\t\t\t\t\t\tORDER BY OCCURRENCE_TIME ASC\r\n" +
			                 "\t\t\t\t\t)\r\n" +
			                 "\r\n" +
			                 "\t\t\tEND\r\n" +
			                 "\t\tEND\r\n" +
			                 "\r\n" +
			                 "\t\tCOMMIT TRAN\r\n" +
			                 "\tEND TRY\r\n" +
			                 "\tBEGIN CATCH\r\n" +
			                 "\t\t-- print (CONCAT(CONCAT(@@ERROR,': '),error_message()))\r\n" +
			                 "\t\tROLLBACK TRAN\r\n" +
			                 "\tEND CATCH\r\n" +
			                 "\t\r\n" +
			                 "\tSET TRANSACTION ISOLATION LEVEL READ COMMITTED\r\n" +
			                 "\r\n" +
			                 "\t-- finally return dataset as output\r\n" +
			                 "\tSELECT REFSTR FROM ALFA_EMAIL_BUS \r\n" +
			                 "\tWHERE STATE = 'EXECUTING' \r\n" +
			                 "\tAND ALFASERVER_GUID = @INTERNAL_SERVER_ID \r\n" +
			                 "\tAND EXECUTING_SERVER = @EXEC_SERVER \r\n" +
			                 "\tAND EXECUTION_TIME >= @V_DATE_IN\r\n" +
			                 "\tAND @EVREF IS NOT NULL\r\n" +
			                 "\t\t\r\n" +
			                 "END\r\n" +
			                 "\t\t\t\t";
			// Creation errors are only logged.
			try
			{
				ExecuteSql(sqlText);
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
		}

		/// <summary>
		/// Create SP_ReadPendingEvents procedure
		/// </summary>
		public override void CreateSP_ReadPendingEvents()
		{
			try
			{
				// A failed drop is only logged.
				ExecuteSql("DROP PROCEDURE spReadPendingEvents");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			
			// Under SERIALIZABLE the procedure takes the highest-priority PENDING event whose
			// START_TIME is empty or past, skipping any event that shares a table in
			// ALFA_EVENT_TABLE with an EXECUTING event registered there with USAGE_MODE 2. It
			// marks the chosen row EXECUTING for @EXEC_SERVER and returns it in @RESULT; with none
			// it rolls back and @RESULT stays NULL.
			string sqlText =
				"CREATE PROCEDURE spReadPendingEvents (@EXEC_SERVER nchar(256), @RESULT VARCHAR(20) OUTPUT) AS\t\t\t\t\t\r\n\t\t\t\t\tBEGIN\r\n\t\t\t\t\tDECLARE @EVREF VARCHAR(20);\r\n\t\t\t\t\tSET TRANSACTION ISOLATION LEVEL SERIALIZABLE\r\n\t\t\t\t\tBEGIN TRAN\r\n                    SET @EVREF = \r\n                        (SELECT TOP 1 REFSTR FROM ALFA_EVENT_BUS AEB1 WITH(UPDLOCK)\r\n\t\t\t             WHERE STATE = 'PENDING' AND (START_TIME IS NULL OR START_TIME <= GETDATE())\r\n\t\t\t                   AND NOT EXISTS(SELECT TOP 1 AEB2.REFSTR FROM ALFA_EVENT_BUS AEB2, ALFA_EVENT_TABLE AET1, ALFA_EVENT_TABLE AET2\r\n\t\t\t\t\t\t                      WHERE AEB2.STATE = 'EXECUTING' \r\n\t\t\t\t\t\t\t\t\t\t\t\tAND AEB2.REFSTR = AET2.EVENT \r\n\t\t\t\t\t\t\t\t\t\t\t\tAND AEB1.REFSTR = AET1.EVENT \r\n\t\t\t\t\t\t\t\t\t\t\t\tAND AET1.TABLE_NAME = AET2.TABLE_NAME\r\n\t\t\t\t\t\t\t\t\t\t\t\tAND AET2.USAGE_MODE = 2)\r\n\t\t                 ORDER BY PRIORITY DESC, START_TIME)\r\n\t\t\t            IF @EVREF IS NOT NULL\r\n\t\t\t\t\t\t\tBEGIN   \t\t\t\t\t  \r\n\t\t\t\t\t\t\t\tUPDATE ALFA_EVENT_BUS SET\r\n\t\t\t\t\t\t\t\t\tSTATE = 'EXECUTING',\r\n\t\t\t\t\t\t  \t\t\tEXECUTION_TIME = GETDATE(),\t\t\t\r\n\t\t\t\t\t\t\t\t\tEXECUTING_SERVER = @EXEC_SERVER\r\n\t\t\t\t\t\t\t\tWHERE REFSTR = @EVREF\r\n\t\t\t\t\t\t\t\tSET @RESULT = @EVREF;\r\n\t\t\t\t\t\t\t\tCOMMIT TRAN\r\n\t\t\t\t\t\t\tEND\r\n\t\t\t\t\t\tELSE\r\n\t\t\t\t\t\t\trollback\r\n\r\n\t\t\t\t\t   SET TRANSACTION ISOLATION LEVEL READ COMMITTED\r\n\t\t\t\t\tEND";
			
			ExecuteSql(sqlText);
		}

		/// <summary>
		/// Calls spReadPendingEvents with this server's name and a 20-character output parameter
		/// for the claimed reference.
		/// </summary>
		public override AlfaReference RunSP_ReadPendingEvents(string execServer)
		{
			IDbCommand cmd = null;
			try
			{
				cmd = CreateCommandObject("spReadPendingEvents");
				cmd.CommandType = CommandType.StoredProcedure;

				var param = new SqlParameter("@EXEC_SERVER", SqlDbType.NVarChar) { Direction = ParameterDirection.Input, Value = execServer };
				cmd.Parameters.Add(param);

				param = new SqlParameter("@RESULT", SqlDbType.VarChar, 20) { Direction = ParameterDirection.Output, Value = "" };
				cmd.Parameters.Add(param);

				ExecuteNonQuery(cmd);
				// A NULL output means no event was claimed and maps to AlfaReference.Empty.
				return param.Value == DBNull.Value ? AlfaReference.Empty : new AlfaReference(param.Value as string);
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Create SP_ReadFailedEvents procedure
		/// </summary>
		public override void CreateSP_ReadFailedEvents()
		{
			try
			{
				// A failed drop is only logged.
				ExecuteSql("DROP PROCEDURE spReadFailedEvents");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			
			// The procedure picks the highest-priority unsolved event whose state is @CHECK_STATE,
			// sets its state to @SET_STATE and returns its REFSTR; with no match @RESULT stays
			// NULL.
			string sqlText =
				"CREATE PROCEDURE spReadFailedEvents (@CHECK_STATE VARCHAR(64), @SET_STATE VARCHAR(64), @RESULT VARCHAR(20) OUTPUT) AS\t\t\t\t\t\r\n\t\t\t\t\tBEGIN\r\n\t\t\t\t\tDECLARE @EVREF VARCHAR(20);\r\n\t\t\t\t\tSET @EVREF = \r\n                        (SELECT TOP 1 REFSTR FROM ALFA_EVENT_BUS\r\n                         WHERE STATE = @CHECK_STATE\tAND (SOLVED = 0 OR SOLVED IS NULL)\r\n\t\t\t\t\t\t ORDER BY PRIORITY DESC, START_TIME)\r\n\t\t\t        IF @EVREF IS NOT NULL\r\n                       BEGIN   \r\n\t\t\t\t\t   BEGIN TRAN\r\n\t\t\t           UPDATE ALFA_EVENT_BUS SET\r\n\t\t\t                  STATE = @SET_STATE\t\t\t\t\t\t\t  \r\n\t\t\t\t       WHERE REFSTR = @EVREF\r\n\t\t\t\t\t   SET @RESULT = @EVREF;\r\n\t\t\t\t\t   COMMIT TRAN\r\n\t\t\t\t\t   END\r\n\t\t\t\t\tEND";
			
			ExecuteSql(sqlText);
		}

		/// <summary>
		/// Same calling pattern as RunSP_ReadPendingEvents: a NULL output returns
		/// AlfaReference.Empty.
		/// </summary>
		public override AlfaReference RunSP_ReadFailedEvents(string checkState, string setState)
		{
			IDbCommand cmd = null;
			try
			{
				cmd = CreateCommandObject("spReadFailedEvents");
				cmd.CommandType = CommandType.StoredProcedure;

				var param = new SqlParameter("@CHECK_STATE", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = checkState };
				cmd.Parameters.Add(param);

				param = new SqlParameter("@SET_STATE", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = setState };
				cmd.Parameters.Add(param);

				param = new SqlParameter("@RESULT", SqlDbType.VarChar, 20) { Direction = ParameterDirection.Output, Value = "" };
				cmd.Parameters.Add(param);

				ExecuteNonQuery(cmd);
				return param.Value == DBNull.Value ? AlfaReference.Empty : new AlfaReference(param.Value as string);
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Creates the scalar e-mail validation function named in funcName, which
		/// GetInvalidEmailValidation calls in filters; it returns 1 for a valid or NULL address and
		/// 0 otherwise.
		/// </summary>
		public override void CreateSF_ValidateEmail()
		{
			const string funcName = "sfBriritorValidateEmail";

			try
			{
				ExecuteSql($"DROP FUNCTION {funcName}");
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
			// Inside a LIKE bracket a hyphen would denote a range, so it is left out of this list
			// and every '-' in the input is replaced by 'a' before the check; the doubled quote
			// becomes one quote character once inside the SQL literal.
			const string invalidFormatRegex = @"%[^a-z,0-9,@,.,_,!,#,$,%,&,*,+,/,=,?,`,{,|,},~,^,'']%"; // DO NOT INCLUDE -
			const string sqlText = $" CREATE FUNCTION [dbo].[{funcName}](@strIn varchar(8000))\r\n" +
			                       "\t\t\t\t\t\t\t\t\tRETURNS bit AS\r\n" +
			                       "\t\t\t\t\t\t\t\t\tBEGIN\r\n" +
			                       "\r\n" +
			                       "\t\t\t\t\t\t\t\t\tIF @strIn IS NULL RETURN 1\r\n" +
			                       "\r\n" +
			                       "\t\t\t\t\t\t\t\t\tIF LEN(@strIn) < 1 RETURN 0\r\n" +
			                       "\r\n" +
			                       "\t\t\t\t\t\t\t\t\tDECLARE @chk int\r\n" +
			                       "\t\t\t\t\t\t\t\t\t\r\n" +
			                       "\t\t\t\t\t\t\t\t\tSET @chk=(SELECT COUNT(1) \r\n" +
			                       "\t\t\t\t\t\t\t\t\tWHERE NOT (@strIn LIKE '%_@_%._%'\r\n" +
			                       "\t\t\t\t\t\t\t\t\t  AND @strIn NOT LIKE '%@%@%'\r\n" +
			                       $"\t\t\t\t\t\t\t\t\t  AND PATINDEX('{invalidFormatRegex}', REPLACE(@strIn, '-', 'a')) = 0\r\n" +
			                       "\t\t\t\t\t\t\t\t\t  AND PATINDEX('%[^ !-~]%' COLLATE Latin1_General_BIN,@strIn) = 0 \r\n" +
			                       "\t\t\t\t\t\t\t\t\t\t))\r\n" +
			                       "\t\t\t\t\t\t\t\t\tIF @chk > 0  RETURN 0\r\n" +
			                       "\r\n" +
			                       "\t\t\t\t\t\t\t\t\t-- other validations\r\n" +
			                       "\t\t\t\t\t\t\t\t\tIF LEN(@strIn) > 256 RETURN 0\r\n" +
			                       "\r\n" +
			                       "\t\t\t\t\t\t\t\t\tDECLARE @left VARCHAR(1000)\r\n" +
			                       "\t\t\t\t\t\t\t\t\tSET @left=(SELECT CASE WHEN @strIn LIKE '%@%' THEN SUBSTRING(@strIn, 1, CHARINDEX('@',@strIn)-1) ELSE '' END);\r\n" +
			                       "\t\t\t\t\t\t\t\t\tIF LEN(@left) > 64 RETURN 0\r\n" +
			                       "\r\n" +
			                       "\t\t\t\t\t\t\t\t\tDECLARE @right VARCHAR(1000)\r\n" +
			                       "\t\t\t\t\t\t\t\t\tSET @right=(SELECT CASE WHEN @strIn LIKE '%@%' THEN SUBSTRING(@strIn, CHARINDEX('@',@strIn)+1, LEN(@strIn)) ELSE '' END);\r\n" +
			                       "\t\t\t\t\t\t\t\t\tIF LEN(@right) > 255 RETURN 0\r\n" +
			                       "\t\t\t\t\t\t\t\t\r\n" +
			                       "\t\t\t\t\t\t\t\t\t-- email is valid here\r\n" +
			                       "\t\t\t\t\t\t\t\t\tRETURN 1\r\n" +
			                       "\r\n" +
			                       "\t\t\t\t\t\t\t\t\tEND\r\n" +
			                       "\t\t\t";

			// The whole statement is logged before execution; creation errors propagate, while the
			// drop above only logs.
			LogHelper.WriteDebug(LogSubjects.Database, $"Trying to create SQL SF {sqlText}");
			ExecuteSql(sqlText);
		}

		/// <summary>
		/// Drops a dbo function of any function type only when it exists, so calling it for a
		/// missing function is not an error.
		/// </summary>
		private void DropFunctionIfExists(string functionName)
		{
			var dropSqlStatement = string.Format("IF EXISTS(SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type IN ( N'FN', N'IF', N'TF', N'FS', N'FT' ))\r\nDROP FUNCTION [dbo].[{0}]", functionName);

			LogHelper.WriteDebug(LogSubjects.Database, $"Trying to delete SQL SF {dropSqlStatement}");
			ExecuteSql(dropSqlStatement);
		}

		/// <summary>
		/// Run SP_ReserveInstanceID procedure.
		/// </summary>
		/// <param name="aClassId">The class ID.</param>
		/// <param name="aCount">The count.</param>
		/// <returns>SP_ReserveInstanceID procedure returns integer parameter @OLDID.</returns>
		public override int RunSP_ReserveInstanceID(int aClassId, int aCount)
		{
			IDbCommand cmd = null;
			try
			{
				// The procedure returns the counter value before the increment: for INSTCOUNTER
				// 100 and aCount 5 it stores 105 and returns 100. A class without an ALFAINSTID
				// row leaves @OLDID NULL, reported as an exception naming the class.
				cmd = CreateCommandObject("spReserveInstanceID");
				cmd.CommandType = CommandType.StoredProcedure;

				// Create the parameters.
				var param = new SqlParameter("@aClassId", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = aClassId };
				cmd.Parameters.Add(param);

				param = new SqlParameter("@aCount", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = aCount };
				cmd.Parameters.Add(param);

				param = new SqlParameter("@OLDID", SqlDbType.Int) { Direction = ParameterDirection.Output, Value = 0 };
				cmd.Parameters.Add(param);

				ExecuteNonQuery(cmd);
				return param.Value == DBNull.Value ? throw new AlfaMsSqlDatabaseException($"Can't reserve instance id for class {aClassId}. Record is not found.") : (int)param.Value;
			}
			finally
			{
				cmd?.Dispose();
			}
		}

		/// <summary>
		/// Determines whether database connection is open.
		/// </summary>
		/// <returns>True if database connection is open.</returns>
		public override bool IsOpen()
		{
			// Open only when conn exists and its State is exactly Open; a connecting or broken
			// connection counts as closed.
			bool ret = false;

			if (conn != null)
				ret = conn.State == ConnectionState.Open;

			return ret;
		}

		/// <summary>
		/// Pings the database (not supported in SQL-Server).
		/// </summary>
		/// <returns>True if connection is ok.</returns>
		public override bool Ping()
		{
			// SQL-Server isn't support Ping method
			// will be used simple Select 1;
			using IDbCommand cmd = CreateCommandObject("Select 1");
			// Sends SELECT 1 on a command from CreateCommandObject, which first reopens a closed
			// connection; errors while executing are logged and return false, but errors while
			// creating the command are thrown before this try.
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

		/// <summary>
		/// There is nothing to prepare for batch work on SQL Server.
		/// </summary>
		public override void PrepareForBatchOperations()
		{
		}

		/// <summary>
		/// Prepares database transaction and returns transaction Id.
		/// </summary>
		/// <returns>Transaction GUID.</returns>
		public override string PrepareTransaction()
		{
			// With no id, no audit row is written and an empty string is returned. A blank user
			// name is recorded as "BRIRITOR".
			if (id == "")
				return "";
			if (userName == "")
				userName = "BRIRITOR";

			// A new GUID identifies this prepared transaction; it is written as ALFA_TR in this
			// session's audit row and returned.
			string ret = AlfaGuid.New();
			bool trStarted = false;

			try
			{
				// The upsert runs in its own transaction, committed only when ExecuteSql succeeds;
				// an error while ending it is logged, while an error from the upsert itself still
				// propagates after the finally.
				StartTransactionInternal();
				transactionID = trans.GetTransactionId();

				// TR values may be longer than 20 char but not longer than 40!!!
				string sqlText = "IF OBJECT_ID('{0}', 'U') IS NOT NULL " +
				                 "begin " +
				                 "IF EXISTS (SELECT * FROM {0} WHERE ALFA_WSID = {6})\r\n" +
				                 "BEGIN UPDATE {0} SET ALFA_TR = '{2}', ALFA_USER = '{3}', RP_COUNT = {5} WHERE ALFA_WSID = {6} END\r\n" +
				                 "ELSE INSERT INTO {0} (ALFA_WSID, ALFA_USER, ALFA_TR, CREATION_DATE, RP_COUNT) " +
				                 "VALUES ({6},N'{3}','{2}',{4},{5}) end;";

				// Placeholders: {0} audit table, {2} the GUID, {3} the escaped user name, {4} the
				// current client time as SQL, {5} reopenCount and {6} the server-side session
				// identifier. The IF OBJECT_ID guard skips the write when the table is absent, and
				// an existing row for the session is updated instead of duplicated.
				sqlText = string.Format(sqlText, auditTrTable, id, ret, AlfaSql.GetSqlString(userName), AlfaSql.GetDateTimeSql(DateTime.Now, driverType), reopenCount, UniqueConnectionIdentifierInDatabase);
				ExecuteSql(sqlText);
				trStarted = true;
				// Setting this flag makes CleanUpConnectionAuditRecords delete the row when the
				// connection closes.
				AtLeastOneTransactionPrepared = true;
			}
			finally
			{
				try
				{
					EndTransactionInternal(trStarted);
				}
				catch (Exception exception)
				{
					LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
				}
			}

			return ret;
		}

		/// <summary>
		/// Start database transaction internal - native DB call.
		/// </summary>
		public override void StartTransactionInternal()
		{
			try
			{
				// The transaction is stored in trans, which CreateCommandObject attaches to every
				// later command until it ends.
				trans = conn.BeginTransaction();
				transactionID = trans.GetTransactionId();
			}
			catch (Exception e)
			{
				// A failure on a connection that is not open is reported as DB_CONNECTION_CLOSED,
				// and other failures are rethrown as they are; both are kept in lastException.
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
		/// Opens the Sql connection asynchronously.
		/// </summary>
		/// <param name="connection"></param>
		protected override void OpenSqlConnectionImpl(IDbConnection connection)
		{
			// The connection is opened with OpenAsync under OperationCanellationToken and waited
			// on, so a cancellation or failure surfaces as an AggregateException from Wait.
			var sqlConn = (SqlConnection)connection;

			LogHelper.WriteDebug(LogSubjects.Database, $"Connection opened asynchronous from pool {sqlConn.ClientConnectionId}");
			sqlConn.OpenAsync(OperationCanellationToken).Wait();
		}

		/// <summary>
		/// Each Impl method starts the async SqlClient call with OperationCanellationToken and
		/// blocks on Result, so errors arrive wrapped in AggregateException; GetExceptionType and
		/// CreateCommandObject both look one level inside.
		/// </summary>
		protected override object ExecuteScalarImpl(IDbCommand cmd)
		{
			var scAsync = ((SqlCommand)cmd).ExecuteScalarAsync(OperationCanellationToken);
			object objScalar = scAsync.Result;

			return objScalar;
		}

		/// <summary>
		/// The returned reader wraps the SqlDataReader together with the same cancellation token.
		/// </summary>
		protected override IDataReader ExecuteReaderImpl(IDbCommand cmd, CommandBehavior commandBehavior)
		{
			var cmdExecTask = ((SqlCommand)cmd).ExecuteReaderAsync(commandBehavior, OperationCanellationToken);
			
			return new MsSqlCancellationAwareReader(cmdExecTask.Result, OperationCanellationToken);
		}

		/// <summary>
		/// Returns the affected-row count, waiting on the async call's Result.
		/// </summary>
		protected override int ExecuteNonQueryImpl(IDbCommand cmd)
		{
			int result = ((SqlCommand)cmd).ExecuteNonQueryAsync(OperationCanellationToken).Result;

			return result;
		}

		/// <summary>
		/// Start database transaction internal - native DB call.
		/// </summary>
		/// <param name="anIsolationLevel">Isolation level for transaction.</param>
		public override void StartTransactionInternal(IsolationLevel anIsolationLevel)
		{
			try
			{
				// Same as the parameterless overload but with the requested isolation level.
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
		/// Executes the native sql with parameters.
		/// </summary>
		/// <param name="anSql">The sql-command.</param>
		/// <param name="aParams">The name/value parameter collection.</param>
		/// <returns>Affected rows number.</returns>
		public override int ExecuteSqlWithParams(string anSql, AlfaNameObjectCollection aParams)
		{
			// Each entry of aParams becomes an input parameter named '@' plus its key, so the SQL
			// must refer to @key for every key; null values are sent as DBNull.
			IDbCommand pCmd = null;
			try
			{
				pCmd = CreateCommandObject(anSql);
				pCmd.CommandType = CommandType.Text;
				for (int i = 0; i < aParams.Count; i++)
				{
					SqlParameter pParam = new SqlParameter();
					pParam.Value = aParams[i];
					pParam.ParameterName = "@" + aParams.GetKey(i);
					pParam.Direction = ParameterDirection.Input;

					pCmd.Parameters.Add(pParam);

					// if arr[i] is null then param must have dbNull type
					if (aParams[i] == null)
						pParam.Value = DBNull.Value;
					else
					{
						// SqlDbType is set only for the listed CLR types, and any other type keeps
						// what SqlClient infers from the value; Double is sent as Decimal and
						// Int16 as Int.
						Type type = aParams[i].GetType();
						if (type == Type.GetType("System.String"))
							pParam.SqlDbType = SqlDbType.NVarChar;
						else if (type == Type.GetType("System.Int32"))
							pParam.SqlDbType = SqlDbType.Int;
						else if (type == Type.GetType("System.Int16"))
							pParam.SqlDbType = SqlDbType.Int;
						else if (type == Type.GetType("System.Double"))
							pParam.SqlDbType = SqlDbType.Decimal;
						else if (type == Type.GetType("System.Float"))
							pParam.SqlDbType = SqlDbType.Float;
						else if (type == Type.GetType("System.DateTime"))
							pParam.SqlDbType = SqlDbType.DateTime;
						else if (type == Type.GetType("System.Boolean"))
							pParam.SqlDbType = SqlDbType.Bit;
						else if (type == Type.GetType("System.Byte[]"))
						{
							pParam.SqlDbType = SqlDbType.Binary;
							// An empty byte array is sent as NULL rather than as a zero-length
							// value.
							if (((byte[])aParams[i]).Length == 0)
								pParam.Value = DBNull.Value;
						}
					}
				}

				LogHelper.WriteDebug(LogSubjects.Database, $"ExecuteSqlWithParams Thread {Thread.CurrentThread.ManagedThreadId}, DB ID : {AlfaDatabaseId}, Using Connection with ID {GetConnectionID(conn)}");
				// Runs through ExecuteNonQueryImpl directly; on failure lastException is set
				// before rethrowing.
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
		/// Gets the connection string for a specified AlfaMSAlias.
		/// </summary>
		/// <param name="anAlias">The DB Alias.</param>
		/// <returns>The connection string.</returns>
		public override string GetConnectionString(AlfaMSAlias anAlias)
		{
			// Builds a connection string from the alias with fixed defaults: read-write intent,
			// three reconnect retries, a 30-second command timeout and TrustServerCertificate set
			// to true. A null alias or an empty database name throws.
			if (anAlias is null)
				throw new AlfaMsSqlDatabaseException(Tr.Translate("The database alias is empty."));

			var conStrBuilder = new SqlConnectionStringBuilder();
			conStrBuilder.ApplicationIntent = ApplicationIntent.ReadWrite;

			conStrBuilder.ConnectRetryCount = 3;
			conStrBuilder.CommandTimeout = 30;

			conStrBuilder.TrustServerCertificate = true; // Avoid open SSL connection using localhost certificate

			if (anAlias.DatabaseName == "")
				throw new AlfaMsSqlDatabaseException(Tr.Translate("The database name is empty."));

			// A non-empty DatabasePath is the server address, and the database name becomes the
			// initial catalog.
			if (anAlias.DatabasePath != "")
				conStrBuilder.DataSource = anAlias.DatabasePath;
			if (anAlias.DatabaseName != "")
				conStrBuilder.InitialCatalog = anAlias.DatabaseName;

			// Only pool by default (can be overridden with custom connection string)
			conStrBuilder.Pooling = true;

			// Defaults apply if out of range
			if (alias.ServerOptions.DatabaseConMin is not null)
			{
				// Pool limits are read from the instance's own alias field, not from anAlias, and
				// apply only when positive; otherwise SqlClient's defaults stay.
				if (alias.ServerOptions.DatabaseConMin.Value > 0)
					conStrBuilder.MinPoolSize = alias.ServerOptions.DatabaseConMin.Value;
			}

			if (alias.ServerOptions.DatabaseConMax is not null)
			{
				if (alias.ServerOptions.DatabaseConMax.Value > 0)
					conStrBuilder.MaxPoolSize = alias.ServerOptions.DatabaseConMax.Value;
			}

			// An empty user name selects integrated Windows security; otherwise SQL password
			// authentication is used, with the password set only when non-blank.
			if (string.IsNullOrEmpty(anAlias.DatabaseUserName))
			{
				conStrBuilder.Authentication = SqlAuthenticationMethod.NotSpecified;
				conStrBuilder.IntegratedSecurity = true;
			}
			else
			{
				conStrBuilder.Authentication = SqlAuthenticationMethod.SqlPassword;
				if (!string.IsNullOrWhiteSpace(anAlias.DatabaseUserName))
				{
					conStrBuilder.UserID = anAlias.DatabaseUserName;

					if (!string.IsNullOrWhiteSpace(anAlias.DatabaseUserPassword))
					{
						conStrBuilder.Password = anAlias.DatabaseUserPassword;
					}
				}
			}

			conStrBuilder.ConnectTimeout = connTimeOut;
			// A positive DefaultExecutionTimeout replaces the 30-second default, so 120 gives a
			// CommandTimeout of 120; zero or negative keeps 30.
			if (anAlias.ServerOptions.DefaultExecutionTimeout is not null)
			{
				int pTimeOut = anAlias.ServerOptions.DefaultExecutionTimeout.Value;
				if (pTimeOut > 0)
					conStrBuilder.CommandTimeout = pTimeOut;
			}

			// WorkstationID carries id, which HOST_NAME() returns on the server, so it forms part
			// of UniqueConnectionIdentifierInDatabase.
			conStrBuilder.WorkstationID = id;
			// EncryptConnection is cast straight to SqlConnectionEncryptOption, so its values must
			// line up with that type.
			conStrBuilder.Encrypt = (SqlConnectionEncryptOption)anAlias.EncryptConnection;

			var assembly = Assembly.GetExecutingAssembly().GetName();
			// The application name joins the alias name and the running assembly's version with
			// '_'.
			conStrBuilder.ApplicationName = $"{anAlias.Name}_{assembly.Version}";

			return conStrBuilder.ConnectionString;
		}

		/// <summary>
		/// Gets SQL prepared with restriction for maximum number of rows, returned by select command.
		/// </summary>
		/// <param name="selectSql">Source Sql expression.</param>
		/// <param name="resMaxCount">Maximum number of rows.</param>
		/// <returns>SQL prepared with restriction for maximum number of rows.</returns>
		public override string GetSqlWithLimit(string selectSql, int resMaxCount)
		{
			// Inserts TOP n after the first SELECT: "SELECT A FROM T" with 100 gives "SELECT TOP
			// 100 A FROM T". Text without "SELECT " in any case comes back trimmed but otherwise
			// unchanged.
			const string searchFor = "SELECT ";
			var statement = selectSql.Trim();

			int idx = statement.IndexOf(searchFor, StringComparison.InvariantCultureIgnoreCase);
			if (idx == -1) return statement;

			// For a select statement that contains the whole word WITH in any case, as in a CTE or
			// a table hint, no limit is added and the trimmed statement is returned.
			if (NativeSqlParser.IsSelectStatement(statement, null, null))
			{
				var statementLower = statement.ToLowerInvariant();

				var word = "with";
				var pattern = @"\b" + Regex.Escape(word) + @"\b";
				if (Regex.IsMatch(statementLower, pattern))
				{
					// Wrong syntax, need CTE, too complicated to calculate precisely (alternative to WITH (NOLOCK)
					return statement;
				}
			}

			// The spaces after SELECT are skipped so the TOP clause takes their place.
			idx += searchFor.Length; // move index to the next char, ignore selects and whitespaces
			while (statement[idx] == ' ')
				idx++;
			if (idx >= statement.Length)
				return statement;

			var stringToInsert = $" TOP {resMaxCount} ";
			// search for select distinct in order to keep always distinct select (can be removed to increase performance)
			const string searchFor1 = "SELECT DISTINCT ";
			// DISTINCT must stay before TOP: "SELECT DISTINCT A FROM T" becomes "SELECT DISTINCT
			// TOP 100 A FROM T". This match is ordinal, so only upper-case SELECT DISTINCT at the
			// position of the first SELECT is handled here.
			int idx1 = statement.IndexOf(searchFor1, 0, StringComparison.Ordinal);

			if (idx1 != -1 && idx1 == statement.IndexOf(searchFor, StringComparison.InvariantCultureIgnoreCase))
			{
				statement = "SELECT DISTINCT" + stringToInsert + statement.Substring(idx1 + searchFor1.Length);
				return statement;
			}

			const string searchFor2 = "SELECT ALL ";
			// SELECT ALL is handled the same way, matched anywhere in upper case.
			idx1 = statement.IndexOf(searchFor2, 0, StringComparison.Ordinal);
			if (idx1 != -1)
			{
				statement = "SELECT ALL" + stringToInsert + statement.Substring(idx1 + searchFor2.Length);
				return statement;
			}

			statement = "SELECT" + stringToInsert + statement.Substring(idx);
			return statement;
		}

		/// <summary>
		/// Creates a connection object for the specified SQL Server connection string.
		/// </summary>
		/// <param name="aConnString">The connection string to use.</param>
		/// <returns>The DB-specific connection object.</returns>
		protected override IDbConnection CreateConnectionObject(string aConnString)
		{
			// Creating a connection discards any transaction reference held in trans.
			trans = null;

			SqlConnection dbConn = new SqlConnection(aConnString);

			// The logged id is that of the current conn, not of the new object.
			LogHelper.WriteDebug(LogSubjects.Database, "Using Connection with ID " + GetConnectionID(conn));
			return dbConn;
		}

		/// <summary>
		/// Creates the native adapter object.
		/// </summary>
		/// <returns>The adapter object.</returns>
		public override IDbDataAdapter CreateAdapterObject()
		{
			return new SqlDataAdapter();
		}

		/// <summary>
		/// Creates the native parameter object for the specified parameter values.
		/// </summary>
		/// <param name="parName">The parameter name.</param>
		/// <param name="srcColumnName">The source column name.</param>
		/// <param name="providerDataType">The provider data type.</param>
		/// <param name="aSize">The parameter size.</param>
		/// <param name="isNullable">True if the parameter is nullable.</param>
		/// <returns>The parameter object.</returns>
		public override IDbDataParameter CreateParameterObject(string parName, string srcColumnName, int providerDataType, int aSize, bool isNullable)
		{
			// The name gets an '@' prefix and providerDataType is cast back to SqlDbType, so it
			// should come from GetColumnTypeSqlVal; a non-positive size leaves Size to SqlClient.
			SqlParameter param = new SqlParameter();
			param.IsNullable = isNullable;
			param.ParameterName = "@" + parName;
			param.SourceColumn = srcColumnName;
			param.SqlDbType = (SqlDbType)providerDataType;
			if (aSize > 0)
				param.Size = aSize;
			return param;
		}

		/// <summary>
		/// Creates the native parameter object.
		/// </summary>
		/// <returns>The parameter object.</returns>
		public override IDbDataParameter CreateParameterObject()
		{
			return new SqlParameter();
		}

		/// <summary>
		/// Creates the native command object.
		/// </summary>
		/// <returns>The command object.</returns>
		protected override IDbCommand CreateCommandObject()
		{
			try
			{
				// Uses Connection, opening it when Closed, and attaches the current trans, null
				// outside a transaction, plus the commandTimeOut set in the constructor.
				SqlConnection msSqlConn = (SqlConnection)Connection;
				if (msSqlConn.State == ConnectionState.Closed)
					msSqlConn.Open();
				SqlCommand res = msSqlConn.CreateCommand();
				res.Transaction = (SqlTransaction)trans;

				if (commandTimeOut.HasValue)
					res.CommandTimeout = commandTimeOut.Value;
				return res;
			}
			catch (Exception e)
			{
				LogHelper.WriteError(LogSubjects.Database, "A SQL connection error from CreateCommandObject().", e);
				// An AggregateException is unwrapped one level before GetDatabaseError translates
				// it, so a SqlException inside still gets its readable message.
				throw e.GetType() == typeof(System.AggregateException) ? GetDatabaseError(e.InnerException) : GetDatabaseError(e);
			}
		}

		/// <summary>
		/// Creates and sets an IDbCommand for a specific SqlConnection instance.
		/// </summary>
		/// <param name="dbConnection">The SqlConnection object.</param>
		/// <returns>The SqlCommand object for the specific Connection.</returns>
		protected override IDbCommand CreateCommandObject(IDbConnection dbConnection)
		{
			// Same as the parameterless overload but for a supplied connection; it still attaches
			// this instance's trans, and errors are not translated.
			SqlConnection msSqlConn = (SqlConnection)dbConnection;
			if (msSqlConn.State == ConnectionState.Closed)
				msSqlConn.Open();

			SqlCommand res = msSqlConn.CreateCommand();

			res.Transaction = (SqlTransaction)trans;

			if (commandTimeOut.HasValue)
				res.CommandTimeout = commandTimeOut.Value;
			return res;
		}

		/// <summary>
		/// Converts AlfaCore.AlfaDbColumnType to native SQL database column type as string.
		/// </summary>
		/// <param name="aType">Column type.</param>
		/// <param name="aLength">Column length.</param>
		/// <returns>Native database column type.</returns>
		public override string ConvertColumnTypeToSqlDataTypeName(AlfaCore.AlfaDbColumnType aType, int aLength)
		{
			// Gives the same type names as GetColumnTypeSqlName without a NULL clause. A
			// non-positive length falls back to defaultStringLength for strings and to MAX for
			// binary; Text is NTEXT when version is below 2005, which includes -1.
			switch (aType)
			{
				case AlfaCore.AlfaDbColumnType.Integer:
				{
					return "INTEGER";
				}

				case AlfaCore.AlfaDbColumnType.Bool:
				{
					return "BIT";
				}

				case AlfaCore.AlfaDbColumnType.Long:
				{
					return "BIGINT";
				}

				case AlfaCore.AlfaDbColumnType.Double:
				{
					return "FLOAT";
				}

				case AlfaCore.AlfaDbColumnType.Short:
				{
					return "INTEGER";
				}

				case AlfaCore.AlfaDbColumnType.String:
				{
					if (aLength <= 0)
						return $"VARCHAR({defaultStringLength})";
					return $"VARCHAR({aLength})";
				}

				case AlfaCore.AlfaDbColumnType.UnicodeString:
				{
					if (aLength <= 0)
						return $"NVARCHAR({defaultStringLength})";

					return $"NVARCHAR({aLength})";
				}

				case AlfaCore.AlfaDbColumnType.Timestamp:
				{
					return "DATETIME";
				}

				case AlfaCore.AlfaDbColumnType.Binary:
				{
					if (aLength <= 0)
						return "VARBINARY(MAX)";
					return $"VARBINARY({aLength})";
				}

				case AlfaCore.AlfaDbColumnType.Blob:
				{
					return "IMAGE";
				}

				case AlfaCore.AlfaDbColumnType.Text:
				{
					if (version < 2005)
						return "NTEXT";
					return "NVARCHAR(max)";
				}

				default:
				{
					return "IMAGE";
				}
			}
		}

		/// <summary>
		/// Gets a native SQL database column type.
		/// </summary>
		/// <param name="aType">Column type.</param>
		/// <param name="aLength">Column length.</param>
		/// <param name="bAllowNulls">True for columns that allow NULLs.</param>
		/// <returns>Native SQL database column type as string.</returns>
		public override string GetColumnTypeSqlName(AlfaCore.AlfaDbColumnType aType, int aLength, bool bAllowNulls)
		{
			// For String with length 20 and bAllowNulls false the result is "VARCHAR(20) NOT
			// NULL"; UnicodeString with length 0 gives NVARCHAR of defaultStringLength. Allowing
			// nulls adds no keyword, so nullability then follows the session default.
			string res;
			switch (aType)
			{
				case AlfaCore.AlfaDbColumnType.Integer:
				{
					res = "INTEGER";
					break;
				}

				case AlfaCore.AlfaDbColumnType.Bool:
				{
					res = "BIT";
					break;
				}

				case AlfaCore.AlfaDbColumnType.Long:
				{
					res = "BIGINT";
					break;
				}

				case AlfaCore.AlfaDbColumnType.Double:
				{
					res = "FLOAT";
					break;
				}

				case AlfaCore.AlfaDbColumnType.Short:
				{
					res = "INTEGER";
					break;
				}

				case AlfaCore.AlfaDbColumnType.String:
				{
					if (aLength > 0)
						res = $"VARCHAR({aLength})";
					else
						res = $"VARCHAR({defaultStringLength})";
					break;
				}

				case AlfaCore.AlfaDbColumnType.UnicodeString:
				{
					if (aLength > 0)
						res = $"NVARCHAR({aLength})";
					else
						res = $"NVARCHAR({defaultStringLength})";
					break;
				}

				case AlfaCore.AlfaDbColumnType.Timestamp:
				{
					res = "DATETIME";
					break;
				}

				case AlfaCore.AlfaDbColumnType.Binary:
				{
					if (aLength > 0)
						res = $"VARBINARY({aLength})";
					else
						res = "VARBINARY(MAX)";

					break;
				}

				case AlfaCore.AlfaDbColumnType.Blob:
				{
					res = "IMAGE";
					break;
				}

				case AlfaCore.AlfaDbColumnType.Text:
				{
					if (version >= 2005)
						res = "NVARCHAR(max)";
					else
						res = "NTEXT";
					break;
				}

				default:
				{
					res = "IMAGE";
					break;
				}
			}

			if (!bAllowNulls)
				res += " NOT NULL";

			return res;
		}

		/// <summary>
		/// Add a key for the given class.
		/// </summary>
		/// <param name="aClass">The class for which to add key.</param>
		/// <param name="aKey">The key to add.</param>
		public override void AddKey(AlfaClass aClass, AlfaClassKey aKey)
		{
			// Keys without properties are ignored.
			if (aKey.Content.Count == 0)
				return;

			string tableName = GetClassTableName(aClass);
			string attrName = aKey.TechName;

			// Builds CREATE [UNIQUE] INDEX on the class table from each property's field name and
			// one shared sort order. For a unique key K on A and B that disallows nulls, on table
			// T, this gives CREATE UNIQUE INDEX K ON T (A ASC , B ASC ) followed by WHERE A IS NOT
			// NULL AND B IS NOT NULL.
			string sqlCode = "CREATE ";
			string filterText = " WHERE ";
			if (aKey.Unique)
				sqlCode += "UNIQUE";
			sqlCode = sqlCode + " INDEX " + attrName + " ON " + tableName + " (";

			int cnt = 0;
			foreach (string itemStr in aKey.Content)
			{
				// A property missing from the class or not valid for keys aborts the index before
				// any SQL runs.
				AlfaProperty prop = aClass.GetProperty(itemStr);
				if (prop == null)
					throw new AlfaMsSqlDatabaseException(Tr.Translate("Index property " + itemStr + " is not found in class " + aClass.Name));

				if (!AlfaClassKey.IsKeyPropertyValid(prop))
					throw new AlfaMsSqlDatabaseException(Tr.Translate("Invalid index property " + prop.Name));

				string propName = aClass.DBFieldName(prop);

				if (cnt > 0)
				{
					sqlCode += ", ";
					filterText += " AND ";
				}

				sqlCode += propName;
				filterText = filterText + propName + " IS NOT NULL";

				// Descending applies to every column of the key, not per property.
				if (aKey.Descending)
					sqlCode += " DESC ";
				else
					sqlCode += " ASC ";
				cnt++;
			}

			sqlCode += ")";
			// The filter is added only when nulls are not allowed, so rows with a NULL in any key
			// column are left out of the index.
			if (!aKey.AllowNulls)
				sqlCode = sqlCode + " " + filterText;

			ExecuteSql(sqlCode);
		}

		/// <summary>
		/// Delete keys of specified class.
		/// </summary>
		/// <param name="aClass">The class for which to delete keys.</param>
		/// <param name="aKey">The key which to delete.</param>
		public override void DeleteKey(AlfaClass aClass, AlfaClassKey aKey)
		{
			string attrName = aKey.TechName;

			// Failures, such as an index that does not exist, are logged and not rethrown.
			string sqlText = "DROP INDEX " + attrName + " ON " + GetClassTableName(aClass);

			try
			{
				ExecuteSql(sqlText);
			}
			catch (Exception exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, exception.Message, exception);
			}
		}

		/// <summary>
		/// Gets all view names query.
		/// </summary>
		/// <returns>The all view names query.</returns>
		public override string GetAllViewNamesSql()
		{
			StringBuilder viewNameStr = new StringBuilder();

			// Select the list of views in the current database
			viewNameStr.AppendLine("SELECT o.[name]");
			// The join to sys.views limits the rows to views; the filter also requires category 0
			// and a non-null name.
			viewNameStr.AppendLine("FROM sysobjects o");
			viewNameStr.AppendLine("inner join sys.views v ON o.id = v.object_id");
			viewNameStr.AppendLine("WHERE o.[type] = 'V' AND o.category = 0 AND o.[name] IS NOT NULL");

			return viewNameStr.ToString();
		}

		/// <summary>
		/// Prepares the expression for email address validation.
		/// </summary>
		/// <param name="dbColName">Column name in database.</param>
		/// <returns>Expression for email address validation.</returns>
		public override string GetInvalidEmailValidation(string dbColName)
		{
			var funcName = "sfBriritorValidateEmail";
			var strBuilder = new StringBuilder();
			// Produces a condition that is true for invalid addresses, such as "
			// [dbo].sfBriritorValidateEmail(EMAIL) = 0 ". It relies on CreateSF_ValidateEmail
			// having run.
			strBuilder.AppendLine($" [dbo].{funcName}({dbColName}) = 0 ");
			return strBuilder.ToString();
		}

		/// <summary>
		/// Deletes the specified view.
		/// </summary>
		/// <param name="aView">The name of the view to delete.</param>
		/// <returns>Affected rows number or zero if no rows are affected.</returns>
		public override int DeleteView(string aView)
		{
			string sqlStatement;
			// Owner-qualified names are parsed as in DeleteTable, so "[dbo].V" gives schema dbo;
			// there is no blank-name check here, so a null name throws.
			string[] strTemp = aView.Split('.');
			if (strTemp.Length > 1)
			{
				string strTableOwner = strTemp[0].Remove(strTemp[0].Length - 1, 1).Remove(0, 1);
				string strTableName = strTemp[1];
				sqlStatement = $"IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_SCHEMA = '{strTableOwner}' AND TABLE_NAME = N'{strTableName}') DROP VIEW {aView}";
			}
			else
			{
				sqlStatement = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = N'" + aView + "') DROP VIEW " + aView;
			}

			return ExecuteSql(sqlStatement);
		}

		/// <summary>
		/// Creates an AlfaDbCursor instance.
		/// </summary>
		public override AlfaDbCursor CreateCursor()
		{
			return new AlfaDbMsSqlCursor(this);
		}

		/// <summary>
		/// Creates a database reader instance.
		/// </summary>
		public override AlfaDbReader CreateReader()
		{
			// Only one reader per instance is live: creating one closes and disposes the previous
			// DbReader, so a caller must finish with a reader before calling any method here that
			// creates another.
			if (DbReader != null)
			{
				DbReader.Close();
				DbReader.Dispose();
			}

			DbReader = new AlfaDbMsSqlReader(this);
			return DbReader;
		}

		/// <summary>
		/// Creates a writer database.
		/// </summary>
		/// <param name="anOperation">Write operation for the writer database.</param>
		public override AlfaDbWriter CreateWriter(DbWriteOperation anOperation)
		{
			return new AlfaDbMsSqlWriter(this, anOperation);
		}

		/// <summary>
		/// Gets database access layer specifis sql command
		/// </summary>
		/// <param name="sql">Source sql command</param>
		/// <returns>Database access layer specifis sql command</returns>
		public override string GetDriverSpecificSql(string sql)
		{
			// Replaces the neutral tokens with T-SQL: ALFA_CONCAT becomes +, ALFA_CHAR( becomes
			// CHAR(, ALFA_SYSTIMESTAMP becomes SYSDATETIME() and ALFA_SUBSTR( becomes SUBSTRING(;
			// matching is case-sensitive.
			sql = sql.Replace("ALFA_CONCAT", "+");
			sql = sql.Replace("ALFA_CHAR(", "CHAR(");
			sql = sql.Replace("ALFA_SYSTIMESTAMP", "SYSDATETIME()");
			sql = sql.Replace("ALFA_SUBSTR(", "SUBSTRING(");

			// Replace syntax BITAND(source & mask, result)  with (source & mask = result)
			string pattern = "bitand(";
			// Each lower-case "bitand(" call is rewritten as an infix &, so bitand(A,4) becomes (A
			// & 4); the search is ordinal, so an upper-case BITAND is left alone.
			var prevIdx = 0;
			while (true)
			{
				prevIdx = sql.IndexOf(pattern, prevIdx, StringComparison.Ordinal);
				if (prevIdx == -1)
					break;

				int idx = prevIdx + pattern.Length;

				// The matching ')' is found by counting nesting, so arguments may contain calls;
				// an unbalanced call stops the rewriting and returns the text as rewritten so far.
				var level = 1;
				var endIdx = -1;
				for (var i = idx; i < sql.Length; i++)
				{
					if (sql[i] == '(')
						level++;

					if (sql[i] == ')')
					{
						level--;
						if (level == 0)
						{
							endIdx = i;
							break;
						}
					}
				}

				if (endIdx == -1)
					break;

				var srcExpr = sql.Substring(idx, endIdx - idx);
				var exprParams = new AlfaStrArray(srcExpr, ',');
				// Fewer than two arguments throws; after the first, the remaining arguments are
				// joined back with ToCommaString.
				if (exprParams.Count < 2)
					throw new AlfaMsSqlDatabaseException(Tr.Translate("Invalid format of SQL bit and function."));

				var resExpr = "(" + exprParams[0].Trim() + " & ";
				exprParams.RemoveAt(0);

				resExpr = resExpr + exprParams.ToCommaString() + ")";
				resExpr = sql.Substring(0, prevIdx) + resExpr;

				// The search resumes at the end of the rewritten prefix, so the inserted text is
				// not scanned again.
				prevIdx = resExpr.Length - 1; // skip '('

				if (endIdx + 1 < sql.Length)
					resExpr += sql.Substring(endIdx + 1);

				sql = resExpr;
			}

			return sql;
		}

		/// <summary>
		/// Renames table.
		/// </summary>
		/// <param name="anOldName">Old name of the table.</param>
		/// <param name="aNewName">New name of the table.</param>
		public override void RenameTable(string anOldName, string aNewName)
		{
			// Both names are spliced into an sp_rename call; the new name is taken as a bare name.
			string sqlText = $"EXEC sp_rename '{anOldName}', '{aNewName}'";
			ExecuteSql(sqlText);
		}

		/// <summary>
		/// Renames column.
		/// </summary>
		/// <param name="aTableName">The name of the table.</param>
		/// <param name="anOldName">Old column name.</param>
		/// <param name="aNewName">New column name.</param>
		public override void RenameColumn(string aTableName, string anOldName, string aNewName)
		{
			// sp_rename with 'COLUMN' needs the old name as table.column, which is built here.
			var sqlText = $"EXEC sp_rename '{aTableName}.{anOldName}', '{aNewName}', 'COLUMN'";
			ExecuteSql(sqlText);
		}

		#region DB objects creation

		/// <summary>
		/// Creates class table integrity trigger.
		/// </summary>
		/// <param name="aClass">Class for the table trigger.</param>
		public override void CreateClassIntegrityTrigger(AlfaClass aClass)
		{
			// delete it if exists first
			DeleteClassIntegrityTrigger(aClass);

			// Any existing trigger has just been dropped; ALFA_IDOCUMENT gets its own trigger
			// body, and the class name comparison is case-sensitive.
			if (aClass.Name.Equals("ALFA_IDOCUMENT"))
			{
				CreateIDocumentIntegrityTrigger(aClass);
				return;
			}

			// The body is collected in triggerBuf as statements that act on the DELETED rows; an
			// empty body means no trigger is created.
			IntegrityInfoArray integrityInfo = aClass.GetFullIntegrityInfo();

			StringBuilder triggerBuf = new StringBuilder(128);

			// Protect base relations
			for (int i = 0; i < ((ArrayList)integrityInfo).Count; i++)
			{
				IntegrityInfo inf = integrityInfo[i];
				// Integrity entries bound to a master class apply only when aClass has that class
				// as a parent; entries without a master always apply.
				if (!string.IsNullOrEmpty(inf.MasterClassName) && !aClass.HasParent(inf.MasterClassName))
					continue;

				AlfaClass attrClass = modelSource.FindClassByName(inf.ClassName);
				if (attrClass == null || !attrClass.HasTable)
					continue;

				AlfaStrArray fields = new AlfaStrArray();
				foreach (string attrName in inf.PropNames)
				{
					AlfaProperty prop = attrClass.GetProperty(attrName);
					// Only stored, per-instance RefStr_ properties of a referencing class that has
					// a table are used as referencing fields.
					if (prop == null || prop.IsStatic || !prop.IsPersistent || prop.Type != AlfaValueType.RefStr_)
						continue;

					fields.Adjoin(attrClass.DBFieldName(prop));
				}

				if (fields.Count <= 0)
					continue;

				// Rows of the referencing class that point at any deleted REFSTR through any of
				// these fields are deleted.
				triggerBuf.Append($"DELETE FROM {attrClass.DBTableName} WHERE (");

				for (int j = 0; j < fields.Count; j++)
				{
					if (j > 0)
						triggerBuf.Append(" OR ");
					triggerBuf.Append($"{fields[j]} IN (SELECT REFSTR FROM DELETED)");
				}

				triggerBuf.Append($"){Environment.NewLine}");
			}

			// With AutoRefIntegrity, RELATIONS rows from or to a deleted object are removed, plain
			// references to it are set to NULL, and reference arrays have it cut out.
			if (aClass.AutoRefIntegrity)
			{
				triggerBuf.Append($"DELETE FROM RELATIONS WHERE (FROMREF IN (SELECT REFSTR FROM DELETED) OR TOREF IN (SELECT REFSTR FROM DELETED)){Environment.NewLine}");

				ClassRelationInfoArray refarrayrels = new ClassRelationInfoArray();
				for (int i = 0; i < ((ArrayList)aClass.RelationsInfo).Count; i++)
				{
					ClassRelationInfo relInfo = aClass.RelationsInfo[i];

					if (!relInfo.IsRefArray)
					{
						triggerBuf.Append($"UPDATE {relInfo.TableName} SET {relInfo.FieldName} = NULL WHERE {relInfo.FieldName} IN (SELECT REFSTR FROM DELETED){Environment.NewLine}");
					}
					else
						((ArrayList)refarrayrels).Add(relInfo);
				}

				if (((ArrayList)refarrayrels).Count > 0)
				{
					StringBuilder bufArr = new StringBuilder(64);

					// Delete reference from reference array
					bufArr.Append($"BEGIN{Environment.NewLine}");
					// Reference-array fields are cleaned one deleted REFSTR at a time: REPLACE
					// removes each occurrence of a space followed by that REFSTR, so a value " A
					// B" with B deleted becomes " A".
					bufArr.Append($"DECLARE aCur1 CURSOR LOCAL FAST_FORWARD FOR (SELECT REFSTR FROM DELETED){Environment.NewLine}");
					bufArr.Append($"OPEN aCur1{Environment.NewLine}");
					bufArr.Append($"FETCH NEXT FROM aCur1 INTO @A_DEL{Environment.NewLine}");
					bufArr.Append($"WHILE (@@FETCH_STATUS = 0){Environment.NewLine}");
					bufArr.Append($"BEGIN{Environment.NewLine}");
					for (int i = 0; i < ((ArrayList)refarrayrels).Count; i++)
					{
						ClassRelationInfo relInfo = refarrayrels[i];
						bufArr.Append($"   UPDATE {relInfo.TableName} SET {relInfo.FieldName} = REPLACE({relInfo.FieldName}, ' ' + @A_DEL, '') WHERE {relInfo.FieldName} IS NOT NULL{Environment.NewLine}");
					}

					bufArr.Append($"   FETCH NEXT FROM aCur1 INTO @A_DEL{Environment.NewLine}");
					bufArr.Append($"END;{Environment.NewLine}");
					bufArr.Append($"CLOSE aCur1{Environment.NewLine}");
					bufArr.Append($"DEALLOCATE aCur1{Environment.NewLine}");
					bufArr.Append($"END{Environment.NewLine}");
					triggerBuf.Append(bufArr);
				}
			}

			// Don't create empty trigger
			if (string.IsNullOrWhiteSpace(triggerBuf.ToString()))
				return;

			var opTableName = aClass.DBTableName;
			// The trigger is named C plus the class id plus _INTEGRITY, for example C12_INTEGRITY,
			// the same pattern CreateIDocumentIntegrityTrigger uses.
			var opTriggerName = $"C{aClass.Id}_INTEGRITY";
			StringBuilder buf2 = new StringBuilder(128);

			// AFTER DELETE with a guard on DELETED having rows, so statements that delete nothing
			// do no work; @A_DEL is declared for the reference-array cursor.
			buf2.Append($"CREATE TRIGGER {opTriggerName} ON {opTableName}{Environment.NewLine}AFTER DELETE {Environment.NewLine}AS{Environment.NewLine}");

			buf2.Append($"BEGIN TRY{Environment.NewLine}");

			buf2.Append($"DECLARE @A_DEL varchar(33){Environment.NewLine}");

			buf2.Append($"IF (EXISTS(SELECT REFSTR FROM DELETED)){Environment.NewLine}");
			buf2.Append($"BEGIN{Environment.NewLine}");

			buf2.Append(triggerBuf);

			buf2.Append($"END;{Environment.NewLine}");
			buf2.Append($"END TRY{Environment.NewLine}");

			// Errors in the body are re-raised with the trigger name and line number added,
			// keeping the original severity and state.
			buf2.Append($"BEGIN CATCH{Environment.NewLine}");
			buf2.Append($"DECLARE @ErrorMessage NVARCHAR(4000);{Environment.NewLine}");
			buf2.Append($"DECLARE @ErrorSeverity INT;{Environment.NewLine}");
			buf2.Append($"DECLARE @ErrorState INT;{Environment.NewLine}");

			buf2.Append($"SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();{Environment.NewLine}");

			buf2.Append($"SET @ErrorMessage = '{opTriggerName} Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage{Environment.NewLine}");

			buf2.Append($"RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);{Environment.NewLine}");
			buf2.Append("END CATCH;");

			var statement = buf2.ToString();

			ExecuteSql(statement);
		}

		// Integrity trigger for ALFA_IDOCUMENT
		public override void CreateIDocumentIntegrityTrigger(AlfaClass aClass)
		{
			// Removes RELATIONS rows for deleted documents and, when the class has no CONTENT
			// property, deletes the ALFA_BINDATA row whose BINDATAGUID matches each deleted
			// BINDATA value, one at a time through a cursor.
			var opTableName = aClass.DBTableName;
			var opTriggerName = "C" + aClass.Id.ToString() + "_INTEGRITY";

			var triggerSrc = "CREATE TRIGGER " + opTriggerName + " ON " + opTableName +
			                 "\r\nAFTER DELETE \r\nAS\r\n";

			triggerSrc += "DECLARE @GUID varchar(33)\r\n";
			triggerSrc += "BEGIN TRY\r\nBEGIN\r\n" +
			              "DELETE FROM RELATIONS WHERE (FROMREF IN (SELECT REFSTR FROM DELETED) OR TOREF IN (SELECT REFSTR FROM DELETED))\r\n";

			// without CONTENT field, the binary data has to be deleted
			if (!aClass.HasProperty("CONTENT"))
			{
				triggerSrc += "DECLARE aCursor CURSOR LOCAL FAST_FORWARD FOR (SELECT BINDATA FROM DELETED WITH (NOLOCK))\r\n" +
				              "OPEN aCursor\r\nFETCH NEXT FROM aCursor INTO @GUID\r\n" +
				              "WHILE (@@FETCH_STATUS = 0)\r\nBEGIN\r\nDELETE FROM ALFA_BINDATA WHERE BINDATAGUID = @GUID\r\nFETCH NEXT FROM aCursor INTO @GUID\r\n" +
				              "END;\r\nCLOSE aCursor\r\nDEALLOCATE aCursor\r\n";
			}

			// Error handling matches CreateClassIntegrityTrigger: re-raise with the trigger name
			// and line number.
			triggerSrc = triggerSrc + "END\r\n" +
			             "END TRY\r\nBEGIN CATCH\r\n" +
			             "DECLARE @ErrorMessage NVARCHAR(4000);\r\n" +
			             "DECLARE @ErrorSeverity INT;\r\n" +
			             "DECLARE @ErrorState INT;\r\n" +
			             "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
			             "SET @ErrorMessage = '" + opTriggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
			             "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\nEND CATCH;";

			ExecuteSql(triggerSrc);
		}

		/// <summary>
		/// Creates all triggers for relations that check the integrity of the relations.
		/// </summary>
		public override void CreateRelationsIntegrityTrigger()
		{
		}

		/// <summary>
		/// Sums max_length over all columns of the table as a row-size figure; a missing table
		/// gives NULL, returned as 1. Columns declared MAX report -1 in sys.columns and so lower
		/// the sum.
		/// </summary>
		public override int GetTableRowMaxLength(string dbTableName)
		{
			// does not work if there are ordinal columns added after other local columns
			var max_length = ExecuteScalar("select sum(max_length) from sys.columns where object_id = object_id('" + dbTableName + "')");
			var retval = 1;
			if (!(max_length is DBNull))
				retval = Convert.ToInt32(max_length);

			return retval;
		}

		/// <summary>
		/// Looks lcid up in _collationsNamesMap, so 1049 gives "COLLATE Cyrillic_General_CI_AS"; an
		/// LCID not in the map gives an empty string and the caller adds no clause.
		/// </summary>
		public override string GetCollateClause(int lcid)
		{
			if (_collationsNamesMap.TryGetValue(lcid, out var collationName))
			{
				// visual examples :
				// SQL_Latin1_General_CP850_CI_AS ==> SQL_Latin1_General_CP437_CI_AS
				// ('©' == '?') ==> (TRUE)
				// SQL_Latin1_General_CP1251_CI_AS ==> Cyrillic_General_CI_AS
				// ('¤' == '?') ==> (TRUE)
				// SQL_Latin1_General_CP437_CI_AS ==> SQL_Latin1_General_CP850_CI_AS
				// ('¶' == '?') ==> (TRUE)
				return "COLLATE " + collationName;
			}

			// this should not happen for Data Langs because foreign key constraint
			return string.Empty;
		}

		/// <summary>
		/// Wraps a field expression in CONVERT to NVARCHAR, sized per value type, while String
		/// fields come back unchanged. For a Date field F the result is CONVERT(NVARCHAR(11), F,
		/// 103), and types not listed, such as Real, use NVARCHAR(MAX).
		/// </summary>
		public override string GetConvertToUnicodeStringQueryExpression(string fieldExpression, AlfaValueType valueType)
		{
			if (valueType == AlfaValueType.String)
			{
				// no need
				return fieldExpression;
			}

			var exp = new StringBuilder("CONVERT(");

			// for now, lets limit to first 20 characters (cut the rest) (max double is 1.79E+308 (25-26 characters) which is 66 symbols with quotes, currencies can be very long (around 30).
			string typeAndStrFliedLen = valueType switch
			{
				AlfaValueType.String => fieldExpression,
				AlfaValueType.RefStr_ => "NVARCHAR(20), " + fieldExpression,
				AlfaValueType.Integer => "NVARCHAR(22), " + fieldExpression,
				AlfaValueType.Date => "NVARCHAR(11), " + fieldExpression + ", 103",
				AlfaValueType.DateTime => "NVARCHAR(27), " + fieldExpression + ", 131",
				AlfaValueType.Boolean => "NVARCHAR(20), " + fieldExpression,
				AlfaValueType.Money => "NVARCHAR(MAX), " + fieldExpression,
				_ => "NVARCHAR(MAX), " + fieldExpression,
			};

			// MS SQL docs for implicit conversion
			// https://docs.microsoft.com/en-us/sql/t-sql/functions/cast-and-convert-transact-sql
			// for format:
			// https://docs.microsoft.com/en-us/sql/t-sql/functions/cast-and-convert-transact-sql?view=sql-server-ver15#date-and-time-styles
			exp.Append(typeAndStrFliedLen).Append(")");
			return exp.ToString();
		}

		/// <summary>
		/// Gives the right-hand side of an IN: null or no references give the empty-string literal,
		/// one reference gives its ToSqlString, and more give a STRING_SPLIT subquery, so
		/// references R1 and R2 give select [value] from STRING_SPLIT('R1,R2', ','). STRING_SPLIT
		/// needs database compatibility level 130 or higher.
		/// </summary>
		public override string GetInExpressionForAlfaReferenceList(IEnumerable<AlfaReference> alfaRefs)
		{
			string result = "''";

			if (alfaRefs != null)
			{
				var refs = alfaRefs.ToList();
				if (refs.Count == 1)
				{
					result = refs[0].ToSqlString();
				}
				else if (refs.Count > 1)
				{
					// split by comma, valid for SQL server 2016+
					result = "select [value] from STRING_SPLIT('" + string.Join(",", alfaRefs.Select(r => r.ToRefString())) + "', ',')";
				}
			}

			return result;
		}

		/// <summary>
		/// Turns the references into a multi-row VALUES list, each element's ToSqlString inside its
		/// own parentheses, separated by commas.
		/// </summary>
		private string ReferenceSequenceAsInsertValues(IEnumerable<AlfaReference> source)
		{
			return new StringBuilder(" VALUES (")
			   .AppendJoin("),(", source.Select(el => el.ToSqlString()))
			   .Append(")")
			   .ToString();
		}

		/// <summary>
		/// SQL Server implementation of creating a temp table to store the operand values.
		/// </summary>
		/// <param name="values">The in Operator First operand values, an AlfaReference.</param>
		/// <param name="tempTableEnding">The temp table name. Please provide transactionid for unique table name for transaction if table should be used in later queries. Leave null for guid.</param>
		/// <param name="bGeneratePrimaryKey">Whether to generate primary key.</param>
		/// <returns>The temporary table query and the table name.</returns>
		public override (string, StringBuilder) GetTemporaryTableQuery(IEnumerable<AlfaReference> values, string tempTableEnding, bool bGeneratePrimaryKey = false)
		{
			// The table variable is named '@' plus tempTableEnding, or the current transactionID
			// when none is given; being a table variable, it exists only within the batch that
			// runs the returned SQL.
			string tableName = "@" + (tempTableEnding ?? transactionID);

			// SQL Server bulk arguments limit is 10_000
			// using 1000 for smaller chunks to question a little less the DB
			int chunkSize = 1000;

			var primaryKeyConstraint = string.Empty;
			if (bGeneratePrimaryKey)
			{
				primaryKeyConstraint = " PRIMARY KEY ";
			}

			// The single VALUE column is VARCHAR(20); when it is the primary key, duplicate
			// references in values make the INSERT fail.
			var initialSql = new StringBuilder("DECLARE ").Append(tableName).Append(" TABLE (VALUE VARCHAR(20)").Append(primaryKeyConstraint).AppendLine(");");
			// Values are inserted in chunks of 1000, also the most rows one VALUES list may hold
			// in an INSERT, so 2500 references give three INSERT statements of 1000, 1000 and 500
			// rows; no values give only the DECLARE and a trailing semicolon.
			foreach (var chunk in values.Chunk(chunkSize))
			{
				var settingValues = ReferenceSequenceAsInsertValues(chunk);
				initialSql.Append("INSERT INTO ").Append(tableName).AppendLine(settingValues);
			}

			initialSql.AppendLine(";");
			return (tableName, initialSql);
		}
		#endregion
	}
}
