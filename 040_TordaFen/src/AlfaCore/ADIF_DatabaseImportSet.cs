/*
 * Copies data from an external database, described by XML settings, into per-entry temporary
 * tables of the owner's database. ReadXml and WriteXml load and save the driver, connection string
 * and the nested SQL commands and import entries, with the connection string stored only in
 * encrypted form. UploadTables opens the external connection into the importDB field, runs each
 * active entry's OnStart, DataUpload and OnComplete commands, and closes the connection.
 * UploadEntryData streams rows through importDB, so it works only while UploadTables holds that
 * connection open. GetFieldValue turns each source cell into a typed value.
 */
using System;
using System.Xml;

using QuanoLix;
using QuanoLix.Cryptography;
using Microsoft.Extensions.DependencyInjection;

namespace AlfaCore
{
	/// <summary>
	/// Represents a set of ADIF_ImportEntry that should be uploaded from database.
	/// Single Import_Set to be used for uploading multiply Modeles.
	/// </summary>
	public class ADIF_DatabaseImportSet : ADIF_ImportSet
	{
		public new const string XMLTAG = "DBImportSet";

		protected AlfaDbDriverType driverType;
		protected AlfaDbDriverSubType driverSubType = AlfaDbDriverSubType.Unspecified;
		protected string connectionString = "";
	
		protected AlfaDatabase importDB;

		public ADIF_DatabaseImportSet(ADIF_ImportScheme aScheme)
			: base(aScheme) { }

		public string ConnectionString { get { return connectionString; } set { connectionString = value; } }
		public AlfaDbDriverType DriverType { get { return driverType; } set { driverType = value; } }

		public AlfaDbDriverSubType DriverSubType { get { return driverSubType; } }

  #region Xml 
		public override void ReadXml(XmlReader reader)
		{
			// Clearing first makes a repeated read replace the previous contents rather than
			// append to them.
			entries.Clear();
			commands.Clear();

			ReadXmlAttributes(reader);
			for(int i = 0; i<reader.AttributeCount;i++)
			{
				reader.MoveToAttribute(i);
				if(reader.Name == "Comments")
					comments = reader.Value;
				else if(reader.Name == "Driver")
					driverType = ((AlfaDbDriverType)(Enum.Parse(typeof(AlfaDbDriverType),reader.Value,true)));
				else if(reader.Name == "DriverSubType")
					driverSubType = reader.GetEnum("DriverSubType",AlfaDbDriverSubType.Unspecified);
				else if(reader.Name == "ConnectionString")
					connectionString = reader.Value;
				else if(reader.Name == "ConnectionStringEnc"){
					try{
						// If decryption fails, the exception is logged and connectionString keeps
						// its earlier value, which is empty for a fresh set.
						connectionString = AlfaSymmetricCryptographyManager.DecryptDataFromString(reader.Value, "");
					} catch(Exception ex) {
						LogHelper.WriteDebug(LogSubjects.General,ex.Message,ex);
					}
				}
				else if(reader.Name == "IsActive")
					try{
						bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					} catch(Exception ex) {
						LogHelper.WriteDebug(LogSubjects.General,ex.Message,ex);
					}
			}
			// Moving back from the last attribute to the element is needed before IsEmptyElement
			// and Read can work on the element itself.
			reader.MoveToElement();
			// A self-closing element has no children and no end tag, so reading on would consume
			// the following sibling nodes.
			if(reader.IsEmptyElement) return;
			// The first EndElement seen here ends the set, so each child's ReadXml must leave the
			// reader past its own end tag.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if(reader.Name == ADIF_ImportEntry.XMLTAG)
						{
							ADIF_ImportEntry anEntry = new ADIF_ImportEntry(scheme);
							(anEntry as ADIF_ImportEntry).ImportSet = this;
							anEntry.ReadXml(reader);
							entries.Add(anEntry);
						}
						if(reader.Name == ADIF_SqlCommand.XMLTAG)
						{
							ADIF_SqlCommand aSqlCommand = new ADIF_SqlCommand();
							aSqlCommand.ReadXml(reader);
							AddCommand(aSqlCommand);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		public override void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			
			WriteXmlAttributes(writer);
			writer.WriteAttributeString("Comments",comments);
			writer.WriteAttributeString("Driver",(Enum.GetName(typeof(AlfaDbDriverType),driverType)));
			writer.WriteEnum("DriverSubType",driverSubType);
			// Only the encrypted form is written, so a plain ConnectionString attribute read
			// earlier is saved back encrypted.
			writer.WriteAttributeString("ConnectionStringEnc",AlfaSymmetricCryptographyManager.EncryptDataToString(connectionString, "", false));
			writer.WriteAttributeString("IsActive",XmlConvert.ToString(bActive));

			// commands
			for(int i = 0; i<SqlCommands.Count; ++i)
				commands[i].WriteXml(writer);

			// entries
			for(int i = 0; i<entries.Count; ++i)
				(entries[i] as ADIF_ImportEntry).WriteXml(writer);

			writer.WriteEndElement();
		}
		#endregion

		/// <summary>
		/// Sequential upload of all data.
		/// </summary>
		public void UploadTables(AlfaModelSource aMS)
		{
			if(string.IsNullOrEmpty(connectionString))
				return;
			
			// SqlServer and Oracle force their subtype whatever was configured; for example,
			// SqlServer with Unspecified becomes MSSqlClient and is logged as "SqlServer
			// (MSSqlClient)". Other drivers keep the configured subtype.
			AlfaDbDriverType importDriverType = driverType;
			AlfaDbDriverSubType ssubType = driverSubType;
			if(importDriverType == AlfaDbDriverType.SqlServer)
				ssubType = AlfaDbDriverSubType.MSSqlClient;
			else if(importDriverType == AlfaDbDriverType.Oracle)
				ssubType = AlfaDbDriverSubType.OracleDevArt;
			
			string msg, drvName = importDriverType.ToString();
			if(ssubType != AlfaDbDriverSubType.Unspecified)
				drvName += " (" + ssubType.ToString() + ")";

			AlfaModelSource ms = scheme.Owner.Cntx.ModelSource;
			// Server variables are substituted first and scheme parameters second, so a parameter
			// value is not itself scanned for server variables.
			string cString = ms.ApplyServerVarsTo(connectionString, false);
			cString = scheme.Owner.GetParametrizedSql(cString);

			msg = string.Format(Tr.Translate("Connect to {0} database using connection string from {1}."),drvName,name);
			scheme.Owner.DebugProcess(this, msg);

			try
			{
				var app_id = ms.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;
				// The timeout comes from the alias server options and the application ID from the
				// service provider; GetRequiredService throws if the provider is not registered.
				importDB = AlfaDatabase.CreateDatabaseObject(importDriverType, ssubType, DatabaseAccessMode.CachedOnly, ms.Alias.ServerOptions.ADIFExecutionTimeout, app_id);

				importDB.OpenConnection(cString);
				msg = Tr.Translate("Connection to database has been established.");
				scheme.Owner.DebugProcess(this, msg);

				// DDL: table building
				for(int e = 0; e < entries.Count; ++e)
				{
					ADIF_ImportEntry entry = entries[e];
					if(!entry.IsRuntimeActive) continue;

					ADIF_SqlCommandArray ddlcmdsArray = entry.SqlCommands.GetByType("OnStart",ADIF_SqlCommandType.DDLStatement,ADIF_SqlCommandObject.external);
					for(int s = 0; s < ddlcmdsArray.Count; ++s)
					{
						ADIF_SqlCommand cmd = ddlcmdsArray[s];
						scheme.Owner.ExecuteDDLCommand(cmd, importDB);
					}
				}

				// This transaction covers only importDB; each upload opens its own separate
				// transaction on the owner database.
				importDB.StartTransactionInternal();
				bool commitResult = false;
				try
				{
						// DML: delete , drop, etc
					for(int e = 0; e < entries.Count; ++e)
					{
						ADIF_ImportEntry entry = entries[e];
						if(!entry.IsRuntimeActive) continue;

						// Commands within one entry run in array order, and entries run one after
						// another, so a later entry sees the effects of an earlier one.
						ADIF_SqlCommandArray cmdsArray = entry.SqlCommands.GetByType("OnStart",ADIF_SqlCommandType.DMLStatement|ADIF_SqlCommandType.StoredProcedure,ADIF_SqlCommandObject.external);
						for(int s = 0; s < cmdsArray.Count; ++s)
						{
							ADIF_SqlCommand cmd = cmdsArray[s];
							if(cmd.CommandType == ADIF_SqlCommandType.DMLStatement)
								scheme.Owner.ExecuteDMLCommand(cmd, importDB);
							if(cmd.CommandType == ADIF_SqlCommandType.StoredProcedure)
								scheme.Owner.ExecuteStoredProcedureCommand(cmd, importDB);
						}

						// Upload data
						if(!string.IsNullOrEmpty(entry.TempDBTable))
						{
							cmdsArray = entry.SqlCommands.GetByType("DataUpload",ADIF_SqlCommandType.DMLStatement);
							for(int c = 0; c < cmdsArray.Count; ++c)
							{
								ADIF_SqlCommand cmd = cmdsArray[c];
								UploadEntryData(entry, cmd);
							}
						}

						cmdsArray = entry.SqlCommands.GetByType("OnComplete",ADIF_SqlCommandType.DMLStatement|ADIF_SqlCommandType.StoredProcedure,ADIF_SqlCommandObject.external);
						for(int s = 0; s < cmdsArray.Count; ++s)
						{
							ADIF_SqlCommand cmd = cmdsArray[s];
							if(cmd.CommandType == ADIF_SqlCommandType.DMLStatement)
								scheme.Owner.ExecuteDMLCommand(cmd, importDB);
							if(cmd.CommandType == ADIF_SqlCommandType.StoredProcedure)
								scheme.Owner.ExecuteStoredProcedureCommand(cmd, importDB);
						}
					}
					// Reached only if every entry finished; any exception leaves commitResult
					// false when the transaction ends.
					commitResult = true;
				} finally {
					importDB.EndTransactionInternal(commitResult);
				}

				// DDL: building indexes,all tables are built here
				for(int e = 0; e < entries.Count; ++e)
				{
					ADIF_ImportEntry entry = entries[e];
					if(!entry.IsRuntimeActive) continue;

					ADIF_SqlCommandArray ddlcmdsArray = entry.SqlCommands.GetByType("OnComplete",ADIF_SqlCommandType.DDLStatement, ADIF_SqlCommandObject.external);
					for(int s = 0; s < ddlcmdsArray.Count; ++s)
					{
						ADIF_SqlCommand cmd = ddlcmdsArray[s];
						scheme.Owner.ExecuteDDLCommand(cmd, importDB);
					}
				}				
			
			} finally {
				// The null check covers a failure inside CreateDatabaseObject; resetting importDB
				// ensures UploadEntryData cannot reuse a closed connection.
				if(importDB != null && importDB.IsOpen())
					importDB.CloseConnection();
				importDB = null;
				msg=string.Format(Tr.Translate("Connection to database {0} has been closed."),name);
				scheme.Owner.DebugProcess(this,msg);
			}
		}

		/// <summary>
		/// Upload data from the database being reading by reader into the temptable of anEntry.
		/// </summary>
		protected virtual void UploadEntryData(ADIF_ImportEntry anEntry, ADIF_SqlCommand aCmd)
		{
			if(!aCmd.IsActive) return;

			// The command text is chosen by the configured driver type only, not by the forced
			// subtype.
			string srcSql = aCmd.GetDriverSpecificText(driverType).Trim();
			if(string.IsNullOrEmpty(srcSql))  return;

			srcSql = scheme.Owner.GetParametrizedSql(srcSql);
			string msg = string.Format(Tr.Translate("Upload data to {0} using {1}"), anEntry.TempDBTable, aCmd.Name) + ":\r\n" + srcSql;
			scheme.Owner.DebugProcess(aCmd,msg);

			bool useBulk = scheme.DbBulkProccessing;
			
			AlfaDbReader rd = null;
			AlfaDbWriter wrt = null;
			
			int uploaded = 0;
			bool commitResult = false;

			scheme.Owner.Database.StartTransactionInternal();

			try
			{
				// OPEN RECORDSET in SOURCEDB 
				rd = (AlfaDbReader)importDB.CreateReader();
				rd.Execute(srcSql);
				int tmpCounter = 0;

				wrt = scheme.Owner.Database.CreateWriter(DbWriteOperation.Insert);
				wrt.Open(anEntry.TempDBTable);

				int colCnt = rd.GetFieldsCount();
				ADIF_AttributeArray attrs = new ADIF_AttributeArray(colCnt);

				// Only source columns whose attribute has a DBColumn that exists in the temporary
				// table are kept. The chosen attributes are updated in place with both indexes and
				// the field type.
				for(int i = 0; i < colCnt; ++i) 
				{
					ADIF_Attribute attr = anEntry.FindAttributeByImportColumn(rd.GetFieldName(i));
					if(attr != null && !string.IsNullOrEmpty(attr.DBColumn))
					{
						attr.ColumnIndex = i;
						attr.DBFieldIndex = wrt.GetFieldIndex(attr.DBColumn);
						if(attr.DBFieldIndex != -1)
						{
							attr.DBFieldType = wrt.GetFieldType(attr.DBFieldIndex);
							attrs.Add(attr);
						}
					}
				}
				// With no mapped columns, the finally block still ends the transaction with false,
				// and the record count message and index building are skipped.
				if(attrs.Count == 0) return;
				while(rd.NextRecord())
				{
					wrt.AddRecord();
					tmpCounter ++;
					uploaded ++;
					
					#region Uploading
					for(int i = 0; i < attrs.Count; ++i) 
					{
						ADIF_Attribute attr = attrs[i];
						int iField = attr.ColumnIndex;
						int iDBField = attr.DBFieldIndex;
						if(iField == -1 || iDBField == -1) continue;
						bool isblank = true;
						object val = GetFieldValue(rd, iField, out isblank);
						// Blank, null or untyped values are not written, so that field keeps
						// whatever AddRecord gave it.
						if( !isblank && (val != null) && (attr.DBFieldType != null) )
							anEntry.WriteDataField(attr, wrt, val);
					}
			
					// Rows are flushed in chunks; for example, with a chunk size of 1000, 2500
					// rows flush at 1000 and 2000, and the last 500 are flushed by the block after
					// the loop.
					if(tmpCounter == MAX_CHUNK)
					{
						tmpCounter = 0;

						if(useBulk)
							wrt.ApplyBulk();
						else
							wrt.ApplyChanges();

					}
					#endregion
				}
				if(tmpCounter > 0)
				{
					tmpCounter = 0;
					if(useBulk)
						wrt.ApplyBulk();
					else
						wrt.ApplyChanges();
				}
				commitResult = true;
			} 
			#region finally
			finally
			{
				if(rd != null)
					rd.Dispose();
					
				if(wrt != null) 
					wrt.Close();
					
				// Reader and writer are released before the transaction ends, whether the copy
				// finished or threw.
				scheme.Owner.Database.EndTransactionInternal(commitResult);
			}
			#endregion

			msg = string.Format(Tr.Translate("Data have been uploaded to {0}. {1} records."), anEntry.TempDBTable, uploaded);
			scheme.Owner.DebugProcess(aCmd,msg);	
			// Indexes are built only after a successful commit, once the temporary table holds all
			// rows.
			scheme.Owner.CreateTableIndexes(anEntry);		//building indexes
			
		}

		/// <summary>
		/// Chooses the reader getter from the column's CLR type code; Double and Decimal are both
		/// read as double and Guid as a string. Any other type, such as Int64, returns null with
		/// isBlank still true, so the caller writes nothing for it.
		/// </summary>
		protected object GetFieldValue(AlfaDbReader aReader, int iField, out bool isBlank)
		{
			isBlank = true;
			System.Type type = aReader.GetFieldType(iField);
			switch(Type.GetTypeCode(type)) 
			{ 
				case TypeCode.String: return aReader.GetStringField (iField, out isBlank) as object; 
				case TypeCode.Int32: return aReader.GetIntField (iField, out isBlank) as object; 
				case TypeCode.Double: 
				case TypeCode.Decimal: return aReader.GetDoubleField (iField, out isBlank) as object; 
				case TypeCode.DateTime: return aReader.GetDateTimeField (iField, out isBlank) as object; 
				case TypeCode.Boolean: return aReader.GetBoolField (iField, out isBlank) as object; 
				default: 
						if(type == Type.GetType("System.Guid"))
							return aReader.GetStringField (iField, out isBlank) as object;
					break; 
			}
			return null;
		}
	}
}
