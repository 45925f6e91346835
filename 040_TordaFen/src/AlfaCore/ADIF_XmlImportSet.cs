/*
 * Keeps one XML or JSON import set, made of import entries, SQL commands and code-handler methods,
 * and persists it with ReadXml and WriteXml. CreateImportScheme builds entries from the tables a
 * sample XSD or XML file produces in a DataSet. UploadFile first runs the optional OnGetImportData
 * handler, then imports every file in the import directory that matches ImportFile. DoImport turns
 * each file into a DataSet, and ImportDataSet sends each table to the entry with the same table
 * name. UploadEntryData then writes the rows into that entry's temp table inside one transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using QuanoLix;

namespace AlfaCore
{
	public class ADIF_XmlImportSet : ADIF_ImportSet, ADIF_IMethodContainer
	{
		/// <summary>
		/// Element name that WriteXml opens for this set.
		/// </summary>
		public const string XMLTAG = "XMLImportSet";

		/// <summary>
		/// May contain parameters, which UploadFile replaces. Its base name and extension choose
		/// which files in the import directory are read.
		/// </summary>
		protected string importFile = "";
		protected string xsdFile = "";
		/// <summary>
		/// Code-handler hooks; GetImportDataByCode looks for the one of type OnGetImportData.
		/// </summary>
		protected AlfaMethodArray methods = new AlfaMethodArray();

		public ADIF_XmlImportSet(ADIF_ImportScheme aScheme):base(aScheme)
		{
		}

		public string ImportFile { get { return importFile; } set {importFile = value; } }
		public string XsdFile { get { return xsdFile; } set { xsdFile = value; } }
		public AlfaMethodArray Methods { get {return methods; } }

		public override void ReadXml(XmlReader reader)
		{
			// All three collections are cleared first, so reading replaces the configuration
			// instead of appending to it.
			entries.Clear();
			commands.Clear();
			methods.Clear();
			// Loop through the attributes and set the properties
			// on the object.
			this.ReadXmlAttributes(reader);
			for(int i = 0; i < reader.AttributeCount; i += 1)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Comments")
				{
					comments = reader.Value;
				}
				else if (reader.Name == "ImportFile")
				{
					// The file name is kept as written. Comparisons later in this class lower-case it.
					importFile = reader.Value;
				}
				else if (reader.Name == "XsdFile")
				{
					xsdFile = reader.Value;
				}
				else if (reader.Name == "IsActive")
				{
					// XmlConvert.ToBoolean accepts true, false, 1 or 0, and lower-casing lets
					// "True" pass. Any other value is logged at debug level, and bActive keeps its
					// previous value.
					try
					{
						bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
					}
				}
			}
			// Move the reader back to the element node.
			reader.MoveToElement();
			// An empty element has no EndElement node, so the loop below would read past this
			// set's content.
			if (reader.IsEmptyElement)
				return;

			while(reader.Read())
			{
				// The loop ends at the first EndElement it meets, so each child's ReadXml must
				// consume its own content and end tag.
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "ImportEntry")
						{
							ADIF_ImportEntry entry = new ADIF_ImportEntry(this.scheme);
							// The back-reference is set before ReadXml so the entry can reach its
							// set while it reads.
							entry.ImportSet = this;
							entry.ReadXml(reader);
							entries.Add(entry);
						}
						if (reader.Name == "SqlCommand")
						{
							ADIF_SqlCommand aCommand = new ADIF_SqlCommand();
							aCommand.ReadXml(reader);
							AddCommand(aCommand);
						}
						if (reader.Name == "AlfaMethod")
						{
							AlfaMethod anAlfaMethod = new AlfaMethod();
							anAlfaMethod.ReadXml(reader);
							methods.Add(anAlfaMethod);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Methods, then SQL commands, then entries are written in this order; ReadXml accepts
		/// children in any order.
		/// </summary>
		public override void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			// Write the XML attributes.
			this.WriteXmlAttributes(writer);
			writer.WriteAttributeString("Comments", this.comments);
			writer.WriteAttributeString("ImportFile", importFile);
			writer.WriteAttributeString("XsdFile", xsdFile);
			writer.WriteAttributeString("IsActive", XmlConvert.ToString(bActive));

			for (int i = 0; i < methods.Count; i++ )
			{
				methods[i].WriteXml(writer);
			}

			for (int i = 0; i < SqlCommands.Count; i++)
			{
				commands[i].WriteXml(writer);
			}

			for(int i = 0; i < entries.Count; i +=1)
			{
				Entries[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Create the import scheme from the import file.
		/// </summary>
		public virtual void CreateImportScheme(AlfaFileStream inStream, Hashtable aTempTableNames)
		{
			// An XSD file gives only table structure, while XML content lets the DataSet infer
			// tables from the data. GZippedXml follows the XML path and reads inStream.Stream as
			// given.
			var ds = new DataSet();
			switch (inStream.FileType)
			{
				case AlfaFileType.XSD:
					ds.ReadXmlSchema(inStream.Stream);
					break;
				case AlfaFileType.XML:
				case AlfaFileType.GZippedXml:
					var inputStream = inStream.Stream;
					// With an XSLT in the scheme, tables are inferred from the transformed output,
					// which matches what DoImport later reads.
					if (!string.IsNullOrWhiteSpace(scheme.Xslt))
					{
						inputStream = TransformXml(inStream.Stream, scheme.Xslt);
					}
					XmlReader reader = null;
					try
					{
						var readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore };
						reader = XmlReader.Create(inputStream, readerSettings);
						ds.ReadXml(reader);
					}
					finally
					{
						if (reader != null) { reader.Close(); }
					}
					break;
				default:
					throw new AlfaCoreException(string.Format(Tr.Translate("Unknown file extension: {0}"), inStream.GetExtension()));
			}
			// Each DataSet table becomes one new entry; existing entries are not cleared.
			for (int i = 0; i < ds.Tables.Count; i++)
			{
				var srcTable = ds.Tables[i];
				var entry = new ADIF_ImportEntry(scheme);
				entry.FillFromDataSetTable(srcTable, aTempTableNames);
				Entries.Add(entry);
			}
		}

		/// <summary>
		/// Parses the XSLT text as an XML document, compiles it and writes the transform result as
		/// UTF-8. The StreamReader's disposal also closes inStream.
		/// </summary>
		protected Stream TransformXml(Stream inStream, string xslt)
		{
			var xslCompiledTransform = new XslCompiledTransform();
			var xmldoc = new XmlDocument();
			xmldoc.LoadXml(xslt);
			xslCompiledTransform.Load(xmldoc);
			using(var memoryStream = new MemoryStream())
			{
				using(XmlWriter xmlWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
				{
					using (var sr = new StreamReader(inStream, Encoding.UTF8))
					{
						using (var xr = new XmlTextReader(sr))
						{
							xr.DtdProcessing = DtdProcessing.Ignore;
							xslCompiledTransform.Transform(xr, xmlWriter);
						}
					}
					// Flush before ToArray so every buffered byte reaches memoryStream.
					xmlWriter.Flush();
					// The bytes are copied into a new stream at position 0 because memoryStream is
					// disposed when the using blocks end.
					return new MemoryStream(memoryStream.ToArray());
				}
			}
		}

		public virtual void UploadFile(AlfaModelSource aMS, string anImportDir, NameValueCollection aParams)
		{
			// Runs first because the handler may create the files that are searched for below.
			GetImportDataByCode(anImportDir);
			string importFileName = ADIF_Util.ReplaceParameters(importFile, aParams);
			FileInfo tmpFileInfo = new FileInfo(importFileName);
			// Only the file name part is used, and only anImportDir is searched. For "orders.xml"
			// the wildcard is "orders.*", and the filter then keeps names ending in ".XML" or
			// ".xml", but not ".Xml".
			string wildCard = tmpFileInfo.Name.Replace(tmpFileInfo.Extension, "");
			wildCard += ".*";
			var files = new List<string>(Directory.EnumerateFiles(anImportDir, wildCard, SearchOption.TopDirectoryOnly)
				.Where(s => s.EndsWith(tmpFileInfo.Extension.ToUpperInvariant()) || s.EndsWith(tmpFileInfo.Extension.ToLowerInvariant())));
			for (int i= 0; i < files.Count; i++)
			{
				// Only the last file's import creates table indexes, so they are built once after
				// every file is staged. Files are taken in the order EnumerateFiles returns them.
				bool bLastFile = (i == files.Count-1);
				DoImport(aMS, files[i], bLastFile);
			}
		}

		/// <summary>
		/// Process the import file. All file records are staged in the
		/// temporary database table for the given entry. The data is 
		/// mapped to the correct column in the temp database table
		/// via the DBColumn field of the entry's attribute.
		/// </summary>
		private void DoImport(AlfaModelSource aMS, string aFileName, bool bLastFile)
		{
			// A missing file is logged as an error and skipped instead of stopping the other
			// files.
			FileInfo fileInfo = new FileInfo(aFileName);
			if (!fileInfo.Exists)
			{
				scheme.Owner.LogWriter.Write(AlfaLogEntryType.ERROR, Tr.Translate("File " + aFileName + " does not exists."));
				return;
			}

			//Default is xml
			string ext = fileInfo.Extension.ToLower();
			string msg = "";
			if (ext == ".json")
			{
				msg = string.Format(Tr.Translate("Read JSON source {0}..."), fileInfo.Name);
			}
			else if (ext == ".xml")
			{
				msg = string.Format(Tr.Translate("Read XML source {0}..."), fileInfo.Name);
			}
			else
			{
				msg = string.Format(Tr.Translate("Read source {0}..."), fileInfo.Name);
			}
			scheme.Owner.DebugProcess(this, msg, null, LogLevelDepth.Debug);

			using (var o = new StreamReader(aFileName))
			{
				LogHelper.WriteInfo (LogSubjects.Import, $"EncodingName: {o.CurrentEncoding.EncodingName}, FileName: {aFileName} ");
				// Ensures reading starts at the beginning of the file.
				o.BaseStream.Position = 0;
				var readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore };
				using (var ds = new DataSet())
				{
					// Any extension other than .json or .xml throws, after the generic "Read
					// source" message has been logged.
					switch (fileInfo.Extension.ToLower())
					{
						case ".json":
							var jsonString = o.ReadToEnd();
							LogHelper.WriteDebug (LogSubjects.Import, "jsonString: " + jsonString, null);
							XmlDocument xmlDoc = JsonUtils.ConvertFromJsonToXml (jsonString);
							using (var stream = new MemoryStream ())
							{
								xmlDoc.Save (stream);
								stream.Position = 0;
								using (var aReader = new AlfaXmlStreamReader (stream)) {
									var reader = XmlReader.Create (aReader, readerSettings);
									ds.ReadXml (reader);
									ImportDataSet (aMS, ds, bLastFile, "json");
								}
							}
							// Returns so the plain XML read below does not run on an already
							// consumed reader.
							return;
						case ".xml":
							if (!string.IsNullOrWhiteSpace(scheme.Xslt))
							{
								// The raw BaseStream goes to TransformXml, which wraps it in its
								// own UTF-8 reader.
								using(var reader = XmlReader.Create(TransformXml(o.BaseStream, scheme.Xslt), readerSettings))
								{
									ds.ReadXml(reader);
									ImportDataSet(aMS, ds, bLastFile, "xml");
								}
								return;	
							}
							// XML without an XSLT falls through to the direct read below.
							break;
						default:
							throw new AlfaCoreException(Tr.Translate("Unknown file format"));
					}
					
					using(var reader = XmlReader.Create(o, readerSettings))
					{
						ds.ReadXml(reader);
						ImportDataSet(aMS, ds, bLastFile, "xml");
					}
				}
			}
		}

		/// <summary>
		/// bCreateTableIndices is only passed on to UploadEntryData.
		/// </summary>
		protected void ImportDataSet(AlfaModelSource aMS, DataSet ds, bool bCreateTableIndices, string extension)
		{
			for (int i = 0; i < ds.Tables.Count; i++)
			{
				var srcTable = ds.Tables[i];
				var entry = entries.FindByImportTableName(srcTable.TableName);
				// A table is uploaded only if an entry has its name, is active at runtime and has
				// a temp table.
				if (entry != null && entry.IsRuntimeActive && !string.IsNullOrEmpty(entry.TempDBTable))
				{
					// Tables with no rows, or whose first row has no columns, are skipped.
					if (srcTable.Rows.Count == 0 || srcTable.Rows[0].ItemArray.Length == 0) continue;
					UploadEntryData(aMS.DB, entry, srcTable, bCreateTableIndices, extension);
				}
			}
		}

		protected virtual void GetImportDataByCode(string aDir)
		{
			// Without an OnGetImportData method or a loaded executable class, nothing runs and the
			// import uses files already present.
			var meth = methods.FindByType("OnGetImportData");
			if (meth == null || Scheme.ExecutableClass == null) return;
			string msg = "";
			if (ImportFile.ToLower().EndsWith(".xml"))
			{
				msg = Tr.Translate("Get XML data via the code handler.");
			}
			else if (ImportFile.ToLower().EndsWith(".json"))
			{
				msg = Tr.Translate("Get JSON data via the code handler.");
			}
			else
			{
				msg = Tr.Translate("Get data via the code handler.");
			}
			msg = string.Format(Tr.Translate("{0} From location {1}."), msg, aDir);
			scheme.Owner.DebugProcess(this, msg, null, LogLevelDepth.Debug);

			// Execute the code.
			MethodInfo mInfo = Scheme.ExecutableClass.GetMethod(meth.Name);
			if (mInfo == null)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("The method {0} {1} {2} has not been found."),
					Scheme.AssemblyName, Scheme.AssemblyClass, meth.Name));
			}

			msg = string.Format(Tr.Translate("Execute code {0}.{1}.{2}"), Scheme.AssemblyName, 
						Scheme.AssemblyClass, mInfo.Name);
			scheme.Owner.DebugProcess(this, msg, null, LogLevelDepth.Debug);

			// The handler must take the owner, this import set and the directory, in that order.
			Object[] parameters = new Object[]
			{
				scheme.Owner,
				this,
				aDir
			};
			try
			{
				mInfo.Invoke(Scheme.Executable, parameters);
			}
			catch (Exception amp)
			{
				var errorMsg = Tr.Translate("Execution failed. Check error logs for more details.");
				errorMsg += string.Format(Tr.Translate("Scheme Name: {0}"), scheme.Name);
				// Invoke wraps an exception thrown by the handler in a TargetInvocationException,
				// so the handler's own message is in InnerException.
				if (amp.InnerException != null && !string.IsNullOrWhiteSpace (amp.InnerException.Message))
				{
					errorMsg += amp.InnerException.Message;
				}
				scheme.Owner.LogWriter.WriteError(errorMsg);
				throw new AlfaCoreException(errorMsg);
			}
			
			if (scheme.Owner.DebugMode)
			{
				// Uses importFile as stored, without parameter replacement. Any failure here is
				// only logged, so reporting the path never stops the import.
				var msgLog = Path.Combine(aDir, importFile);
				try
				{
					var tmpFileInfo = new FileInfo(msgLog);
					if (tmpFileInfo.Exists)
					{
						if (tmpFileInfo.Extension.ToLower() == ".xml")
						{
							msg = string.Format(Tr.Translate("You can find the generated file in {0}. Use this file for the XML import."), msgLog);	
						}
						else if (tmpFileInfo.Extension.ToLower() == ".json")
						{
							msg = string.Format(Tr.Translate("You can find the generated file in {0}. Use this file for the JSON import."), msgLog);	
						}
						else
						{
							msg = string.Format(Tr.Translate("You can find the generated file in {0}. Use this file for the import."), msgLog);	
						}
						scheme.Owner.DebugProcess(this, msg, null, LogLevelDepth.Debug);
					}
			
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Import, e.Message, e);
				}
			}
			
		}

		protected void UploadEntryData(AlfaDatabase aDB, ADIF_ImportEntry anEntry, DataTable srcTable, bool bCreateTableIndices, string extension)
		{
			string msg = "";
			if (extension.ToLower() == "xml")
			{
				msg = string.Format(Tr.Translate("Upload data from XML table {0} into {1}..."), srcTable.TableName, anEntry.TempDBTable);	
			}
			else if (extension.ToLower() == "json")
			{
				msg = string.Format(Tr.Translate("Upload data from JSON table {0} into {1}..."), srcTable.TableName, anEntry.TempDBTable);	
			}
			else
			{
				msg = string.Format(Tr.Translate("Upload data from table {0} into {1}..."), srcTable.TableName, anEntry.TempDBTable);	
			}
			scheme.Owner.DebugProcess(anEntry, msg, null, LogLevelDepth.Debug);
			// Lets the entry prepare from the source table before attribute column indexes are
			// used.
			anEntry.InitFromSource(srcTable);
			AlfaDbWriter anWriter = null;
			var readcnt = 0;
			var recnt = 0;
			var bUseBulk = scheme.DbBulkProccessing;
			var aptrcnt = 0;
			aDB.StartTransactionInternal();
			var success = false;
			try
			{
				anWriter = aDB.CreateWriter(DbWriteOperation.Insert);
				anWriter.Open(anEntry.TempDBTable);
				// DB column index and type are resolved once per upload; -1 means the temp table
				// has no such column.
				for(int i = 0; i < anEntry.Attributes.Count; i +=1)
				{
					ADIF_Attribute anAttr = anEntry.Attributes[i];
					if (!string.IsNullOrEmpty(anAttr.DBColumn))
					{
						anAttr.DBFieldIndex = anWriter.GetFieldIndex(anAttr.DBColumn);
						if (anAttr.DBFieldIndex != -1)
						{
							anAttr.DBFieldType = anWriter.GetFieldType(anAttr.DBFieldIndex);
						}
					}
				}

				for(int cnt = 0; cnt < srcTable.Rows.Count; cnt++)
				{
					object[] sourceFields = srcTable.Rows[cnt].ItemArray;
                    anWriter.AddRecord();
					recnt += 1;
					readcnt += 1;
					for (int i = 0; i < anEntry.Attributes.Count; i += 1)
					{
						var anAttr = anEntry.Attributes[i];
						// Attributes without a source column, a DB field or a field type are not
						// written for any row.
						if (anAttr.ColumnIndex == -1 || anAttr.DBFieldIndex == -1 || anAttr.DBFieldType == null)
						{
							continue;
						}
						var obj = sourceFields[anAttr.ColumnIndex];
						// Only a C# null is skipped. ItemArray reports a missing value as
						// DBNull.Value, which is passed on to WriteDataField.
						if (obj != null)
						{
							anEntry.WriteDataField(anAttr, anWriter, obj);
						}
                    }
					// Pending rows are applied every MAX_CHUNK records. With a chunk size of 1000
					// and 2500 rows, rows are applied at 1000 and 2000, and the block after the
					// loop applies the last 500.
					if (recnt == ADIF_ImportSet.MAX_CHUNK)
					{
						recnt = 0;
						if (bUseBulk)
						{
							// aptrcnt sums the counts returned by ApplyBulk or ApplyChanges and is
							// reported as the number of records added.
							aptrcnt += anWriter.ApplyBulk();
						}
						else
						{
							aptrcnt += anWriter.ApplyChanges();
						}
					}
                }
				if (recnt > 0)
				{
					recnt = 0;
					if (bUseBulk)
					{
						aptrcnt += anWriter.ApplyBulk();
					}
					else
					{
						aptrcnt += anWriter.ApplyChanges();
					}
				}
				
				// Set only after every chunk is applied, so any exception ends the transaction
				// with false.
				success = true;
			}
			finally
			{
				if (anWriter != null)
				{
					anWriter.Close();
				}
				// Runs after the writer closes, with or without an exception.
				aDB.EndTransactionInternal(success);
			}

			if (extension.ToLower() == "xml")
			{
				msg = string.Format(Tr.Translate("Data have been uploaded from XML to {0}. Read {1} records from XML. {2} records have been added to the database."), anEntry.TempDBTable, readcnt, aptrcnt);
			}
			else if (extension.ToLower() == "json")
			{
				msg = string.Format(Tr.Translate("Data have been uploaded from JSON to {0}. Read {1} records from JSON. {2} records have been added to the database."), anEntry.TempDBTable, readcnt, aptrcnt);
			}
			else
			{
				msg = string.Format(Tr.Translate("Data have been uploaded to {0}. Read {1} records. {2} records have been added to the database."), anEntry.TempDBTable, readcnt, aptrcnt);
			}
			scheme.Owner.DebugProcess(anEntry, msg, null, LogLevelDepth.Debug);

			// Indexes are created only after the transaction has ended successfully, because an
			// exception above leaves the method before this point.
			if (bCreateTableIndices)
			{
				scheme.Owner.CreateTableIndexes(anEntry);
			}
		}

	}
}
