/*
 * A command-line exporter that reads an XML definition file, queries a data set and writes each
 * row to a text file. ParseCommandLineArguments takes the definition path from the "f" argument
 * and calls ReadXml, which fills the private fields from the attributes of an AlfaExportDefinition
 * element. Execute then validates those fields, optionally renames an existing output file with a
 * timestamp, runs either a query built from class name, attributes, sort and where, or a direct
 * SQL string, and writes each row either as values joined by a separator or through a record
 * template. Values containing a separator are logged and optionally rewritten. WriteXml writes the
 * same fields back as one element.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using AlfaInterfaceCommon;

using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;

namespace AlfaExportUtil
{
	public class AlfaExportUtilManager: AlfaInterface	
	{
		private const string logFileName = "AlfaExportLog.txt";
		private string aDefFile = "";
		/// <summary>
		/// When non-empty, Execute runs this string and ignores className, sortAttributes and
		/// sqlWhere; CheckDefinitions accepts either this or className.
		/// </summary>
		private string directSql = "";
		private string className = "";
		private string sqlWhere = "";
		private string exportAttributes = "";
		private string sortAttributes = "";

		/// <summary>
		/// Template with {0}, {1}, ... placeholders indexed in ExportAttributes order; empty means
		/// values are joined with valSeparator instead.
		/// </summary>
		private string exportRecordFormat = "";
		private string exportHeader = "";
		/// <summary>
		/// Passed to Encoding.GetEncoding in Execute; a name it rejects leaves the output in UTF-8.
		/// </summary>
		private string exportEncoding = "unicode";
		private string exportFile = "planningIT_PMIT.arx";
		/// <summary>
		/// Required by CheckDefinitions; may hold the escape text \t, \n or \r, turned into control
		/// characters by DetectSystemChars before use.
		/// </summary>
		private string valSeparator = "";
		/// <summary>
		/// Optional; written after every record, so an empty value puts all records on one run of
		/// text.
		/// </summary>
		private string recSeparator = "";

		/// <summary>
		/// When true, each value is scanned for the separators and a warning is logged; rewriting
		/// happens only if the matching replacement string is non-empty.
		/// </summary>
		private bool bReplaceSeparators = true;

		private string replaceValSeparatorWith = "";
		private string replaceRecSeparatorWith = "";

		/// <summary>
		/// When true, Execute renames an existing export file before creating the new one.
		/// </summary>
		private bool bSavePreviousExportFile = true;

		#region properties
		public string DefinitionFile
		{
			get { return aDefFile; }
			set { aDefFile = value; }
		}

		public string ClassName
		{
			get { return className; }
			set { className = value; }
		}

		public string SqlWhere
		{
			get { return sqlWhere; }
			set { sqlWhere = value; }
		}

		public string ExportAttributes
		{
			get { return exportAttributes; }
			set { exportAttributes = value; }
		}

		public string SortAttributes
		{
			get { return sortAttributes; }
			set { sortAttributes = value; }
		}
		
		public string ExportEncoding
		{
			get { return exportEncoding; }
			set { exportEncoding = value; }
		}

		public string ExportFile
		{
			get { return exportFile; }
			set { exportFile = value; }
		}

		public string ValueSeparator
		{
			get { return valSeparator; }
			set { valSeparator = value; }
		}

		public string RecordSeparator
		{
			get { return recSeparator; }
			set { recSeparator = value; }
		}
				
		public string ReplaceValueSeparatorWith
		{
			get { return replaceValSeparatorWith; }
			set { replaceValSeparatorWith = value; }
		}
				
		public string ReplaceRecordSeparatorWith
		{
			get { return replaceRecSeparatorWith; }
			set { replaceRecSeparatorWith = value; }
		}				
		#endregion

		public AlfaExportUtilManager(IServiceProvider serviceProvider) : base(serviceProvider)
		{
		}

		#region override methods

		/// <summary>
		/// The "f" help argument is registered before base.Init; after it, "msalias" is dropped
		/// from the mandatory list because the definition file can supply it through its MSAlias
		/// attribute.
		/// </summary>
		public override void Init()
		{
			arguments.AddHelpArgument("f", "<definition file>", true);

			base.Init ();
			
			arguments.MandatoryArguments.Remove("msalias");
			arguments.DeleteHelpArgument("logverbose");
			arguments.DeleteHelpArgument("alfaLoginName");
			arguments.DeleteHelpArgument("alfaLoginPassword");			
		}

			
		public override bool ParseCommandLineArguments(string[] args)
		{
			// The log is opened only after base parsing succeeds, and ReadXml runs last, so
			// MSAlias and MSAliasFile values in the definition file overwrite those given on the
			// command line.
			if (!base.ParseCommandLineArguments(args)) return false;

			//create error log-stream
			logWriter.Open();

			aDefFile = (string)arguments.ResultArguments["f"];

			ReadXml();

			return true;
		}
		#endregion

		public bool SavePreviousExportFile
		{
			get { return bSavePreviousExportFile; }
			set { bSavePreviousExportFile = value; }
		}

		/// <summary>
		/// Checks run in this order and stop at the first failure, which is the only one logged;
		/// RecordSeparator is not required.
		/// </summary>
		private bool CheckDefinitions()
		{
			if (className == "" && directSql == "")
			{
				logWriter.WriteError("class name (ClassName) is not defined!");
				return false;
			}
			if (exportAttributes == "")
			{
				logWriter.WriteError("export Attributes(ExportAttributes) are not defined!");
				return false;
			}
			if (exportFile == "")
			{
				logWriter.WriteError("Export File (ExportFile) is not defined!");
				return false;
			}
			if (valSeparator == "")
			{
				logWriter.WriteError("separator (ValueSeparator) is not defined!");
				return false;
			}
						
			return true;
		}

		/// <summary>
		/// Turns two-character escape text from an attribute into the control character, e.g. the
		/// text \t (backslash, t) becomes a tab.
		/// </summary>
		private string DetectSystemChars(string aVal)
		{
			aVal = aVal.Replace("\\t", "\t");
			aVal = aVal.Replace("\\n", "\n");
			aVal= aVal.Replace("\\r", "\r");
			return aVal;
		}

		/// <returns> 1 if a error, 0 if successfully</returns>
		public override int Execute()
		{
			// Set only just before returning 0, so the finally block logs "Export aborted" for
			// every other exit, including a failed CheckDefinitions.
			bool bSuccessfully = false;
			StreamWriter sw = null;
			
			try
			{
				#region write start export into error log-file
				logWriter.WriteInfo("Start export... definition file : " + aDefFile);
				#endregion

				#region save previous export file files
				// The backup runs before CheckDefinitions, so an invalid definition still renames
				// an existing file.
				if (bSavePreviousExportFile && File.Exists(exportFile))
				{
					DateTime aDateTime = DateTime.Now;
					string datum = aDateTime.ToString("_yyyyMMdd_HHmmss");
					string neueDatei = exportFile;
					// The timestamp goes before the last dot: "a.b.arx" becomes
					// "a.b_yyyyMMdd_HHmmss.arx"; with no dot it is appended to the whole name.
					int posDateiPunkt = exportFile.LastIndexOf(".");
					if (posDateiPunkt == -1)						
						File.Move(exportFile, exportFile + datum);
					else
					{		
						neueDatei = neueDatei.Substring(0,posDateiPunkt) + datum + neueDatei.Substring(posDateiPunkt, neueDatei.Length - posDateiPunkt);
						File.Move(exportFile, neueDatei);
					}
				}
				#endregion

				#region check definitions
				// Returning from inside the try still runs the finally block, which logs the
				// abort.
				if (!CheckDefinitions()) return 1;
				#endregion

				#region detect for correct handling of system-chars
				//handle system chars
				valSeparator = this.DetectSystemChars(valSeparator);
				// Conversion happens after CheckDefinitions, so that check sees the raw attribute
				// text.
				recSeparator = this.DetectSystemChars(recSeparator);
				replaceValSeparatorWith = this.DetectSystemChars(replaceValSeparatorWith);
				replaceRecSeparatorWith = this.DetectSystemChars(replaceRecSeparatorWith);
				#endregion
				
				#region open export file
				// FileMode.Create creates the file or truncates an existing one.
				FileStream fs = new FileStream(exportFile, FileMode.Create);
				Encoding encoding = Encoding.UTF8;
				
				try
				{
					// With the default "unicode" this yields UTF-16; on failure the error is
					// logged at debug level and UTF-8 is kept.
					encoding = Encoding.GetEncoding(exportEncoding);
				}
				catch(Exception ex)
				{					
					LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
				}
				
				sw = new StreamWriter(fs, encoding);
				#endregion	
			
				
				#region read classInstances filtered by given ClassName, Attributes and Sort...
				AlfaDataSet aDs = null;

				// An empty directSql selects the query built from the class definition fields;
				// otherwise the raw SQL is run.
				if (this.directSql == "")
				{
					AlfaSql aSql = new AlfaSql(className, exportAttributes, sortAttributes);
					aSql.Where = sqlWhere;
					aDs = this.ms.GetDataSet(aSql);
				}
				else
				{
					aDs = this.ms.GetDataSetSql(this.directSql);
				}


				//write header if exist
				if (this.exportHeader != "")
					sw.Write(this.exportHeader);

				//export attributes into a StrArray
				AlfaStrArray aAttributes = new AlfaStrArray(exportAttributes,',');

				// Counts written rows for the closing log message.
				int iInstCount = 0;

				//foreach instance
				for (int i=0;i<aDs.Count;i++)	
				{
					AlfaStrArray aStr = new AlfaStrArray();
					//initialise 
					string wrongAttr = "";
					// Only the last offending attribute of a row is kept, so the warning reports
					// one value even if several had separators.
					string wrongVal = "";
					bool bRecSep = false;
					
					for(int j = 0; j < aAttributes.Count;j++)
					{
						#region handling separator-chars in values
						

						string attrName = aAttributes[j];
						
						// Values are looked up by the names in ExportAttributes even for direct
						// SQL, so its result columns must carry those names.
						string aVal = aDs.GetString(i, attrName);
						string sOrgVal = aVal;
						
						if (bReplaceSeparators)
						{
							// Example: with separator ";" and replacement ",", "a;b" is written as
							// "a,b"; with an empty replacement it stays "a;b" and is only logged.
							if (aVal.IndexOf(this.valSeparator) != -1 )
							{
								wrongAttr = attrName;
								wrongVal = sOrgVal;
								if (this.replaceValSeparatorWith != "") 
									aVal = aVal.Replace(this.valSeparator,this.replaceValSeparatorWith);
							}
							
							// The empty check is needed because IndexOf("") returns 0 and would
							// flag every value; valSeparator cannot be empty here because
							// CheckDefinitions rejects it.
							if (this.recSeparator != "" && aVal.IndexOf(this.recSeparator) != -1 )
							{
								wrongAttr = attrName;
								wrongVal = sOrgVal;
								// Once any attribute in the row holds the record separator, the
								// warning describes the record separator rather than the value
								// separator.
								bRecSep = true;
								if (this.replaceRecSeparatorWith != "") 
									aVal = aVal.Replace(this.recSeparator,this.replaceRecSeparatorWith);
							}
						}
						
						#endregion

						aStr.Add(aVal);
					}			
			
					#region info if at least one attributes had a error separator char
					if (bReplaceSeparators)
					{
						if (wrongAttr != "")
						{
							// The message lists the row values after replacement.
							string sMessage = " Instance with values " + aStr.ToCommaString() + " had an excepted char ";
							if (!bRecSep)
							{
								sMessage += "'" + this.valSeparator + "' in value '" + wrongVal + "'.";
								if (this.replaceValSeparatorWith != "") sMessage += "Is replaced with '" + this.replaceValSeparatorWith + "'.";
								else sMessage += "Is not replaced.";
							}else
							{
								sMessage += "'" + this.recSeparator + "' in value '" + wrongVal + "'."; 
								if (this.replaceRecSeparatorWith != "") sMessage += "Is replaced with '" + this.replaceRecSeparatorWith + "'.";
								else sMessage += "Is not replaced.";
							}

							logWriter.WriteWarning(sMessage);
						}
					}
					#endregion

					#region write to export file
					//is no record format, write value- and recordseparator into the file
					if (exportRecordFormat == "")
					{
						// The separator goes only between values, never before the first or after
						// the last.
						for (int j = 0; j < aStr.Count; j++) 
						{
							if (j > 0) sw.Write(this.valSeparator);
							
							sw.Write(aStr[j]);
							
						}
					}
					//is a record format, write result-string into the file
					else
					{
						// Placeholders are replaced one index at a time, e.g. "{0}|{1}" with
						// values x and y gives "x|y"; text inserted for an earlier index that
						// contains a later placeholder is replaced too.
						string sRecord = this.exportRecordFormat;
						for (int j = 0; j < aAttributes.Count; j++) 
						{							
							sRecord = sRecord.Replace("{" + j.ToString() + "}",aStr[j]);
						}
						sw.Write(sRecord);
					}

					//setcounter
					iInstCount ++;
					// Written after every record, the last one included.
					sw.Write(this.recSeparator);
					//initialise 
					wrongAttr = "";
					bRecSep = false;
					#endregion

				}
							
				//write message 
				logWriter.WriteInfo(string.Format(Tr.Translate("{0} instances of class '{1}' has been exported."), iInstCount, className));
				#endregion
				
				#region write end export into error log-file
				bSuccessfully = true;
				return 0;
				#endregion
			}
			catch(Exception ex)
			{
			
				#region write exception into error log-file
				// Any exception from backup, query or writing ends here and yields exit result 1.
				logWriter.WriteError(ex.Message + ex.StackTrace);
				return 1;
				#endregion
			}
			finally
			{
				if (logWriter.IsOpen)
				{
					if (bSuccessfully)
						logWriter.WriteInfo("End export... ");
					else
						logWriter.WriteInfo("Export aborted... ");
				}

				//close export-file
				if (sw != null)
				{
					// Flushing and closing the StreamWriter also closes the FileStream beneath it.
					sw.Flush();
					sw.Close();
				}
			}	
		}

		#region xml serilizing
		/// <summary>
		/// read xml report definition file
		/// </summary>
		public void ReadXml()
		{		
			// Uses the path last stored in aDefFile, which ParseCommandLineArguments sets from the
			// "f" argument.
			ReadXml(aDefFile);
		}
	
		/// <summary>
		/// read the xml definition for the report from a file
		/// </summary>
		/// <param name="aDefFile">the definition file</param>
		public void ReadXml(string aDefFile)
		{
			// Stored so later calls to the parameterless ReadXml and the start log message use
			// this path.
			this.aDefFile = aDefFile;

			XmlTextReader reader = null;
			try
			{
				//Load the XML Document from file.
				StreamReader sr = new StreamReader(aDefFile, Encoding.UTF8);
				reader = new XmlTextReader(sr);
				// With no resolver, external resources referenced by the document are not fetched.
				reader.XmlResolver = null;
				ReadXml(reader);
			}
			finally
			{
				// The reader is closed even if parsing throws.
				if (reader != null) reader.Close();
			}		
		}

		/// <summary>
		/// read the xml definition for from a XmlReader
		/// </summary>
		/// <param name="reader">the xml reader</param>
		public void ReadXml(XmlReader reader)
		{
			// Every AlfaExportDefinition element in the document is read in order, so a later one
			// overwrites attributes set by an earlier one; other elements are ignored.
			while ( reader.Read() ) 
			{
				switch (reader.NodeType) 
				{
						
					case XmlNodeType.Element: 
						if (reader.Name == "AlfaExportDefinition")
						{
							ReadAttrXml(reader);
						}
						
						break;

					default: 
						break;
				}
			}
		}
		
		/// <summary>
		/// Walks the attributes by index; unknown names are skipped, and fields whose attribute is
		/// absent keep their current values.
		/// </summary>
		private void ReadAttrXml(XmlReader reader)
		{
			int i = 0;
			while (i < reader.AttributeCount)
			{
				reader.MoveToAttribute(i);

				//properties of the report
				if (reader.Name == "MSAliasFile")
				{
					// The entry is added when missing and overwritten otherwise.
					if (this.arguments.ResultArguments["msaliasesfile"] == null)
						this.arguments.ResultArguments.Add("msaliasesfile", reader.Value);
					else 
						this.arguments.ResultArguments["msaliasesfile"] = reader.Value;
				}
				else if (reader.Name == "MSAlias")
				{
					if (this.arguments.ResultArguments["msalias"] == null)
						this.arguments.ResultArguments.Add("msalias", reader.Value);
					else 
						this.arguments.ResultArguments["msalias"] = reader.Value;
				}
				else if (reader.Name == "ClassName")
				{
					this.className = reader.Value;
				}
				else if (reader.Name == "DirectSql")
				{
					this.directSql = reader.Value;
				}
				else if (reader.Name == "ExportAttributes")
				{
					this.exportAttributes = reader.Value;
				}
				else if (reader.Name == "ExportRecordFormat")
				{
					this.exportRecordFormat = reader.Value;
				}
				else if (reader.Name == "ExportHeader")
				{
					this.exportHeader = reader.Value;
				}
				else if (reader.Name == "SortAttributes")
				{
					this.sortAttributes = reader.Value;
				}
				else if (reader.Name.Equals("SqlWhere") || reader.Name.Equals("AQLWhere"))
				{
					this.sqlWhere = reader.Value;
				}
				else if (reader.Name == "Encoding")
				{
					this.exportEncoding = reader.Value;
				}
				else if (reader.Name == "ExportFile")
				{
					this.exportFile = reader.Value;
				}
				else if (reader.Name == "ValueSeparator")
				{
					this.valSeparator = reader.Value;
				}
				else if (reader.Name == "RecordSeparator")
				{
					this.recSeparator = reader.Value;
				}
				else if (reader.Name == "ReplaceSeparatorsInValues")
				{
					try
					{
						// A value XmlConvert cannot parse is ignored and the previous setting
						// kept.
						this.bReplaceSeparators = XmlConvert.ToBoolean(reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "ReplaceValueSeparatorWith")
				{
					this.replaceValSeparatorWith = reader.Value;
				}
				else if (reader.Name == "ReplaceRecordSeparatorWith")
				{
					this.replaceRecSeparatorWith = reader.Value;
				}
				else if (reader.Name == "SavePreviousExportFile")
				{
					// Unlike ReplaceSeparatorsInValues, an unparsable value here throws out of
					// ReadXml and out of ParseCommandLineArguments.
					this.bSavePreviousExportFile = XmlConvert.ToBoolean(reader.Value);
				}

				i++;

			}

			// Returns the reader from the last attribute to the element so the Read loop continues
			// from the element.
			reader.MoveToElement();
		}
	
		/// <summary>
		/// write the xml definitions of the report to the xml-file
		/// </summary>
		/// <param name="aDefFile"></param>
		public void WriteXml(string aDefFile)
		{
			AlfaXmlWriter xmlWriter = null;
			try
			{					
				// The writer is closed even if writing fails.
				xmlWriter = new AlfaXmlWriter(aDefFile, Encoding.UTF8);
				this.WriteXml(xmlWriter);
			}
			finally
			{
				if (xmlWriter != null) xmlWriter.Close();
			}
		}

		/// <summary>
		/// write the xml definition for the report to a xmlwriter
		/// </summary>
		/// <param name="xmlWriter">the xmlwriter</param>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			//write the report properties
			xmlWriter.WriteStartElement("AlfaExportDefinition");	
			// Both entries come from the parsed arguments and may be null if neither command line
			// nor definition file set them.
			xmlWriter.WriteAttributeString("MSAliasFile", (string)arguments.ResultArguments["msaliasesfile"]);
			xmlWriter.WriteAttributeString("MSAlias",  (string)arguments.ResultArguments["msalias"]);
			xmlWriter.WriteAttributeString("ClassName",  this.className);	
			xmlWriter.WriteAttributeString("DirectSql", this.directSql);
			xmlWriter.WriteAttributeString("ExportAttributes", this.exportAttributes);
			xmlWriter.WriteAttributeString("ExportRecordFormat", this.exportRecordFormat);
			xmlWriter.WriteAttributeString("ExportHeader", this.exportHeader);
			xmlWriter.WriteAttributeString("SortAttributes", this.sortAttributes);
			xmlWriter.WriteAttributeString("AQLWhere", this.sqlWhere);
			xmlWriter.WriteAttributeString("Encoding", this.exportEncoding);
			xmlWriter.WriteAttributeString("ExportFile", this.exportFile);
			xmlWriter.WriteAttributeString("ValueSeparator", this.valSeparator);
			xmlWriter.WriteAttributeString("RecordSeparator", this.recSeparator);
			xmlWriter.WriteAttributeString("ReplaceValueSeparatorWith", this.replaceValSeparatorWith);
			xmlWriter.WriteAttributeString("ReplaceRecordSeparatorWith", this.replaceRecSeparatorWith);
			// The two flags are written only when false; when absent ReadXml keeps the field's
			// current value, which defaults to true.
			if(this.bReplaceSeparators != true)
				xmlWriter.WriteAttributeString("ReplaceSeparatorsInValues", XmlConvert.ToString(this.bReplaceSeparators));

			if(this.bSavePreviousExportFile != true)
				xmlWriter.WriteAttributeString("SavePreviousExportFile", XmlConvert.ToString(this.bSavePreviousExportFile));

			xmlWriter.WriteEndElement();

		}
		#endregion
	}

	///
	/// <summary>
	/// The starting class of the program whis contains the entry point and 
	/// initializes the necessary parts
	/// </summary>
	class EntryPoint
	{
		[STAThread]
		static int Main(string[] args)
		{
			// The scope is named after the executing assembly and disposed when Main returns.
			using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<AlfaExportUtilManager>(Assembly.GetExecutingAssembly().GetName().Name))
			{
				AlfaExportUtilManager aMgr = scope.ServiceProvider.GetRequiredService<AlfaExportUtilManager>();
				// The value returned by ExecuteMain becomes the process exit code.
				return aMgr.ExecuteMain(args);
			}
		}
	}
}
