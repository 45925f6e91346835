/*
 * Implements the SQL Server version of AlfaDatabase. It builds connection strings, sets database
 * options, generates DDL for class tables, indexes, triggers, stored procedures and a validation
 * function, and switches the session between admin, runtime and read-only users with EXECUTE AS
 * and REVERT. Most statements are assembled as text and run through the inherited ExecuteSql,
 * ExecuteReader or ExecuteNonQuery, while queries read through an AlfaDbReader from CreateReader,
 * which replaces one shared DbReader on each call. State lives in inherited fields such as conn,
 * trans, alias, version, usageMode and commandTimeOut; ReadVersion sets version, which several DDL
 * branches test, and StartTransactionInternal must precede EndTransactionInternal. Maintenance
 * locking uses the RESTRICTED_USER/MULTI_USER database state in read-write mode and the DBSTATE
 * column of ALFADBSYS in read-only mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using QuanoLix;
using AlfaCore;
using AlfaCore.DB;
using AlfaCore.SystemDiagnostic;


namespace EvdeLio 
{
	/// <summary>
	/// SQL database implementation for MS SQL Server
	/// </summary>
	public class AlfaSqlDatabase : AlfaDatabase 
	{
		/// <summary>
		/// Login-less database user impersonated by UseAsUser and SetReadOnlyMode(false);
		/// CreateDriverSpecificObjects drops and recreates it with reader, writer and DDL roles
		/// plus EXECUTE.
		/// </summary>
		private const string DB_RUNTIME_USERNAME = @"AlfaRuntimeUser";
		/// <summary>
		/// Read-only counterpart impersonated by SetReadOnlyMode(true); it only gets the
		/// db_datareader role.
		/// </summary>
		private const string DB_READONLY_USERNAME = @"AlfaReadOnlyUser";
		/// <summary>
		/// Set once SetRestrictedMode has locked the database and cleared by a successful
		/// ReleaseRestrictedMode; IsDBLocker exposes it.
		/// </summary>
		private bool _bRestrictedMode;
		/// <summary>
		/// Constructor
		/// </summary>
		public AlfaSqlDatabase() 
		{
            // CreateCommandObject copies this value onto every command, and for SqlCommand a
            // timeout of 0 means wait without limit.
            commandTimeOut = 0;			
		}

		/// <summary>
		/// Check Database Running:
		/// </summary>
		/// <param name="aConnString"></param>
		public override IDbConnection CheckDbRunning(string aConnString)
		{            
            // Opens a separate connection to probe the server. Any failure is swallowed and
            // reported as null; on success the open connection is returned and the caller must
            // close it.
            try
            {
                // CreateConnectionObject also sets trans to null, so probing drops this object's
                // transaction reference.
                var conn = this.CreateConnectionObject(aConnString) as System.Data.SqlClient.SqlConnection;                
                conn.Open();
                return conn;
            }
            catch 
            {
                return null;
            }
        }
		/// <summary>
		/// Ping:
		/// </summary>
		/// <returns></returns>
		public override bool Ping()
		{
			// Runs SELECT 1 on the current connection. Any exception is logged under the
			// closed-connection message and yields false, and the command is disposed either way.
			IDbCommand cmd = CreateCommandObject("Select 1");
			try
			{
				cmd.ExecuteScalar();
			}
			catch(Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database,Tr.Translate("Trying to access closed connection."),ex,false);
				return false;
			}
			finally
			{
				cmd?.Dispose();
			}
			return true;
		}
		/// <summary>
		/// Get connection string:
		/// </summary>
		/// <param name="anAlias"></param>
		/// <returns></returns>
		public override string GetConnectionString(AlfaMSAlias anAlias) 
		{
			// Builds the connection string from the alias through SqlConnectionStringBuilder, so
			// values are quoted by the builder rather than by hand.
			System.Data.SqlClient.SqlConnectionStringBuilder cs = new System.Data.SqlClient.SqlConnectionStringBuilder();

			// Only the exact empty string is rejected here, before any key is set.
			if(anAlias.DatabaseName == "")
			{
				string sMsg = Tr.Translate("The database name is empty.");
				throw new Exception(sMsg);
			}

			// An empty path leaves DataSource unset in the builder.
			if(anAlias.DatabasePath != "") 
			{
				cs.DataSource = anAlias.DatabasePath;
			}
			if(anAlias.DatabaseName != "")
			{
				cs.InitialCatalog = anAlias.DatabaseName;
			}
			// With pooling off, each Close really closes the physical connection instead of
			// returning it to a pool.
			cs.Pooling = false;

            //  IntegratedSecurity as user authentication if connection string has no username and password.
            if (string.IsNullOrEmpty(anAlias.DatabaseUserName))
            {
                cs.IntegratedSecurity = true;
            }
            else
            {
                // A user name made only of spaces reaches this branch but is not used, so neither
                // UserID nor IntegratedSecurity is set. A password is added only when it is not
                // blank.
                if (anAlias.DatabaseUserName != null &&
                !anAlias.DatabaseUserName.Trim().Equals(""))
                {
                    cs.UserID = anAlias.DatabaseUserName;

                    if (anAlias.DatabaseUserPassword != null &&
                    !anAlias.DatabaseUserPassword.Trim().Equals(""))
                    {
                        cs.Password = anAlias.DatabaseUserPassword;
                    }
                }
            }
			// connTimeOut and id come from the base class. id is sent to the server as the
			// workstation id and is also the key PrepareTransaction writes as ALFA_WSID.
			cs.ConnectTimeout = connTimeOut;
			cs.WorkstationID = id;						
			cs.Encrypt = anAlias.EncryptConnection;
			cs.AsynchronousProcessing = false;

			// For example, path SRV1, name DB1, no user and encryption off give a string with Data
			// Source=SRV1, Initial Catalog=DB1, Integrated Security=True, Pooling=False and
			// Encrypt=False, plus the timeout, workstation and asynchronous-processing keys.
			string sCS = cs.ToString();			
			return sCS;
		}

		/// <summary>
		/// Prepare database for Briritor operations:
		/// </summary>
		public override void PrepareDatabaseForBriritorOperations() 
		{
			// Each option is set in its own try block, so a failing step is only logged at debug
			// level and the later steps still run.
			try 
			{
				SetReadCommitedSnapshot();
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			// Snapshot isolation and recursive triggers are only set for read-write access; for
			// read-only access the read-committed-snapshot step above also does nothing, so the
			// method changes nothing.
			if(AccessMode == DatabaseAccessMode.ReadWrite) 
			{
				// version is filled in by ReadVersion; ALLOW_SNAPSHOT_ISOLATION is requested only
				// for 2005 and above.
				if (version >= 2005) //ROW_VERSIONING available for SQL Server 2005 and above
				{
					try
					{
                        // The database name is bracket-quoted so that names with spaces or
                        // reserved words still parse.
                        ExecuteSql("ALTER DATABASE [" + this.alias.DatabaseName + "] SET ALLOW_SNAPSHOT_ISOLATION ON");
                    }
                    catch (Exception ex)
                    {
						LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
					}
                }
				try 
				{
					// RECURSIVE_TRIGGERS ON lets a trigger fire again when its own statements
					// change the same table; unlike snapshot isolation, it is set whatever the
					// version.
					ExecuteSql("ALTER DATABASE [" + this.alias.DatabaseName + "] SET RECURSIVE_TRIGGERS ON");
				} 
				catch(Exception ex) 
				{
					LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
				}
			}			
		}

		/// <summary>
		/// The Before Restore Database:
		/// </summary>
		public override void BeforeRestoreDatabase()
        {
            // Runs the same read-committed-snapshot step as preparation, but here an exception,
            // such as the other-connections error from CheckSingleConnection, reaches the caller.
            SetReadCommitedSnapshot();
        }

        /// <summary>
        /// Get global ID system part
        /// </summary>
        /// <returns></returns>
        public override AlfaDbSystemInfo GetGlobalIdSystemPart()
        {
            // IsAzureSql returns the server edition text in azureServerName, and the Azure branch
            // stores that text as the service name. Both helpers log their own errors and may
            // return null.
            AlfaDbSystemInfo info = null;
            string azureServerName;
            if (!this.IsAzureSql(out azureServerName))
            {
                info = this.GetSqlGlobalIdSystemPart();
            }
            else
            {
                info = this.GetAzureGlobalIdSystemPart(azureServerName);
            }
            return info;
        }

	    /// <summary>
	    /// Turns READ_COMMITTED_SNAPSHOT on only in read-write mode, on version 2005 or later, and
	    /// when sys.databases shows it off. CheckSingleConnection runs first and throws if another
	    /// session uses the database, because this ALTER only completes once it is the sole
	    /// connection.
	    /// </summary>
	    private void SetReadCommitedSnapshot()
	    {
		    if(AccessMode == DatabaseAccessMode.ReadWrite) 
		    {
			    if (version >= 2005) 
			    {    //ROW_VERSIONING available for SQL Server 2005 and above					
				    if (!IsReadCommitedSnapshotOn()) 
				    {
						if(alias != null)
						{
							CheckSingleConnection();
							ExecuteSql("ALTER DATABASE [" + alias.DatabaseName + "] SET READ_COMMITTED_SNAPSHOT ON");
						}
				    }
			    } 
		    }
	    }

		/// <summary>
		/// Doubles each single quote so the value can sit inside a '...' literal; for example it's
		/// becomes it''s. null stays null.
		/// </summary>
		private static string EscapeSqlLiteral(string aValue)
		{
			return aValue?.Replace("'", "''");
		}
		
		/// <summary>
		/// Reads every non-background process in sys.sysprocesses attached to this database, oldest
		/// login first, and throws as soon as a second row appears. The message names that second
		/// row's user and program, or ??? when a column is not found; with one row or none the
		/// method returns quietly.
		/// </summary>
		private void CheckSingleConnection()
		{
			if(this.alias == null)
				return;

			// db_name(dbid) is computed per process and cut to 50 characters, and dbid 0 maps to
			// NULL so such processes never match. The nolock hint lets the query read the view
			// without waiting on locks.
			string sSql = @"select * from (select *,substring(case when dbid = 0 then null when dbid <> 0 then db_name(dbid) end,1,50) as DBName from sys.sysprocesses with (nolock)) as d where d.DBName='" + 
				EscapeSqlLiteral(alias.DatabaseName) + @"' and status <> 'background' order by login_time";
			AlfaDbReader reader = null;
			try
			{
				reader = CreateReader();
				reader.Execute(sSql);
				int nn = 0;
				string sProgram = "???";
				string sUser = "???";
				while(reader.NextRecord())
				{
					nn ++;
					bool bNull;

					// A second record means another session shares the database.
					if(nn > 1)
					{
						int nxIndex = reader.GetFieldIndex("program_name");
						if(nxIndex != -1)
							sProgram = reader.GetStringField(nxIndex, out bNull).Trim();
						nxIndex = reader.GetFieldIndex("loginame");
						if(nxIndex != -1)
							sUser = reader.GetStringField(nxIndex, out bNull).Trim();

						throw new Exception(Tr.Translate("There are other connections to the database.") + "\r\n" +
							string.Format(Tr.Translate("User {0}."), sUser) + "\r\n" +
							string.Format(Tr.Translate("Program {0}."), sProgram) + "\r\n" +
							Tr.Translate("Operation can't be executed."));
					}
					// The first record's program and user are read but never reported; only a
					// second record leads to the exception.
					sProgram = "???";
					int nIndex = reader.GetFieldIndex("program_name");
					if(nIndex != -1)
						sProgram = reader.GetStringField(nIndex, out bNull).Trim();

					sUser = "???";
					nIndex = reader.GetFieldIndex("loginame");
					if(nIndex != -1)
						sUser = reader.GetStringField(nIndex, out bNull).Trim();
				}
			}
			finally
			{
				// Closing here releases the shared reader, which CreateReader would also close on
				// its next call.
				reader?.Close();
			}
		}

		/// <summary>
		/// Create PPA table
		/// </summary>		
		public override bool CreatePpaTable(string tableName)
		{
			// Creates a table with two NOT NULL nvarchar(40) columns, TESTUSERID and TESTROLEID.
			// tableName is inserted as given and there is no existence check, so an existing table
			// makes ExecuteNonQuery throw; otherwise the result is always true.
			IDbCommand cmd = CreateCommandObject();
			cmd.CommandType = CommandType.Text;                    
			cmd.CommandText = @"
	        CREATE TABLE " + tableName + @" (
	        	TESTUSERID [nvarchar](40) NOT NULL,
	        	TESTROLEID [nvarchar](40) NOT NULL,
	        )";
			cmd.ExecuteNonQuery();
			return true;
		}

        /// <summary>
        /// Delete table:
        /// </summary>
        /// <param name="aTableName"></param>
        /// <returns></returns>
        public override int DeleteTable(string aTableName) 
	{
		// Drops a table only if INFORMATION_SCHEMA.TABLES lists it. A dotted name is read as
		// [schema].table: the first and last characters of the schema part are stripped, so
		// [dbo].T1 looks up schema dbo and table T1, while the DROP uses the full original text.
		// This is the form GetAllTableNamesWithCreators produces for EmptyDatabase.
		string sSql;
		char[] nSep = {'.'};
		string[] aSchemaTableArray = aTableName.Split(nSep);
		if(aSchemaTableArray.Length > 1)
		{
			// Only the parts before and after the first dot are used for the lookup; a third part
			// would appear only in the DROP text.
			string sSchemaName = aSchemaTableArray[0].Remove(aSchemaTableArray[0].Length - 1, 1).Remove(0, 1);
			string sTableName = aSchemaTableArray[1];
            sSql = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = '" 
				+ sSchemaName + "' AND TABLE_NAME = N'" + sTableName 
				+ "') DROP TABLE " + aTableName;
		}
		else
		{
			// Without a dot, a table of that name in any schema satisfies the test.
			sSql = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'" 
				+ aTableName + "') DROP TABLE " + aTableName;
		}
		return base.ExecuteSql(sSql);
	}



    /// <summary>
    /// Returns true when sys.databases has a row for this database with
    /// is_read_committed_snapshot_on = 1; the first record is enough. A missing alias counts as
    /// off.
    /// </summary>
    private bool IsReadCommitedSnapshotOn()
    {
        if (alias == null)
            return false;

        string sSql = "select * from sys.databases where (name = '" + EscapeSqlLiteral(alias.DatabaseName) + "' and is_read_committed_snapshot_on = 1)";
        AlfaDbReader reader = null;

        try
        {
            reader = CreateReader();
            reader.Execute(sSql);

            while (reader.NextRecord())
            {
                return true;
            }
            return false;
        }
        finally
        {
            // Disposing here also frees the shared DbReader that CreateReader stored.
            reader?.Dispose();
        }
    }
		
		/// <summary>
		/// Get Database Collation:
		/// </summary>
		public override (string collationName , DatabaseCaseSensitive caseSensitive) GetDatabaseCollation()
		{
			// DATABASEPROPERTYEX gives one row, and the collation name decides case sensitivity by
			// substring. For example Latin1_General_CS_AS maps to CaseSensitive,
			// SQL_Latin1_General_CP1_CI_AS maps to CaseInsensitive, and a NULL value yields
			// Unspecified.
			string sSql = @"SELECT DATABASEPROPERTYEX('" + EscapeSqlLiteral(alias.DatabaseName) + @"' , 'Collation')";
			AlfaDbReader reader = null;

			try
			{
				reader = CreateReader();
				reader.Execute(sSql);

				while(reader.NextRecord())
				{
					bool bNull;
					string collation = reader.GetStringField(0, out bNull);
					DatabaseCaseSensitive caseSensitive = DatabaseCaseSensitive.Unspecified;
					if (!bNull && !string.IsNullOrWhiteSpace(collation))
					{
						// _CS is tested first, so a name containing both markers counts as case
						// sensitive.
						if (collation.Contains(@"_CS"))
							caseSensitive = DatabaseCaseSensitive.CaseSensitive;
						else if (collation.Contains(@"_CI"))
							caseSensitive = DatabaseCaseSensitive.CaseInsensitive;
					}
					return (collation, caseSensitive);
				}                
			}
			finally
			{
				reader?.Dispose();
			}
			// Reached only when the query returns no row.
			return ("",DatabaseCaseSensitive.Unspecified);
		}

		/// <summary>
		/// Is Database Connection Open:
		/// </summary>
		/// <returns></returns>
		public override bool IsOpen() 
		{

			// Reports only the client-side ADO.NET state of conn. A connection lost on the server
			// side is not noticed until a command runs, which is what Ping does.
			if(conn == null) 
			{
				return false;
			} 
			return conn.State == ConnectionState.Open;
		}
		/// <summary>
		/// Prepare for batch operations:
		/// </summary>
		public override void PrepareForBatchOperations()
		{
			//Do nothing
		}
		
		/// <summary>
		/// Prepare transaction:
		/// </summary>
		public override string PrepareTransaction()
		{
			// Records this workstation's current transaction in the audit transaction table and
			// returns a new GUID for it. Without a workstation id it returns an empty string and
			// writes nothing.
			if(id == "") 
			{
				return "";
			}
			// A blank user name is replaced in the field itself, so later calls also see BRIRITOR.
			if (userName == "")
				userName = "BRIRITOR";
			
			// The returned ID is generated locally; the server transaction id stored in
			// transactionID is a separate value.
			string aTransactionID = AlfaGuid.New();
			bool bSuccess = false;
			try 
			{				
				// The upsert runs in its own short transaction, which EndTransactionInternal in
				// the finally block commits or rolls back depending on bSuccess.
				StartTransactionInternal();
				transactionID = this.trans.GetTransactionId();
				// Placeholders: {0} audit table, {1} workstation id, {2} new GUID, {3} user name,
				// {4} current time as an SQL literal, {5} reopenCount. Nothing happens if the
				// table does not exist; an existing row for the workstation is updated, otherwise
				// a new row with a creation date is inserted.
				string sSql = "IF OBJECT_ID('{0}', 'U') IS NOT NULL begin IF EXISTS (SELECT * FROM {0} WHERE ALFA_WSID = '{1}')" +
					"\r\nBEGIN UPDATE {0} SET ALFA_TR = '{2}', ALFA_USER = '{3}', RP_COUNT = {5} WHERE ALFA_WSID = '{1}' END" +
					"\r\nELSE INSERT INTO {0} (ALFA_WSID, ALFA_USER, ALFA_TR, CREATION_DATE, RP_COUNT) VALUES ('{1}',N'{3}','{2}',{4},{5}) end;";
				                  
				// DateTime.Now is local time, rendered for the current driver type by
				// AlfaSql.GetDateTimeSql.
				sSql = string.Format(sSql, 
                    auditTrTable,
                    id,
				    aTransactionID,
				    AlfaSql.GetSqlString(userName),
				    AlfaSql.GetDateTimeSql(DateTime.Now, driverType), 
                    reopenCount);

				ExecuteSql(sSql);
				bSuccess = true;
			} 
			finally 
			{
				try 
				{
					// An error while ending the transaction is only logged, so the GUID is still
					// returned. An error from the upsert itself still propagates after this block.
					EndTransactionInternal(bSuccess);
				} 
				catch(Exception ex) 
				{
					LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
				}			
			}			
			return aTransactionID;
		}

        /// <summary>
        /// Begins a transaction on conn at the default isolation level and caches its id. If
        /// BeginTransaction fails while the connection is not open, the error becomes
        /// DB_CONNECTION_CLOSED; in both cases the exception is stored in lastException before it
        /// propagates.
        /// </summary>
        public override void StartTransactionInternal()
        {
            try
            {
                // Once trans is set, every command made by CreateCommandObject is enlisted in it.
                trans = conn.BeginTransaction();                
                transactionID = trans.GetTransactionId();
            }
            catch (Exception ex)
            {
                if (conn.State != ConnectionState.Open)
                {
                    lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                    throw lastException;
                }
                lastException = ex;
                throw;
            }
        }
        /// <summary>
        /// Same as the overload above, with the given isolation level.
        /// </summary>
        public override void StartTransactionInternal(IsolationLevel anIsolationLevel)
        {
            try
            {
                trans = conn.BeginTransaction(anIsolationLevel);
                transactionID = trans.GetTransactionId();
            }
            catch (Exception ex)
            {
                if (conn.State != ConnectionState.Open)
                {
                    lastException = new AlfaDBException(AlfaError.DB_CONNECTION_CLOSED);
                    throw lastException;
                }
                lastException = ex;
                throw;
            }
        }
		/// <summary>
		/// Create instance table:
		/// </summary>
		/// <param name="aClass"></param>
		/// <param name="aTableName"></param>
		/// <param name="bCreatePrimaryKey"></param>
		public override void CreateInstanceTable(AlfaClass aClass, string aTableName, bool bCreatePrimaryKey) 
		{
			// Rebuilds the class table from scratch: any table of that name is dropped first, so
			// its rows are lost.
			DeleteTableIfExists(aTableName);
			string sSql = "CREATE TABLE " + aTableName + " (";
			// Fixed leading columns: REFSTR varchar(20) NOT NULL and INSTGUID varchar(33) allowing
			// NULL.
			sSql += "REFSTR " + GetColumnTypeSqlName(AlfaDbColumnType.String, 20, false) + ",";
			sSql += "INSTGUID " + GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true) + ",";
			AlfaPropertyArray classProps = aClass.GlobalProperties;
			string sTableComment = "";
		    // The data cultures decide how many per-language copies a translatable or rich-text
		    // column gets.
		    AlfaIntArray dataLcids = ModelSource.SourceManager.MultiCultureManager.DataCultures;
			for(int i = 0; i < classProps.Count; i++) 
			{
				AlfaProperty property = classProps[i];
				// Non-persistent and static properties get no column, and neither do single
				// relations that have reference support.
				if(!property.IsPersistent) 
				{
					continue;
				}
                if (property.IsStatic)
                    continue;
				if(property.HasRefSupport && property.Type == AlfaValueType.SingleRelation)
					continue;
				
				// Size is only used for plain strings, which get one extra character: size 50
				// becomes NVARCHAR(51), and size 0 becomes NVARCHAR(1).
				int nLength = property.Size;
				string sDBFieldName = aClass.DBFieldName( property );
				string sType = "";
				// Every column built in this switch allows NULL. References use varchar(33) like
				// INSTGUID, Guid values varchar(20) like REFSTR, date, time and timespan values
				// DATETIME, Text NVARCHAR(513), and array, relation and large values the Text
				// type, which is NVARCHAR(max) from version 2005 on and NTEXT below it.
				switch(property.Type) 
				{
					case AlfaValueType.Integer:
						sSql += sDBFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true ) + ",";
						break;
					case AlfaValueType.Real:
						sSql += sDBFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true ) + ",";
						break;
					case AlfaValueType.String:
						sType = GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, nLength + 1, true);
						sSql += sDBFieldName + " " + sType + ",";
						break;
					case AlfaValueType.Reference:
						sType = GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true);
						sSql += sDBFieldName + " " + sType + ",";
						break;
					case AlfaValueType.Guid:
						sSql += sDBFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.String, 20, true ) + ",";
						break;
					case AlfaValueType.TimeSpan:
					case AlfaValueType.Time:
					case AlfaValueType.Date:
						sSql += sDBFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true ) + ",";
						break;
					case AlfaValueType.Boolean:
						sSql += sDBFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true ) + ",";
						break;
					case AlfaValueType.StringArray:
						sType = GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
						sSql += sDBFieldName + " " + sType + ",";
						break;
					case AlfaValueType.EnumSet:
						sType = GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
						sSql += sDBFieldName + " " + sType + ",";
						break;
					case AlfaValueType.Text:
						sSql += sDBFieldName + " " + GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 513, true) + ",";
						break;
					case AlfaValueType.SingleRelation:
						sType = GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
						sSql += sDBFieldName + " " + sType + ",";
						break;

					case AlfaValueType.ByteArray:
					case AlfaValueType.File:
					case AlfaValueType.RefImage:
					case AlfaValueType.Picture:
					case AlfaValueType.Memo:
					case AlfaValueType.RichText:
						sType = GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
						sSql += sDBFieldName + " " + sType + ",";
						break;

					// Any type not listed above becomes an IMAGE column.
					default:
						sType = GetColumnTypeSqlName(AlfaDbColumnType.Blob, 0, true);
						sSql += sDBFieldName + " " + sType + ",";
						break;
				}

				// A translatable property adds one column per data culture, named field_LCID with
				// the same type as sType; for NAME with cultures 1031 and 1033 this adds NAME_1031
				// and NAME_1033.
				if(property.IsTranslatable) 
				{
					// Add the DB field for each supported language
					for (int j = 0; j < dataLcids.Count; j++)
						sSql += sDBFieldName + "_" + dataLcids[j].ToString() + " " + sType + ",";
				}
                // Rich-text field names come from DBSchemeManager.GetRichTextFieldNames, using the
                // default culture, or the first MM culture when the default is the invariant
                // culture.
                if (aClass.GetEffectiveHasRichText(property))
                {
                    int defaultLcid = base.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                    if (defaultLcid == System.Globalization.CultureInfo.InvariantCulture.LCID && base.ModelSource.MultiCultureManager.MMCultures?.Count > 0)
                        defaultLcid = base.ModelSource.MultiCultureManager.MMCultures[0].BaseCulture;
                    sSql += string.Join(
                        "",
                        DBSchemeManager.GetRichTextFieldNames(
                                sDBFieldName,
                                dataLcids,
                                property.IsTranslatable,
                                defaultLcid
                            )
                            .Select(fName => fName + " " + sType + ",")
                    );
                }
            }
            // TORLAFEN_INSTID is the only NOT NULL column here, and it is the one the primary key
            // uses.
            sSql += "MANDATEMASK " + GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ",";
            // ALFA_INSTID is a NOT NULL integer and is written without a trailing comma, so the
            // constraint text must start with its own comma.
            sSql += "ALFA_INSTID " + GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, false) + " ";
            if (bCreatePrimaryKey) 
			{
				sSql += ", ";
				string sKeyName = aClass.DBPrimaryKey;
                // The constraint takes the class's DBPrimaryKey name and covers ALFA_INSTID alone.
                sSql += "CONSTRAINT " + sKeyName + " PRIMARY KEY (ALFA_INSTID)";
            }

			sSql += ")";
			if(sTableComment.Length > 0) sSql += sTableComment;
			ExecuteSql(sSql);

			// With a primary key the table also gets an index on REFSTR named
			// CLASS_KEY_<classId>_REF, which GetClassTableSecondaryIndexes leaves out by its
			// prefix. A failure to create it is only logged.
			if(bCreatePrimaryKey) 
			{
				sSql = string.Format("CREATE INDEX CLASS_KEY_{0}_REF ON {1} (REFSTR)", aClass.Id, aTableName);
				try
				{
					ExecuteSql(sSql);
				}
				catch(Exception ex) 
				{
					LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
				}
			}
		}
        /// <summary>
        /// Gets all class table secondary indexes
        /// </summary>
        /// <param name="aTableName"></param>
        /// <returns></returns>
        public override AlfaStrArray GetClassTableSecondaryIndexes(string aTableName)
        {
            // Reads the Indexes schema collection of SqlConnection.GetSchema and keeps every
            // constraint_name that does not start with CLASS_KEY. Errors here reach the caller.
            AlfaStrArray indexNamesKeys = new AlfaStrArray();

            // Restrictions are catalog, schema and table; the two nulls leave catalog and schema
            // open, so tables of that name in any schema match.
            string[] restrictions = { null, null, aTableName };
            DataTable dt = ((System.Data.SqlClient.SqlConnection)conn).GetSchema("Indexes", restrictions);
            foreach (DataRow row in dt.Rows)
            {
                // The inner loop only finds the constraint_name column and stops there.
                foreach (DataColumn col in dt.Columns)
                {
                    string key = col.ColumnName;
                    string value = row[col].ToString();
                    if (key == @"constraint_name")
                    {
                        if (!value.StartsWith("CLASS_KEY"))
                            indexNamesKeys.Add(value);
                        break;
                    }
                }
            }             
            return indexNamesKeys;
        }
        #region GetClassAuditIndexes
        /// <summary>
        /// Gets all class audit indexes
        /// </summary>
        /// <param name="aTableName"></param>
        /// <returns></returns>
        public override AlfaStrArray GetClassAuditIndexes(string aTableName)
        {
            // Same lookup as the secondary-index query, keeping only names that start with AUC_.
            // Any error is logged and the names gathered so far are returned. The AU_<id>_KEY
            // indexes from CreateAuditSysIndexes do not start with AUC_, so they are not returned.
            AlfaStrArray indexNamesKeys = new AlfaStrArray();

            try
            {
                string[] restrictions = {null, null, aTableName };
                DataTable dt = ((System.Data.SqlClient.SqlConnection)conn).GetSchema("Indexes", restrictions);
                foreach( DataRow row in dt.Rows)
                {
                    foreach( DataColumn col in dt.Columns)
                    {
                        string key = col.ColumnName;
                        string value = row[col].ToString();
                        if(key == "constraint_name")
                        {
                            if (value.StartsWith("AUC_"))
                            {
                                indexNamesKeys.Add(value);
                            }
                            break;
                        }
                    }
                }
            }
            catch(Exception ex) 
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }

            return indexNamesKeys;
        }
        #endregion

        /// <summary>
        /// Enable trigger:
        /// </summary>
        /// <param name="aTableName"></param>
        /// <param name="aTriggerName"></param>
        /// <param name="bFlag"></param>
        public override void EnableTrigger(string aTableName, string aTriggerName, bool bFlag) 
		{
            // The trigger is enabled or disabled only if OBJECT_ID finds a trigger of that name,
            // so an unknown name does nothing and raises no error.
            if (bFlag)
            {
                string sSql;
                string sCondition;

                sCondition = "IF OBJECT_ID('" + aTriggerName + "', 'TR') IS NOT NULL  ENABLE TRIGGER " + aTriggerName + " ON " + aTableName;
                sSql = sCondition;
                ExecuteSql(sSql);
            }
            else
            {
                string sSql;
                string sCondition;

                sCondition = "IF OBJECT_ID('" + aTriggerName + "', 'TR') IS NOT NULL  DISABLE TRIGGER " + aTriggerName + " ON " + aTableName;
                sSql = sCondition;
                ExecuteSql(sSql);

            }
		}

		/// <summary>
		/// Create trigger:
		/// </summary>
		/// <param name="aClass"></param>
		public override void CreateClassIntegrityTrigger(AlfaClass aClass) 
		{
			// Drops the existing trigger, then builds one AFTER DELETE trigger from the class's
			// integrity info and relations. ALFA_IDOCUMENT gets its own fixed trigger instead.
			DeleteClassIntegrityTrigger(aClass);
			if (aClass.Name.Equals("ALFA_IDOCUMENT"))
			{
				CreateIDocumentIntegrityTrigger(aClass);
				return;
			}
			// Each integrity entry deletes rows of a referring class whose persistent Guid-typed
			// properties hold a deleted REFSTR. An entry is skipped when it names a master class
			// that is not a parent of this class, when its class is not found, or when that class
			// has no table.
			IntegrityInfoArray intInfo = aClass.GetFullIntegrityInfo();
			StringBuilder sbSql = new StringBuilder(128);
			for (int i = 0 ; i < intInfo.Count ; i++) 
			{
				IntegrityInfo info = intInfo[i];
				if(!String.IsNullOrEmpty( info.MasterClassName ) && !aClass.HasParent(info.MasterClassName ) )
					continue;

				AlfaClass refClass = modelSource.FindClassByName(info.ClassName);
				if(refClass == null)
					continue;
				if(!refClass.HasTable)
					continue;
				AlfaStrArray fields = new AlfaStrArray();
				for(int j = 0; j < info.PropNames.Count; j++) 
				{
					AlfaProperty property = refClass.GetProperty(info.PropNames[j]);
					if(property == null || property.IsStatic || !property.IsPersistent)
						continue;
					if(property.Type != AlfaValueType.Guid)
						continue;
					fields.Adjoin(refClass.DBFieldName(property));
				}

				// Builds one DELETE per referring class with its conditions joined by OR; fields
				// F1 and F2 of table T give DELETE FROM T WHERE (F1 IN (SELECT REFSTR FROM
				// DELETED) OR F2 IN (SELECT REFSTR FROM DELETED)).
				if(fields.Count > 0)
				{
					sbSql.Append(@"DELETE FROM " + refClass.DBTableName + @" WHERE (");
					for(int j = 0; j < fields.Count; j++) 
					{
						if(j > 0) 
						{
							sbSql.Append(@" OR ");
						}
						sbSql.Append(fields[j] + @" IN (SELECT REFSTR FROM DELETED)");
					}
					sbSql.Append(@")" + Environment.NewLine);
				}
			}	//Classes
			// With automatic reference integrity, RELATIONS rows from or to a deleted object are
			// removed, single-reference fields pointing to it are set to NULL, and reference-array
			// fields are handled by the cursor below.
			if(aClass.AutoRefIntegrity) 
			{
				sbSql.Append(@"DELETE FROM RELATIONS WHERE (FROMREF IN (SELECT REFSTR FROM DELETED) OR TOREF IN (SELECT REFSTR FROM DELETED))" + Environment.NewLine);
				ClassRelationInfoArray multiRelations = new ClassRelationInfoArray();
				for(int i = 0; i < aClass.RelationsInfo.Count; i++) 
				{
					ClassRelationInfo info = aClass.RelationsInfo[i];
					if (!info.IsRefArray) 
					{
						// basic relation
						sbSql.Append(@"UPDATE " + info.TableName + @" SET " + info.FieldName + @" = NULL WHERE " + info.FieldName + @" IN (SELECT REFSTR FROM DELETED)" + Environment.NewLine);
					} 
					else 
					{
						multiRelations.Add(info);
					}
				}

				// For each deleted REFSTR, REPLACE removes every occurrence of a space followed by
				// that REFSTR; with B2 deleted, ' A1 B2 C3' becomes ' A1 C3'.
				if(multiRelations.Count > 0) 
				{
					StringBuilder sb = new StringBuilder(64);
					sb.Append(@"BEGIN"+Environment.NewLine);
					// @A_DEL is declared once at the top of the trigger body.
					sb.Append(@"DECLARE aCur1 CURSOR LOCAL FAST_FORWARD FOR (SELECT REFSTR FROM DELETED)" + Environment.NewLine);
					sb.Append(@"OPEN aCur1" + Environment.NewLine);
					sb.Append(@"FETCH NEXT FROM aCur1 INTO @A_DEL" + Environment.NewLine);
					sb.Append(@"WHILE (@@FETCH_STATUS = 0)" + Environment.NewLine);
					sb.Append(@"BEGIN" + Environment.NewLine);
					for(int i = 0; i < multiRelations.Count; i++) 
					{
						ClassRelationInfo info = multiRelations[i];
						sb.Append(@"   UPDATE " + info.TableName + @" SET " + info.FieldName + @" = REPLACE(" + info.FieldName + ", ' ' + @A_DEL, '') WHERE " + info.FieldName + @" IS NOT NULL" + Environment.NewLine);
					}
					sb.Append("   FETCH NEXT FROM aCur1 INTO @A_DEL" + Environment.NewLine);
					sb.Append(@"END;" + Environment.NewLine);
					sb.Append(@"CLOSE aCur1" + Environment.NewLine);
					sb.Append(@"DEALLOCATE aCur1" + Environment.NewLine);
					sb.Append(@"END" + Environment.NewLine);
					sbSql.Append(sb);
				}
			}

			// If no rule produced a statement, no trigger is created; the old one has already been
			// dropped.
			if (string.IsNullOrWhiteSpace(sbSql.ToString()))
			{
				return;
			}

			string sTName = aClass.DBTableName;
            // Trigger names follow C<classId>_INTEGRITY, for example C42_INTEGRITY, the same
            // pattern the IDocument variant uses.
            string sTrigName = string.Format(@"C{0}_INTEGRITY", aClass.Id);
			StringBuilder sbAll = new StringBuilder(128);
			sbAll.Append(@"CREATE TRIGGER " + sTrigName + @" ON " + sTName + Environment.NewLine + @"AFTER DELETE " + Environment.NewLine + "AS" + Environment.NewLine);
			// The body runs in TRY/CATCH, and the CATCH raises the error again with the trigger
			// name and line number prefixed, so the DELETE that fired the trigger fails with that
			// message.
			sbAll.Append("BEGIN TRY" + Environment.NewLine);
			sbAll.Append(@"DECLARE @A_DEL varchar(33)" + Environment.NewLine);
			// This guard skips all work when the DELETE removed no rows.
			sbAll.Append(@"IF (EXISTS(SELECT REFSTR FROM DELETED))" + Environment.NewLine);
			sbAll.Append(@"BEGIN" + Environment.NewLine);
			sbAll.Append(sbSql);
			sbAll.Append(@"END;" + Environment.NewLine);
			sbAll.Append(@"END TRY" + Environment.NewLine);
			sbAll.Append(@"BEGIN CATCH" + Environment.NewLine);
			sbAll.Append(@"DECLARE @ErrorMessage NVARCHAR(4000);" + Environment.NewLine);
			sbAll.Append(@"DECLARE @ErrorSeverity INT;" + Environment.NewLine);
			sbAll.Append(@"DECLARE @ErrorState INT;" + Environment.NewLine);
			sbAll.Append(@"SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();" + Environment.NewLine);
			sbAll.Append(@"SET @ErrorMessage = '" + sTrigName + @" Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage" + Environment.NewLine);
			sbAll.Append(@"RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);" + Environment.NewLine);
			sbAll.Append(@"END CATCH;");

			string sSql = sbAll.ToString();
			ExecuteSql(sSql);
		}

		/// <summary>
		/// Create IDocument integrity trigger:
		/// </summary>
		/// <param name="aClass"></param>
		public override void CreateIDocumentIntegrityTrigger(AlfaClass aClass)
		{
			// Fixed trigger for ALFA_IDOCUMENT: it deletes RELATIONS rows of deleted documents
			// and, when the class has no CONTENT property, uses a cursor to delete the
			// ALFA_BINDATA rows whose BINDATAGUID matches each deleted BINDATA value. It drops no
			// existing trigger itself; CreateClassIntegrityTrigger does that before calling it.
			string sTName = aClass.DBTableName;
			string sTrigName = @"C" + aClass.Id + @"_INTEGRITY";
			string sSql = @"CREATE TRIGGER " + sTrigName + @" ON " + sTName + "\r\nAFTER DELETE \r\nAS\r\n";
			sSql += "DECLARE @GUID varchar(33)\r\n";
			sSql += "BEGIN TRY\r\nBEGIN\r\nDELETE FROM RELATIONS WHERE (FROMREF IN (SELECT REFSTR FROM DELETED) OR TOREF IN (SELECT REFSTR FROM DELETED))\r\n";

			if(!aClass.HasProperty("CONTENT"))
			{
			    sSql += "DECLARE aCursor CURSOR LOCAL FAST_FORWARD FOR (SELECT BINDATA FROM DELETED WITH (NOLOCK))\r\nOPEN aCursor\r\nFETCH NEXT FROM aCursor INTO @GUID\r\nWHILE (@@FETCH_STATUS = 0)\r\nBEGIN\r\nDELETE FROM ALFA_BINDATA WHERE BINDATAGUID = @GUID\r\nFETCH NEXT FROM aCursor INTO @GUID\r\nEND;\r\nCLOSE aCursor\r\nDEALLOCATE aCursor\r\n";
			}
			// Same CATCH handling as the generic integrity trigger: the error is raised again with
			// the trigger name and line number.
			sSql += "END\r\nEND TRY\r\nBEGIN CATCH\r\nDECLARE @ErrorMessage NVARCHAR(4000);\r\nDECLARE @ErrorSeverity INT;\r\nDECLARE @ErrorState INT;\r\nSELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\nSET @ErrorMessage = '" + sTrigName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\nRAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\nEND CATCH;";
			ExecuteSql(sSql);		
		}

        /// <summary>
        /// Create relations integrity trigger:
        /// </summary>
        public override void CreateRelationsIntegrityTrigger()
        {
        }

		/// <summary>
		/// Parse Params
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		protected override string ParseParams(IDbCommand cmd)
		{
			// Writes each parameter as name:value on its own line for logging. A value whose
			// parameter name contains PASSWORD in any case is masked, and a parameter that fails
			// to format is left out.
			if(cmd == null)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder();
			SqlCommand sqlCmd = (SqlCommand)cmd;
			foreach(SqlParameter param in sqlCmd.Parameters)
			{
				try 
				{
                    if (param.ParameterName.ToUpperInvariant().Contains(@"PASSWORD"))
                    {
                        sb.AppendLine(param.ParameterName+":************");
                    }
                    else
                    {
                        sb.AppendLine(String.Format("{0}:{1}", param.ParameterName, param.SqlValue));
                    }
				}
				catch
				{
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Get table row max lengtn:
		/// </summary>
		/// <param name="dbTableName"></param>
		/// <returns></returns>
		public override int GetTableRowMaxLength(string dbTableName)
		{
			// Sums max_length over the table's sys.columns entries; INTEGER (4) plus NVARCHAR(51)
			// (102) gives 106. For an unknown table the SUM is NULL, which arrives as DBNull, and
			// the result falls back to 1.
			object dbResult = ExecuteScalar("select sum(max_length) from sys.columns where object_id = object_id('" + dbTableName + "')");
			int nLength = 1;
			if(!(dbResult is DBNull))
				nLength= System.Convert.ToInt32(dbResult);
			return nLength;
		}
		/// <summary>
		/// Gets database error:
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public override Exception GetDatabaseError(Exception ex) 
		{
			// Replaces SqlException numbers with translated texts prefixed by the connection id:
			// 233, 18452 and 18456 share the credential message, 2 and 53 the server-not-running
			// message, 4060 invalid database and 10054 refused connection. Any other number keeps
			// the server message followed by the number.
			if(ex is SqlException) 
			{
				SqlException sqlEx = (SqlException)ex;
				string connectionMsg = "";
				switch(sqlEx.Number)
				{
					case 233:
						connectionMsg = Tr.Translate("The database connection has failed with the user name and password you have provided. Please review your user name, password, and user configuration if problems persist.");
						break;
					case 18452:
					case 18456:
						connectionMsg = Tr.Translate("The database connection has failed with the user name and password you have provided. Please review your user name, password, and user configuration if problems persist.");
						break;
					case 2:
						connectionMsg = Tr.Translate("Make sure that the database server service is running.\r\nContact your database administrator.");
						break;
					case 53:
						connectionMsg = Tr.Translate("Make sure that the database server service is running.\r\nContact your database administrator.");
						break;
					case 4060:
						connectionMsg = Tr.Translate("Invalid database.\r\nPlease contact your system administrator.");
						break;
					case 10054:
						connectionMsg = Tr.Translate("Database connection refused\r\nPlease contact your administrator.");
						break;
					default:
						connectionMsg = sqlEx.Message + "\r\nNumber: " + sqlEx.Number;
						break;
				}
				return new Exception("connectionID : " + ConnId + ", " + connectionMsg);
			}

			// An InvalidOperationException is reported as an uninitialised or incorrect alias; any
			// other exception is returned unchanged.
			if(ex is InvalidOperationException) 
			{
				string sMsg = Tr.Translate("The database alias parameters are incorrect or have not been initialized.");
				return new Exception(sMsg + " " + ex.Message);
			}
			return ex;
		}
		/// <summary>
		/// Use database as admin
		/// </summary>
		public override void UseAsAdmin() 
		{
			// REVERT ends the impersonation that UseAsUser started. Because it only acts in User
			// mode, from ReadOnlyUser mode neither this method nor UseAsUser changes anything;
			// only SetReadOnlyMode leaves that mode.
			if(usageMode == UsageModes.User) 
			{
				string sSql = @"REVERT;";
				ExecuteSql(sSql);
				usageMode = UsageModes.Admin;
			}
		}

        /// <summary>
        /// Use database as user
        /// </summary>
        public override void UseAsUser()
        {
            // Impersonates the runtime user only from Admin mode. EXECUTE AS contexts stack, and
            // the mode check keeps this at one level.
            if (usageMode == UsageModes.Admin)
            {
                string sSql = @"EXECUTE AS user = N'" + DB_RUNTIME_USERNAME + "'";
                ExecuteSql(sSql);
                usageMode = UsageModes.User;
            }
        }

        /// <summary>
        /// Set as read only access
        /// </summary>
        public override void SetReadOnlyMode(bool bReadOnly)
        {
            // Reverts one impersonation level first, whatever usageMode says, then impersonates
            // the read-only or runtime user; it never returns to Admin.
            ExecuteSql("REVERT;");
            if (bReadOnly)
            {
                string sSql = @"EXECUTE AS user = N'" + DB_READONLY_USERNAME + "'";
                ExecuteSql(sSql);
                usageMode = UsageModes.ReadOnlyUser;
            }
            else
            {
                string sSql = @"EXECUTE AS user = N'" + DB_RUNTIME_USERNAME + "'";
                ExecuteSql(sSql);
                usageMode = UsageModes.User;
            }
        }

		/// <summary>
		/// Init connection settings:
		/// </summary>
		protected override void InitConnectionSettings() 
		{
			// Reads the server version, then sets the DMY date format; both steps only log
			// failures, and without an alias only the version is read.
			try 
			{
				ReadVersion();
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			if (alias == null)
				return;
			try 
			{
				SetDataFormat();
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
		}

		/// <summary>
		/// Delete procedure
		/// </summary>
		/// <param name="procedureName"></param>
		/// <returns></returns>
		public int DeleteProcedure(string procedureName)
		{
			// Drops a procedure if sys.procedures lists that name; the text passes through
			// GetDriverSpecificSql first, and the result is ExecuteSql's return value.
			string sSql = @"IF EXISTS(SELECT 1 FROM sys.procedures 
            WHERE Name = '" + procedureName + @"')
            BEGIN
                DROP PROCEDURE " + procedureName + @"
            END";
			sSql = this.GetDriverSpecificSql(sSql);
			int nRet = this.ExecuteSql(sSql);
            return nRet;
        }
        /// <summary>
        /// Create Audit Sys Indexes
        /// </summary>
        /// <param name="aClass">Class</param>
        public override void CreateAuditSysIndexes(AlfaClass aClass)
        {
			// Creates three indexes on the audit table: AU_<id>_KEY on (AUDIT_TR, REFSTR),
			// AU_<id>_KEY1 on (AUDIT_TIME2, REFSTR) and AU_<id>_KEY2 on (ALFA_INSTID). Each runs
			// only if GetIndexNotExistsCondition finds no index of that name, so an existing index
			// is kept even if its columns differ, and each failure is only logged.
			string xName = string.Format("AU_{0}_KEY", aClass.Id);
            System.Text.StringBuilder sbSql = GetIndexNotExistsCondition(aClass, xName);
			sbSql.AppendLine(string.Format("CREATE INDEX {0} ON {1} (AUDIT_TR,REFSTR)", xName, aClass.AuditTableName));
			try
			{
				ExecuteSql(sbSql.ToString());
			}
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}

			xName = string.Format("AU_{0}_KEY1", aClass.Id);
            sbSql = GetIndexNotExistsCondition(aClass, xName);
			sbSql.AppendLine(string.Format("CREATE INDEX {0} ON {1} (AUDIT_TIME2, REFSTR)", xName, aClass.AuditTableName));
			try
			{
				ExecuteSql(sbSql.ToString());
			}
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}

			xName = string.Format("AU_{0}_KEY2", aClass.Id);
            sbSql = GetIndexNotExistsCondition(aClass, xName);
            sbSql.AppendLine(string.Format("CREATE INDEX {0} ON {1} (ALFA_INSTID)", xName, aClass.AuditTableName));
			try
			{
				ExecuteSql(sbSql.ToString());
			}
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
		}

		/// <summary>
		/// Create driver specific objects:
		/// </summary>
		public override void CreateDriverSpecificObjects() 
		{
			// Removes two procedures by name, logging any failure, then recreates both
			// impersonation users from scratch.
			try 
			{
				DeleteProcedure("spCloseAllConnections");				
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			try 
			{
				DeleteProcedure("spReadMMInfo");				
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			
			try 
			{
				// DROP USER fails when the user is missing; that error is only logged, so the
				// creation below still runs.
				ExecuteSql(@"DROP USER " +DB_RUNTIME_USERNAME);
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			StringBuilder sbSql = new StringBuilder();
			// Up to version 2008, roles are granted with sp_addrolemember; later versions use
			// ALTER ROLE ... ADD MEMBER. Both branches give the same read, write, DDL and EXECUTE
			// rights.
			if(version <= 2008)
			{
				sbSql.AppendLine("USE ["+ alias.DatabaseName + @"]");
				// WITHOUT LOGIN creates a user that exists only in this database and can only be
				// used through EXECUTE AS.
				sbSql.AppendLine("CREATE USER [" +DB_RUNTIME_USERNAME + @"] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[dbo]");
				sbSql.AppendLine("EXEC sp_addrolemember N'db_datareader', N'"+DB_RUNTIME_USERNAME+"'");
				sbSql.AppendLine("EXEC sp_addrolemember N'db_datawriter', N'"+DB_RUNTIME_USERNAME+"'");
				sbSql.AppendLine("EXEC sp_addrolemember N'db_ddladmin', N'"+DB_RUNTIME_USERNAME+"'");
				sbSql.AppendLine("GRANT EXECUTE TO [" +DB_RUNTIME_USERNAME + @"]");
			}
			else
			{
				sbSql.AppendLine("USE ["+ alias.DatabaseName + @"]");
				sbSql.AppendLine("CREATE USER [" +DB_RUNTIME_USERNAME + @"] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[dbo]");
				sbSql.AppendLine("ALTER ROLE [db_datareader] ADD MEMBER [" + DB_RUNTIME_USERNAME + @"]");
				sbSql.AppendLine("ALTER ROLE [db_datawriter] ADD MEMBER [" + DB_RUNTIME_USERNAME + @"]");
				sbSql.AppendLine("ALTER ROLE [db_ddladmin] ADD MEMBER [" + DB_RUNTIME_USERNAME + @"]");
				sbSql.AppendLine("GRANT EXECUTE TO [" +DB_RUNTIME_USERNAME + @"]");
			}
			string sSql = sbSql.ToString();
			// Unlike the drops, a failure while creating the runtime user propagates, and the
			// read-only user is then not touched.
			ExecuteSql(sSql);


			#region *** ReadOnly user ***
			try 
			{
				ExecuteSql(@"DROP USER " +DB_READONLY_USERNAME);
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			sbSql = new StringBuilder();
			// The read-only user only gets db_datareader, with db_datareader as its default
			// schema.
			if(version <= 2008)
			{
				sbSql.AppendLine("USE ["+ alias.DatabaseName + @"]");
				sbSql.AppendLine("CREATE USER [" +DB_READONLY_USERNAME + @"] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[db_datareader]");
				sbSql.AppendLine("EXEC sp_addrolemember N'db_datareader', N'"+DB_READONLY_USERNAME+"'");
			}
			else
			{
				sbSql.AppendLine("USE ["+ alias.DatabaseName + @"]");
				sbSql.AppendLine("CREATE USER [" +DB_READONLY_USERNAME + @"] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[db_datareader]");
				sbSql.AppendLine("ALTER ROLE [db_datareader] ADD MEMBER [" + DB_READONLY_USERNAME + @"]");
			}
			sSql = sbSql.ToString();
			ExecuteSql(sSql);
			#endregion
		}

		#region CheckDatabase...
		/// <summary>
		/// Check database access:
		/// </summary>
		public override void CheckDatabaseAccess()
		{
			// Checks that the database may be used and loads mmGuid from ALFA_MMINFO. If the guard
			// skips the SELECT or the table is empty, mmGuid stays empty and DB_CONREFUSED is
			// thrown.
			mmGuid = "";
			IDataReader reader = null;			
			IDbCommand cmd = null;
			try
			{
				string sSql = "";
				// Read-write mode requires the database to be MULTI_USER, so a database that
				// SetRestrictedMode left in RESTRICTED_USER refuses access. Read-only mode instead
				// requires an ALFADBSYS row in the Active state.
				if(AccessMode == DatabaseAccessMode.ReadWrite) 
				{
					System.Text.StringBuilder sb1 = new System.Text.StringBuilder();
					sb1.AppendLine("IF EXISTS (SELECT user_access_desc FROM sys.databases where name = N'" + EscapeSqlLiteral(this.alias.DatabaseName) + "'");
					sb1.AppendLine("AND user_access_desc = 'MULTI_USER')");
					sb1.AppendLine("SELECT MM_GUID FROM ALFA_MMINFO");
					sSql = sb1.ToString();
				}
				else
				{
					sSql = string.Format("IF EXISTS(SELECT DBNAME FROM ALFADBSYS where DBSTATE = '{0}')\r\n\t\t\t\t\t\t\tSELECT MM_GUID FROM ALFA_MMINFO", DatabaseStates.Active);
				}
				cmd = CreateCommandObject(sSql);
				using (new DbCommandCancellationSource(cmd, this))
				{
					// Only the first column of the first row is read.
					reader = ExecuteReader(cmd, CommandBehavior.SequentialAccess);
					while(reader.Read())
					{
						mmGuid = reader.GetString(0);
						break;
					}
				}

				if (mmGuid=="")
					throw new AlfaDBException(AlfaError.DB_CONREFUSED);
			}
			catch(Exception e)
			{
				// An AlfaDBException passes through unchanged; any other error becomes
				// DB_SQL_EXECUTION_ERROR with the original message.
				if (e is AlfaDBException)
					throw;
				throw new AlfaDBException(AlfaError.DB_SQL_EXECUTION_ERROR, e.Message);
			}
			finally
			{
				reader?.Close();
				reader?.Dispose();
				cmd?.Dispose();
			}
		}
		#endregion

		/// <summary>
		/// Is Db locker:
		/// </summary>
		public override bool IsDBLocker 
		{
			// Reflects only locks taken through this object, not a lock set by another process.
			get { return _bRestrictedMode; }
		}
		/// <summary>
		/// Set restricted mode:
		/// </summary>
		public override void SetRestrictedMode() 
		{
			// Only an Admin-mode connection may lock the database.
			if (UsageMode != UsageModes.Admin)
				throw new AlfaDBException(AlfaError.DB_LOCK_INVALID_USAGEMODE);//Error: Operation not allowed. Database shortlived connection.

			IDataReader reader = null;
			IDbCommand cmd = null;
			try
			{
				string sSql = "";
				// Read-write: if the database is MULTI_USER, it is switched to RESTRICTED_USER
				// with ROLLBACK IMMEDIATE, which rolls back other sessions' open work, and the
				// batch returns 1. If it is already restricted, no row comes back and the lock is
				// still recorded below.
				if(AccessMode == DatabaseAccessMode.ReadWrite)
				{
					System.Text.StringBuilder sb1 = new System.Text.StringBuilder();
					sb1.AppendLine("IF EXISTS (SELECT user_access_desc FROM sys.databases where name = N'" + EscapeSqlLiteral(this.alias.DatabaseName) + "'");
					sb1.AppendLine("AND user_access_desc = 'MULTI_USER')");
					sb1.AppendLine("BEGIN");
					sb1.AppendLine("ALTER DATABASE [" + this.alias.DatabaseName + "] SET RESTRICTED_USER WITH ROLLBACK IMMEDIATE");
					sb1.AppendLine("SELECT 1 RES");
					sb1.AppendLine("END");
					sSql = sb1.ToString();
					cmd = CreateCommandObject(sSql);
					using (new DbCommandCancellationSource(cmd, this))
					{
						reader = ExecuteReader(cmd, CommandBehavior.SequentialAccess);
						while(reader.Read())
						{
							int btRes = reader.GetInt32(0);
							if (btRes != 1)
								throw new AlfaDBException(AlfaError.DB_CONREFUSED);
							break;
						}
					}				
				}
				else
				{
					// ReadOnly access
					if(IsTableInDatabase("ALFADBSYS"))
					{
						sSql = String.Format("IF EXISTS (SELECT DBSTATE FROM ALFADBSYS WHERE DBSTATE = '{0}')\r\n\t\t\t\t\t\t\t\t\tBEGIN\r\n\t\t\t\t\t\t\t\t\tUPDATE ALFADBSYS SET DBSTATE = '{1}'\r\n\t\t\t\t\t\t\t\t\tSELECT 1 RES;\r\n\t\t\t\t\t\t\t\t\tEND", DatabaseStates.Active, DatabaseStates.Locked);
						cmd = CreateCommandObject(sSql);
						using (new DbCommandCancellationSource(cmd, this))
						{
							reader = ExecuteReader(cmd, CommandBehavior.SequentialAccess);
							while(reader.Read())
							{
								int btRes = reader.GetInt32(0);
								if (btRes != 1)
									throw new AlfaDBException(AlfaError.DB_CONREFUSED);
								break;
							}
						}	
					}
				}
				// The local state changes only after the server step has succeeded.
				dbInfo.State = DatabaseStates.Locked;
				_bRestrictedMode = true;
			}
			catch(Exception e)
			{
				// On failure it reruns CheckDatabaseAccess, which reloads mmGuid or logs why the
				// database is not reachable, then rethrows the first error as
				// DB_SQL_EXECUTION_ERROR.
				try
				{
					this.CheckDatabaseAccess();
				}
				catch(Exception xe)
				{
					LogHelper.WriteError(LogSubjects.Database, "Exception: " + xe.Message, xe, false);
				}
				LogHelper.WriteError(LogSubjects.Database, "Exception: " + e.Message, e, false);
				throw new AlfaDBException(AlfaError.DB_SQL_EXECUTION_ERROR, e);
			}
			finally
			{
				reader?.Close();
				reader?.Dispose();
				cmd?.Dispose();
			}
		}
		/// <summary>
		/// Set db lock:
		/// </summary>
		public override void SetDBLock()
		{
		}
		
        /// <summary>
        /// Release restricted mode:
        /// </summary>
        public override void ReleaseRestrictedMode()
        {
            //Allow operations:
            try
            {
                // Reverses SetRestrictedMode: MULTI_USER in read-write mode, Locked back to Active
                // in ALFADBSYS otherwise. Errors are only logged and leave the local state and
                // IsDBLocker as they were.
                string sSql;
                if (AccessMode == DatabaseAccessMode.ReadWrite)
                {
                    sSql = "ALTER DATABASE [" + alias.DatabaseName + "] SET MULTI_USER";
                }
                else
                {
                    sSql = string.Format("UPDATE ALFADBSYS SET DBSTATE = '{0}' WHERE DBSTATE = '{1}'", DatabaseStates.Active, DatabaseStates.Locked);
                }
                ExecuteSql(sSql);
                dbInfo.State = DatabaseStates.Active;
                _bRestrictedMode = false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
        }

        /// <summary>
        /// Releases database lock
        /// </summary>
        /// <param name="newGuid"></param>
        public override void ReleaseDBLock(string newGuid)
        {
            // A blank GUID skips the update. Otherwise the GUID is written in its own transaction,
            // and CheckDatabaseAccess later reads it back into mmGuid.
            if (!string.IsNullOrWhiteSpace(newGuid))
            {
                StartTransactionInternal();
                bool bSuccess = false;
                try
                {
                    // There is no WHERE clause, so every row of TORLAFEN_MMINFO gets the new GUID.
                    string sSql = @"UPDATE ALFA_MMINFO SET MM_GUID = '" + EscapeSqlLiteral(newGuid) + @"'";
                    ExecuteSql(sSql);
                    bSuccess = true;
                }
                finally
                {
                    EndTransactionInternal(bSuccess);
                }
            }
        }

		/// <summary>
		/// Inform LM of some long database operations
		/// </summary>
		/// <param name="oper"></param>
		public override void BeginDatabaseOperation(DatabaseOperations oper)
		{
			// Progress is recorded in ALFADBSYS only in read-only access mode; in read-write mode
			// these calls change nothing.
			if(AccessMode == DatabaseAccessMode.ReadOnly)
			{
				// The operation is written by its enum name; the last error is cleared only
				// locally.
				string sSql = string.Format(@"UPDATE ALFADBSYS SET LAST_OPERATION = '{0}'", oper);
				ExecuteSql(sSql);
				dbInfo.LastOperation = oper;
				dbInfo.LastError = "";
			}
		}

		/// <summary>
		/// End of a long database operation
		/// </summary>
		/// <param name="errMsg"></param>
		public override void EndDatabaseOperation(string errMsg="")
		{
			if(AccessMode == DatabaseAccessMode.ReadOnly)
			{
				// A blank message counts as success: LAST_OPERATION and LAST_ERROR are cleared and
				// DBSTATE is left as it is.
				if(string.IsNullOrWhiteSpace(errMsg))
				{
					string sSql = @"UPDATE ALFADBSYS SET LAST_OPERATION = NULL, LAST_ERROR = NULL";
					ExecuteSql(sSql);
					dbInfo.LastOperation = DatabaseOperations.None;
					dbInfo.LastError = "";
				}
				else
				{
					// A failed operation leaves the database in Error and stores the error text,
					// quotes doubled.
					string sSql = string.Format(@"UPDATE ALFADBSYS SET DBSTATE = '{0}', LAST_ERROR = '{1}'", DatabaseStates.Error, EscapeSqlLiteral(errMsg));
					ExecuteSql(sSql);
					// After a failure LastOperation stays set locally.
					dbInfo.LastError = errMsg;
				}
			}
		}

		#region RegisterUserSession
		/// <summary>
		/// Register user session
		/// </summary>
		/// <param name="anInfo"></param>
		public override void RegisterUserSession(AlfaUserSessionInfo anInfo)
		{
			// Admits a session only while fewer sessions than the licensed maximum are registered.
			int nMaxUsersConcurrency = AlfaRunTimeEnv.License.GetMaxConcurrentUserCount();
			// Sessions whose last acknowledgement is more than 20 minutes old are removed before
			// counting.
			int nInactivityTimeLimit = 20;

			// The whole batch runs on the server: purge, count, then insert and SELECT 1 when the
			// count is below the limit, otherwise SELECT -1. With a limit of 5 and 5 live sessions
			// nothing is inserted and -1 comes back.
			string sWhere = string.Format(@"
			DECLARE @Now DateTime
			SET @Now = getDate()

			DELETE
			FROM {0}
			WHERE (Cast (DATEDIFF(MINUTE, SESSION_LASTACK, @Now) AS int) > {1});

			DECLARE @retVal int 
			SELECT @retVal = COUNT(SESSION_ID) FROM {2}
			IF (@retVal < {3})
				BEGIN
					INSERT INTO {4} (USER_ID, USER_TYPE, PROD_ID, PROD_TYPE, SESSION_ID, SESSION_START, SESSION_LASTACK) 
					VALUES ('{5}',
							  '{6}',
							  '{7}',
							  '{8}',
		 							  '{9}',
							  GetDate(),
                       GetDate())
							  
					SELECT 1;
				END
			ELSE
				BEGIN
					SELECT -1;
				END"
								  , "ALFA_USER_SESSION", nInactivityTimeLimit, "ALFA_USER_SESSION", nMaxUsersConcurrency, "ALFA_USER_SESSION",
								  AlfaSql.GetSqlString(anInfo.UserID),
								  AlfaSql.GetSqlString(anInfo.UserType.ToString()),
								  AlfaSql.GetSqlString(anInfo.ProdID),
								  AlfaSql.GetSqlString(anInfo.ProdType.ToString()),
								  AlfaSql.GetSqlString(anInfo.SessionID)
								  );
			int aRes = 0;
			IDataReader reader = null;
			IDbCommand cmd = null;
			try
			{
				cmd = CreateCommandObject(sWhere);
				using (new DbCommandCancellationSource(cmd, this))
				{
					reader = ExecuteReader(cmd, CommandBehavior.SequentialAccess);
					while(reader.Read())
					{
						// The batch returns a single row; if none is read, aRes stays 0.
						aRes = reader.GetInt32(0);
					}
				}
			}
			catch(Exception ex)
			{
				// Only the message is kept; the original exception type and stack trace are lost.
				throw new Exception(ex.Message);
			}
			finally
			{
				reader?.Close();
				reader?.Dispose();
				cmd?.Dispose();
			}

			// Only -1 becomes a license error; 0 from a missing row passes.
			if(aRes == -1)
				throw new AlfaLoginException(AlfaError.ALFALICENSE_USERLIMITREACHED);
		}
		#endregion

		#region WriteUserLoginTracking
		/// <summary>
		/// Write user login:
		/// </summary>
		/// <param name="anUsername"></param>
		/// <param name="aProfile"></param>
		/// <param name="aProfileType"></param>
		public override void WriteUserLoginTracking(string anUsername, string aProfile, string aProfileType)
		{
			// Inserts one row stamped with the server's current time; name, profile and profile
			// type pass through AlfaSql.GetSqlString.
			StringBuilder sbCmd = new StringBuilder(128);
			
			sbCmd.AppendLine("INSERT INTO ALFA_USERLOGIN_TRACKING");
			sbCmd.AppendLine("(LOGIN_TIME, USER_NAME, USER_PROFILE, PROFILE_TYPE)");
			sbCmd.AppendLine("VALUES(GetDate(), '" + AlfaSql.GetSqlString(anUsername) + "', '" + AlfaSql.GetSqlString(aProfile) + "', '" + AlfaSql.GetSqlString(aProfileType) + "')");

			string sSql = sbCmd.ToString();
			ExecuteSql(sSql);
		}
		#endregion
		#region CloneTable
		/// <summary>
		///		Source file must exists. 
		/// </summary>
		/// <param name="srcTable">Source table name</param>
		/// <param name="newTable">New table</param>
		public override int CloneTable(string srcTable, string newTable)
		{
			// SELECT INTO creates newTable with the source's columns and rows and fails if
			// newTable already exists; indexes and constraints are not copied.
			string sSql = "SELECT * INTO " + newTable + " FROM " + srcTable;
			return this.ExecuteSql(sSql);
		}
		#endregion
		#region CopyTable
		/// <summary>
		///		Copy the data in the source table to 
		///		the target table columns defined in the columns.
		/// </summary>
		/// <param name="srcTable">Source tablename</param>
		/// <param name="trgTable">Target tablename</param>
		/// <param name="columns">Referenced columns</param>
		public override int CopyTable(string srcTable, string trgTable, string columns)
		{
			// The same column list is used on both sides, so each column must exist in both tables
			// with compatible types.
			string sSql = "INSERT INTO " + trgTable + " (" + columns + ") SELECT " + columns + " FROM " + srcTable + ";";
			return this.ExecuteSql(sSql);
		}
		#endregion
		#region SetDataFormat
		/// <summary>
		/// Must be called when the connection is opened
		/// </summary>
		public override void SetDataFormat()
		{
			IDbCommand cmd = null;
			try
			{
				// DATEFORMAT is a session setting, so it must be sent again on every new
				// connection; with dmy a numeric date string is read as day, month, year.
				string sSql = @"SET DATEFORMAT dmy";
				cmd = CreateCommandObject(sSql);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				cmd?.Dispose();
			}
		}
		#endregion
		#region DeleteTrigger
		/// <summary>
		///		DELETE A TRIGGER
		/// </summary>
		/// <param name="aTriggerName">Triggername</param>
		/// <returns></returns>
		public override int DeleteTrigger(string aTriggerName) 
		{
			// Drops the trigger only if OBJECT_ID finds one, after dialect conversion, and returns
			// ExecuteNonQuery's result.
			int nRet;
			string sSql = "IF OBJECT_ID('" + aTriggerName + "', 'TR') IS NOT NULL DROP TRIGGER " + aTriggerName;
			IDbCommand cmd = null;
			try
			{
				sSql = GetDriverSpecificSql(sSql);
				cmd = CreateCommandObject(sSql);
				nRet = ExecuteNonQuery(cmd);
			}
			finally
			{
				cmd?.Dispose();
			}
			return nRet;
		}
		#endregion
		#region ReadVersion
		/// <summary>
		/// Read version 
		/// </summary>
		public void ReadVersion()
		{
			// Maps the major number of SERVERPROPERTY('ProductVersion') to a release year in
			// version, from 8. as 2000 up to 16. as 2022; an unknown major leaves version
			// unchanged. For majors below 13, version is set and an exception is thrown, but the
			// catch below only logs it, so callers continue with that older year. Only the first
			// record is read.
			AlfaDbReader reader = null;			
			try
			{
				reader = CreateReader();
				reader.Execute(@"SELECT SERVERPROPERTY('ProductVersion')");
				while(reader.NextRecord())
				{
					bool bNull;
					string productVersion = reader.GetStringField(0, out bNull);
					if (!string.IsNullOrEmpty(productVersion))
					{
						if (productVersion.StartsWith(@"8."))
						{
							version = 2000;
							throw new Exception(Tr.Translate(string.Format("Support of SQL Server {0} reached End of Life, please use at least SQL Server 2016", version)));
						}
						if (productVersion.StartsWith(@"9."))
						{
							version = 2005;
							throw new Exception(Tr.Translate(string.Format("Support of SQL Server {0} reached End of Life, please use at least SQL Server 2016", version)));
						}
						if (productVersion.StartsWith(@"10."))
						{
							version = 2008;
							throw new Exception(Tr.Translate(string.Format("Support of SQL Server {0} reached End of Life, please use at least SQL Server 2016", version)));
						}
						if (productVersion.StartsWith(@"11."))
						{
							version = 2012;
							throw new Exception(Tr.Translate(string.Format("Support of SQL Server {0} reached End of Life, please use at least SQL Server 2016", version)));
						}
						if (productVersion.StartsWith(@"12."))
						{
							version = 2014;
							throw new Exception(Tr.Translate(string.Format("Support of SQL Server {0} reached End of Life, please use at least SQL Server 2016", version)));
						}
						if (productVersion.StartsWith(@"13."))
						{
							version = 2016;
						}
						if (productVersion.StartsWith(@"14."))
						{
							version = 2017;
						}
						if (productVersion.StartsWith(@"15."))
						{
							version = 2019;
						}
                        if (productVersion.StartsWith(@"16."))
                        {
                            version = 2022;
                        }
                    }
					break;
				}				            
			}
			catch(Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, "Exception: " + ex.Message, ex, false);
			}
			finally
			{
				reader?.Dispose();
			}
		}
		#endregion

		/// <summary>
		/// Gets database system info
		/// </summary>
		/// <returns></returns>
		public override string GetDatabaseSystemInfo()
		{
			// Collects diagnostics into a SysInfoXml document: one table with CPU and memory
			// figures from sys.dm_os_sys_info plus the output lines of the systeminfo command, and
			// a second table from xp_msver. Each section catches its own errors and adds an Error
			// row with message and stack trace instead of failing.
			SysInfoXml xmlDatabaseSendMailInfo = new SysInfoXml();
			
			SysInfoXmlTable.Row row;
			SysInfoXmlTable xmlTable = xmlDatabaseSendMailInfo.AddTable();
			AlfaDbReader reader = null;
			xmlTable.Caption = @"dbiht";
			row = xmlTable.AddHeaderRow();
			row.AddRowHeaderCell(@"Name");
			row.AddCell(@"Value");
			try
			{
				reader = CreateReader();
				// Every version from 2012 on takes the 2012 branch, and any lower value takes the
				// default.
				switch(version >= 2012 ? 2012 : version)
				{
					case 2012:
						// From 2012 on the memory columns are read in KB and divided by 1024. Older
						// versions use the byte columns divided by 1048576. Both results are in
						// MB.
						reader.Execute("SELECT cpu_count AS [Logical CPUs], (case hyperthread_ratio when 1 then '1' else (cpu_count / hyperthread_ratio) end)AS [Physical CPUs], hyperthread_ratio ,physical_memory_kb / 1024 AS 'mem_MB' ,virtual_memory_kb / 1024 AS 'virtual_mem_MB' ,max_workers_count ,os_error_mode ,os_priority_class FROM sys.dm_os_sys_info ");
						break;
					default:
                        reader.Execute(@"SELECT cpu_count AS [Logical CPUs], (case hyperthread_ratio when 1 then '1' else (cpu_count / hyperthread_ratio) end)AS [Physical CPUs], hyperthread_ratio ,physical_memory_in_bytes / 1048576 AS 'mem_MB' ,virtual_memory_in_bytes / 1048576 AS 'virtual_mem_MB' ,max_workers_count ,os_error_mode ,os_priority_class FROM sys.dm_os_sys_info ");
						break;
				}
				// Only the first row is used, and each value is added only when it is not NULL.
				if(reader.NextRecord()) 
				{
					bool bNull;
					int cpuCount;
					cpuCount = reader.GetIntField(0, out bNull);
					if (!bNull)
					{
						row = xmlTable.AddRow();
						row.AddRowHeaderCell(@"Logical CPUs");
						row.AddCell(cpuCount.ToString());
					}
					cpuCount = reader.GetIntField(1, out bNull);
					if (!bNull)
					{
						row = xmlTable.AddRow();
						row.AddRowHeaderCell(@"Physical CPUs");
						row.AddCell(cpuCount.ToString());
					}
					cpuCount = reader.GetIntField(2, out bNull);
					if (!bNull)
					{
						row = xmlTable.AddRow();
						row.AddRowHeaderCell(@"Hyperthread_ratio");
						row.AddCell(cpuCount.ToString());
					}
					long memoryCount;
					// The memory columns are read as 64-bit values.
					memoryCount = reader.GetInt64Field(3, out bNull);
					if (!bNull)
					{
						row = xmlTable.AddRow();
						row.AddRowHeaderCell(@"Memory MB");
						row.AddCell(memoryCount.ToString());
					}
					memoryCount = reader.GetInt64Field(4, out bNull);
					if (!bNull)
					{
						row = xmlTable.AddRow();
						row.AddRowHeaderCell(@"Virtual memory MB");
						row.AddCell(memoryCount.ToString());
					}
					cpuCount = reader.GetIntField(5, out bNull);
					if (!bNull)
					{
						row = xmlTable.AddRow();
						row.AddRowHeaderCell(@"Max workers count");
						row.AddCell(cpuCount.ToString());
					}
					cpuCount = reader.GetIntField(6, out bNull);
					if (!bNull)
					{
						row = xmlTable.AddRow();
						row.AddRowHeaderCell(@"OS error mode");
						row.AddCell(cpuCount.ToString());
					}
					cpuCount = reader.GetIntField(7, out bNull);
					if (!bNull)
					{
						row = xmlTable.AddRow();
						row.AddRowHeaderCell(@"OS priority class");
						row.AddCell(cpuCount.ToString());
					}
				}
			}
			catch(Exception ex) 
			{
				row = xmlTable.AddRow();
				row.AddRowHeaderCell("Error");
				row.AddCell(ex.Message + Environment.NewLine + ex.StackTrace);
			}
			finally
			{
				reader?.Dispose();
			}

			
			// Read machine ram memory:
			IDbCommand cmd = null;
			IDataReader dataReader=null;
			try
			{
				// To run systeminfo, show advanced options and then xp_cmdshell are switched on,
				// each followed by reconfigure. After the output is read, both are switched off
				// again in reverse order.
				string sSql = "exec sp_configure 'show advanced options', 1";
				cmd = CreateCommandObject(sSql);
				this.ExecuteNonQuery(cmd);
				sSql = "reconfigure";
				cmd = CreateCommandObject(sSql);
				this.ExecuteNonQuery(cmd);
				sSql = "exec sp_configure 'xp_cmdshell', 1";
				cmd = CreateCommandObject(sSql);
				this.ExecuteNonQuery(cmd);
				sSql = "reconfigure";
				cmd = CreateCommandObject(sSql);
				this.ExecuteNonQuery(cmd);
				sSql = "exec xp_cmdshell 'systeminfo'";
				cmd = CreateCommandObject(sSql);
				using (new DbCommandCancellationSource(cmd, this))
				{
					dataReader = this.ExecuteReader(cmd);
					using (dataReader)
					{
						while (dataReader.Read())
						{
							try
							{
								string row1 = dataReader.GetString(0);
								// Each output line is split at its first colon into name and
								// value. A line without a colon makes Substring throw; that line
								// is logged and skipped.
								int pos = row1.IndexOf(':');
								row = xmlTable.AddRow();
								row.AddRowHeaderCell(row1.Substring(0, pos));
								row.AddCell(row1.Substring(pos + 1));
							}
							catch (Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
							}
						}
					}
					// Set to null because the using block has already disposed the reader, so the
					// finally block does not dispose it again.
					dataReader = null;
				}
				sSql = "exec sp_configure 'xp_cmdshell', 0";
				cmd = CreateCommandObject(sSql);
				this.ExecuteNonQuery(cmd);
				sSql = "reconfigure";
				cmd = CreateCommandObject(sSql);
				this.ExecuteNonQuery(cmd);
				sSql = "exec sp_configure 'show advanced options', 0";
				cmd = CreateCommandObject(sSql);
				this.ExecuteNonQuery(cmd);
				sSql = "reconfigure";
				cmd = CreateCommandObject(sSql);
				this.ExecuteNonQuery(cmd);
			}
			catch (Exception ex)
			{
				row = xmlTable.AddRow();
				row.AddRowHeaderCell("Error");
				row.AddCell(ex.Message + Environment.NewLine + ex.StackTrace);
				// If a step failed after the options were switched on, the same reset is tried
				// again here, and a failure of the reset is only logged.
				try
				{
					this.ExecuteSql("exec sp_configure 'xp_cmdshell', 0");
					this.ExecuteSql("reconfigure");
					this.ExecuteSql("exec sp_configure 'show advanced options', 0");
					this.ExecuteSql("reconfigure");
				}
				catch (Exception exReset)
				{
					LogHelper.WriteDebug(LogSubjects.Database, exReset.Message, exReset);
				}
			}
			finally
			{
				dataReader?.Dispose();
                cmd?.Dispose();
            }

			#region *** SQL Server version and patch level ***
			xmlTable = xmlDatabaseSendMailInfo.AddTable();

			xmlTable.Caption = @"dbidbt";
			row = xmlTable.AddHeaderRow();
			row.AddRowHeaderCell(@"Name");
			row.AddCell(@"Value");
			try
			{
				string sSql = "exec xp_msver";
				cmd = CreateCommandObject(sSql);
				using (new DbCommandCancellationSource(cmd, this))
				{
					dataReader = this.ExecuteReader(cmd);
					while (dataReader.Read())
					{
						try
						{
							// From the xp_msver rows, column 1 gives the row header and column 3
							// the value.
							string row1 = dataReader.GetString(1);
							string row2 = dataReader.GetString(3);
							row = xmlTable.AddRow();
							row.AddRowHeaderCell(row1);
							row.AddCell(row2);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				row = xmlTable.AddRow();
				row.AddRowHeaderCell(@"Error");
				row.AddCell(ex.Message + Environment.NewLine + ex.StackTrace);
			}
			finally
			{
				dataReader?.Dispose();
				cmd?.Dispose();
            }
			#endregion

			string sRet = xmlDatabaseSendMailInfo.GetXmlText();
			return sRet;
		}

        /// <summary>
        /// Get Exception Type:
        /// For complete MS SQL ex code: https://learn.microsoft.com/en-us/sql/relational-databases/errors-events/database-engine-events-and-errors?view=sql-server-2017
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>
        /// Alfadb exception type
        /// </returns>
        public override AlfaDbExceptionType GetExceptionType(Exception ex)
        {
            // Maps selected SqlException numbers to categories: 1505, 2512, 2601 and 2627 are key
            // violations, 1913 an existing object, 3701 key not found, 229 access denied. Any
            // other number, and any non-SQL exception, gives Unknown.
            if (!(ex is SqlException))
                return AlfaDbExceptionType.Unknown;

            SqlException sqlEx = (SqlException)ex;
            switch (sqlEx.Number)
            {
                case 1505:
                case 2512:
                case 2601:
                case 2627:  //Unique Constraint
                    return AlfaDbExceptionType.KeyViolation;
                case 1913://There is already an object named '%.*ls' in the database
                    return AlfaDbExceptionType.ObjectExist;
                case 3701:
                    return AlfaDbExceptionType.KeyNotFound;
                case 229:
                    //An unexpected error occurred while executing a query (229) :32767 SELECT permission denied on object '{0}', database '{1}', schema '{2}'.
                    return AlfaDbExceptionType.AccessDenied;
            }
            return AlfaDbExceptionType.Unknown;
        }
		/// <summary>
		/// Converts the SQL to the MS SQL Server dialect:
		/// replaces the generic functions and operators with the SQL Server ones
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public override string GetDriverSpecificSql(string sql) 
		{
			// These are plain text substitutions, so the tokens are also replaced inside string
			// literals.
			sql = sql.Replace("ALFA_CONCAT", "+");
			sql = sql.Replace("ALFA_CHAR(", "CHAR(");
			sql = sql.Replace("ALFA_SYSTIMESTAMP", "SYSDATETIME()");
			sql = sql.Replace("ALFA_SUBSTR(", "SUBSTRING(");
			
			// Rewrites bitand(a, b) as (a & b). The closing parenthesis is found by counting
			// nesting depth, so bitand(f(x), 4) becomes roughly (f(x) & 4). The search is ordinal,
			// so only the lower-case spelling is rewritten.
			string ss = "bitand(";
			int i = 0;
			while(true) // replaces bitand with (and)
			{
				i = sql.IndexOf(ss, i, StringComparison.Ordinal);
				if(i == -1) 
				{
					break;
				}
				int nStart = i + ss.Length;
				int nEnd = -1, nPath = 1;
				for(int j = nStart; j < sql.Length; j++) 
				{
					if(sql[j] == '(')
						nPath++;
					if(sql[j] == ')') 
					{
						nPath--;
						if(nPath == 0) 
						{
							nEnd = j;
							break;
						}
					}
				}
				// A call without a matching closing parenthesis stops the rewriting and leaves the
				// rest of the text as it is.
				if(nEnd == -1) 
				{
					break;
				}
				string substr = sql.Substring(nStart, nEnd - nStart);
				AlfaStrArray subs = new AlfaStrArray(substr, ',');
				// A call with fewer than two comma-separated arguments is rejected.
				if(subs.Count < 2)
					throw new Exception(Tr.Translate("Invalid format of SQL bit and function."));
				substr = "(" + subs[0].Trim() + " & ";
				subs.RemoveAt(0);
				substr += subs.ToCommaString() + ")";
				substr = sql.Substring(0, i) + substr;
				// Scanning resumes at the end of the rewritten call, so text already produced is
				// not searched again.
				i = substr.Length - 1;
				if(nEnd + 1 < sql.Length)
					substr += sql.Substring(nEnd + 1);
				sql = substr;
			}
			return sql;
		}
		/// <summary>
		/// Gets SQL with a limit:
		/// TOP n
		/// </summary>
		/// <param name="selectSql"></param>
		/// <param name="resMaxCount"></param>
		/// <returns></returns>
		public override string GetSqlWithLimit(string selectSql, int resMaxCount) 
		{
			// Inserts TOP n after the first SELECT in the text. SELECT a FROM t with 10 becomes
			// SELECT TOP 10 a FROM t, and SELECT DISTINCT a FROM t becomes SELECT DISTINCT TOP 10
			// a FROM t. Text without SELECT is returned trimmed and otherwise unchanged.
			string topClause = "SELECT ";
			selectSql = selectSql.Trim();
			var pos = selectSql.IndexOf(topClause, StringComparison.InvariantCultureIgnoreCase);
			if(pos == -1) //not a select statement?
				return selectSql;
			pos += topClause.Length;
			while(selectSql[pos] == ' ')
				pos++;
			if(pos >= selectSql.Length)
				return selectSql;
			string sTopClause = string.Format(" TOP {0} ", resMaxCount);
			topClause = "SELECT DISTINCT ";
			var pos_temp = selectSql.IndexOf(topClause, 0, StringComparison.Ordinal);
			if(pos_temp != -1 && pos_temp == selectSql.IndexOf("SELECT ", StringComparison.InvariantCultureIgnoreCase)) 
			{
				selectSql = "SELECT DISTINCT" + sTopClause + selectSql.Substring(pos_temp + topClause.Length);
				return selectSql;
			}
			topClause = "SELECT ALL ";
            pos_temp = selectSql.IndexOf(topClause, 0, StringComparison.Ordinal);
            if (pos_temp != -1)
            {
                selectSql = "SELECT ALL" + sTopClause + selectSql.Substring(pos_temp + topClause.Length);
                return selectSql;
            }
            selectSql = "SELECT" + sTopClause + selectSql.Substring(pos);
            return selectSql;
		}
		/// <summary>
		/// Gets column type sql name:
		/// </summary>
		/// <param name="aType"></param>
		/// <param name="aLength"></param>
		/// <param name="bAllowNulls"></param>
		/// <returns></returns>
		public override string GetColumnTypeSqlName(AlfaDbColumnType aType, int aLength, bool bAllowNulls) 
		{
			// Maps generic column types to SQL Server names and appends NOT NULL when nulls are
			// not allowed; String with 20 and false gives VARCHAR(20) NOT NULL. String and
			// UnicodeString without a positive length both fall back to
			// VARCHAR(defaultStringLength). Binary without a length is VARBINARY(MAX), Timestamp
			// and Date are DATETIME, Unknown is INTEGER, and Blob and other types are IMAGE.
			string sRet;
			switch(aType) 
			{
				case AlfaDbColumnType.Integer:
					sRet = @"INTEGER";
					break;
				case AlfaDbColumnType.Bool:
					sRet = @"BIT";
					break;
				case AlfaDbColumnType.Double:
					sRet = @"FLOAT";
					break;
				case AlfaDbColumnType.Long:
					sRet = @"BIGINT";
					break;
				case AlfaDbColumnType.Timestamp:
					sRet = @"DATETIME";
					break;
				case AlfaDbColumnType.Unknown:
					sRet = @"INTEGER";
					break;
				case AlfaDbColumnType.String:
					if (aLength>0)
						sRet = string.Format(@"VARCHAR({0})",aLength);
					else
						sRet = string.Format(@"VARCHAR({0})",defaultStringLength);
					break;
				case AlfaDbColumnType.UnicodeString:
					if (aLength>0)
                        sRet = string.Format(@"NVARCHAR({0})",aLength);
                    else
                        sRet = string.Format(@"VARCHAR({0})", defaultStringLength);
					break;
					
				case AlfaDbColumnType.Date:
					sRet = @"DATETIME";
					break;
				case AlfaDbColumnType.Binary:
					if (aLength>0)
						sRet = string.Format(@"VARBINARY({0})",aLength);
					else
						sRet = @"VARBINARY(MAX)";
					break;

				case AlfaDbColumnType.Blob:
					sRet = @"IMAGE";
					break;
				case AlfaDbColumnType.Text:
			        sRet = @"NVARCHAR(max)";
			        if(version < 2005) 
					{
						sRet = @"NTEXT";
					}
					break;
				default:
					sRet = @"IMAGE";
					break;
			}
			if(!bAllowNulls)
			{
				sRet += @" NOT NULL";
			}
			return sRet;
		}
		/// <summary>
		/// Gets column type sql val
		/// </summary>
		/// <param name="columnType"></param>
		/// <returns></returns>
		public override int GetColumnTypeSqlVal(AlfaDbColumnType columnType)
		{
			// Returns a fixed code for each column type. Several types share a code (Integer and
			// Unknown, Timestamp and Date, UnicodeString and Text, Blob and the default), so a
			// code cannot be mapped back to one type.
			int nType = 0;

			switch(columnType)
			{
				case AlfaDbColumnType.Integer: nType = 8; break;
				case AlfaDbColumnType.Bool: nType = 2; break;
				case AlfaDbColumnType.Double: nType = 6; break;
				case AlfaDbColumnType.Long: nType = 0; break;
				case AlfaDbColumnType.Timestamp: nType = 4; break;
				case AlfaDbColumnType.Unknown: nType = 8; break;
				case AlfaDbColumnType.String: nType = 22; break;
				case AlfaDbColumnType.UnicodeString: nType = 12; break;

				case AlfaDbColumnType.Date: nType = 4; break;
				case AlfaDbColumnType.Binary: nType = 21; break;
				case AlfaDbColumnType.Blob: nType = 7; break;

				case AlfaDbColumnType.Text: nType = 12; break;

				default: nType = 7; break;
			}
			return nType;
		}

		#region Not implemented ExecuteArray
		/// <summary>
		/// Array execution is not supported by this driver
		/// </summary>
		/// <param name="cmd">Command</param>
		/// <param name="aCount">Parameter count</param>
		/// <returns>Rows affected</returns>
		public override int ExecuteArray(IDbCommand cmd, int aCount) 
		{
			// Always throws NotSupportedException.
			throw new NotSupportedException();
		}
		/// <summary>
		/// Gets the database user of the connection
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public override string GetConnectionDbUser(IDbConnection connection)
		{
			// Reads the user id from the connection string; with integrated security it is the
			// empty string.
			System.Data.SqlClient.SqlConnectionStringBuilder connectionParams = new System.Data.SqlClient.SqlConnectionStringBuilder(connection.ConnectionString);
			string user = connectionParams.UserID;
			return user;
		}
		#endregion
		#region CreateAuditManager
		/// <summary>
		/// Create audit manager:
		/// </summary>
		/// <returns></returns>
		public override DBAuditManager CreateAuditManager() 
		{
			return new AlfaSqlAuditManager(this);
		}
        #endregion
        
        #region CreateTorlafenDatabaseUserRightsManager
        /// <summary>
        /// Returns a SQL Server rights manager bound to this database object.
        /// </summary>
        public override AlfaDatabaseUserRightsManager CreateAlfaDatabaseUserRightsManager()
        {
            return new AlfaSQLDatabaseUserRightsManager(this);
        }
        #endregion

		#region Protected methods:
		/// <summary>
		/// Create connection object:
		/// </summary>
		/// <param name="aConnString"></param>
		/// <returns></returns>
		protected override IDbConnection CreateConnectionObject(string aConnString) 
		{
			// Clearing trans keeps commands on the new connection from being tied to a transaction
			// of the old one.
			trans = null;
			SqlConnection oConn = new SqlConnection(aConnString);
			return oConn;
		}
		/// <summary>
		/// Create adapter object:
		/// </summary>
		/// <returns></returns>
		public override IDbDataAdapter CreateAdapterObject() 
		{
			return new SqlDataAdapter();
		}

		/// <summary>
		/// Create command object:
		/// </summary>
		/// <returns></returns>
		protected override IDbCommand CreateCommandObject() 
		{
			// Each command is bound to the current transaction, which may be null, and gets
			// commandTimeOut when that has a value; the constructor sets it to 0.
			SqlConnection oConn = (SqlConnection)Connection;
			SqlCommand aCmd = oConn.CreateCommand();
			aCmd.Transaction = (SqlTransaction)trans;
			if(commandTimeOut != null)
				aCmd.CommandTimeout = commandTimeOut.Value;
			return aCmd;
		}

		/// <summary>
		/// The current trans is attached here too, so it must belong to the given connection or be
		/// null; SqlClient refuses to run a command whose transaction belongs to another
		/// connection.
		/// </summary>
		protected override IDbCommand CreateCommandObject(IDbConnection dbConnection) 
		{
			SqlConnection oConn = (SqlConnection)dbConnection;
			SqlCommand aCmd = oConn.CreateCommand();
			aCmd.Transaction = (SqlTransaction)trans;
			if(commandTimeOut != null)
				aCmd.CommandTimeout = commandTimeOut.Value;
			return aCmd;
		}
		private void OnStateChange(object sender, StateChangeEventArgs stateChangeEventArgs)
		{
		}
		#endregion

		/// <summary>
		/// Create parameter object:
		/// </summary>
		/// <param name="parName"></param>
		/// <param name="srcColumnName"></param>
		/// <param name="aProviderType"></param>
		/// <param name="aSize"></param>
		/// <param name="isNullable"></param>
		/// <returns></returns>
		public override IDbDataParameter CreateParameterObject(string parName, string srcColumnName, int aProviderType, int aSize, bool isNullable) 
		{
			// Both branches build the same parameter: the name is prefixed with @ (ID becomes @ID)
			// and the provider type is cast to SqlDbType. Size is set only when it is positive,
			// otherwise SqlClient derives it from the value.
			if(aSize <= 0)
			{
				SqlParameter param = new SqlParameter();
				param.IsNullable = isNullable;
				param.ParameterName = "@" + parName;
				param.SourceColumn = srcColumnName;
				param.SqlDbType = (SqlDbType)aProviderType;
				return param;
			}
			else
			{
				SqlParameter param = new SqlParameter();
				param.IsNullable = isNullable;
				param.ParameterName = "@" + parName;
				param.SourceColumn = srcColumnName;
				param.SqlDbType = (SqlDbType)aProviderType;
				param.Size = aSize;
				return param;
			}
		}

		/// <summary>
		/// Create parameter object:
		/// </summary>
		/// <returns></returns>
		public override IDbDataParameter CreateParameterObject() 
		{
			SqlParameter retVar = new SqlParameter();
			return retVar;
		}

		/// <summary>
		/// Empty database:
		/// </summary>
		/// <param name="dbSchema"></param>
		public override void EmptyDatabase(AlfaDbCreationSchema dbSchema) 
		{
			// Drops all views, then every user table except audit tables, unless ClearAudit is
			// set, and ALFADBLOCK. Names come as [owner].name from GetAllTableNamesWithCreators,
			// which DeleteTable splits back.
			DeleteAllDbViews();
			AlfaStrArray tableNames = GetAllTableNamesWithCreators();
			if(tableNames == null)
				return;
			string auditTablePrefix = AlfaAuditManager.AuditTablePrefix;
			for(int i = 0; i < tableNames.Count; i++) 
			{
				// A name counts as an audit table if it contains the audit prefix anywhere, not
				// only at the start.
				if(!dbSchema.ClearAudit && tableNames[i].IndexOf(auditTablePrefix, StringComparison.Ordinal) != -1)
					continue;
				// ALFADBLOCK is kept, with or without an owner prefix.
				if(tableNames[i] == "ALFADBLOCK" || tableNames[i].EndsWith("].ALFADBLOCK", StringComparison.Ordinal))
					continue;
				DeleteTable(tableNames[i]);
			}
		}

		/// <summary>
		/// Execute stored procedure:
		/// </summary>
		/// <param name="aCallStr"></param>
		/// <param name="aParamName"></param>
		/// <param name="aParamValue"></param>
		public override void ExecuteStoredProcedure(string aCallStr, string aParamName, string aParamValue) 
		{
			// Calls the named procedure with a single NVARCHAR input parameter; any error is
			// stored in lastException and rethrown unchanged.
			IDbCommand cmd = null;
			try
			{
				string sSql = aCallStr;
				cmd = CreateCommandObject(sSql);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlParameter aPar = new SqlParameter(aParamName, SqlDbType.NVarChar);
				aPar.Value = aParamValue;
				cmd.Parameters.Add(aPar);
				cmd.ExecuteNonQuery();
			}
			catch(Exception e) 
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
		/// Execute sql with parameters:
		/// </summary>
		/// <param name="anSql"></param>
		/// <param name="aParams"></param>
		/// <returns></returns>
		public override int ExecuteSqlWithParams(string anSql, AlfaNameObjectCollection aParams) 
		{
			// Binds each collection entry as @key and picks the SQL type from the value's runtime
			// type; for types not listed, SqlClient infers the type from the value.
			IDbCommand cmd = null;
			try
			{
				cmd = CreateCommandObject(anSql);
				cmd.CommandType = CommandType.Text;
				for(int i = 0; i < aParams.Count; i++) 
				{
					SqlParameter parm =
						new SqlParameter
						{
							Value = aParams[i],
							ParameterName = "@" + aParams.GetKey(i),
							Direction = ParameterDirection.Input
						};

					cmd.Parameters.Add(parm);

					// null is sent as DBNull.
					if(aParams[i] == null) 
					{
						parm.Value = DBNull.Value;
					}
					else 
					{
						// Int16 values are sent as Int and Double values as Decimal; an empty byte
						// array is sent as NULL.
						Type oType = ((object)aParams[i]).GetType();
						if(oType == Type.GetType("System.String"))
							parm.SqlDbType = SqlDbType.NVarChar;
						else if(oType == Type.GetType("System.Int32"))
							parm.SqlDbType = SqlDbType.Int;
						else if(oType == Type.GetType("System.Int16"))
							parm.SqlDbType = SqlDbType.Int;
						else if(oType == Type.GetType("System.Double"))
							parm.SqlDbType = SqlDbType.Decimal;
						else if(oType == Type.GetType("System.Float"))
							parm.SqlDbType = SqlDbType.Float;
						else if(oType == Type.GetType("System.DateTime"))
							parm.SqlDbType = SqlDbType.DateTime;
						else if(oType == Type.GetType("System.Boolean")) 
						{
							parm.SqlDbType = SqlDbType.Bit;
						}
						else if(oType == Type.GetType("System.Byte[]")) 
						{
							parm.SqlDbType = SqlDbType.Binary;
							if(((byte[])aParams[i]).Length == 0)
								parm.Value = DBNull.Value;
						}
					}
				}
				return cmd.ExecuteNonQuery();
			}
			catch(Exception e) 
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
		/// Gets all user table names prefixed with their owner
		/// </summary>
		/// <returns></returns>
		private AlfaStrArray GetAllTableNamesWithCreators() 
		{
			// Lists user tables from sysobjects ordered by name and prefixes the owner when
			// user_name returns a non-empty value, so table ORDERS owned by dbo becomes
			// [dbo].ORDERS.
			string sSql = "select name, user_name(uid) from sysobjects where type='U' order by name";
			AlfaStrArray tableNames = new AlfaStrArray();
			IDataReader reader = null;
			IDbCommand cmd = null;
			try
			{
				cmd = CreateCommandObject(sSql);
				using (new DbCommandCancellationSource(cmd, this))
				{
					reader = ExecuteReader(cmd, CommandBehavior.SequentialAccess);
					while(reader.Read())
					{
						string aName = reader.GetString(0);
						string aUser = reader.GetString(1);
						if(aUser != "")
							aName = "[" + aUser + "]." + aName;
						tableNames.Add(aName);
					}
				}
			}
			catch(Exception e)
			{
				// Errors are rethrown as a plain Exception that carries only the message.
				throw new Exception(e.Message);
			}
			finally
			{
				reader?.Close();
				reader?.Dispose();
				cmd?.Dispose();
			}
			return tableNames;
		}
		/// <summary>
		/// Gets the query for all user tables
		/// </summary>
		/// <returns></returns>
		protected override string GetAllTablesSqlQuery() 
		{
		    // Lists user tables from sysobjects by name, leaving out dtproperties.
		    return @"SELECT tab.name table_name FROM sysobjects tab " +
		           @" WHERE tab.xtype = 'U' AND tab.name <> 'dtproperties' ORDER BY 1";
		}
		/// <summary>
		/// Add key:
		/// </summary>
		/// <param name="aClass"></param>
		/// <param name="aKey"></param>
		public override void AddKey(AlfaClass aClass, AlfaClassKey aKey) 
		{
			if(aKey.Content.Count == 0) // #10135 sonst knallt es bei der ersten Property
				return;
			// Builds CREATE [UNIQUE] INDEX over the key's properties, all ASC or all DESC. When
			// nulls are not allowed, a WHERE clause requires every column to be non-null: key K on
			// A and B of table T gives CREATE UNIQUE INDEX K ON T (A ASC , B ASC ) WHERE A IS NOT
			// NULL AND B IS NOT NULL.
			string sTableName = GetClassTableName(aClass);
			string sIndexName = aKey.TechName;
			string sSql = "CREATE ";
			string sCondition = " WHERE ";
			if(aKey.Unique)
				sSql += "UNIQUE";

			sSql += " INDEX " + sIndexName + " ON " + sTableName + " (";
			int nCount = 0;
			for(int i = 0; i < aKey.Content.Count; i++) 
			{
				AlfaProperty property = aClass.GetProperty(aKey.Content[i]);
				// A missing or invalid property stops with an exception before any SQL runs.
				if(property == null)
					throw new Exception(Tr.Translate("Index property " + aKey.Content[i] + " is not found in class " + aClass.Name));
				if( !AlfaClassKey.IsKeyPropertyValid( property ) )
					throw new Exception(Tr.Translate("Invalid index property " + property.Name));
				string sDBFieldName = aClass.DBFieldName(property);
				if(nCount > 0) 
				{
					sSql += ", ";
					sCondition += " AND ";
				}
				sSql += sDBFieldName;
				sCondition += sDBFieldName + @" IS NOT NULL";
				if(aKey.Descending)
					sSql += " DESC ";
				else
					sSql += " ASC ";
				nCount ++;
			}
			sSql += ")";

			if(!aKey.AllowNulls)
				sSql += " " + sCondition;
			
			ExecuteSql(sSql);
		}
		/// <summary>
		/// Delete key:
		/// </summary>
		/// <param name="aClass"></param>
		/// <param name="aKey"></param>
		public override void DeleteKey(AlfaClass aClass, AlfaClassKey aKey) 
		{
			// Any error, including a missing index, is only logged.
			string sIndex = aKey.TechName;
			string sSql = "DROP INDEX " + sIndex + " ON " + GetClassTableName(aClass);
			try 
			{
				ExecuteSql(sSql);
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
		}
		/// <summary>
		/// Create cursor object
		/// </summary>
		public override AlfaDbCursor CreateCursor() 
		{
			return new AlfaDbSqlCursor(this);
		}

		/// <summary>
		/// Create reader:
		/// </summary>
		/// <returns></returns>
		public override AlfaDbReader CreateReader() 
		{
			// Keeps one reader per database object: the previous DbReader is closed and disposed
			// before the new one is stored, so a reader obtained earlier is unusable once
			// CreateReader is called again.
			DbReader?.Close();
			DbReader?.Dispose();
			DbReader = new AlfaDbSqlReader(this);
			return DbReader;
		}

		/// <summary>
		/// Create writer object:
		/// </summary>
		/// <param name="anOperation"></param>
		/// <returns></returns>
		public override AlfaDbWriter CreateWriter (DbWriteOperation anOperation) 
		{
			return new AlfaDbSqlWriter (this, anOperation);
		}

		/// <summary>
		/// Rename table:
		/// </summary>
		/// <param name="anOldName"></param>
		/// <param name="aNewName"></param>
		public override void RenameTable(string anOldName, string aNewName) 
		{
			// sp_rename 'tableName', 'newTablename'
			string sSql = "EXEC sp_rename '" + anOldName + "', '" + aNewName + "'";
			// sp_rename is called with both names as given.
			ExecuteSql(sSql);
		}

		/// <summary>
		/// Rename column:
		/// </summary>
		/// <param name="aTableName"></param>
		/// <param name="anOldName"></param>
		/// <param name="aNewName"></param>
		public override void RenameColumn(string aTableName, string anOldName, string aNewName) 
		{
			// sp_rename 'tableName.oldColumnName', 'newColumnName'
			string sSql = "EXEC sp_rename '" + aTableName + "." + anOldName + "', '" + aNewName + "', 'COLUMN'";
			// The third argument COLUMN makes sp_rename read the first argument as table.column.
			ExecuteSql(sSql);
		}

		/// <summary>
		/// Create sp reserve instance id:
		/// </summary>
		public override void CreateSP_ReserveInstanceID() 
		{
			// Recreates the procedure that reserves blocks of instance ids per class in
			// ALFAINSTID; a failed drop is only logged.
			string sSp_ReserveInstanceID = "spReserveInstanceID";
			try 
			{
				ExecuteSql("DROP PROCEDURE " + sSp_ReserveInstanceID);
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			// SERIALIZABLE with UPDLOCK makes concurrent callers for the same class wait on the
			// row, so each reads a distinct counter value. @OLDID is the counter before the
			// increment: with INSTCOUNTER 100 and @aCount 5 the caller gets 100 and the counter
			// becomes 105. XACT_ABORT ON rolls the transaction back on any runtime error.
			string sSql = "CREATE PROCEDURE " + sSp_ReserveInstanceID + @"(@aClassId INT, @aCount INT, @OLDID INT OUTPUT) AS
		SET XACT_ABORT ON
		BEGIN
			SET TRANSACTION ISOLATION LEVEL SERIALIZABLE
			BEGIN TRAN
				SELECT @OLDID = INSTCOUNTER FROM ALFAINSTID WITH (UPDLOCK) WHERE CLASSID = @aClassId
					UPDATE ALFAINSTID SET INSTCOUNTER = (INSTCOUNTER + @aCount) WHERE CLASSID = @aClassId
			COMMIT TRAN
            SET TRANSACTION ISOLATION LEVEL READ COMMITTED
		END
		RETURN @@ERROR";

			ExecuteSql (sSql);
		}

		/// <summary>
		/// Run sp reserve instance id:
		/// </summary>
		/// <param name="aClassID"></param>
		/// <param name="aCount"></param>
		/// <returns></returns>
		public override int RunSP_ReserveInstanceID(int aClassID, int aCount)
		{
			IDbCommand cmd = null;
			try
			{
				// Calls the procedure and returns @OLDID. Output parameters send no value, so when
				// no ALFAINSTID row exists for the class @OLDID comes back NULL and an exception
				// reports the missing record.
				cmd = CreateCommandObject("spReserveInstanceID");
				cmd.CommandType = CommandType.StoredProcedure;
				SqlParameter par1 = new SqlParameter("@aClassId", SqlDbType.Int);
				par1.Direction = ParameterDirection.Input;
				par1.Value = aClassID;
				cmd.Parameters.Add(par1);
				SqlParameter par2 = new SqlParameter("@aCount", SqlDbType.Int);
				par2.Direction = ParameterDirection.Input;
				par2.Value = aCount;
				cmd.Parameters.Add(par2);
				SqlParameter par3 = new SqlParameter("@OLDID", SqlDbType.Int);
				par3.Direction = ParameterDirection.Output;
				par3.Value = 0;
				cmd.Parameters.Add(par3);
				
				ExecuteNonQuery(cmd);

				if (par3.Value == DBNull.Value)
					throw new Exception(string.Format("Can't reserve instance id for class {0}. Record is not found.", aClassID));
				return (int)par3.Value;
			}
			finally
			{
				cmd?.Dispose();
			}
		}
		/// <summary>
		/// Create SF ValidateEmail:
		/// </summary>
		public override void CreateSF_ValidateEmail() 
		{
			string sSF_ValidateEmail = "sfBriritorValidateEmail";
			try 
			{
				ExecuteSql("DROP FUNCTION " + sSF_ValidateEmail);
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			// The bracket list is a negated LIKE character class, so PATINDEX is non-zero as soon
			// as one character lies outside it.
			string reExpression = @"%[^a-z,0-9,@,.,_,!,#,$,%,&,*,+,/,=,?,`,{,|,},~,^,'']%";
			string sSql = @" CREATE FUNCTION [dbo].[" + sSF_ValidateEmail + @"](@strIn varchar(8000))
									RETURNS bit AS
									BEGIN

									IF @strIn IS NULL RETURN 1

									IF LEN(@strIn) < 1 RETURN 0

									DECLARE @chk int
									
									SET @chk=(SELECT COUNT(1) 
									WHERE NOT (@strIn LIKE '%_@_%._%'
									  AND @strIn NOT LIKE '%@%@%'
									  AND PATINDEX('" + reExpression + @"', REPLACE(LOWER(@strIn), '-', 'a')) = 0
									  AND PATINDEX('%[^ !-~]%' COLLATE Latin1_General_BIN,LOWER(@strIn)) = 0 
										))
									IF @chk > 0  RETURN 0

									-- other validations
									IF LEN(@strIn) > 256 RETURN 0

									DECLARE @left VARCHAR(1000)
									SET @left=(SELECT CASE WHEN @strIn LIKE '%@%' THEN SUBSTRING(@strIn, 1, CHARINDEX('@',@strIn)-1) ELSE '' END);
									IF LEN(@left) > 64 RETURN 0

									DECLARE @right VARCHAR(1000)
									SET @right=(SELECT CASE WHEN @strIn LIKE '%@%' THEN SUBSTRING(@strIn, CHARINDEX('@',@strIn)+1, LEN(@strIn)) ELSE '' END);
									IF LEN(@right) > 255 RETURN 0
								
									-- email is valid here
									RETURN 1

									END
			";
			// The full function text is logged at debug level before it runs.
			LogHelper.WriteDebug(LogSubjects.Database, "Trying to create SQL SF " + sSql, (Exception)null, false);
			
			ExecuteSql(sSql);
		}

		/// <summary>
		/// Create SP Licensing:
		/// </summary>
		public override void CreateSP_Licensing() 
		{
			// Recreates a procedure that inserts one ALFA_USERLOGIN_DETAIL_AU row per day from
			// @STARTDATE to @ENDDATE inclusive for the given user, with policy and profile
			// references looked up by name. INSTGUID counts up as StubbedLogin1, StubbedLogin2 and
			// so on, while REFSTR, AUDIT_USER and LOGIN_SESSIONID are fixed; a three-day range
			// inserts three rows.
			string sSP_InsertData = "spInsertAlfaUserLoginDetailAU";
			try 
			{
				ExecuteSql("DROP PROCEDURE " + sSP_InsertData);
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			string sSql = @"CREATE PROCEDURE  [dbo].[" + sSP_InsertData + @"]
                               @LoginUserREF                 NVARCHAR(50)  = 'NILL',
                               @AlfaLicPolicyName            NVARCHAR(256)  = 'NILL',    
                               @AlfaLoginProfileName         NVARCHAR(256)  = 'NILL',
                               @STARTDATE					 DATETIME,
                               @ENDDATE						 DATETIME
                            AS  
                            BEGIN  
                             SET NOCOUNT ON  

                             DECLARE @Counter INT
                             DECLARE @DATECOUNTER DATETIME = @STARTDATE
                             SET @Counter = 1

                             DECLARE @ALFALICENEREF NVARCHAR(50)
                             SET @ALFALICENEREF = (Select REFSTR from ALFA_LICENSE_DETAILS where NAME_POLICYITEM = @AlfaLicPolicyName)

                             DECLARE @ALFAPROILEREF NVARCHAR(256)
                             SET @ALFAPROILEREF = (Select REFSTR from ALFA_USERPROFILE where NAME = @AlfaLoginProfileName)
                             
                             WHILE (@DATECOUNTER <= @ENDDATE)
                             BEGIN 
                             INSERT INTO dbo.ALFA_USERLOGIN_DETAIL_AU  
                                  (                    
                                    A_USER,  
                                    LASTLOGIN,  
                                    ALFA_LICENSE_POLICY,
                                    LASTUSERPROFILE,
		                            INSTGUID,
		                            AUDIT_TIME1,
		                            AUDIT_TIME2,
		                            AUDIT_USER,
		                            REFSTR,
		                            LOGIN_SESSIONID
                                  )

                             VALUES 
                                  ( 
                                    @LoginUserREF,
                                    @DATECOUNTER,
                                    @ALFALICENEREF,
                                    @ALFAPROILEREF,
		                            'StubbedLogin'+ CAST(@Counter as varchar),
		                            DATEADD(MINUTE, -0, GETDATE()),
		                            DATEADD(MINUTE, -5, GETDATE()),
		                            'LIC_TESTUSER',
		                            'LIC-TST-0',
		                            'LIC_TESTLOGINSESSIONID'
                                  ) 
	                              SET @Counter = @Counter + 1
	                              SET @DATECOUNTER = DATEADD(DAY, 1, @DATECOUNTER)
	                              CONTINUE;
                             END
                             END ";
			LogHelper.WriteDebug(LogSubjects.Database, "Trying to create SQL SP " + sSql, (Exception)null, false);
			
			ExecuteSql(sSql);
		}

		/// <summary>
		/// Create SP rebuild table indices:
		/// </summary>
		public override void CreateSP_RebuildTableIndices() 
		{
			// Recreates spRebuildIndices, which runs WITH EXEC AS OWNER and REORGANIZEs each named
			// index in the current database whose fragmentation reaches the threshold, for all
			// tables when @table_name is NULL or empty, otherwise only for that table. The cursor
			// already filters at 20 percent, so any lower threshold acts like 20.
			try 
			{
				ExecuteSql("DROP PROCEDURE spRebuildIndices");
			} 
			catch(Exception ex) 
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			string sSql = @"CREATE PROCEDURE spRebuildIndices (@table_name nchar(128), @fragmentation_threshold int)
					WITH EXEC AS OWNER AS
					BEGIN TRY
					DECLARE FRAGMENTATION_CURSOR CURSOR
					FOR (
						SELECT
		  T.name as 'Table',
		  I.name as 'Index',
		  DDIPS.avg_fragmentation_in_percent  
	  FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, NULL) AS DDIPS
		  INNER JOIN sys.tables T on T.object_id = DDIPS.object_id				   
		  INNER JOIN sys.schemas S on T.schema_id = S.schema_id					   
		  INNER JOIN sys.indexes I ON I.object_id = DDIPS.object_id				   
		  AND DDIPS.index_id = I.index_id										   
	  WHERE DDIPS.database_id = DB_ID()											   
		  AND I.name is not null												   
		  AND DDIPS.avg_fragmentation_in_percent >= 20
	);
			DECLARE
				@TABLE NVARCHAR(80), 
				@INDEX NVARCHAR(80),
				@FRAGMENTATION DECIMAL,
				@SQL_COMMAND NVARCHAR(540),
				@FRAGMENTATION_LEVEL INT;
			BEGIN
			  IF @fragmentation_threshold is NULL
				SET @FRAGMENTATION_LEVEL = 20;
			ELSE
			  SET @FRAGMENTATION_LEVEL = @fragmentation_threshold;

			OPEN FRAGMENTATION_CURSOR;

			--fetch first record

	  FETCH NEXT FROM FRAGMENTATION_CURSOR INTO
			@TABLE,
			@INDEX,
			@FRAGMENTATION;

			WHILE @@FETCH_STATUS = 0

		BEGIN
		IF (@table_name IS NULL OR @table_name = '')
		  BEGIN

			IF @FRAGMENTATION >= @FRAGMENTATION_LEVEL
				BEGIN
					SET @SQL_COMMAND = 'ALTER INDEX ' + @INDEX + ' ON ' + @TABLE + ' REORGANIZE';
					EXEC(@SQL_COMMAND);
				END;
		  END;
			ELSE
			  BEGIN	
			IF @table_name = @TABLE
			  BEGIN
				IF @FRAGMENTATION >= @FRAGMENTATION_LEVEL
					BEGIN
						SET @SQL_COMMAND = 'ALTER INDEX ' + @INDEX + ' ON ' + @TABLE + ' REORGANIZE';
						EXEC(@SQL_COMMAND);
					END;
				END;
			END;
			--fetch next record

		  FETCH NEXT FROM FRAGMENTATION_CURSOR INTO
			@TABLE,
			@INDEX,
			@FRAGMENTATION;
			END;

			CLOSE FRAGMENTATION_CURSOR;
			DEALLOCATE FRAGMENTATION_CURSOR;
			END
		END TRY
		BEGIN CATCH
		  DECLARE @ErrorMessage NVARCHAR(4000);
			DECLARE @ErrorSeverity INT;
			DECLARE @ErrorState INT;
			SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();
			SET @ErrorMessage = '[RebuildIndices] Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage
  RAISERROR(@ErrorMessage, @ErrorSeverity, @ErrorState);
			END CATCH;";
			ExecuteSql(sSql);

		}

        /// <summary>
        /// Rebuild table indexes:
        /// </summary>
        /// <param name="aTableName"></param>
        public override void RebuildTableIndices(string aTableName="")
        {
            IDbCommand cmd = null;
            try
            {
                // Runs the procedure with threshold 20; a blank table name is sent as NULL, which
                // means all tables.
                cmd = CreateCommandObject("spRebuildIndices");
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter par1 = new SqlParameter("@table_name", SqlDbType.NVarChar);
                par1.Direction = ParameterDirection.Input;
                par1.Value = aTableName;
                if(string.IsNullOrEmpty(aTableName) || string.IsNullOrWhiteSpace(aTableName))
                {
                    par1.Value = DBNull.Value;
                }
                cmd.Parameters.Add(par1);

                SqlParameter par2 = new SqlParameter("@fragmentation_threshold", SqlDbType.Int);
                par2.Direction = ParameterDirection.Input;
                par2.Value = 20;
                cmd.Parameters.Add(par2);

                ExecuteNonQuery(cmd);
            }
            finally
            {
                cmd?.Dispose();
            }
        }
        /// <summary>
        /// Create SP Read Visible Response Events:
        /// </summary>
        public override void CreateSP_ReadVisibleResponseEvents()
        {
            // Recreates a procedure that returns up to 300 event-bus entries for a user, newest
            // callback first: failed or canceled events completed in the window without a
            // callback, other events with a callback in the window, and offline execution results
            // joined by EVENT_REF.
            try
            {
                ExecuteSql("DROP PROCEDURE SP_READVISIBLERESPONSEEVENTS");
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
            // The window ends now and starts at the user's last check or 24 hours ago, whichever
            // is earlier: a check three days ago gives a three-day window, a check two hours ago a
            // 24-hour one. The last-check date then moves to now, and ISNEW marks rows with a
            // callback at or after the previous check. A user without an
            // ALFA_USER_ADDITIONAL_PROPS row gets an empty result with the same columns.
            string sSql = @"CREATE PROCEDURE SP_READVISIBLERESPONSEEVENTS
( 
	@CURRENT_USER AS NVARCHAR(20)
)
AS
BEGIN
	DECLARE @LAST_USER_DATE DATETIME, @CURRENT_DATE DATETIME, @AREF NVARCHAR(20), @FROM_DATE DATETIME, @LAST24H_DATE DATETIME;

	
	SELECT TOP 1 @AREF=REFSTR
		, @LAST_USER_DATE=LASTCHECKEVENTSDATE
	FROM ALFA_USER_ADDITIONAL_PROPS 
	WHERE USER_REF = @CURRENT_USER 
	ORDER BY ALFA_INSTID DESC;


	IF ( @AREF IS  NULL )
	BEGIN

		SELECT REFSTR, REFSTR AS EVT_REFSTR, '0' ISNEW
		FROM ALFA_EVENT_BUS
		WHERE 1 = 0

		RETURN
	END

	SET  @CURRENT_DATE=GETDATE() 
	SET  @LAST24H_DATE=DATEADD(DAY, -1, @CURRENT_DATE)

	IF ( @LAST_USER_DATE < @LAST24H_DATE )
		SET @FROM_DATE = @LAST_USER_DATE
	ELSE
		SET @FROM_DATE = @LAST24H_DATE

	UPDATE ALFA_USER_ADDITIONAL_PROPS SET LASTCHECKEVENTSDATE = @CURRENT_DATE WHERE REFSTR = @AREF; 

	SELECT TOP 300 REFSTR, EVENT_BUS_REFSTR AS EVT_REFSTR, CASE WHEN CALLBACK_TIME >= @LAST_USER_DATE THEN '1' ELSE '0' END AS ISNEW 
	FROM ( 
		SELECT REFSTR, REFSTR AS EVENT_BUS_REFSTR, COMPLETION_TIME AS CALLBACK_TIME
			FROM ALFA_EVENT_BUS 
		WHERE USER_ID = @CURRENT_USER
			AND CASE WHEN COMPLETION_TIME > @FROM_DATE AND COMPLETION_TIME <= @CURRENT_DATE THEN 1 ELSE 0 END = 1
				AND STATE IN ('ERROR','EXECUTION_ERROR','CANCELED')		
			AND CALLBACK_TIME IS NULL
			AND CALLBACK_MESSAGE IS NULL
			AND RESULT_VISIBLE_RESPONSE = 1
		UNION
		SELECT REFSTR, REFSTR AS EVENT_BUS_REFSTR, CALLBACK_TIME
			FROM ALFA_EVENT_BUS 
		WHERE USER_ID = @CURRENT_USER
			AND CASE WHEN CALLBACK_TIME > @FROM_DATE
			AND CALLBACK_TIME <= @CURRENT_DATE THEN 1 ELSE 0 END = 1
			AND CALLBACK_TIME IS NOT NULL
			AND RESULT_VISIBLE_RESPONSE = 1
			AND EVENT_TYPE <> 'Offline_Execution'
		UNION
		SELECT ALFA_OFFLINE_EXECUTION_RESULTS.REFSTR AS REFSTR, ALFA_EVENT_BUS.REFSTR AS EVENT_BUS_REFSTR, CALLBACK_TIME
			FROM ALFA_EVENT_BUS
			INNER JOIN ALFA_OFFLINE_EXECUTION_RESULTS ON ALFA_EVENT_BUS.REFSTR = ALFA_OFFLINE_EXECUTION_RESULTS.EVENT_REF
			WHERE  USER_ID = @CURRENT_USER
			AND (CASE WHEN CALLBACK_TIME > @FROM_DATE AND CALLBACK_TIME <= @CURRENT_DATE THEN 1 ELSE 0 END) = 1
			AND CALLBACK_TIME IS NOT NULL
			AND RESULT_VISIBLE_RESPONSE = 1
			AND EVENT_TYPE = 'Offline_Execution'
		) TMP
	ORDER BY CALLBACK_TIME DESC
		
END ";
            ExecuteSql(sSql);
        }

        /// <summary>
        /// Run SP Read Visible Response Events:
        /// </summary>
        /// <returns></returns>
        public override AlfaDataSet RunSP_ReadVisibleResponseEvents(AlfaReference aCurrentUser)
        {
            // A null or empty reference returns null without a query.
            if(AlfaReference.IsNullOrEmpty(aCurrentUser))
                return null;

            IDbCommand cmd = null;
            IDataReader dataReader = null;
            AlfaDataSet theDataSet = null;
            try
            {
                cmd = CreateCommandObject("SP_READVISIBLERESPONSEEVENTS");
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter par1 = new SqlParameter("@CURRENT_USER", SqlDbType.VarChar);
                par1.Direction = ParameterDirection.Input;
                par1.Value = aCurrentUser.ToString();
                cmd.Parameters.Add(par1);

                AlfaDbReader reader = null;
                using (new DbCommandCancellationSource(cmd, this))
                {
                    try
                    {
                        // The procedure's result set is read through a new AlfaDbReader and copied
                        // into an AlfaDataSet; the reader is then disposed.
                        reader = CreateReader();
                        reader.ExecuteSelectStoredProcedure(cmd);
                        theDataSet = ModelSource.CreateDataSetFromReader(reader);
                    }
                    finally
                    {
                        dataReader?.Dispose();
                        reader?.Dispose();
                        dataReader = null;
                        reader = null;
                    }
                }
                return theDataSet;
            }
            finally
            {
                cmd?.Dispose();
            }
        }
        /// <summary>
        /// Run SP Read Pending Emails:
        /// </summary>
        /// <param name="execServer"></param>
        /// <param name="internalServerId"></param>
        /// <param name="maxNumEmails"></param>
        /// <returns></returns>
        public override AlfaDataSet RunSP_ReadPendingEmails( string execServer, string internalServerId, int maxNumEmails )
        {
            AlfaDataSet theDataSet = null;
            IDbCommand cmd = null;
            IDataReader dataReader = null;
            try
            {
                // Calls SP_READPENDINGEMAILS for this server and returns, as a data set, the
                // REFSTRs the call claimed.
                cmd = CreateCommandObject( "SP_READPENDINGEMAILS" );
                cmd.CommandType = CommandType.StoredProcedure;

                var par1 = new SqlParameter( "@EXEC_SERVER", SqlDbType.NVarChar )
                {
                    Direction = ParameterDirection.Input,
                    Value = execServer
                };
                cmd.Parameters.Add( par1 );

                var par2 = new SqlParameter( "@INTERNAL_SERVER_ID", SqlDbType.NVarChar )
                {
                    Direction = ParameterDirection.Input,
                    Value = internalServerId
                };
                cmd.Parameters.Add( par2 );

                var par3 = new SqlParameter( "@MAX_NUM_EMAILS", SqlDbType.Int )
                {
                    Direction = ParameterDirection.Input,
                    Value = maxNumEmails
                };
                cmd.Parameters.Add( par3 );

                AlfaDbReader reader = null;
                using (new DbCommandCancellationSource(cmd, this))
                {
                    try
                    {
                        reader = CreateReader();
                        reader.ExecuteSelectStoredProcedure(cmd);
                        theDataSet = ModelSource.CreateDataSetFromReader(reader);
                    }
                    finally
                    {
                        dataReader?.Dispose();
                        reader?.Dispose();
                        dataReader = null;
                        reader = null;
                    }
                }
                return theDataSet;
            }
            finally
            {
                cmd?.Dispose();
            }
        }

        /// <summary>
        /// Create SP Read Pending Emails:
        /// </summary>

        public override void CreateSP_ReadPendingEmails()
        {
            try
            {
                ExecuteSql( "DROP PROCEDURE SP_READPENDINGEMAILS" );
            }
            catch(Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }

            // Claims pending emails under SERIALIZABLE with a one-second lock timeout. It locks
            // the oldest pending row, computes how many more may be sent as @MAX_NUM_EMAILS minus
            // the emails completed or started in the last minute (or started in the last five
            // minutes and not completed), and marks that many of the oldest pending rows EXECUTING
            // for this server; a limit of 10 with 4 recent sends claims 6. Any error, including a
            // lock timeout, rolls back, and the final SELECT returns only rows this server claimed
            // since the call began.
            string sSql = @"CREATE PROCEDURE SP_READPENDINGEMAILS (
										  @EXEC_SERVER VARCHAR(256)
										, @INTERNAL_SERVER_ID VARCHAR(256)
										, @MAX_NUM_EMAILS INT
										) AS
	SET XACT_ABORT ON
	BEGIN

	/*V_LASTMIN_DATE is to get emails processed in the last minute*/ 
	/*V_LAST5MIN_DATE is to get emails processed in the last 5 minutes*/ 
	DECLARE @V_NEXT_BLOCK INT,	
		@V_DATE_IN DATETIME, @V_LASTMIN_DATE DATETIME, @V_LAST5MIN_DATE DATETIME,
		@EVREF VARCHAR(20);


	SET TRANSACTION ISOLATION LEVEL SERIALIZABLE
	
	/* LOCK_TIMEOUT milliseconds only applies to this session*/
	/* without timeout the procedure waits */
	SET LOCK_TIMEOUT 1000
					
	BEGIN TRAN

	BEGIN TRY

		SET @V_DATE_IN = (SELECT GETDATE())
		
		-- check for an email to send and lock
		SET @EVREF = (SELECT TOP 1 REFSTR FROM ALFA_EMAIL_BUS AEB1 WITH(UPDLOCK)
			             WHERE STATE = 'PENDING' AND EXECUTION_TIME IS NULL
		                 ORDER BY OCCURRENCE_TIME ASC)

		IF @EVREF IS NOT NULL
		BEGIN

			SET @V_LASTMIN_DATE = DATEADD(minute,-1,@V_DATE_IN)
			SET @V_LAST5MIN_DATE = DATEADD(minute,-5,@V_DATE_IN)

			SET @V_NEXT_BLOCK = (SELECT @MAX_NUM_EMAILS - COUNT(1) FROM ALFA_EMAIL_BUS E
				WHERE E.STATE != 'PENDING' AND E.STATE != 'NOT_VALID'
					AND ( E.COMPLETION_TIME >= @V_LASTMIN_DATE
					    OR E.EXECUTION_TIME >= @V_LASTMIN_DATE
					    OR ( E.COMPLETION_TIME IS NULL AND E.EXECUTION_TIME >= @V_LAST5MIN_DATE)
					)
				)
		
			IF ( @V_NEXT_BLOCK > 0 ) 
			BEGIN

				UPDATE ALFA_EMAIL_BUS 
						SET ALFASERVER_GUID = @INTERNAL_SERVER_ID, EXECUTING_SERVER = @EXEC_SERVER, EXECUTION_TIME = GETDATE(), STATE = 'EXECUTING'
					WHERE REFSTR IN (
						SELECT TOP (@V_NEXT_BLOCK) REFSTR
						  FROM ALFA_EMAIL_BUS
						 WHERE EXECUTION_TIME IS NULL
						   AND STATE = 'PENDING'
						ORDER BY OCCURRENCE_TIME ASC
					)

			END
		END

		COMMIT TRAN
	END TRY
	BEGIN CATCH
		-- print (CONCAT(CONCAT(@@ERROR,': '),error_message()))
		ROLLBACK TRAN
	END CATCH
	
	SET TRANSACTION ISOLATION LEVEL READ COMMITTED

	-- finally return dataset as output
	SELECT REFSTR FROM ALFA_EMAIL_BUS 
	WHERE STATE = 'EXECUTING' 
	AND ALFASERVER_GUID = @INTERNAL_SERVER_ID 
	AND EXECUTING_SERVER = @EXEC_SERVER 
	AND EXECUTION_TIME >= @V_DATE_IN
	AND @EVREF IS NOT NULL
		
END
				";
            // Unlike most procedures here, a failure to create this one is only logged.
            try
            {
                ExecuteSql(sSql);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
        }
		
		/// <summary>
		/// Create SP Read Pending Events:
		/// </summary>
		/// <returns></returns>
		public override void CreateSP_ReadPendingEvents()
		{
			try
			{
				ExecuteSql("DROP PROCEDURE spReadPendingEvents");
			}
			catch(Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			// Picks the highest-priority pending event whose start time has passed, skipping one
			// that shares a table with an EXECUTING event registered on that table with USAGE_MODE
			// 2. It marks the event EXECUTING for the calling server and returns its REFSTR in
			// @RESULT. UPDLOCK under SERIALIZABLE keeps two servers from claiming the same event.
			string sSql = @"CREATE PROCEDURE spReadPendingEvents (@EXEC_SERVER nchar(256), @RESULT VARCHAR(20) OUTPUT) AS					
					BEGIN
					DECLARE @EVREF VARCHAR(20);
					SET TRANSACTION ISOLATION LEVEL SERIALIZABLE
					BEGIN TRAN
					SET @EVREF = 
                        (SELECT TOP 1 REFSTR FROM ALFA_EVENT_BUS AEB1 WITH(UPDLOCK)
			             WHERE STATE = 'PENDING' AND (START_TIME IS NULL OR START_TIME <= GETDATE())
			                   AND NOT EXISTS(SELECT TOP 1 AEB2.REFSTR FROM ALFA_EVENT_BUS AEB2, ALFA_EVENT_TABLE AET1, ALFA_EVENT_TABLE AET2
					                      WHERE AEB2.STATE = 'EXECUTING' 
												AND AEB2.REFSTR = AET2.EVENT 
												AND AEB1.REFSTR = AET1.EVENT 
												AND AET1.TABLE_NAME = AET2.TABLE_NAME
												AND AET2.USAGE_MODE = 2)
		                 ORDER BY PRIORITY DESC, START_TIME)
			        IF @EVREF IS NOT NULL
                       BEGIN   					  
			           UPDATE ALFA_EVENT_BUS SET
			                  STATE = 'EXECUTING',
							  EXECUTION_TIME = GETDATE(),			
                              EXECUTING_SERVER = @EXEC_SERVER
				       WHERE REFSTR = @EVREF
					   SET @RESULT = @EVREF;					   
					   END
					   COMMIT TRAN
					   SET TRANSACTION ISOLATION LEVEL READ COMMITTED
					END";
			ExecuteSql(sSql);
		}
		    
        /// <summary>
        /// Run SP read pending events:
        /// </summary>
        /// <param name="execServer"></param>
        /// <returns>Torlafen reference of event ID</returns>
        public override AlfaReference RunSP_ReadPendingEvents(string execServer)
        {
			IDbCommand cmd = null;
			try
			{
				// @RESULT stays NULL when nothing was claimed, which maps to AlfaReference.Empty.
				cmd = CreateCommandObject("spReadPendingEvents");
				cmd.CommandType = CommandType.StoredProcedure;
				SqlParameter par1 = new SqlParameter("@EXEC_SERVER", SqlDbType.NVarChar);
				par1.Direction = ParameterDirection.Input;
				par1.Value = execServer;
				cmd.Parameters.Add(par1);
				// The output size of 20 matches the procedure's VARCHAR(20) result.
				SqlParameter par2 = new SqlParameter("@RESULT", SqlDbType.VarChar, 20);
				par2.Direction = ParameterDirection.Output;
				par2.Value = "";
				cmd.Parameters.Add(par2);
				ExecuteNonQuery(cmd);
				if (par2.Value == DBNull.Value)
					return AlfaReference.Empty;
				return new AlfaReference(par2.Value as string);
			}
			finally
			{
				cmd?.Dispose();
			}
		}
		/// <summary>
		/// Create SP Read Failed Events:
		/// </summary>
		/// <returns></returns>
		public override void CreateSP_ReadFailedEvents()
		{
			try
			{
				ExecuteSql("DROP PROCEDURE spReadFailedEvents");
			}
			catch(Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
			}
			// Finds the highest-priority event in @CHECK_STATE that is not marked solved, moves it
			// to @SET_STATE and returns its REFSTR in @RESULT, which stays NULL when none is
			// found.
			string sSql = @"CREATE PROCEDURE spReadFailedEvents (@CHECK_STATE VARCHAR(64), @SET_STATE VARCHAR(64), @RESULT VARCHAR(20) OUTPUT) AS					
					BEGIN
					DECLARE @EVREF VARCHAR(20);
					SET @EVREF = 
                        (SELECT TOP 1 REFSTR FROM ALFA_EVENT_BUS
                         WHERE STATE = @CHECK_STATE	AND (SOLVED = 0 OR SOLVED IS NULL)	                   
						 ORDER BY PRIORITY DESC, START_TIME)
			        IF @EVREF IS NOT NULL
                       BEGIN   
					   BEGIN TRAN
			           UPDATE ALFA_EVENT_BUS SET
			                  STATE = @SET_STATE						  
				       WHERE REFSTR = @EVREF
					   SET @RESULT = @EVREF;
					   COMMIT TRAN
					   END
					END";
			ExecuteSql(sSql);
		}

        /// <summary>
        /// Run SP Read failed events:
        /// </summary>
        /// <param name="checkState"></param>
        /// <param name="setState"></param>
        /// <returns>Torlafen reference</returns>
        public override AlfaReference RunSP_ReadFailedEvents(string checkState, string setState)
		{
			IDbCommand cmd = null;
			try
			{
				// Output handling is the same as in RunSP_ReadPendingEvents: NULL maps to
				// AlfaReference.Empty.
				cmd = CreateCommandObject("spReadFailedEvents");
				cmd.CommandType = CommandType.StoredProcedure;
				SqlParameter par1 = new SqlParameter("@CHECK_STATE", SqlDbType.VarChar);
				par1.Direction = ParameterDirection.Input;
				par1.Value = checkState;
				cmd.Parameters.Add(par1);
				SqlParameter par2 = new SqlParameter("@SET_STATE", SqlDbType.VarChar);
				par2.Direction = ParameterDirection.Input;
				par2.Value = setState;
				cmd.Parameters.Add(par2);
				SqlParameter par3 = new SqlParameter("@RESULT", SqlDbType.VarChar, 20);
				par3.Direction = ParameterDirection.Output;
				par3.Value = "";
				cmd.Parameters.Add(par3);
				ExecuteNonQuery(cmd);
				if (par3.Value == DBNull.Value)
					return AlfaReference.Empty;
				return new AlfaReference(par3.Value as string);
			}
			finally
			{
				cmd?.Dispose();
			}
		}

        /// <summary>
        /// Builds the query for all views in the database
        /// </summary>
        /// <returns></returns>
        public override string GetAllViewNamesSql()
        {
            // Joins sysobjects with sys.views and keeps rows of type V with category 0 and a
            // non-null name.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"SELECT o.[name]");
            sb.AppendLine(@"FROM sysobjects o");
            sb.AppendLine(@"inner join sys.views v ON o.id = v.object_id");
            sb.AppendLine(@"WHERE o.[type] = 'V' AND o.category = 0 AND o.[name] IS NOT NULL");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a condition that is true for rows whose column fails sfBriritorValidateEmail;
        /// NULL values pass, since the function returns 1 for NULL.
        /// </summary>
        public override string GetInvalidEmailValidation(string dbColName)
        {
            string sValidateEmailFunctionName = @"sfBriritorValidateEmail";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@" [dbo]." + sValidateEmailFunctionName + @"(" + dbColName + @") = 0 ");
            return sb.ToString();
        }
        /// <summary>
        /// Delete view
        /// </summary>
        /// <param name="aView"></param>
        /// <returns></returns>
        public override int DeleteView(string aView) 
		{
			// Same schema splitting as DeleteTable, checked against INFORMATION_SCHEMA.VIEWS and
			// ending in DROP VIEW.
			string sSql;
			char[] nSep = {'.'};
			string[] aSchemaTableArray = aView.Split(nSep);
			if(aSchemaTableArray.Length > 1)
			{
				string sSchemaName = aSchemaTableArray[0].Remove(aSchemaTableArray[0].Length - 1, 1).Remove(0, 1);
				string sTableName = aSchemaTableArray[1];
				sSql = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_SCHEMA = '" 
					+ sSchemaName + "' AND TABLE_NAME = N'" + sTableName 
					+ "') DROP VIEW " + aView;
			}
			else
			{
				sSql = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = N'" 
					+ aView + "') DROP VIEW " + aView;
			}
			return base.ExecuteSql(sSql);
		}

        /// <summary>
        /// returns true if the server running on the target environment is an azure instance
        /// </summary>
        /// <returns></returns>
        private bool IsAzureSql(out string ServerName)
        {
            // Reads SERVERPROPERTY('Edition') and reports Azure when the text contains Azure in
            // any case. The edition text is returned in ServerName even when it is not Azure; an
            // error leaves it empty and returns false.
            AlfaDbSqlReader reader = null;
            ServerName = string.Empty;
            try
            {
                // The reader is created directly rather than through CreateReader, so the shared
                // DbReader is left alone.
                reader = new AlfaDbSqlReader(this);
                reader.Execute("select serverproperty('Edition') as ServerEdition");
                while (reader.NextRecord())
                {
                    bool bNull;
                    string azureServerName = reader.GetStringField(0, out bNull);
                    if (!bNull)
                    {
                        ServerName = azureServerName;
                    }
                    break;
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Database, "Exception in IsAzureSql: " + ex.Message, ex, false);
            }
            finally
            {
                reader?.Close();
            }

            if (!string.IsNullOrWhiteSpace(ServerName) && ServerName.IndexOf("Azure", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Gets the system part of the database global id on SQL Server environment
        /// </summary>
        /// <returns></returns>
        private AlfaDbSystemInfo GetSqlGlobalIdSystemPart()
        {

            // Builds the system part from @@servername, @@servicename, the connection's database
            // name and database_guid from master.sys.database_recovery_status. Any error is logged
            // and null is returned.
            AlfaDbSystemInfo systemPart = null;
            string serverName = "";
            string databaseName = "";
            string serviceName = "";
            string guid = "";
            AlfaDbSqlReader aReader = null;

            try
            {
                aReader = new AlfaDbSqlReader(this);

                aReader.Execute("select @@servername as SERVERNAME, @@servicename as SERVICENAME , '" + EscapeSqlLiteral(this.Connection.Database) + "' AS DBNAME , database_guid AS DBGUID from master.sys.database_recovery_status where database_id=DB_ID('" + EscapeSqlLiteral(this.Connection.Database) + "')");

                if (aReader.NextRecord())
                {
                    bool bNull;
                    string sVal;

                    sVal = aReader.GetStringField(0, out bNull);
                    if (!bNull)
                    {
                        serverName = sVal;
                    }

                    sVal = aReader.GetStringField(1, out bNull);
                    if (!bNull)
                    {
                        serviceName = sVal;
                    }

                    sVal = aReader.GetStringField(2, out bNull);
                    if (!bNull)
                    {
                        databaseName = sVal;
                    }

                    sVal = aReader.GetGuidField(3, out bNull);
                    if (!bNull)
                    {
                        guid = sVal;
                    }
                }

                // A named instance reported as HOST\INST with service INST is reduced to HOST; a
                // server name without that suffix stays as it is.
                systemPart = new AlfaDbSystemInfo(serverName.Replace("\\" + serviceName, ""), serviceName, databaseName, guid);


            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Database, "Exception in GetSqlGlobalIdSystemPart: " + ex.Message, ex, false);
            }
            finally
            {
                aReader?.Close();
            }
            return systemPart;
        }
        /// <summary>
        /// Gets the system part of the database global id on SQL Azure environment
        /// </summary>
        /// <returns></returns>
        private AlfaDbSystemInfo GetAzureGlobalIdSystemPart(string sServerName)
        {
            // Azure variant: the edition text passed in serves as the service name, and
            // service_broker_guid from sys.databases as the GUID. Any error is logged and null is
            // returned.
            AlfaDbSystemInfo systemPart = null;
            AlfaDbSqlReader aReader = null;
            string sServerNameLocal = "";
            string sDatabaseName = "";
            string sServiceName = "";
            string sGuid = "";
            try
            {
                aReader = new AlfaDbSqlReader(this);

                aReader.Execute("select @@servername as SERVERNAME, '" + EscapeSqlLiteral(sServerName) + "' as SERVICENAME , '" + EscapeSqlLiteral(this.Connection.Database) +
                    "' AS DBNAME , service_broker_guid AS DBGUID from sys.databases where name='" + EscapeSqlLiteral(this.Connection.Database) + "'");

                if (aReader.NextRecord())
                {
                    bool bNull;
                    string sVal;

                    sVal = aReader.GetStringField(0, out bNull);
                    if (!bNull)
                    {
                        sServerNameLocal = sVal;
                    }

                    sVal = aReader.GetStringField(1, out bNull);
                    if (!bNull)
                    {
                        sServiceName = sVal;
                    }

                    sVal = aReader.GetStringField(2, out bNull);
                    if (!bNull)
                    {
                        sDatabaseName = sVal;
                    }

                    sVal = aReader.GetGuidField(3, out bNull);
                    if (!bNull)
                    {
                        sGuid = sVal;
                    }
                }

                // Replace only changes the server name when it contains a backslash followed by
                // the edition text.
                systemPart = new AlfaDbSystemInfo(sServerNameLocal.Replace("\\" + sServiceName, ""), sServiceName, sDatabaseName, sGuid);

            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Database, "Exception in GetAzureGlobalIdSystemPart: " + ex.Message, ex, false);
            }
            finally
            {
                aReader?.Close();
            }

            return systemPart;
        }
		/// <summary>
		/// Returns a builder holding an IF NOT EXISTS test on sys.indexes for index s on the
		/// class's audit table; callers append the CREATE INDEX line so it runs only when the index
		/// is missing.
		/// </summary>
		internal static StringBuilder GetIndexNotExistsCondition(AlfaClass alfaClass, string s)
		{
			System.Text.StringBuilder sbSql = new System.Text.StringBuilder();
			sbSql.AppendLine("if not exists (select * from sys.indexes where object_id=object_id('" + alfaClass.AuditTableName + "') and name='" + s + "')");
			return sbSql;
		}
    }
}
