/*
 * Holds the settings for one entry of an export scheme: the source table, the output type (CSV,
 * Excel or XML), formatting options, SQL commands, ranges and methods. ReadXml loads these from an
 * element's attributes and child elements, and WriteXml writes them back the same way, though some
 * attributes are only written for Excel types or when they are set. Validate checks the settings
 * needed for the chosen type, and ADIF_ExportEntryArray provides typed access, lookups and unique
 * naming for a collection of entries.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// One export entry of an ADIF_ExportScheme; encoding, delimiter, date and number formats come
	/// from the ADIF_Entry base and are serialized here alongside the export-specific fields.
	/// </summary>
	public class ADIF_ExportEntry : ADIF_Entry
	{
		/// <summary>
		/// Element name used by WriteXml (through GetTagName) and reported by XmlElementTag.
		/// </summary>
		public const string XMLTAG = "ExportEntry";

		public override string XmlElementTag
		{
			get
			{
				return XMLTAG;
			}
		}

		/// <summary>
		/// Name of the table to export; Validate requires it to be non-blank for CSV and Excel
		/// types, and FindByExportTableName matches it exactly and case-sensitively.
		/// </summary>
		private string exportTable = "";
		private ADIF_ExportType exportType;
		/// <summary>
		/// Exposed and serialized as DeleteTableAfterExport.
		/// </summary>
		private bool bDropTableAfterExport = false;
		private string exportFileTemplate = "";

		private string xmlRootTag = "Export";
		private bool bEmptyTableBeforeExport = true;

		private int exportStartCol = 0;

		/// <summary>
		/// Defaults to 64000; if the XML value cannot be parsed, ReadXml logs the error and keeps
		/// the current value.
		/// </summary>
		private int excelMaxRecords = 64000;

		/// <summary>
		/// Written to XML only when true, so reading an element without the attribute into a new
		/// entry leaves it false.
		/// </summary>
		private bool bGenerateDoc = false;

		/// <summary>
		/// Written to XML only for Excel types and only when non-empty.
		/// </summary>
		private string headerText = "";

		private bool bSaveParameters = true;

		private string separatorColumns = "";
		
		/// <summary>
		/// Cleared and rebuilt from Range child elements on each ReadXml.
		/// </summary>
		private ADIF_RangeArray ranges = new ADIF_RangeArray();

		public int ExcelMaxRecords
		{
			set
			{
				excelMaxRecords = value;
			}
			get
			{
				return excelMaxRecords;
			}
		}

		public string XmlRootTag
		{
			set
			{
				xmlRootTag = value;
			}
			get
			{
				return xmlRootTag;
			}
		}

		public string ExportTable
		{
			set
			{
				exportTable = value;
			}
			get
			{
				return exportTable;
			}
		}

		public bool DeleteTableAfterExport
		{
			set
			{
				bDropTableAfterExport = value;
			}
			get
			{
				return bDropTableAfterExport;
			}
		}

		public ADIF_ExportType ExportType
		{
			set
			{
				exportType = value;
			}
			get
			{
				return exportType;
			}
		}

		public string HeaderText
		{
			set
			{
				this.headerText = value;
			}
			get
			{
				return this.headerText;
			}
		}

		public bool SaveParameters
		{
			set
			{
				bSaveParameters = value;
			}
			get
			{
				return bSaveParameters;
			}
		}

		public bool GenerateDoc
		{
			set
			{
				this.bGenerateDoc = value;
			}
			get
			{
				return this.bGenerateDoc;
			}
		}

		public int ExportStartColumn
		{
			set
			{
				this.exportStartCol = value;
			}
			get
			{
				return this.exportStartCol;
			}
		}

		public string SeparatorColumns
		{
			set
			{
				this.separatorColumns = value;
			}
			get
			{
				return this.separatorColumns;
			}
		}
		
		protected string rtFileTemplate = "";

		public string ExportFileTemplate
		{
			set
			{
				this.exportFileTemplate = value;
			}
			get
			{
				return this.exportFileTemplate;
			}
		}
		
		public string RTFileTemplate
		{
			set
			{
				this.rtFileTemplate = value;
			}
			get
			{
				return this.rtFileTemplate;
			}
		}

		public ADIF_RangeArray Ranges { get { return ranges; } }

		/// <summary>
		/// Keeps the owning scheme in the inherited scheme field.
		/// </summary>
		public ADIF_ExportEntry(ADIF_ExportScheme aScheme) : base()
		{
			scheme = aScheme;
		}

		/// <summary>
		/// The getter returns the enum name. The setter parses case-insensitively, so "xlsx" yields
		/// XLSX, and Enum.Parse throws for a name that matches no member.
		/// </summary>
		public string ExportTypeAsString
		{
			get
			{
				return Enum.GetName(typeof(ADIF_ExportType), exportType);
			}
			set
			{
				exportType = exportType = (ADIF_ExportType) Enum.Parse(typeof(ADIF_ExportType), value, true);
			}
		}

		public bool EmptyTableBeforeExport
		{
			get
			{
				return bEmptyTableBeforeExport;
			}
			set
			{
				bEmptyTableBeforeExport = value;
			}
		}

		/// <summary>
		/// Only the three Excel types count; CSV does not. WriteXml uses this to decide whether to
		/// emit ExportStartColumn, HeaderText and ExportFileTemplate.
		/// </summary>
		public bool IsExcelType
		{
			get
			{
				return this.exportType == ADIF_ExportType.XLS || this.exportType == ADIF_ExportType.XLSX || this.exportType == ADIF_ExportType.XLSM;
			}
		}
		
		protected int iRecordCount = 0;

        /// <summary>
        /// Clears every collection first, so reading into an existing entry replaces its contents
        /// rather than appending. Base attributes are read by ReadXmlAttributes, then a second pass
        /// over all attributes fills the export fields; attribute names it does not recognise are
        /// ignored.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
        	attributes.Clear();
        	indexes.Clear();
        	relations.Clear();
        	commands.Clear();
        	ranges.Clear();
        	Methods.Clear();
        	
            this.ReadXmlAttributes(reader);

            // Attribute names are matched case-sensitively. Except for the two guarded cases
            // below, a bad numeric or boolean value throws out of ReadXml.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                if (reader.Name == "ClassName")
                    className = reader.Value;
            	else if (reader.Name == "Comments")
                    comments = reader.Value;
                else if (reader.Name == "ExportTable")
                    exportTable = reader.Value;
                else if (reader.Name == "ExportType")
                    exportType = (ADIF_ExportType) Enum.Parse(typeof(ADIF_ExportType), reader.Value, true);
                else if (reader.Name == "XmlRootTag")
                	xmlRootTag = reader.Value;
                else if (reader.Name == "Encoding")
                    encoding = (ADIF_Encoding) Enum.Parse(typeof(ADIF_Encoding), reader.Value, true);
                else if (reader.Name == "Delimiter")
                    delimiter = reader.Value;
                else if (reader.Name == "TextQualifier")
                	textQualifier = reader.Value;
                else if (reader.Name == "DateFormat")
                {
					// The value is trimmed, and a blank one falls back to DEFAULT_DATE_FORMAT, so
					// DateFormat="  " gives the default.
					dateFormat = reader.Value.Trim();
					if (dateFormat == "")
						dateFormat = DEFAULT_DATE_FORMAT;
                }
                else if (reader.Name == "BooleanTrueValue")
                    booleanTrueValue = reader.Value;
                else if (reader.Name == "BooleanFalseValue")
                    booleanFalseValue = reader.Value;
                else if (reader.Name == "NumberDecimalDigits")
                    numDecimalDigits = System.Xml.XmlConvert.ToInt32(reader.Value);
                else if (reader.Name == "NumberDecimalSeparator")
                	numDecimalSeparator = reader.Value;
                else if (reader.Name == "NumberGroupSeparator")
                    numGroupSeparator = reader.Value;
                else if (reader.Name == "EmptyTableBeforeExport")
                    bEmptyTableBeforeExport = System.Xml.XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "DeleteTableAfterExport")
                    bDropTableAfterExport = System.Xml.XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "ExcelMaxRecords")
                {
					// Only ExcelMaxRecords and IsActive swallow conversion errors; the failure is
					// written to the debug log and the field keeps its previous value.
					try
					{
						excelMaxRecords = System.Xml.XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception ex)
					{
                		LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
					}
                }
                else if (reader.Name == "IsActive")
                {
					try
					{
						// Lowercased because XmlConvert.ToBoolean accepts only the lowercase
						// literals "true" and "false" (or "1" and "0"); "True" would fail without
						// it.
						bActive = System.Xml.XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch (Exception ex)
					{
                		LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
					}
                }
                else if (reader.Name == "HeaderText")
                    headerText = reader.Value;
                else if (reader.Name == "SaveParameters")
                	bSaveParameters = System.Xml.XmlConvert.ToBoolean(reader.Value);
                else if (reader.Name == "ExportStartColumn")
                    exportStartCol = System.Xml.XmlConvert.ToInt32(reader.Value);
                else if (reader.Name == "XmlDef")
                    xmlDef = reader.Value;
                else if (reader.Name == "SeparatorColumns")
                    separatorColumns = reader.Value;
                else if (reader.Name == "ExportFileTemplate")
                    exportFileTemplate = reader.Value;
                else if (reader.Name == "GenerateDoc")
                    bGenerateDoc = System.Xml.XmlConvert.ToBoolean(reader.Value);
            }

			// Moves back from the last attribute to the element itself so that IsEmptyElement
			// describes the element.
			reader.MoveToElement();

			// A self-closing element has no children, and reading on would consume the following
			// sibling nodes.
			if (reader.IsEmptyElement)
				return;
		
            // Reads child nodes and returns at the first EndElement met. This only works if each
            // child's ReadXml leaves the reader after that child's own content.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                    	// Both tag names are accepted, while WriteXml writes only
                    	// "ExportAttribute". DBColumn is cleared after reading, so any column
                    	// mapping given in the XML is discarded.
                    	if (reader.Name.Equals("Attribute") || reader.Name.Equals("ExportAttribute"))
						{
							ADIF_Attribute attrib = new ADIF_Attribute();
							attrib.ReadXml(reader);
							attrib.DBColumn = "";
							this.Attributes.Add(attrib);
						}
                        if (reader.Name == "SqlCommand")
                        {
                            ADIF_SqlCommand command = new ADIF_SqlCommand();
                            command.ReadXml(reader);
                            // Added through AddCommand rather than directly to the commands list
                            // that was cleared above.
                            this.AddCommand(command);
                        }
                        if (reader.Name == "AlfaMethod")
                        {
							AlfaMethod mtd = new AlfaMethod();
							mtd.ReadXml(reader);
							Methods.Add(mtd);
                        }

			            if (reader.Name == "Range")
			            {
			                ADIF_Range aRange = new ADIF_Range();
			                aRange.ReadXml(reader);
			                ranges.Add(aRange);
			            }

						break;
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the base attributes, then the export attributes, then child elements in this
        /// order: attributes, SQL commands, ranges and methods. ReadXml accepts the children in any
        /// order.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(this.GetTagName());
            this.WriteXmlAttributes(writer);
            writer.WriteAttributeString("ClassName", className);
            writer.WriteAttributeString("Comments", comments);
            writer.WriteAttributeString("ExportTable", exportTable);
            writer.WriteAttributeString("ExportType", Enum.GetName(typeof(ADIF_ExportType), exportType));
            writer.WriteAttributeString("XmlRootTag", xmlRootTag);
            writer.WriteAttributeString("Encoding", Enum.GetName(typeof(ADIF_Encoding), encoding));
            writer.WriteAttributeString("Delimiter", delimiter);
            writer.WriteAttributeString("TextQualifier", textQualifier);
            writer.WriteAttributeString("DateFormat", dateFormat);
            writer.WriteAttributeString("BooleanTrueValue", booleanTrueValue);
            writer.WriteAttributeString("BooleanFalseValue", booleanFalseValue);
            writer.WriteAttributeString("NumberDecimalDigits", System.Xml.XmlConvert.ToString(numDecimalDigits));
            writer.WriteAttributeString("NumberDecimalSeparator", numDecimalSeparator);
            writer.WriteAttributeString("NumberGroupSeparator", numGroupSeparator);
            writer.WriteAttributeString("EmptyTableBeforeExport", System.Xml.XmlConvert.ToString(bEmptyTableBeforeExport));
            writer.WriteAttributeString("DeleteTableAfterExport", System.Xml.XmlConvert.ToString(this.bDropTableAfterExport));
            writer.WriteAttributeString("SaveParameters", System.Xml.XmlConvert.ToString(bSaveParameters));
            
            // XmlDef is omitted when empty.
            if (this.xmlDef != "")
            	writer.WriteAttributeString("XmlDef", xmlDef);
            
            if (this.bGenerateDoc)
	            writer.WriteAttributeString("GenerateDoc", System.Xml.XmlConvert.ToString(bGenerateDoc));
            
            // These settings are written only for Excel types, so a CSV or XML entry loses any
            // ExportStartColumn, HeaderText or ExportFileTemplate on a write and read back.
            if (this.IsExcelType)
            {
               	writer.WriteAttributeString("ExportStartColumn", System.Xml.XmlConvert.ToString(exportStartCol));
               	if (!string.IsNullOrEmpty(this.headerText))
               		writer.WriteAttributeString("HeaderText", this.headerText);
               	if (!string.IsNullOrEmpty(this.exportFileTemplate))
               		writer.WriteAttributeString("ExportFileTemplate", this.exportFileTemplate);
            }
            
            // Written for every export type.
            writer.WriteAttributeString("ExcelMaxRecords", System.Xml.XmlConvert.ToString(this.excelMaxRecords));
            writer.WriteAttributeString("IsActive", System.Xml.XmlConvert.ToString(this.bActive));

            // Each attribute is written under the ExportAttribute tag, which ReadXml accepts.
            for (int i = 0; i < this.Attributes.Count; i++)
            	this.Attributes[i].WriteXml(writer, "ExportAttribute");

			for(int i = 0; i < this.SqlCommands.Count; i++)
				this.SqlCommands[i].WriteXml(writer);

			for(int i = 0; i < ranges.Count; i++)
				ranges[i].WriteXml(writer);
			
			for (int i = 0; i < this.Methods.Count; i++)
				this.Methods[i].WriteXml(writer);

            writer.WriteEndElement();
        }

        private string GetTagName()
        {
			return XMLTAG;
        }

        /// <summary>
        /// Returns true as soon as a method's Type equals "OnProcess" exactly (ordinal,
        /// case-sensitive), and false for an empty method list.
        /// </summary>
        public bool HasProcessMethods()
        {
			for (int i = 0; i < this.Methods.Count; i++)
			{
				if (this.Methods[i].Type.Equals("OnProcess"))
					return true;
			}
        	return false;
        }

        /// <summary>
        /// Adds translated messages to anErrorArray instead of throwing, using the entry name for
        /// {0}. Types other than those listed produce no errors.
        /// </summary>
        public void Validate(AlfaModelSource aMS, AlfaStrArray anErrorArray)
        {
        	switch(exportType)
        	{
        		case ADIF_ExportType.CSV:
        		case ADIF_ExportType.XLS:
        		case ADIF_ExportType.XLSX:
        		case ADIF_ExportType.XLSM:
        			// The value is trimmed first, so a table name of only spaces also counts as
        			// missing.
        			if (string.IsNullOrEmpty(this.exportTable.Trim()))
        				anErrorArray.Add(String.Format(Tr.Translate("Excel (CSV) export entry {0} does not define export table."), name));
        			break;
        			
				case ADIF_ExportType.XML:
					// XML exports need a non-blank root tag; the default is "Export".
					if (string.IsNullOrEmpty(this.XmlRootTag.Trim()))
						anErrorArray.Add(String.Format(Tr.Translate("The XML attribute RootTag is not defined in the following XML export scheme entry: {0}"), name));
					break;
        	}        	
        }
	}

	/// <summary>
	/// Typed collection of export entries; the parameterless constructor passes 2 as the size to
	/// AlfaObjectArray.
	/// </summary>
	public class ADIF_ExportEntryArray : AlfaObjectArray
	{
		public ADIF_ExportEntryArray() : base(2)
		{
		}

		public ADIF_ExportEntryArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// Hides the base indexer and casts, so storing another object type in the base array makes
		/// this getter throw InvalidCastException.
		/// </summary>
		public new ADIF_ExportEntry this[int index]
		{
			set
			{
				base[index] = value;
			}
			get
			{
				return (ADIF_ExportEntry) base[index];
			}
		}

		/// <summary>
		/// Returns the first entry whose ExportTable equals aName (ordinal, case-sensitive), or
		/// null if none does.
		/// </summary>
		public ADIF_ExportEntry FindByExportTableName(string aName)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].ExportTable.Equals(aName))
					return this[i];
			}
			return null;
		}
		
		/// <summary>
		/// Collects the existing names in a Hashtable and returns aPrefix if it is unused.
		/// Otherwise it tries prefix_1, prefix_2 and so on, formatting the number with the
		/// invariant culture, and returns the first free one. For example, with names "Exp" and
		/// "Exp_1" it returns "Exp_2".
		/// </summary>
		public string GetUniqueName(string aPrefix)
		{
			Hashtable table = new Hashtable();
			
			for(int i = 0; i < this.Count; i++)
				table[this[i].Name] = this[i];
			
			if (table[aPrefix] == null)
				return aPrefix;
			
			int index = 1;
			
			while(true)
			{
				string key = aPrefix + "_" + index.ToString(CultureInfo.InvariantCulture);
				if (table[key] == null)
					return key;
				index++;
			}
		}

		/// <summary>
		/// Returns the first entry whose Name equals aName by ordinal comparison, or null if none
		/// does.
		/// </summary>
		public ADIF_ExportEntry FindByName(string aName)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Name == aName)
					return this[i];
			}
			return null;
		}
	}
}
