/*
 * Defines export sets, which group export entries and set-level SQL commands under an export
 * scheme and run them when an export process calls DoExport. The abstract base holds the shared
 * state: the entry and command lists, a design-time active flag and a separate runtime flag, and
 * the owning scheme, which it passes down to its entries. The database set opens a connection to
 * an external database and runs each active entry's DDL, DML and stored-procedure hooks around a
 * single transaction. It also copies rows from the scheme owner's database into that entry's
 * export table, converting each value by column type. The file and XML sets hand each
 * runtime-active entry to the export process. All three set types read and write their own XML
 * element, with the entries and commands nested inside it.
 */
using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.Data.Common;
using System.Data;
using System.Xml;
using System.Globalization;
using System.Security;

using Microsoft.Extensions.DependencyInjection;

using QuanoLix;
using ObdaLix;

namespace AlfaCore
{
	#region ADIF_ExportSet
	/// <summary>
	/// Summary description for ADIF_ExportSet.
	/// </summary>
	public abstract class ADIF_ExportSet : ADIF_BaseObject, IAlfaXmlSerializable, ADIF_ICommandContainer
	{
		/// <summary>
		/// The scheme is stored here only; entries created later by ReadXml receive it through
		/// their constructors.
		/// </summary>
		public ADIF_ExportSet(ADIF_ExportScheme aScheme)
		{
			scheme = aScheme;
		}

		#region ICommandContainer
		/// <summary>
		/// Sets the owner before adding, so every command in the list points back to this set.
		/// </summary>
		public void AddCommand(ADIF_SqlCommand aCmd)
		{
			aCmd.Owner = this;
			commands.Add(aCmd);
		}
		#endregion

		/// <summary>
		/// Shared with all entries: the Scheme setter and ReadXml both hand this value down to the
		/// entries.
		/// </summary>
		protected ADIF_ExportScheme scheme;

		protected string comments = "";
		/// <summary>
		/// Design-time switch that is saved to XML; bRunTimeActive is the per-run copy that callers
		/// may change without touching the saved setting.
		/// </summary>
		protected bool bActive = true;
		protected ADIF_SqlCommandArray	commands = new ADIF_SqlCommandArray();
		protected ADIF_ExportEntryArray entries = new ADIF_ExportEntryArray();

		#region Runtime settings
		protected bool					bRunTimeActive = true;

		public bool IsActive	{ get { return bActive; } set { bActive = value;} }
		public bool IsRuntimeActive	{ get { return bRunTimeActive; } set { bRunTimeActive = value;} }
		/// <summary>
		/// Restores the runtime flags of the set and of every entry from their design-time IsActive
		/// values, undoing any earlier DeactivateEntries call or runtime override.
		/// </summary>
		public void ResetRunTimeSettings()
		{
			bRunTimeActive = bActive;
			for (int i=0; i<entries.Count; i++)
			{
				entries[i].IsRuntimeActive = entries[i].IsActive;
			}
		}
		/// <summary>
		/// Clears only the runtime flag of each entry, so the export loops skip them all; the
		/// design-time IsActive values are left as they are and are saved unchanged.
		/// </summary>
		public void DeactivateEntries()
		{
			for (int i=0; i<entries.Count; i++)
			{
				entries[i].IsRuntimeActive = false;
			}
		}
		#endregion

		public string Comments	{ get { return comments; } set { comments = value; } }
		/// <summary>
		/// Assigning a scheme also reassigns it on every entry already in the list, so the entries
		/// never point at a different scheme from their set.
		/// </summary>
		public ADIF_ExportScheme Scheme 
		{
			get { return scheme; }
			set 
			{
				scheme = value;
				for (int i=0; i<entries.Count; i++)
				{
					entries[i].Scheme = value;
				}
			}
		}

		public ADIF_ExportEntryArray Entries	{ get { return entries; } set { entries = value;} }
		public ADIF_SqlCommandArray SqlCommands	{ get { return commands; } set { commands = value;} }

		#region IAlfaXmlSerializable
		public abstract string XmlElementTag { get; }
		public virtual void ReadXml(XmlReader reader){}
		public virtual void WriteXml(AlfaXmlWriter writer){}
		#endregion

		public override string ToString()
		{
			return this.name;
		}

		// Exports
		public virtual void DoExport(ADIF_Export aProcess){}

		/// <summary>
		/// Copies the set's accessibility and visibility onto each entry, overwriting whatever the
		/// entries held before.
		/// </summary>
		public void PropagateAccessibility()
		{
			for (int i=0; i<this.entries.Count; i++)
			{
				this.entries[i].Accessibility = this.accessibility;
				this.entries[i].Visibility = this.visibility;
			}
		}
	}

	#endregion

	#region ADIF_ExportSetArray
	/// <summary>
	/// Typed indexer wrapper over an ArrayList-based collection; the default capacity is 2.
	/// </summary>
	public class ADIF_ExportSetArray:AlfaObjectArray
	{
		public ADIF_ExportSetArray():base(2){}
		public ADIF_ExportSetArray(int aSize):base(aSize){}

		public ADIF_ExportSet this[int index]
		{
			get { return (ADIF_ExportSet)((ArrayList)this)[index]; }
			set { ((ArrayList)this)[index] = value; }
		}

		// GetUniqueName
		public string GetUniqueName(string aPrefix)
		{
			// Builds a lookup of existing names so that each candidate is checked without scanning
			// the list again.
			Hashtable hash = new Hashtable();
			for (int i=0; i<this.Count; i++)
			{
				hash[this[i].Name] = this[i];
			}

			if (hash[aPrefix] == null)
			{
				return aPrefix;
			}

			// Tries suffixes 1, 2, 3 and so on in turn. For example, with the names "Set" and
			// "Set_1" already taken, a prefix of "Set" gives "Set_2"; a prefix nobody uses is
			// returned unchanged. Invariant culture keeps the digits culture-neutral.
			int units = 1;
			while (true)
			{
				string uniqueName = aPrefix + "_" + units.ToString(CultureInfo.InvariantCulture);
				if (hash[uniqueName] == null)
				{
					return uniqueName;
				}
				units++;
			}
		}
	}
	#endregion

	#region ADIF_DatabaseExportSet
	/// <summary>
	/// Summary description for ADIF_DatabaseExportSet.
	/// </summary>
	public class ADIF_DatabaseExportSet : ADIF_ExportSet
	{
		public ADIF_DatabaseExportSet(ADIF_ExportScheme aScheme):
			base(aScheme){}

		AlfaDbDriverType	driverType;
		AlfaDbDriverSubType	driverSubType = AlfaDbDriverSubType.Unspecified;
		string 				connectionString = "";
		AlfaDatabase		exportDB = null;

		public string ConnectionString	{ get{ return connectionString; } set{connectionString=value;} }
		public AlfaDbDriverType DriverType	{ get{ return driverType; } set{driverType=value;} }
		public AlfaDbDriverSubType DriverSubType { get { return driverSubType; } }

		#region IAlfaXmlSerializable
		public const string XMLTAG = "DBExportSet";
		public override string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// Clears the current entries and commands first, so reading replaces the set's contents
		/// instead of adding to them.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			entries.Clear();
			commands.Clear();

			this.ReadXmlAttributes(reader);
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Comments")
				{
					comments = reader.Value;
				}
				else if (reader.Name == "Driver")
				{
					// Case-insensitive parse. An unknown driver name throws, unlike IsActive
					// below, whose parse errors are only logged.
					driverType = (AlfaDbDriverType)(Enum.Parse(typeof(AlfaDbDriverType), reader.Value, true));
				}
				else if (reader.Name == "DriverSubType")
				{
					driverSubType = XmlSerializableUtils.GetEnum<AlfaDbDriverSubType>(reader, "DriverSubType", AlfaDbDriverSubType.Unspecified);
				}
				else if (reader.Name == "ConnectionString")
				{
					connectionString = reader.Value;
				}
				else if (reader.Name == "IsActive")
				{
					try
					{
						// The value is lowercased because XmlConvert accepts only lowercase
						// "true"/"false" (or 1/0). On failure bActive keeps its previous value.
						bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch(Exception X)
					{
						LogHelper.WriteDebug(LogSubjects.Core, X.Message, X);
					}
				}
			}
			// Moves back to the element from its attributes, so that IsEmptyElement and Read work
			// relative to the element itself.
			reader.MoveToElement();

			if (reader.IsEmptyElement)
			{
				return;
			}

			// Returns at the first EndElement it meets, so each child's ReadXml must consume its
			// own subtree completely. Otherwise a child's end tag would end this set early.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == ADIF_ExportEntry.XMLTAG)
						{
							ADIF_ExportEntry xml = new ADIF_ExportEntry(scheme);
							xml.ReadXml(reader);
							// Set after the entry's own ReadXml, so an entry read into a database
							// set is always marked as a DB export, whatever its XML says.
							xml.ExportType = ADIF_ExportType.DB;
							this.entries.Add(xml);
						}
						if (reader.Name == ADIF_SqlCommand.XMLTAG)
						{
							ADIF_SqlCommand cmd = new ADIF_SqlCommand();
							cmd.ReadXml(reader);
							this.AddCommand(cmd);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public override void WriteXml(AlfaXmlWriter writer)
		{
			// Commands are written before entries. ReadXml accepts the two in any order, because
			// it dispatches on the tag name.
			writer.WriteStartElement(XMLTAG);
			this.WriteXmlAttributes(writer);

			writer.WriteAttributeString("Comments", comments);
			writer.WriteAttributeString("Driver", Enum.GetName(typeof(AlfaDbDriverType), driverType));
			XmlSerializableUtils.WriteEnum(writer, "DriverSubType", driverSubType);
			writer.WriteAttributeString("ConnectionString", connectionString);
			writer.WriteAttributeString("IsActive", System.Xml.XmlConvert.ToString(bActive));

			for (int i=0; i<this.SqlCommands.Count; i++)
			{
				commands[i].WriteXml(writer);
			}

			for (int i=0; i<entries.Count; i++)
			{
				entries[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}
		#endregion

		#region Export Process
		/// <summary>
		/// Without a connection string the set is skipped without any message.
		/// </summary>
		public override void DoExport(ADIF_Export aProcess)
		{
			if (string.IsNullOrEmpty(this.connectionString))
			{
				return;
			}

			// Local copies shadow the fields, so the default sub-type picked below is used only
			// for this run and is never saved.
			AlfaDbDriverType driverType = this.driverType;
			AlfaDbDriverSubType driverSubType = this.driverSubType;

			// Fills in a default provider: SqlServer becomes MSSqlClient and Oracle becomes
			// OracleDevArt. Other driver types stay Unspecified.
			if (driverSubType == AlfaDbDriverSubType.Unspecified)
			{
				if (driverType == AlfaDbDriverType.SqlServer)
				{
					driverSubType = AlfaDbDriverSubType.MSSqlClient;
				}
				else if (driverType == AlfaDbDriverType.Oracle)
				{
					driverSubType = AlfaDbDriverSubType.OracleDevArt;
				}
			}

			// Used only in the log text, for example "SqlServer (MSSqlClient)", or just the driver
			// name when no sub-type applies.
			string driverName = driverType.ToString();
			if (driverSubType != AlfaDbDriverSubType.Unspecified)
			{
				driverName = driverName + " (" + driverSubType.ToString() + ")";
			}

			AlfaModelSource modelSource = scheme.Owner.Cntx.ModelSource;

			// Server variables are applied first, then the owner's parameter substitution; the
			// resolved string is the one used to open the connection.
			string connStr = modelSource.ApplyServerVarsTo(this.connectionString, false);
			connStr = scheme.Owner.GetParametrizedSql(connStr);

			string msg = string.Format(Tr.Translate("Connect to {0} database using connection string from {1}."), driverName, this.name);
			scheme.Owner.DebugProcess(this, msg);
			
			// Cleared before the try, so the finally block can tell whether a database object was
			// ever created.
			this.exportDB = null;
			
			try
			{
				// The application ID comes from the model source's dependency-injection container.
				// GetRequiredService throws if no provider is registered, and that happens before
				// any connection is made.
				string applicationUniqueID = modelSource.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;
				this.exportDB = AlfaDatabase.CreateDatabaseObject(driverType, driverSubType, DatabaseAccessMode.ReadWrite, modelSource.Alias.ServerOptions.ADIFExecutionTimeout, applicationUniqueID);
				this.exportDB.OpenConnection(connStr);
				msg = Tr.Translate("Connection to database has been established.");
				aProcess.DebugProcess(this, msg);
				

				// OnStart External DDLs
				for (int i=0; i<entries.Count; i++)
				{
					// External DDL for OnStart runs for every active entry before the transaction
					// starts, so these statements are not part of the rollback.
					ADIF_ExportEntry entry = this.entries[i];
					if (!entry.IsRuntimeActive)
					{
						continue;
					}
					ADIF_SqlCommandArray cmds = entry.SqlCommands.GetByType("OnStart", ADIF_SqlCommandType.DDLStatement, ADIF_SqlCommandObject.external);
					for (int j=0; j<cmds.Count; j++)
					{
						ADIF_SqlCommand cmd = cmds[j];
						aProcess.ExecuteDDLCommand(cmd, this.exportDB);
					}
				}

				// Start transaction
				this.exportDB.StartTransactionInternal();
				// Declared outside the try so that the finally block can pass the commit decision
				// to EndTransactionInternal.
				bool bCommit = false;
				try
				{
					// OnStart
					for (int i=0; i<this.entries.Count; i++)
					{
						ADIF_ExportEntry entry = this.entries[i];
						if (!entry.IsRuntimeActive)
						{
							continue;
						}

						// Cleared again for each active entry, so an entry that fails part-way
						// through leaves the flag false. See the comment on the finally below.
						bCommit = false;
						msg = string.Format(Tr.Translate("Process entry {0}"), entry.Name);
						aProcess.DebugProcess(entry, msg);

						// OnStart local
						ADIF_SqlCommandArray cmds = entry.SqlCommands.GetByType("OnStart", 
							ADIF_SqlCommandType.DMLStatement | ADIF_SqlCommandType.StoredProcedure,
							ADIF_SqlCommandObject.local);
						for (int j=0; j<cmds.Count; j++)
						{
							ADIF_SqlCommand cmd = cmds[j];
							// The type tests are two separate ifs and not if/else. A command runs
							// through each executor whose type it matches.
							if (cmd.CommandType == ADIF_SqlCommandType.DMLStatement)
							{
								// Local hooks are executed without the export database argument,
								// while the external hooks below get exportDB.
								aProcess.ExecuteDMLCommand(cmd);
							}
							if (cmd.CommandType == ADIF_SqlCommandType.StoredProcedure)
							{
								aProcess.ExecuteStoredProcedureCommand(cmd);
							}
						}

						// OnStart external
						cmds = entry.SqlCommands.GetByType("OnStart", 
							ADIF_SqlCommandType.DMLStatement | ADIF_SqlCommandType.StoredProcedure,
							ADIF_SqlCommandObject.external);
						for (int j=0; j<cmds.Count; j++)
						{
							ADIF_SqlCommand cmd = cmds[j];
							if (cmd.CommandType == ADIF_SqlCommandType.DMLStatement)
							{
								aProcess.ExecuteDMLCommand(cmd, this.exportDB);
							}
							if (cmd.CommandType == ADIF_SqlCommandType.StoredProcedure)
							{
								aProcess.ExecuteStoredProcedureCommand(cmd, this.exportDB);
							}
						}

						// EXPORT DATA
						if (!String.IsNullOrEmpty(entry.ExportTable))
						{
							// The DELETE runs on exportDB inside the open transaction, so it is
							// committed or rolled back together with the copied rows.
							if (entry.EmptyTableBeforeExport)
							{
								EmptyExportTable(entry);
							}
							cmds = entry.SqlCommands.GetByType("DataExport", ADIF_SqlCommandType.DMLStatement);
							if (cmds.Count > 0)
							{
								ExportEntryData(entry, cmds[0]);
							}
						}

						// OnComplete local
						cmds = entry.SqlCommands.GetByType("OnComplete", 
							ADIF_SqlCommandType.DMLStatement | ADIF_SqlCommandType.StoredProcedure,
							ADIF_SqlCommandObject.local);
						for (int j=0; j<cmds.Count; j++)
						{
							ADIF_SqlCommand cmd = cmds[j];
							if (cmd.CommandType == ADIF_SqlCommandType.DMLStatement)
							{
								aProcess.ExecuteDMLCommand(cmd);
							}
							if (cmd.CommandType == ADIF_SqlCommandType.StoredProcedure)
							{
								aProcess.ExecuteStoredProcedureCommand(cmd);
							}
						}

						// OnComplete external
						cmds = entry.SqlCommands.GetByType("OnComplete", 
							ADIF_SqlCommandType.DMLStatement | ADIF_SqlCommandType.StoredProcedure,
							ADIF_SqlCommandObject.external);
						for (int j=0; j<cmds.Count; j++)
						{
							ADIF_SqlCommand cmd = cmds[j];
							if (cmd.CommandType == ADIF_SqlCommandType.DMLStatement)
							{
								aProcess.ExecuteDMLCommand(cmd, this.exportDB);
							}
							if (cmd.CommandType == ADIF_SqlCommandType.StoredProcedure)
							{
								aProcess.ExecuteStoredProcedureCommand(cmd, this.exportDB);
							}
						}
						// WithoutCommit in the run arguments overrides the scheme. Otherwise the
						// scheme's CommitAfterRun decides whether the transaction is committed.
						if (scheme.Owner.Arguments.WithoutCommit)
						{
							bCommit = false;
						}
						else
						{
							bCommit = scheme.CommitAfterRun;
						}
					}
				}
				finally
				{
					// The transaction is ended on every path, including when a command or the data
					// copy throws. bCommit is reset at the start of each active entry and set only
					// at the end of its loop body, so it is false unless the last entry started
					// gets that far.
					this.exportDB.EndTransactionInternal(bCommit);
				}

				// After commit
				for (int i=0; i<this.entries.Count; i++)
				{
					// Runs only after the transaction has ended. If the transaction block throws,
					// neither the table drops nor the OnComplete DDL run.
					ADIF_ExportEntry entry = this.entries[i];
					if (!entry.IsRuntimeActive)
					{
						continue;
					}
					if (entry.DeleteTableAfterExport)
					{
						msg = string.Format(Tr.Translate("Delete table {0} in export database..."), entry.ExportTable);
						aProcess.DebugProcess(entry, msg);
						// The table is dropped only when it exists, so entries that share a table,
						// or a table removed by an earlier hook, do not cause an error here.
						this.exportDB.DeleteTableIfExists(entry.ExportTable);
					}

					ADIF_SqlCommandArray cmds = entry.SqlCommands.GetByType("OnComplete", ADIF_SqlCommandType.DDLStatement, ADIF_SqlCommandObject.external);
					for (int j=0; j<cmds.Count; j++)
					{
						ADIF_SqlCommand cmd = cmds[j];
						aProcess.ExecuteDDLCommand(cmd, this.exportDB);
					}
				}	
			}
			finally
			{
				// Closes the connection on every path out of the method, including a failure to
				// open it. The field is then cleared, so a later run always starts with a new
				// database object.
				if (this.exportDB != null && this.exportDB.IsOpen())
				{
					this.exportDB.CloseConnection();
				}
				this.exportDB = null;
				msg = string.Format(Tr.Translate("Connection to database {0} has been closed"), this.name);
				aProcess.DebugProcess(this, msg);
			}
		}

		/// <summary>
		/// Реализация экспорта
		/// </summary>
		/// <param name="aCmd">Parameterless SQL Query!!!</param>
		private void ExportEntryData(ADIF_ExportEntry anEntry, ADIF_SqlCommand aCmd)
		{
			// The SQL text is chosen for the driver of the source database (the scheme owner's),
			// not for the export database, because the reader runs on the source.
			string sql = aCmd.GetDriverSpecificText(scheme.Owner.Database.DriverType).Trim();
			sql = scheme.Owner.GetParametrizedSql(sql);

			string msg = string.Format(Tr.Translate("Export data into {0} using {1}"), anEntry.ExportTable, (aCmd.Name + ":\r\n" + sql));
			scheme.Owner.DebugProcess(aCmd, msg);

			NumberFormatInfo numberFormat = anEntry.GetNumberFormat();
			DateTimeFormatInfo dateFormat = anEntry.GetDateFormat();

			AlfaDbReader reader = null;
			AlfaDbWriter writer = null;

			// iCount totals all rows for the log message. iCurrentChunk counts rows since the last
			// flush and is reset on each flush.
			int iCount = 0;
			int iCurrentChunk = 0;

			// Decides whether flushes use ApplyBulk or ApplyChanges. The choice is made once per
			// entry.
			bool bBulkCopy = scheme.DbBulkProccessing;

			try
			{
				reader = scheme.Owner.Database.CreateReader();
				reader.Execute(sql);

				writer = exportDB.CreateWriter(DbWriteOperation.Insert);
				writer.Open(anEntry.ExportTable);

				int iFieldsCount = reader.GetFieldsCount();
				// Maps each source column, by name, to its index in the target table. An index of
				// -1 means the target has no column with that name, and that column is skipped on
				// every row.
				int[] arrWriterFieldIndex = new int[iFieldsCount];

				for (int i=0; i<iFieldsCount; i++)
				{
					string fld = reader.GetFieldName(i);
					arrWriterFieldIndex[i] = (int)writer.GetFieldIndex(fld);
				}
				while (reader.NextRecord())
				{
					writer.AddRecord();
					iCount++;
					iCurrentChunk ++;
					for (int j=0; j<iFieldsCount; j++)
					{
						int iWriterFieldIndex = arrWriterFieldIndex[j];
						if (iWriterFieldIndex == -1)
						{
							continue;
						}

						Type typeReader = reader.GetFieldType(j);
						Type typeWriter = writer.GetFieldType(iWriterFieldIndex);

						// A null source value, or a type pair not handled below, writes nothing,
						// so the target field is left at whatever AddRecord created.
						bool bNull = true;

						switch(Type.GetTypeCode(typeReader))
						{
							case TypeCode.Empty:
								break;
							case TypeCode.String:
							{
								string val = reader.GetStringField(j, out bNull);
								if (bNull)
								{
									break;
								}

								switch(Type.GetTypeCode(typeWriter))
								{ 
									case TypeCode.Empty:
										break;
									case TypeCode.String:
										writer.PutStringField(iWriterFieldIndex, val);
										break;
									case TypeCode.Int32:
										try
										{
											// Int32.Parse uses the current culture, unlike the
											// Double branch below, which uses the entry's number
											// format. A value that fails to parse is logged and
											// left unset, and the row is still written.
											int i = Int32.Parse(val);
											writer.PutIntField(iWriterFieldIndex, i);
										}
										catch (Exception X)
										{
											LogHelper.WriteDebug(LogSubjects.Core, X.Message, X);
										}
										break;
									case TypeCode.Double:
									case TypeCode.Decimal:
										try
										{
											double d = Double.Parse(val, numberFormat);
											writer.PutDoubleField(iWriterFieldIndex, d);
										}
										catch (Exception X)
										{
											LogHelper.WriteDebug(LogSubjects.Core, X.Message, X);
										}
										break;
									case TypeCode.DateTime:
										try
										{
											// The text must match the entry's DateFormat exactly.
											// For example, with the format "yyyy-MM-dd",
											// "2001-02-03" parses but "03.02.2001" is logged and
											// skipped.
											DateTime d = DateTime.ParseExact(val, anEntry.DateFormat, CultureInfo.InvariantCulture);
											writer.PutDateTimeField(iWriterFieldIndex, d);
										}
										catch (Exception X)
										{
											LogHelper.WriteDebug(LogSubjects.Core, X.Message, X);
										}
										break;
									case TypeCode.Boolean:
										// Ordinal, case-sensitive matches against the entry's true
										// and false texts. Text that matches neither leaves the
										// field unset.
										if (val.Equals(anEntry.BooleanTrueValue))
										{
											writer.PutBoolField(iWriterFieldIndex, true);
										}
										if (val.Equals(anEntry.BooleanFalseValue))
										{	
											writer.PutBoolField(iWriterFieldIndex, false);
										}
										break;
								}
								break;
							}
							case TypeCode.Int32:
							{
								int val = (int)reader.GetIntField(j, out bNull); 
								if (bNull)
								{
									break;
								}
								switch(Type.GetTypeCode(typeWriter))
								{
									case TypeCode.String:
										writer.PutStringField(iWriterFieldIndex, val.ToString());
										break;
									case TypeCode.Int32:
										writer.PutIntField(iWriterFieldIndex, val);
										break;
									case TypeCode.Double:
									case TypeCode.Decimal:
										try
										{
											double d = Convert.ToDouble(val);
											writer.PutDoubleField(iWriterFieldIndex, d);
										}
										catch (Exception X)
										{
											LogHelper.WriteDebug(LogSubjects.Core, X.Message, X);
										}
										break;
									case TypeCode.Boolean:
										// Zero gives false and any other integer gives true; for
										// example, 5 and -1 both give true.
										if (val == 0)
										{
											writer.PutBoolField(iWriterFieldIndex, false);
										}
										else
										{
											writer.PutBoolField(iWriterFieldIndex, true);
										}
										break;
								}
								break;
							}
							case TypeCode.Double:
							case TypeCode.Decimal:
							{
								double val = (double) reader.GetDoubleField(j, out bNull); 
								if (bNull)
								{
									break;
								}
								switch(Type.GetTypeCode(typeWriter))
								{
									case TypeCode.String:
										// Formatted with the entry's number format, so the decimal
										// separator matches what the string-to-number branch above
										// expects when reading back.
										writer.PutStringField(iWriterFieldIndex, val.ToString(numberFormat));
										break;
									case TypeCode.Int32:
									case TypeCode.Double:
									case TypeCode.Decimal:
										try
										{
											double d = Convert.ToDouble(val);
											writer.PutDoubleField(iWriterFieldIndex, d);
										}
										catch (Exception X)
										{
											LogHelper.WriteDebug(LogSubjects.Core, X.Message, X);
										}
										break;
									case TypeCode.Boolean:
										// Any non-zero value, including fractions such as 0.5, is
										// written as true.
										writer.PutBoolField(iWriterFieldIndex, val.CompareTo(0d)!=0);
										break;

								}
								break;
							}
							case TypeCode.DateTime:
							{
								DateTime val = reader.GetDateTimeField(j, out bNull); 
								if (bNull)
								{
									break;
								}
								switch(Type.GetTypeCode(typeWriter))
								{
									case TypeCode.DateTime:
										writer.PutDateTimeField(iWriterFieldIndex, val);
										break;
									case TypeCode.String:
										// Formatted with the entry's DateFormat under the current
										// culture; other target types receive nothing from a date.
										writer.PutStringField(iWriterFieldIndex, val.ToString(anEntry.DateFormat));
										break;
								}
								break;
							}
							case TypeCode.Boolean:
							{
								bool val = reader.GetBoolField(j, out bNull); 
								if (bNull)
								{
									break;
								}
								switch (Type.GetTypeCode(typeWriter))
								{
									case TypeCode.Boolean:
										writer.PutBoolField(iWriterFieldIndex, val);
										break;
									case TypeCode.Decimal:
										writer.PutDoubleField(iWriterFieldIndex, val?1:0);
										break;
									case TypeCode.Int32:
										writer.PutIntField(iWriterFieldIndex, val?1:0);
										break;
									case TypeCode.String:
										// Writes the entry's configured true or false text, the
										// same values the string-to-Boolean branch above accepts.
										string sVal = anEntry.BooleanTrueValue;
										if (!val)
										{
											sVal = anEntry.BooleanFalseValue;
										}
										writer.PutStringField(iWriterFieldIndex, sVal);
										break;
								}
								break;
							}
						}
					}
					// Flushes every MAX_CHUNK rows, so pending rows do not grow without limit. For
					// example, if MAX_CHUNK were 500, 1200 rows would flush at 500 and 1000, and
					// the loop below would flush the last 200.
					if (iCurrentChunk == MAX_CHUNK)
					{
						iCurrentChunk = 0;
						if (bBulkCopy)
						{
							writer.ApplyBulk();
						}
						else
						{
							writer.ApplyChanges();
						}
					}
				}
				// Flushes the partial last chunk. When the row count is an exact multiple of
				// MAX_CHUNK, or zero, there is nothing left and no call is made.
				if (iCurrentChunk > 0)
				{
					iCurrentChunk = 0; 
					if (bBulkCopy)
					{
						writer.ApplyBulk();
					}
					else
					{
						writer.ApplyChanges();
					}
				}
				msg = string.Format(Tr.Translate("Data have been exported to the table {0} - {1} records."), anEntry.ExportTable, iCount);
				scheme.Owner.DebugProcess(aCmd, msg);
			}
			finally
			{
				// The writer is closed before the reader is disposed. Each is guarded, because the
				// failure may have come before it was created.
				if (writer != null)
				{
					writer.Close();
				}
				if (reader != null)
				{
					reader.Dispose();
				}
			}
		}

		private void  EmptyExportTable(ADIF_ExportEntry anEntry)
		{
			string msg = string.Format(Tr.Translate("Empty export table {0} before export."), anEntry.ExportTable);
			scheme.Owner.DebugProcess(anEntry, msg);

			// The table name is inserted into the statement as configured, without quoting. The
			// statement runs on exportDB, inside the caller's open transaction.
			string sql = string.Format("DELETE FROM {0}", anEntry.ExportTable);
			exportDB.ExecuteSql(sql);
		}
		#endregion
	}
	#endregion

	#region ADIF_FileExportSet
	/// <summary>
	/// Summary description for ADIF_FileExportSet.
	/// </summary>
	public class ADIF_FileExportSet : ADIF_ExportSet
	{
		public ADIF_FileExportSet(ADIF_ExportScheme aScheme):
			base(aScheme){}

		#region IAlfaXmlSerializable
		public const string XMLTAG = "FileExportSet";
		public override string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// Same reading rules as the database set, but only Comments and IsActive are read, and
		/// entries keep whatever export type their own XML gives them.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			entries.Clear();
			commands.Clear();

			this.ReadXmlAttributes(reader);
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Comments")
				{
					comments = reader.Value;
				}
				else if (reader.Name == "IsActive")
				{
					try
					{
						bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch(Exception X)
					{
						LogHelper.WriteDebug(LogSubjects.Core, X.Message, X);
					}
				}
			}
			reader.MoveToElement();

			if (reader.IsEmptyElement)
			{
				return;
			}

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == ADIF_ExportEntry.XMLTAG)
						{
							ADIF_ExportEntry xml = new ADIF_ExportEntry(scheme);
							xml.ReadXml(reader);
							this.entries.Add(xml);
						}
						if (reader.Name == ADIF_SqlCommand.XMLTAG)
						{
							ADIF_SqlCommand cmd = new ADIF_SqlCommand();
							cmd.ReadXml(reader);
							this.AddCommand(cmd);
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
			this.WriteXmlAttributes(writer);
			writer.WriteAttributeString("Comments", comments);
			writer.WriteAttributeString("IsActive", System.Xml.XmlConvert.ToString(bActive));

			for (int i=0; i<this.SqlCommands.Count; i++)
			{
				commands[i].WriteXml(writer);
			}

			for (int i=0; i<entries.Count; i++)
			{
				entries[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}
		#endregion

		#region Export Process
		/// <summary>
		/// Opens no connection or transaction. Each runtime-active entry, in list order, is handed
		/// to the process's ProcessEntry.
		/// </summary>
		public override void DoExport(ADIF_Export aProcess)
		{
			string msg = string.Format("Process {0}", this.name);
			aProcess.DebugProcess(this, msg);

			for (int i=0; i<entries.Count; i++)
			{
				ADIF_ExportEntry entry = this.entries[i];
				if (!entry.IsRuntimeActive)
				{
					continue;
				}

				msg = string.Format(Tr.Translate("Process Entry {0}"), entry.Name);
				aProcess.DebugProcess(entry, msg);

				aProcess.ProcessEntry(entry);
			}
		}
		#endregion
	}
	#endregion

	#region ADIF_XmlExportSet
	/// <summary>
	/// Summary description for ADIF_XmlExportSet.
	/// </summary>
	public class ADIF_XmlExportSet : ADIF_ExportSet
	{
		public ADIF_XmlExportSet(ADIF_ExportScheme aScheme):
			base(aScheme){}

				#region IAlfaXmlSerializable
		public const string XMLTAG = "XMLExportSet";
		public override string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// Reads like the file set: the contents are replaced, only Comments and IsActive are taken
		/// from the attributes, and reading stops at the first end tag.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			entries.Clear();
			commands.Clear();

			this.ReadXmlAttributes(reader);
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Comments")
				{
					comments = reader.Value;
				}
				else if (reader.Name == "IsActive")
				{
					try
					{
						bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch(Exception X)
					{
						LogHelper.WriteDebug(LogSubjects.Core, X.Message, X);
					}
				}
			}
			reader.MoveToElement();

			if (reader.IsEmptyElement)
			{
				return;
			}

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == ADIF_ExportEntry.XMLTAG)
						{
							ADIF_ExportEntry xml = new ADIF_ExportEntry(scheme);
							xml.ReadXml(reader);
							this.entries.Add(xml);
						}
						if (reader.Name == ADIF_SqlCommand.XMLTAG)
						{
							ADIF_SqlCommand cmd = new ADIF_SqlCommand();
							cmd.ReadXml(reader);
							this.AddCommand(cmd);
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
			this.WriteXmlAttributes(writer);
			writer.WriteAttributeString("Comments", comments);
			writer.WriteAttributeString("IsActive", System.Xml.XmlConvert.ToString(bActive));

			for (int i=0; i<this.SqlCommands.Count; i++)
			{
				commands[i].WriteXml(writer);
			}

			for (int i=0; i<entries.Count; i++)
			{
				entries[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}
		#endregion

		#region Export Process
		/// <summary>
		/// Same flow as the file set. The work for each runtime-active entry happens inside the
		/// process's ProcessEntry, and any exception it throws stops the loop.
		/// </summary>
		public override void DoExport(ADIF_Export aProcess)
		{
			string msg = string.Format("Process {0}", this.name);
			aProcess.DebugProcess(this, msg);

			for (int i=0; i<entries.Count; i++)
			{
				ADIF_ExportEntry entry = this.entries[i];
				if (!entry.IsRuntimeActive)
				{
					continue;
				}

				msg = string.Format(Tr.Translate("Process Entry {0}"), entry.Name);
				aProcess.DebugProcess(entry, msg);

				aProcess.ProcessEntry(entry);
			}
		}
		#endregion
	}
	#endregion
}
