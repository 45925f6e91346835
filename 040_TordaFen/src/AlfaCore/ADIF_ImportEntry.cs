/*
 * Holds the settings for importing one source (an Excel sheet, a text file or a database table)
 * into the rows of one model class, and converts the source values into database fields. ReadXml
 * clears and refills the child collections and then rebuilds impColumnsHash, which maps each
 * import column name, in upper case, to its attribute. Init resolves ClassName and each
 * attribute's property, InitFromSource records where each mapped column sits in the source, and
 * WriteDataField writes one value according to the attribute's DBFieldType and DBFieldIndex. Any
 * code that changes Attributes must call CreateImportColHash again, or FindAttributeByImportColumn
 * will keep returning the old mapping.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;

using System.Xml;
using System.Text;

using QuanoLix;
using Cursively;

using FlexCel.Core;


using FlexCel.XlsAdapter;


namespace AlfaCore
{
	/// <summary>
	/// All information to import data on one entry (one Excel file, one
	///  Text file or one DB Table)
	/// </summary>
	public class ADIF_ImportEntry : ADIF_Entry
	{
		/// <summary>
		/// Element name that WriteXml writes and XmlElementTag reports; ReadXml does not check it,
		/// because it starts on whatever node the caller has positioned.
		/// </summary>
		public const string XMLTAG = "ImportEntry";
		private bool bSqueezeAuditTable;
		protected ADIF_ImportSet importSet;

		/// <summary>
		/// Decides how InitFromSource matches source columns: by header text, or by the zero-based
		/// column position written as a string ("0", "1", ...).
		/// </summary>
		protected ADIF_ColumnBinding colBinding;
		/// <summary>
		/// Zero-based row of the header in a sheet; the Excel InitFromSource reads row
		/// importStartRow+1 because FlexCel rows start at 1 (0 reads sheet row 1).
		/// </summary>
		protected int importStartRow;
		
		protected bool bUseUpdateProperties;
		protected ADIF_WaterSign waterSign;
		
		public override string XmlElementTag => XMLTAG;
        /// <summary>
        /// Written to XML by name in WriteXml; when ReadXml reads it, Excel is the fallback value
        /// passed.
        /// </summary>
        public enum SubTypes
		{
			Excel,
			CSV,
			HierarchicalJson,
			/// <summary>New kind: import from an Access database file.</summary>
			Access = 3,
        }
        public SubTypes SubType { get; set; }
		
		/// <summary>
		/// This constructor is used to create an instance that will be added to
		///  a collection MEMBER, to be followed by MEMBER.ReadXML
		/// </summary>
		public ADIF_ImportEntry(ADIF_ImportScheme aScheme)
		{
			scheme = aScheme;
		}
		
		
		private ADIF_EventEntryArray events = new ADIF_EventEntryArray();
		
		public ADIF_EventEntryArray Events
		{
			get {return events;}
			set {events = value;}
		}
		
		/// <summary>
		/// Set by Init to the class's DB table name; it stays empty when ClassName is empty.
		/// </summary>
		public string ClassTechName = "";
		
		/// <summary>
		/// Resolved by Init from ClassName; it stays null when no class name is configured.
		/// </summary>
		private AlfaClass alfaClass;
		/// <summary>
		/// This contains a reference to the scheme variable ClassName
		/// </summary>
		public AlfaClass Class
		{
			get {return alfaClass;}
			set {alfaClass = value;}
		}
		private string importTable = "";
		/// <summary>
		/// Table name for this import entry. This table is the real Excel worksheet name or
		/// the table inside the DB that is queried
		/// </summary>
		public string ImportTable
		{
			get {return importTable;}
			set {importTable = value;}
		}
		
		public ADIF_WaterSign WaterSign
		{
			get {return waterSign;}
			set{waterSign = value;}
		}
		
		/// <summary>
		/// Defaults to true; ReadXml parses it without lowercasing, so only the lowercase forms or
		/// 1/0 replace it.
		/// </summary>
		protected bool bReadParameters = true;
        public bool ReadParameters
        {
            get { return bReadParameters; }
            set { bReadParameters = value; }
        }
        public bool UseUpdateProperties
        {
			get {return bUseUpdateProperties;}
			set{bUseUpdateProperties = value;}
		}
		
		private bool bCreateInstances = true;
		
		public bool CreateInstances
		{
			get {return bCreateInstances;}
			set {bCreateInstances = value;}
		}
		private bool bUpdateInstances = true;
		
		public bool UpdateInstances
		{
			get {return bUpdateInstances;}
			set {bUpdateInstances = value;}
		}
		/// <summary>
		/// Always stored in upper case when read from XML.
		/// </summary>
		private string tempDBTable = "";
		
		public string TempDBTable
		{
			get {return tempDBTable;}
			set {tempDBTable = value;}
		}
		/// <summary>
		/// Read from either a DBTableOwner or a TableOwner attribute, but always written back as
		/// DBTableOwner.
		/// </summary>
		private bool bTableOwner = true;
		
		public bool TableOwner
		{
			get {return bTableOwner;}
			set {bTableOwner = value;}
		}
		
		public bool SqueezeAuditTable
		{
			get {return bSqueezeAuditTable;}
			set { bSqueezeAuditTable = value;}
		}
		///
		///	public property
		/// How to bind each column to our attributes
		/// 
		public ADIF_ColumnBinding ColumnBinding
		{
			get {return colBinding;}
			set {colBinding = value;}
		}
		
		///
		///	public property
		/// First row where there is interesting data.
		/// 
		public int ImportStartRow
		{
			get {return importStartRow;}
			set {importStartRow = value;}
		}
		
		
		///
		///
		///	public property
		///
		public ADIF_ImportSet ImportSet
		{
			get {return importSet;}
			set {importSet = value;}
		}
		
		protected ADIF_IndicatorArray indicators = new ADIF_IndicatorArray();
		///
		///	public property
		///
		public ADIF_IndicatorArray Indicators
		{
			get {return indicators;}
		}
		
		protected ADIF_RoleArray roles = new ADIF_RoleArray();
		///
		///	public property
		///
		public ADIF_RoleArray Roles
		{
			get {return roles;}
		}

		
		
		
		///
		///	public method
		/// Validates the current configuration
		/// 
		public void Validate(AlfaModelSource aMS, AlfaStrArray anErrorArray)
		{
			
			if (string.IsNullOrEmpty(ClassName))
				return;
			
			AlfaClass aClass = aMS.FindClassByName(ClassName);
			if (aClass == null)
			{
				anErrorArray.Add(string.Format(
				                               Tr.Translate("Entry {0}: Class {1} does not exist"),
				                               Name,
				                               ClassName));
				return;
			}
			for (int i=0;i<attributes.Count;i++)
				{
					ADIF_Attribute attr = attributes[i] as ADIF_Attribute;
					// Only attributes bound to a property are checked; the REFSTR test is an
					// exact, case-sensitive comparison and so catches only the upper-case
					// spelling.
					if (!string.IsNullOrEmpty(attr.PropertyName))
						{
							if (aClass.GetProperty(attr.PropertyName) == null)
								{
									anErrorArray.Add(string.Format(
									                               Tr.Translate("Entry {0}: Property {1}.{2} does not exist "),
									                               Name, aClass.Name, attr.PropertyName));
								}
							if (attr.DBColumn.Equals("REFSTR"))
								{
									anErrorArray.Add(Tr.Translate("'REFSTR' is a reserved word and cannot be used as a database column name."));
								}

						}
				}

		}
		/// <summary>
		/// Initializes the entry            
		/// </summary>
		/// <param name="aMS"></param>
		public void Init(AlfaModelSource aMS)
		{
			CreateImportColHash();
			if (string.IsNullOrEmpty(ClassName))
				return;
			
			alfaClass = aMS.FindClassByName(ClassName);
			if (alfaClass == null)
			{
				throw new AlfaCoreException(string.Format(
				                                          Tr.Translate("Entry {0}: Class {1} does not exist"),
				                                          name, ClassName));
			}
			ClassTechName = alfaClass.DBTableName;
			// Derived fields are cleared on every call, so a second Init after the class or
			// attributes change keeps no stale indexes or properties; DBFieldType left null makes
			// WriteDataField write nothing for that attribute.
			for (int i=0;i<attributes.Count;i++)
				{
					ADIF_Attribute attr = attributes[i] as ADIF_Attribute;
					attr.ColumnIndex = -1;
					attr.DBFieldIndex = -1;
					attr.DBFieldType = null ;
					attr.PropTechName = "";
					attr.Property = null;
					
					if (!string.IsNullOrEmpty(attr.PropertyName))
					{
						attr.Property = Class.GetProperty(attr.PropertyName);
						if (attr.Property == null)
						{
							throw new AlfaCoreException(string.Format(
							                                          Tr.Translate("Entry {0}: Property {1}.{2} does not exist"),
							                                          name, Class.Name, attr.PropertyName)
							                           );
						}
						attr.PropTechName = Class.DBFieldName(attr.Property);
						// String and Email take their Size from the property; WriteDataField
						// checks lengths only for the String data type. Property types not listed
						// here keep the DataType read from XML.
						if (attr.Property.Type == AlfaValueType.String)
						{
							attr.DataType = ADIF_DataType.String;
							attr.Size = attr.Property.Size;
						}
						if (attr.Property.Type ==	AlfaValueType.Email)
						{
							attr.DataType = ADIF_DataType.Email;
							attr.Size = attr.Property.Size;
						}

						if (attr.Property.Type == AlfaValueType.Text)
						{
							attr.DataType = ADIF_DataType.Text;
						}
						
						if (attr.Property.Type == AlfaValueType.Text)
						{
							attr.DataType = ADIF_DataType.Text;
						}

						if (attr.Property.Type == AlfaValueType.Reference)
						{
							attr.DataType = ADIF_DataType.Reference;
						}
					}
					
				}
		}
		
		/// <summary>
		/// This method initializes an entry from the source object
		/// </summary>
		/// <param name="xls"></param>
		public void InitFromSource(FlexCel.XlsAdapter.XlsFile xls)
		{
			// Reset first so attributes whose column is absent from this sheet end up at -1 and
			// not at a stale position.
			for (int i=0;i<attributes.Count;i++)
				{
					ADIF_Attribute attr = attributes[i] as ADIF_Attribute;
					attr.ColumnIndex = -1;
				}

			for (int i=0;i<255;i++)
				{
					object aCellValue = xls.GetCellValue(importStartRow+1, i+1);
					if ((aCellValue != null) && (aCellValue is string))
						{
							string aColumnName = (string)aCellValue;
							if (this.colBinding == ADIF_ColumnBinding.ColumnName)
							{
								ADIF_Attribute attr = FindAttributeByImportColumn(aColumnName);
								
								// If the same header appears twice, the later column overwrites
								// the earlier one.
								if (attr != null)
									attr.ColumnIndex = i+1;
							}
							else
							{
								// Position keys are zero-based while the stored index is 1-based:
								// column A matches an attribute whose Column is "0" and gets
								// ColumnIndex 1.
								string astr = i.ToString();
								ADIF_Attribute attr = FindAttributeByImportColumn(astr);
								if (attr != null)
									attr.ColumnIndex = i+1;
							}
						}
				}
		}
		/// <summary>
		/// This method initializes an entry from the source object
		/// </summary>
		/// <param name="aTable"></param>
		public void InitFromSource(System.Data.DataTable aTable)
		{
			for (int i=0;i<attributes.Count;i++)
				{
					ADIF_Attribute attr = attributes[i] as ADIF_Attribute;
					attr.ColumnIndex = -1;
				}

			for (int i=0;i<aTable.Columns.Count;i++)
				{
					{
						if (this.colBinding == ADIF_ColumnBinding.ColumnName)
							{
								ADIF_Attribute attr = FindAttributeByImportColumn(aTable.Columns[i].ColumnName);
								
								if (attr != null)
									attr.ColumnIndex = i;
							}
						else
							{
								string astr = i.ToString();
								ADIF_Attribute attr = FindAttributeByImportColumn(astr);
								if (attr != null)
									attr.ColumnIndex = i;
							}
					}
				}
		}
		
		
		/// <summary>
		/// This method reads the parameters from an XML document
		/// using a XmlTextReader instance placed on the node
		/// that defines this object
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			attributes.Clear();
			indexes.Clear();
			relations.Clear();
			commands.Clear();
			indicators.Clear();
			roles.Clear();
			methods.Clear();
			events.Clear();
			
			// Shared attributes are read by the base class before this loop handles the ones that
			// belong only to import entries.
			ReadXmlAttributes(reader);
				
			try
			{
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					if (reader.Name == "Comments")
					{
						comments = reader.Value;
					}
					else if (reader.Name == "ImportTable")
					{
						importTable = reader.Value;
					}
					else if (reader.Name == "DBTable")
					{
						tempDBTable = reader.Value.ToUpperInvariant();	
					}
					else if (reader.Name == "ClassName")
					{
						className = reader.Value;
					}
					else if (reader.Name == "DBTableOwner" || reader.Name == "TableOwner")
					{
						try
						{
							// Lowercased because XmlConvert.ToBoolean accepts only "true",
							// "false", "1" and "0".
							bTableOwner = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (reader.Name == "CreateInstances")
					{
						try
						{
							bCreateInstances = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (reader.Name == "UpdateInstances")
					{
						try
						{
							bUpdateInstances = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (reader.Name == "Encoding")
					{
						// Parsed without ignoring errors: an unknown encoding name throws out of
						// ReadXml, after the finally block still names commands and rebuilds the
						// hash.
						encoding = (ADIF_Encoding) Enum.Parse(typeof(ADIF_Encoding),
							reader.Value, true);
					}
					else if (reader.Name == "Delimiter")
					{
						delimiter = reader.Value;					
					}
					else if (reader.Name == "TextQualifier")
					{
						textQualifier = reader.Value;					
					}
					else if (reader.Name == "DateFormat")
					{
						dateFormat = reader.Value;					
						// A blank or whitespace-only format falls back to DEFAULT_DATE_FORMAT.
						if (dateFormat.Trim() == "")
							dateFormat = DEFAULT_DATE_FORMAT;
					}
					else if (reader.Name == "BooleanTrueValue")
					{
						booleanTrueValue = reader.Value;					
					}
					else if (reader.Name == "BooleanFalseValue")
					{
						booleanFalseValue = reader.Value;
					}
					else if (reader.Name == "NumberDecimalDigits")
					{
						// Also uncaught; a non-integer value ends the read with an exception.
						numDecimalDigits = XmlConvert.ToInt32(reader.Value);
					}
					else if (reader.Name == "NumberDecimalSeparator")
					{
						numDecimalSeparator = reader.Value;
					}
					else if (reader.Name == "NumberGroupSeparator")
					{
						numGroupSeparator = reader.Value;
					}
					else if (reader.Name == "DataBind")
					{
						// The attribute form of a DataBind command becomes a SqlCommand of type
						// DataBind; it gets a default name in the finally block.
						ADIF_SqlCommand cmd = new ADIF_SqlCommand();
						cmd.Type = "DataBind";
						AddCommand(cmd);
						cmd.Text = reader.Value;
					}
					else if (reader.Name == "SqueezeAuditTable")
					{
						try
						{
							bSqueezeAuditTable = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (reader.Name == "IsActive")
					{
						try
						{
							bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (reader.Name == "ColumnBinding")
					{
						try
						{
							colBinding = (ADIF_ColumnBinding) Enum.Parse(typeof(ADIF_ColumnBinding),
								reader.Value, true);
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (reader.Name == "ImportStartRow")
					{
							try
							{
								importStartRow = XmlConvert.ToInt32(reader.Value);
							}
							catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
						
					}
					else if (reader.Name == "ReadParameters")
					{
							try
							{
								bReadParameters = XmlConvert.ToBoolean(reader.Value);
							}
							catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
						
					}

					else if (reader.Name == "UseUpdateProperties")
					{
							try
								{
									bUseUpdateProperties = XmlConvert.ToBoolean(reader.Value);
								}
							catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (reader.Name == "XmlDef")
					{
						xmlDef = reader.Value;
					}
					else if (reader.Name == "SubType")
					{
						SubType = XmlSerializableUtils.GetEnum<SubTypes>(reader, "SubType", SubTypes.Excel);
					}
				}
	
				// Attribute scanning leaves the reader on an attribute node; IsEmptyElement and
				// Read need it back on the element.
				reader.MoveToElement();//back to the parent node
			
				//just return if empty.
				if (reader.IsEmptyElement)
					return;
			
				//now read all the stuff, and stop when we find an EndElement
				while(reader.Read())
				{
					switch(reader.NodeType)
					{
						case XmlNodeType.Element:
						{
							if (reader.Name == "Attribute")
							{
								ADIF_Attribute attr = new ADIF_Attribute();
								attr.ReadXml(reader);
								Attributes.Add(attr);
							}
							if (reader.Name == "Relation")
							{
								ADIF_Relation rel = new ADIF_Relation();
								rel.ReadXml(reader);
								Relations.Add(rel);
							}
							if (reader.Name == "Indicator")
							{
								ADIF_Indicator indicator = new ADIF_Indicator();
								indicator.ReadXml(reader);
								indicators.Add(indicator);
							}
							if (reader.Name == "Role")
							{
								ADIF_Role role = new ADIF_Role();
								role.ReadXml(reader);
								roles.Add(role);
							}
							if (reader.Name == "Index")
							{
								ADIF_Index aIndex = new ADIF_Index();
								aIndex.ReadXml(reader);
								indexes.Add(aIndex);
							}
							if (reader.Name == "SqlCommand")
							{
								ADIF_SqlCommand cmd = new ADIF_SqlCommand();
								cmd.ReadXml(reader);
								AddCommand(cmd);
							}
							if (reader.Name == "AlfaMethod")
							{
								AlfaMethod am = new AlfaMethod();
								am.ReadXml(reader);
								Methods.Add(am);
							}
							if (reader.Name.Equals("Event"))
							{
								// Events get this entry as their owner, unlike the other child
								// objects.
								ADIF_EventEntry anEvent = new ADIF_EventEntry(this);
								anEvent.ReadXml(reader);
								events.Add(anEvent);
							}
							break;
						}
						case XmlNodeType.EndElement:
						{
							return;
						}
					}				
				}//while(reader.Read())
			}
			finally // we must do this after reading all attributes
			{
				// Adds a default name for all the SQL commands
				for (int i=0;i<SqlCommands.Count;i++)
				{
					if (string.IsNullOrEmpty(SqlCommands[i].Name))
					{
						SqlCommands[i].Name = "SQL_CMD_" + i.ToString();	
					}
				}				
				// Attributes were just replaced, so the lookup hash must be rebuilt or column
				// matching would use the old attributes.
				CreateImportColHash();
			}
		}
		
		/// <summary>
		/// Keys are upper-cased, so lookups ignore case. When two attributes share a Column, the
		/// later one wins, and attributes with an empty Column can never be found.
		/// </summary>
		private Hashtable impColumnsHash = new Hashtable(); // It is a hash of the ImportAttributes using the import column name as key
		public void CreateImportColHash()
		{
			impColumnsHash.Clear();
			for (int i=0;i<attributes.Count;i++)
				{
					ADIF_Attribute attr = attributes[i];
					if (!String.IsNullOrEmpty(attr.Column))
						impColumnsHash[attr.Column.ToUpperInvariant()] = attr;
				}
		}
		
		/// <summary>
		/// This method writes the parameters to an XML document
		/// using a XmlTextReader instance placed on the node
		/// that defines this object
		/// </summary>
		public override void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			
			WriteXmlAttributes(writer);
				
			writer.WriteAttributeString("Comments", comments);
			writer.WriteAttributeString("ImportTable", importTable);
			writer.WriteAttributeString("DBTable", tempDBTable);
			writer.WriteAttributeString("DBTableOwner", XmlConvert.ToString(bTableOwner));
			writer.WriteAttributeString("SqueezeAuditTable", XmlConvert.ToString(bSqueezeAuditTable));
			writer.WriteAttributeString("ClassName", className);
			writer.WriteAttributeString("CreateInstances", XmlConvert.ToString(bCreateInstances));
			writer.WriteAttributeString("UpdateInstances", XmlConvert.ToString(bUpdateInstances));
			writer.WriteAttributeString("Encoding", Enum.GetName(typeof(ADIF_Encoding), encoding));
			writer.WriteAttributeString("Delimiter", delimiter);
			writer.WriteAttributeString("TextQualifier", textQualifier);
			writer.WriteAttributeString("DateFormat", dateFormat);
			writer.WriteAttributeString("BooleanTrueValue", booleanTrueValue);
			writer.WriteAttributeString("BooleanFalseValue", booleanFalseValue);
			writer.WriteAttributeString("NumberDecimalDigits", XmlConvert.ToString(numDecimalDigits));
			writer.WriteAttributeString("NumberDecimalSeparator", numDecimalSeparator);
			writer.WriteAttributeString("NumberGroupSeparator", numGroupSeparator);
			writer.WriteAttributeString("IsActive", XmlConvert.ToString(bActive));
			writer.WriteAttributeString("ColumnBinding", System.Enum.GetName(typeof(ADIF_ColumnBinding),colBinding));
			writer.WriteAttributeString("ImportStartRow",XmlConvert.ToString(importStartRow));
			writer.WriteAttributeString("ReadParameters", XmlConvert.ToString(bReadParameters));	
			writer.WriteAttributeString("UseUpdateProperties", XmlConvert.ToString(bUseUpdateProperties));
			// XmlDef is the only attribute left out when it is empty; every other value is written
			// even if blank.
			if (xmlDef != "")
				writer.WriteAttributeString("XmlDef", xmlDef);

			writer.WriteAttributeString("SubType", SubType.ToString());
			
			for (int i = 0; i < attributes.Count; i++)
			{
				attributes[i].WriteXml(writer);
			}
			for (int i = 0; i < Relations.Count; i++)
			{
				Relations[i].WriteXml(writer);
			}
			for (int i = 0; i < Indicators.Count; i++)
			{
				Indicators[i].WriteXml(writer);
			}
			for (int i = 0; i < Roles.Count; i++)
			{
				Roles[i].WriteXml(writer);
			}
			for (int i = 0; i < indexes.Count; i++)
			{
				indexes[i].WriteXml(writer);
			}
			for (int i = 0; i < SqlCommands.Count; i++)
			{
				SqlCommands[i].WriteXml(writer);
			}
			for (int i = 0; i < methods.Count; i++)
				{
					methods[i].WriteXml(writer);	
				}

			for (int i = 0; i < Events.Count; i++)
			{
				Events[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Returns the attribute from an import column name
		/// </summary>
		public virtual ADIF_Attribute FindAttributeByImportColumn(string anImpColumn)
		{
			return (ADIF_Attribute) impColumnsHash[anImpColumn.ToUpperInvariant()];
		}
		
		/// <summary>
		/// This method returns a string array with the columns of the ClassTable that should exist
		/// in the schema. 
		/// </summary>
		/// <returns></returns>
		public AlfaStrArray GetClassDBColumns()
		{
			AlfaStrArray colArray = new AlfaStrArray();
			for (int i=0;i < attributes.Count;i++)
				{
					ADIF_Attribute anAttr = (ADIF_Attribute) attributes[i];
					if ((anAttr.Property != null) &&  (anAttr.SubType != ADIF_AttrSubType.Hierarchy))
						colArray.Add(anAttr.DBColumn);
				}
			return colArray;
		}
		/// <summary>
		/// This method returns a string array with the columns of the ClassTable that should exist
		/// in the schema. 
		/// </summary>
		/// <returns></returns>
		public AlfaStrArray GetClassTargetColumns()
		{
			AlfaStrArray colArray = new AlfaStrArray();
			for (int i=0;i < attributes.Count;i++)
				{
					ADIF_Attribute anAttr = (ADIF_Attribute) attributes[i];
					if ((anAttr.Property != null) &&  (anAttr.SubType != ADIF_AttrSubType.Hierarchy))
						{
							string aColumn = anAttr.Property.TechName;
							if (!string.IsNullOrEmpty(anAttr.Language))
							{
								// Class is dereferenced only when Language is set, so this path
								// needs Init to have resolved the class.
								if (anAttr.Property.IsTranslatable && Class.EnableInstanceTranslation)
								{
									try
									{
										CultureInfo aCulture = new CultureInfo(anAttr.Language);
										aColumn = aColumn + "_" + aCulture.LCID.ToString();	
									}
									catch (Exception e)
									{
										LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false);
									}
								}
							}
							colArray.Add(aColumn);
						}
				}
			return colArray;
		}

		/// <summary>
		/// Returns true if there are Methods to be executed when the entry is processed.
		/// The "OnProcess" MethodType is used for that purpose
		/// </summary>
		/// <returns></returns>
		public bool HasProcessMethods()
		{
			for (int i=0;i < methods.Count;i++)
			{
				if (methods[i].Type.Equals("OnProcess"))
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Builds an entry from one DataSet table: one attribute per column, a temp table name
		/// obtained through aTempTableNames, and comments describing each parent relation.
		/// </summary>
		internal void FillFromDataSetTable(System.Data.DataTable aTable, Hashtable aTempTableNames)
		{
			this.name = aTable.TableName + " (XML source)";
			this.ImportTable = aTable.TableName;
			this.TableOwner = true;
			this.TempDBTable = ADIF_Scheme.CreateTempTableName(aTable.TableName.ToUpperInvariant(), aTempTableNames);
			for (int i = 0 ; i < aTable.Columns.Count ; i ++)
			{
				DataColumn aCol = aTable.Columns[i];
				ADIF_Attribute anAttr = new ADIF_Attribute();
				anAttr.FillFromDataSetColumn(aCol);
				this.Attributes.Add(anAttr);
			}
			
			//Add relation stuff to the comments.
			StringBuilder cmnts = new StringBuilder();
			for (int i = 0; i < aTable.ParentRelations.Count ; i ++)
			{
				DataRelation aRel = aTable.ParentRelations[i];
				
				StringBuilder aChildCols = new StringBuilder();
				for (int j = 0 ; j < aRel.ParentColumns.Length ; j ++)
				{
					DataColumn aCol = aRel.ParentColumns[j];
					if (aChildCols.Length > 0)
						aChildCols.Append(","); 
					aChildCols.AppendFormat("{0}.{1}", aCol.Table.TableName.ToUpperInvariant(), aCol.ColumnName.ToUpperInvariant());
				}

				StringBuilder aParentCols = new StringBuilder();
				for (int j = 0 ; j < aRel.ChildColumns.Length ; j ++)
				{
					DataColumn aCol = aRel.ChildColumns[j];
					if (aParentCols.Length > 0)
						aParentCols.Append(","); 
					aParentCols.AppendFormat("{0}.{1}", aCol.Table.TableName.ToUpperInvariant(), aCol.ColumnName.ToUpperInvariant());
				}

				// Relations are separated by CRLF, with no separator before the first one.
				if (cmnts.Length > 0)
					cmnts.Append("\r\n");
					
				// The first list holds this table's columns and the second the parent's: an ORDERS
				// table linked to CUSTOMERS on CUSTID yields "...table CUSTOMERS using relation
				// ORDERS.CUSTID - CUSTOMERS.CUSTID".
				cmnts.AppendFormat("This table is related to the table {0} using relation {1} - {2}", aRel.ParentTable.TableName.ToUpperInvariant(), aParentCols.ToString(), aChildCols.ToString());
			}
			this.comments = cmnts.ToString();

		}

		
	/// <summary>
	/// This method updates an Alfa instance with a data value.
	/// </summary>
	/// <param name="anAttr"></param>
	/// <param name="dbWriter"></param>
	/// <param name="aVal"></param>
	public void WriteDataField(ADIF_Attribute anAttr, AlfaDbWriter dbWriter, object aVal)
	{
		// Only spaces are trimmed; tabs and line breaks are kept.
		char[] trimChars = new char[]{' '};
		// Used only for string-to-double parsing; int.Parse below uses the current culture.
		NumberFormatInfo numFormat = GetNumberFormat();
		IFormatProvider dtFormat = GetDateFormat();

		Type fieldType = anAttr.DBFieldType;
		int fieldIndex = anAttr.DBFieldIndex;
		switch (Type.GetTypeCode(fieldType))
		{
			case TypeCode.String:
				{
					//Value to import should be an string, so we just copy it.
					string aValStr = null;
					if (aVal is string)
					{
						aValStr = (string) aVal;
					}
					else 
					{	
						aValStr = aVal.ToString();	
					}
					//convert to string
					if (anAttr.TrimEnd && anAttr.TrimStart)
					{
						aValStr = aValStr.Trim(trimChars);
					}
					else if (anAttr.TrimEnd)
					{
						aValStr =  aValStr.TrimEnd(trimChars);
					}
					else if (anAttr.TrimStart)
					{
						aValStr = aValStr.TrimStart(trimChars);
					}
					// Booleans are replaced by the configured text after trimming, so that text is
					// written exactly as configured.
					if ((aVal is bool) || (aVal is Boolean))
					{
						if ((bool)aVal)
							aValStr = booleanTrueValue;
						else
							aValStr = booleanFalseValue;
					}
					// A null or empty result writes nothing, leaving the field at whatever the
					// writer holds.
					if (!string.IsNullOrEmpty(aValStr))
					{
						//If using string check length
						if ((anAttr.DataType == ADIF_DataType.String) &&
							(aValStr.Length > anAttr.Size) )
						{

							if (!anAttr.TruncateToSize)
							{
								throw new AlfaCoreException(string.Format( Tr.Translate("The value '{0}' is too long for the String column {1}.{2} (The Size value is {3})"),  aValStr, Name,
									anAttr.DBColumn, anAttr.Size) );							
							}
							else
								aValStr = aValStr.Substring(0, anAttr.Size);
						}
						
						if (aValStr.Length > 0)
						{
							dbWriter.PutStringField(fieldIndex, aValStr, false);
						}
					}
					break;
				}

			case TypeCode.Int32:
				{
					// Convert.ToInt32 is used instead of an (int) unbox, because unboxing needs
					// the exact type. Both a boxed int and a boxed short reach PutIntField safely
					// through this branch.
					if ((aVal is int) || (aVal is short) || (aVal is Int32))
					{
						dbWriter.PutIntField(fieldIndex, Convert.ToInt32(aVal));
					}
					else if ((aVal is Single) || (aVal is double) || (aVal is decimal))
					{
						try
						{
							int aInt = Convert.ToInt32(aVal);
							dbWriter.PutIntField(fieldIndex, aInt);
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if ((aVal is bool) || (aVal is Boolean))
					{
						if ((bool)aVal)
							dbWriter.PutIntField(fieldIndex, 1);
						else
							dbWriter.PutIntField(fieldIndex, 0);
					}
					else if (aVal is string)
					{	// If it is a string, convert it to int
						try
						{
							// Text such as "12.0" or "1,200" fails int.Parse and is logged,
							// leaving the field unwritten.
							int aInt = int.Parse((string) aVal);
							dbWriter.PutIntField(fieldIndex, aInt);
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					break;
				}

			case TypeCode.Double:
				{
					if ((aVal is Single) || (aVal is double) || (aVal is decimal))
					{
						try
						{
							double aDbl = Convert.ToDouble(aVal);
							dbWriter.PutDoubleField(fieldIndex, aDbl);
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if ((aVal is Int32) || (aVal is int) )
					{
						// it is an int, convert it to double
						try
						{
							double adbl = Convert.ToDouble(aVal);
							dbWriter.PutDoubleField(fieldIndex, adbl);
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (aVal is string)
					{	// If it is a string, convert it to double
						try
						{
							// Uses the entry's separators: with decimal "," and group ".",
							// "1.234,5" parses as 1234.5.
							double aDbl = double.Parse((string) aVal, numFormat);
							dbWriter.PutDoubleField(fieldIndex, aDbl);
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					// Booleans are written as 1 or 0.
					if ((aVal is bool) || (aVal is Boolean))
					{
						if ((bool)aVal)
							dbWriter.PutDoubleField(fieldIndex, 1);
						else
							dbWriter.PutDoubleField(fieldIndex, 0);
					}
					break;
				}
			// Decimal columns are also written through PutDoubleField, so values pass through
			// double precision.
			case TypeCode.Decimal:
				{
					if ((aVal is Single) || (aVal is double) || (aVal is decimal) || (aVal is Int32) || (aVal is int))
					{
						try
						{
							double aDbl = Convert.ToDouble(aVal);
							dbWriter.PutDoubleField(fieldIndex, aDbl);
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if ((aVal is bool) || (aVal is Boolean))
					{
						if ((bool)aVal)
							dbWriter.PutDoubleField(fieldIndex, 1);
						else
							dbWriter.PutDoubleField(fieldIndex, 0);
					}
					else if (aVal is string)
					{	// If it is a string, convert it to double
						// For a Boolean attribute stored in a numeric column, an exact match with
						// booleanTrueValue gives 1 and any other text gives 0.
						if (anAttr.DataType == ADIF_DataType.Boolean)
						{ // the property is a boolean, but the data is text
							double aDbl = 0;
							if ((booleanTrueValue).Equals((string) aVal))
								aDbl = 1;
							dbWriter.PutDoubleField(fieldIndex, aDbl);
						}
						else
						{
							try
							{
								double aDbl = double.Parse((string) aVal, numFormat);
								dbWriter.PutDoubleField(fieldIndex, aDbl);
							}
							catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
						}
							
					}
					break;
				}
			case TypeCode.DateTime:
				{
					if (aVal is DateTime)
					{ // we can copy this value avoiding conversion.
						// DateTime.MinValue is treated as "no value" and skipped.
						if ((DateTime)aVal  != DateTime.MinValue)
							dbWriter.PutDateTimeField(fieldIndex, (DateTime)aVal);
					}
					else if((aVal is double ) || (aVal is int ) ||(aVal is short))
					{
						try
						{
							int aInt = Convert.ToInt32(aVal);
							DateTime aVal2 = DateTime.ParseExact(aInt.ToString(), DateFormat, CultureInfo.InvariantCulture);
							if (aVal2  != DateTime.MinValue)
								dbWriter.PutDateTimeField(fieldIndex, aVal2);
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					else if (aVal is string)
					{	// convert from a string to a date using this format
						try
						{
							// Blank or whitespace-only text writes nothing, instead of failing
							// ParseExact.
							if (!string.IsNullOrWhiteSpace((string)aVal))
							{
								DateTime aVal2 = DateTime.ParseExact((string) aVal, DateFormat, CultureInfo.InvariantCulture);
								if (aVal2  != DateTime.MinValue)
									dbWriter.PutDateTimeField(fieldIndex, aVal2);
							}
						}
						catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Core, e.Message, e, false); }
					}
					break;
				}
			case TypeCode.Boolean:
				{
					if ((aVal is bool) || (aVal is Boolean))
					{
						dbWriter.PutBoolField(fieldIndex, (bool)aVal);
					}
					else if (aVal is string)
					{
						// Case-sensitive, exact comparison: any text other than booleanTrueValue,
						// including a mistyped true value, writes false.
						bool aBool = (booleanTrueValue).Equals((string)  aVal) ;
						dbWriter.PutBoolField(fieldIndex, aBool);
					}
					else if (aVal is int)
					{
						if ((int) aVal == 0)
							dbWriter.PutBoolField(fieldIndex, false);
						else
							dbWriter.PutBoolField(fieldIndex, true);							
					}
					else if (aVal is byte)
					{
						if (((byte) aVal) == 0)
							dbWriter.PutBoolField(fieldIndex, false);
						else
							dbWriter.PutBoolField(fieldIndex, true);							
					}
					else if (aVal is double)
					{
						// Any non-zero number is true; NaN counts as non-zero here.
						dbWriter.PutBoolField(fieldIndex, ((double)aVal).CompareTo(0) != 0);							
					}
					else if (aVal is decimal)
					{
						dbWriter.PutBoolField(fieldIndex, ((decimal)aVal).CompareTo(0) != 0);							
					}
					break;
				}
			// Other type codes, such as Int64 or Empty for a null type, leave the field unwritten.
			default: // Unknown type
				return ;
		}
	}
	
	

	}
}
