/*
 * Converts a named list of update entries into an import scheme of SQL commands, and stores that
 * list as XML. ReadFromFile and ReadFromXml find the scheme element and pass it to ReadXml, which
 * loads the Name, Comments and CommitAfterRun attributes and one ADIF_UpdateEntry per UpdateEntry
 * child. WriteXml and GetXml produce the same layout in reverse. CreateImportScheme checks each
 * entry against the model source and builds one import entry per entry. Each import entry holds
 * "OnStart" DML statements that rename or delete stored values. CreateEmptyScheme builds a
 * template with placeholder values for users to edit.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
	public class ADIF_UpdateScheme
	{
		/// <summary>
		/// Element name that WriteXml emits and that both reader entry points look for before
		/// handing the reader to ReadXml.
		/// </summary>
		public const string XMLTAG = "ADIF_UpdateScheme";
		string name = "ADIF_UpdateScheme";
		string comments = "";
		ADIF_UpdateEntryArray entries = new ADIF_UpdateEntryArray();
		/// <summary>
		/// Defaults to true. It keeps its current value when the attribute is absent or fails to
		/// parse, and CreateImportScheme copies it onto the generated scheme.
		/// </summary>
		bool bCommitAfterRun = true;
		#region "Properties"
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public string Comments
		{
			get { return comments; }
			set { comments = value; }
		}

		public bool CommitAfterRun
		{
			get { return bCommitAfterRun; }
			set { bCommitAfterRun = value; }
		}

		/// <summary>
		/// Read-only: the list object never changes. ReadXml clears and refills this same instance,
		/// so callers holding it see the reloaded entries.
		/// </summary>
		public ADIF_UpdateEntryArray Entries
		{
			get { return entries; }
		}
		#endregion "Properties"
		public ADIF_UpdateScheme()
		{

		}
		/// <summary>
		/// Parses a scheme from an XML file. Only an element named XMLTAG is loaded, and the first
		/// end tag the outer loop meets ends reading. Exceptions from opening or parsing the file
		/// reach the caller, because there is no catch here; the model source argument is not read.
		/// </summary>
		public void ReadFromFile(AlfaModelSource aMS, string aFileName)
		{

			XmlTextReader aReader = null;
			try
			{
				aReader = new XmlTextReader(aFileName);
				// DTD declarations in the file are skipped rather than processed.
				aReader.DtdProcessing = DtdProcessing.Ignore;
				while (aReader.Read())
				{
					switch (aReader.NodeType)
					{
						case XmlNodeType.Element:
							if (aReader.Name == XMLTAG)
							{
								// ReadXml reads through the scheme's own end tag, so the outer
								// loop resumes after the whole scheme element.
								ReadXml(aReader);
							}
							break;
						case XmlNodeType.EndElement:
							// Any end tag reached by this loop means the enclosing content is
							// finished, so reading stops here.
							return;
						default:
							break;
					}
				}
			}
			finally
			{
				// Runs on success, early return and exception alike, so the file handle is
				// released in each case.
				if (aReader != null)
				{
					aReader.Close();
				}
			}
		}

		/// <summary>
		/// Same parsing as ReadFromFile, but from an in-memory XML string, for example one produced
		/// by GetXml.
		/// </summary>
		public void ReadFromXml(string anXmlDef)
		{
			// An empty definition leaves name, comments, flag and entries untouched; nothing is
			// cleared.
			if (anXmlDef == "") return;
			XmlTextReader aReader = null;
			try
			{
				// The StringReader is disposed by the using block. The XmlTextReader is closed
				// separately in the finally block below.
				using (StringReader sr = new StringReader(anXmlDef))
				{
					aReader = new XmlTextReader(sr);
					aReader.DtdProcessing = DtdProcessing.Ignore;
					while (aReader.Read())
					{
						switch (aReader.NodeType)
						{
							case XmlNodeType.Element:
								if (aReader.Name == XMLTAG)
								{
									ReadXml(aReader);
								}
								break;
							case XmlNodeType.EndElement:
								return;
							default:
								break;
						}
					}
				}
			}
			finally
			{
				if (aReader != null)
				{
					aReader.Close();
				}
			}
		}

		/// <summary>
		/// Loads this scheme from a reader positioned on its start element. Entries are replaced,
		/// not merged. Attributes are read first, then child elements until the matching end tag.
		/// Any exception is logged and swallowed, so a partly read scheme can remain.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			try
			{
				// Cleared before anything is parsed, so a failure later in this method leaves only
				// the entries read so far.
				entries.Clear();
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					if (reader.Name.Equals("Name")) name = reader.Value;
					else if (reader.Name.Equals("Comments")) comments = reader.Value;
					else if (reader.Name.Equals("CommitAfterRun"))
					{
						try
						{
							// XmlConvert.ToBoolean accepts only lowercase "true"/"false" or
							// "1"/"0". Lowercasing first lets "True" or "FALSE" parse. A value
							// like "yes" still throws, is logged, and leaves the old flag.
							bCommitAfterRun = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e);
						}
					}
				}
				// The loop left the reader on an attribute node. It must return to the element
				// before IsEmptyElement can describe the element itself.
				reader.MoveToElement();
				// A self-closing scheme tag has no children and no end tag. Reading further would
				// consume nodes that belong to the caller.
				if (reader.IsEmptyElement) return;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							// Only UpdateEntry children become entries; other element names are
							// passed over.
							if (reader.Name == "UpdateEntry")
							{
								ADIF_UpdateEntry aItem = new ADIF_UpdateEntry();
								aItem.ReadXml(reader);
								entries.Add(aItem);
							}
							break;
						case XmlNodeType.EndElement:
							// The first end tag seen here is taken as the scheme's own closing
							// tag, which ends the load.
							return;
						default:
							break;
					}
				}
			}
			catch (Exception e)
			{
				// Logged at debug level and not rethrown, so callers get no signal that loading
				// stopped early.
				LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e);
			}
		}
		/// <summary>
		/// Writes the layout ReadXml expects: the XMLTAG element with three attributes, then each
		/// entry in list order.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("Name", name);
			writer.WriteAttributeString("Comments", comments);
			// XmlConvert.ToString emits "true" or "false", which ReadXml parses back unchanged.
			writer.WriteAttributeString("CommitAfterRun", XmlConvert.ToString(bCommitAfterRun));
			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].WriteXml(writer);
			}
			writer.WriteEndElement();
		}
		/// <summary>
		/// Builds a new import scheme that needs no import data. It validates each entry against
		/// the model source and turns it into SQL. The first invalid entry throws AlfaCoreException
		/// and aborts the whole conversion, so no partial scheme is returned.
		/// </summary>
		public ADIF_ImportScheme CreateImportScheme(AlfaModelSource ms)
		{
			ADIF_ImportScheme aScheme = new ADIF_ImportScheme();
			aScheme.Name = name;
			// The generated scheme runs only its SQL commands, so it does not ask for an input
			// data set.
			aScheme.ImportDataRequired = false;
			aScheme.CommitAfterRun = bCommitAfterRun;
			for (int i = 0; i < entries.Count; i++)
			{
				ADIF_UpdateEntry anEntry = entries[i];
				ADIF_UpdateOperation anOp = anEntry.Operation;
				switch (anOp)
				{
					case ADIF_UpdateOperation.None:
						// An entry without an operation is treated as a configuration error, not
						// skipped.
						throw new AlfaCoreException(string.Format(Tr.Translate("Operation is not defined in entry {0}"), anEntry.Name));
					case ADIF_UpdateOperation.RenameEnum:
						string aEnumName = anEntry.OperationSubject;
						AlfaEnum aEnum = ms.EnumManager.FindEnum(aEnumName);
						if (aEnum == null) throw new AlfaCoreException(string.Format(Tr.Translate("Enumeration {0} does not exist. Entry {1}"), aEnumName, anEntry.Name));
						// Values are trimmed and passed through AlfaSql.GetSqlString before they
						// are placed inside quoted SQL literals below.
						string anOldVal = AlfaSql.GetSqlString(anEntry.OldValue.Trim());
						string aNewVal = AlfaSql.GetSqlString(anEntry.NewValue.Trim());
						// This also rejects the case where both values are empty, so at most one
						// of the two can be empty past this point.
						if (anOldVal.Equals(aNewVal))
							throw new AlfaCoreException(string.Format(Tr.Translate("The old value cannot be equal to the new value in {0}."), anEntry.Name));
						ADIF_ImportEntry aCmdEntry = new ADIF_ImportEntry(aScheme);
						aCmdEntry.IsActive = anEntry.IsActive;
						aScheme.Items.Add(aCmdEntry);
						// The name uses the untrimmed raw values, while the SQL uses the processed
						// ones.
						aCmdEntry.Name = string.Format("Rename enum {0} from {1} to {2}",aEnumName,anEntry.OldValue, anEntry.NewValue);
						// Scans every class that has a table. Any number of UPDATE statements can
						// be added, one per matching property, and possibly none.
						for (int klass = 0; klass < ms.Classes.Count; klass++)
						{
							AlfaClass aCls = ms.Classes[klass];
							if (aCls.HasTable)
							{
								for (int j = 0; j < aCls.GlobalProperties.Count; j++)
								{
									AlfaProperty aProperty = aCls.GlobalProperties[j];
									// Only non-static, persistent enum properties with enum info
									// are candidates; the exact-match test against the enum name
									// follows.
									if ((aProperty.Type == AlfaValueType.Enum) && (!aProperty.IsStatic) && (aProperty.IsPersistent) && (!string.IsNullOrEmpty(aProperty.EnumInfo.Trim())))
									{
										if (aProperty.EnumInfo.Equals(aEnumName))
										{
											ADIF_SqlCommand aCmd = new ADIF_SqlCommand();
											aCmd.Name = string.Format("Change value in {0}:{1}", aCls.Name, aProperty.Name);
											aCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
											aCmd.Type = "OnStart";
											aCmdEntry.SqlCommands.Add(aCmd);
											string aTableName = aCls.DBTableName;
											string aFieldName = aCls.DBFieldName(aProperty);
											// Text is assigned up to three times, and later
											// assignments override earlier ones. With old "A" and
											// new "B", only the first sets it: SET f = N'B' WHERE
											// f = N'A'. With old "" and new "B", the IS NULL form
											// replaces nothing earlier and is the result. With old
											// "A" and new "", the statement clears the field to
											// NULL.
											if (!(string.IsNullOrEmpty(anOldVal) || string.IsNullOrEmpty(aNewVal)))
												aCmd.Text = string.Format("UPDATE {0} SET {1} = N'{2}' WHERE {1} = N'{3}'", aTableName, aFieldName, aNewVal, anOldVal);
											if (string.IsNullOrEmpty(anOldVal))
												aCmd.Text = string.Format("UPDATE {0} SET {1} = N'{2}' WHERE {1} IS NULL", aTableName, aFieldName, aNewVal);
											if (string.IsNullOrEmpty(aNewVal))
												aCmd.Text = string.Format("UPDATE {0} SET {1} = NULL WHERE {1} = N'{2}'", aTableName, aFieldName, anOldVal);
										}
									}
								}
							}
						}
						break;
					case ADIF_UpdateOperation.DeleteIndicator:
						// Deleting indicators needs the Indicator class and its IndicatorType and
						// Object properties. If any one is missing, the entry fails.
						AlfaClass anIndicatorClass = ms.FindClassByName("Indicator");
						if (anIndicatorClass == null)
						{
							throw new AlfaCoreException(Tr.Translate("Class 'Indicator' does not exist."));
						}
						AlfaProperty anIndTypeProperty = anIndicatorClass.GetProperty("IndicatorType");
						if (anIndTypeProperty == null)
						{
							throw new AlfaCoreException(Tr.Translate("Property 'Indicator.IndicatorType' does not exist."));
						}
						AlfaProperty anIndObjectPropery = anIndicatorClass.GetProperty("Object");
						if (anIndObjectPropery == null)
						{
							throw new AlfaCoreException(Tr.Translate("Property 'Indicator.Object' does not exist."));
						}
						string anIndTypeName = anEntry.OperationSubject;
						// OperationSubject must hold exactly two parts separated by '|': an
						// evaluation type name, then an indicator type name.
						QuanoLix.AlfaStrArray anIndArray = new AlfaStrArray(anIndTypeName, '|');
						if (anIndArray.Count != 2)
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("The Operation Subject attribute must contain an evaluation type or indicator type: {0}"), anEntry.Name));
						}
						AlfaSql anIndTypeQuery = new AlfaSql("IndicatorType", "");
						// The pair is resolved to one IndicatorType record by joining on its
						// evaluation type and filtering on both names.
						anIndTypeQuery.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
						anIndTypeQuery.Where = string.Format("(AND EvaluationType.Name = '{0}' IndicatorType.Name = '{1}')",AlfaSql.GetSqlString(anIndArray[0]), AlfaSql.GetSqlString(anIndArray[1]));
						AlfaDataSet anIndTypeDataSet = ms.GetDataSet(anIndTypeQuery);
						if (AlfaDataSet.IsNullOrEmpty(anIndTypeDataSet))
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find indicator type {0}. Entry {1}"), anIndTypeName, anEntry.Name));
						}
						// If several records match, the first row's reference is used in the
						// DELETE filters.
						AlfaReference anIndTypeReference = anIndTypeDataSet[0].Reference;
						ADIF_ImportEntry aDelIndEntry = new ADIF_ImportEntry(aScheme);
						aDelIndEntry.IsActive = anEntry.IsActive;
						aScheme.Items.Add(aDelIndEntry);
						aDelIndEntry.Name = string.Format("Delete indicators {0}", anIndTypeName);
						string anIndTableName = anIndicatorClass.DBTableName;
						string anIndTypeDbFieldName = anIndicatorClass.DBFieldName(anIndTypeProperty);
						string anIndObjectFieldName = anIndicatorClass.DBFieldName(anIndObjectPropery);
						// The variable is reused for ApplyTo, which is a comma-separated list of
						// class names.
						anIndArray = new QuanoLix.AlfaStrArray(anEntry.ApplyTo, ',');
						// An empty ApplyTo produces one statement that removes this indicator type
						// for every object.
						if (anIndArray.Count == 0)
						{
							ADIF_SqlCommand aDelIndCmd = new ADIF_SqlCommand();
							aDelIndCmd.Name = "Delete indicators for all artifacts";
							aDelIndCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
							aDelIndCmd.Type = "OnStart";
							aDelIndEntry.SqlCommands.Add(aDelIndCmd);
							aDelIndCmd.Text = string.Format("DELETE FROM {0} WHERE {1} = '{2}'", anIndTableName, anIndTypeDbFieldName, anIndTypeReference.ToString());
						}
						else
						{
							for (int j = 0; j < anIndArray.Count; j++)
							{
								// Class names that do not resolve are skipped without error. If
								// none resolve, the import entry is added with no commands.
								AlfaClass aClass = ms.FindClassByName(anIndArray[j]);
								if (aClass != null)
								{
									ADIF_SqlCommand aDelIndCmd = new ADIF_SqlCommand();
									aDelIndCmd.Name = string.Format("Delete indicators for class {0}", aClass.Name);
									aDelIndCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
									aDelIndCmd.Type = "OnStart";
									aDelIndEntry.SqlCommands.Add(aDelIndCmd);
									// The Object filter keeps rows whose stored reference starts
									// with the class Id and a hyphen. For example, class Id 12
									// gives LIKE '12-%'.
									aDelIndCmd.Text = string.Format("DELETE FROM {0} WHERE ({1} = '{2}' AND {3} LIKE '{4}-%')", anIndTableName, anIndTypeDbFieldName, anIndTypeReference.ToString(), anIndObjectFieldName, aClass.Id);
								}
							}
						}
						break;
					case ADIF_UpdateOperation.RenameIndicatorValue:
						// Same Indicator lookup as the delete case, but it needs SemanticValue in
						// place of Object.
						AlfaClass anIndClass = ms.FindClassByName("Indicator");
						if (anIndClass == null)
						{
							throw new AlfaCoreException(Tr.Translate("Class 'Indicator' does not exist."));
						}
						AlfaProperty anIndTypeProp = anIndClass.GetProperty("IndicatorType");
						if (anIndTypeProp == null)
						{
							throw new AlfaCoreException(Tr.Translate("Property 'Indicator.IndicatorType' does not exist."));
						}
						AlfaProperty anIndSemValueProp = anIndClass.GetProperty("SemanticValue");
						if (anIndSemValueProp == null)
						{
							throw new AlfaCoreException(Tr.Translate("Property 'Indicator.SemanticValue' does not exist."));
						}
						string anIndTypeName1 = anEntry.OperationSubject;
						QuanoLix.AlfaStrArray anIndArray1 = new AlfaStrArray(anIndTypeName1, '|');
						if (anIndArray1.Count != 2)
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("The Operation Subject attribute must contain an evaluation type or indicator type: {0}"), anEntry.Name));
						}
						string oldSemValue = AlfaSql.GetSqlString(anEntry.OldValue.Trim());
						string newSemValue = AlfaSql.GetSqlString(anEntry.NewValue.Trim());
						if (oldSemValue.Equals(newSemValue))
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("The old value cannot be equal to the new value in {0}."), anEntry.Name));
						}
						// Unlike the enum case, neither value may be empty, so no NULL forms are
						// generated here.
						if (string.IsNullOrEmpty(oldSemValue) || string.IsNullOrEmpty(newSemValue))
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("New value/old value cannot be empty in {0}."), anEntry.Name));
						}

						AlfaSql anIndTypeQuery1 = new AlfaSql("IndicatorType", "");
						anIndTypeQuery1.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
						anIndTypeQuery1.Where = string.Format("(AND EvaluationType.Name = '{0}' IndicatorType.Name = '{1}')", AlfaSql.GetSqlString(anIndArray1[0]), AlfaSql.GetSqlString(anIndArray1[1]));
						AlfaDataSet anIndTypeSet = ms.GetDataSet(anIndTypeQuery1);
						if (AlfaDataSet.IsNullOrEmpty(anIndTypeSet))
						{
							throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find indicator type {0}. Entry {1}"), anIndTypeName1, anEntry.Name));
						}
						AlfaReference anIndTypeReference1 = anIndTypeSet[0].Reference;
						ADIF_ImportEntry anIndValueImportEntry = new ADIF_ImportEntry(aScheme);
						anIndValueImportEntry.IsActive = anEntry.IsActive;
						aScheme.Items.Add(anIndValueImportEntry);
						// The import entry name shows the processed values, unlike the enum case.
						anIndValueImportEntry.Name = string.Format("Rename indicator semantic value {0} from {1} to {2}", anIndTypeName1, oldSemValue, newSemValue);
						string anIndTableName1 = anIndClass.DBTableName;
						string anIndTypeDbFieldName1 = anIndClass.DBFieldName(anIndTypeProp);
						string anIndSemValueFieldName = anIndClass.DBFieldName(anIndSemValueProp);
						ADIF_SqlCommand anIndRenCmd = new ADIF_SqlCommand();
						anIndRenCmd.Name = "Rename indicator semantic value";
						anIndRenCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
						anIndRenCmd.Type = "OnStart";
						anIndValueImportEntry.SqlCommands.Add(anIndRenCmd);
						// Renames the semantic value only on indicator rows of the resolved type,
						// so the same text under other types is left alone.
						anIndRenCmd.Text = string.Format("UPDATE {0} SET {1} = N'{2}' WHERE ({1} = N'{3}' AND {4} = '{5}')", anIndTableName1, anIndSemValueFieldName, newSemValue, oldSemValue, anIndTypeDbFieldName1, anIndTypeReference1);
						break;
					case ADIF_UpdateOperation.RenameLifeCycle:
						{
							// Optional comma-separated class names limit which owners' lifecycle
							// rows are renamed.
							QuanoLix.AlfaStrArray aClassNames = new AlfaStrArray(anEntry.ApplyTo, ',');
							string oldLC = AlfaSql.GetSqlString(anEntry.OldValue.Trim());
							string newLC = AlfaSql.GetSqlString(anEntry.NewValue.Trim());
							if (oldLC.Equals(newLC))
								throw new AlfaCoreException(string.Format(Tr.Translate("The old value cannot be equal to the new value in {0}."), anEntry.Name));
							if (string.IsNullOrEmpty(oldLC) || string.IsNullOrEmpty(newLC))
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("New value/old value cannot be empty in {0}."), anEntry.Name));
							}
							// Lifecycle values are stored in the TimeStatus table and linked to
							// their object through the Owner field.
							AlfaClass aTimeStatusClass = ms.FindClassByName("TimeStatus");
							if (aTimeStatusClass == null)
							{
								throw new AlfaCoreException(Tr.Translate("Class 'TimeStatus' does not exist."));
							}
							AlfaProperty aStatusProperty = aTimeStatusClass.GetProperty("Status");
							if (aStatusProperty == null)
							{
								throw new AlfaCoreException(Tr.Translate("Property TimeStatus.Status does not exist."));
							}
							AlfaProperty aOwnerProperty = aTimeStatusClass.GetProperty("Owner");
							if (aOwnerProperty == null)
							{
								throw new AlfaCoreException(Tr.Translate("Property TimeStatus.Owner does not exist."));
							}
							ADIF_ImportEntry anLCImportEntry = new ADIF_ImportEntry(aScheme);
							anLCImportEntry.IsActive = anEntry.IsActive;
							aScheme.Items.Add(anLCImportEntry);
							anLCImportEntry.Name = string.Format("Rename lifecycle from {0} to {1}", oldLC, newLC);
							string anTSTableName = aTimeStatusClass.DBTableName;
							string anTSStatusField = aTimeStatusClass.DBFieldName(aStatusProperty);
							string anTSOwnerField = aTimeStatusClass.DBFieldName(aOwnerProperty);
							// Without class names, one statement renames the status in every
							// TimeStatus row.
							if (aClassNames.Count == 0)
							{
								ADIF_SqlCommand aLCRenCmd = new ADIF_SqlCommand();
								aLCRenCmd.Name = "Rename lifecycle";
								aLCRenCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
								aLCRenCmd.Type = "OnStart";
								anLCImportEntry.SqlCommands.Add(aLCRenCmd);
								aLCRenCmd.Text = string.Format("UPDATE {0} SET {1} = N'{2}' WHERE {1} = N'{3}'", anTSTableName, anTSStatusField, newLC, oldLC);
							}
							else
							{
								for (int j = 0; j < aClassNames.Count; j++)
								{
									AlfaClass aClass = ms.FindClassByName(aClassNames[j]);
									if (aClass != null)
									{
										ADIF_SqlCommand aLCRenCmd = new ADIF_SqlCommand();
										aLCRenCmd.Name = string.Format("Rename lifecycle for '{0}'", aClass.Name);
										aLCRenCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
										aLCRenCmd.Type = "OnStart";
										anLCImportEntry.SqlCommands.Add(aLCRenCmd);
										// Each statement is limited to owners whose reference
										// starts with that class Id and a hyphen. Names that do
										// not resolve produce no statement.
										aLCRenCmd.Text = string.Format("UPDATE {0} SET {1} = N'{2}' WHERE ({1} = N'{3}' AND {4} LIKE '{5}-%')", anTSTableName, anTSStatusField, newLC, oldLC, anTSOwnerField, aClass.Id);
									}
								}
							}
						}
						break;
					case ADIF_UpdateOperation.RenameStatus:
						{
							AlfaStrArray aClassNames = new AlfaStrArray(anEntry.ApplyTo, ',');
							string oldVal = AlfaSql.GetSqlString(anEntry.OldValue.Trim());
							string newVal = AlfaSql.GetSqlString(anEntry.NewValue.Trim());
							if (oldVal.Equals(newVal))
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("The old value cannot be equal to the new value in {0}."), anEntry.Name));
							}
							if (string.IsNullOrEmpty(oldVal) || string.IsNullOrEmpty(newVal))
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("New value/old value cannot be empty in {0}."), anEntry.Name));
							}
							// Collects each class whose own table has a Status column. Each one
							// gets a separate UPDATE.
							AlfaClassArray aClsRenameArray = new AlfaClassArray();
							if (aClassNames.Count == 0)
							{
								// With no ApplyTo, every class with a table and a Status property
								// is included.
								for (int j = 0; j < ms.Classes.Count; j++)
								{
									AlfaClass aClass = ms.Classes[j];
									if (aClass.HasTable)
									{
										if (aClass.GetProperty("Status") != null)
										{
											aClsRenameArray.Add(aClass);
										}
									}
								}
							}
							else
							{
								for (int j = 0; j < aClassNames.Count; j++)
								{
									AlfaClass aClass = ms.FindClassByName(aClassNames[j]);
									if (aClass != null)
									{
										if (aClass.HasTable)
										{
											if (aClass.GetProperty("Status") != null)
											{
												aClsRenameArray.Add(aClass);
											}
										}
									}
								}
							}
							// No matching class means this entry adds nothing; continue moves
							// straight to the next update entry.
							if (aClsRenameArray.Count == 0) continue;
							ADIF_ImportEntry aStatusENtry = new ADIF_ImportEntry(aScheme);
							aStatusENtry.IsActive = anEntry.IsActive;
							aScheme.Items.Add(aStatusENtry);
							aStatusENtry.Name = string.Format("Rename status from '{0}' to '{1}'", oldVal, newVal);
							for (int j = 0; j < aClsRenameArray.Count; j++)
							{
								AlfaClass aCls = aClsRenameArray[j];
								AlfaProperty aPropStatus = aCls.GetProperty("Status");
								string aTableName = aCls.DBTableName;
								// The Status property is looked up again per class, because the
								// column name can differ by class.
								string aFieldName = aCls.DBFieldName(aPropStatus);
								ADIF_SqlCommand aCmd = new ADIF_SqlCommand();
								aCmd.Name = string.Format("Rename status for '{0}'", aCls.Name);
								aCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
								aCmd.Type = "OnStart";
								aStatusENtry.SqlCommands.Add(aCmd);
								aCmd.Text = string.Format("UPDATE {0} SET {1} = N'{2}' WHERE {1} = N'{3}'", aTableName, aFieldName, newVal, oldVal);
							}
						}
						break;
					case ADIF_UpdateOperation.RenameMilestone:
						{
							// OperationSubject selects which Milestone column to rename. The match
							// is exact and case-sensitive against Name, ShortName or Caption.
							string anElement = anEntry.OperationSubject.Trim();
							if (string.IsNullOrEmpty(anElement) || (!(anElement.Equals("Name") || anElement.Equals("ShortName") || anElement.Equals("Caption"))))
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("The Operation Subject attribute must be defined and must have one of the following values: Name, ShortName, Caption in {0}."), anEntry.Name));
							}
							string oldVal = AlfaSql.GetSqlString(anEntry.OldValue.Trim());
							string newVal = AlfaSql.GetSqlString(anEntry.NewValue.Trim());
							if (oldVal.Equals(newVal))
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("The old value cannot be equal to the new value in {0}."), anEntry.Name));
							}
							if (string.IsNullOrEmpty(oldVal) || string.IsNullOrEmpty(newVal))
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("New value/old value cannot be empty in {0}."), anEntry.Name));
							}

							AlfaClass aMilestoneClass = ms.FindClassByName("Milestone");
							if (aMilestoneClass == null)
							{
								throw new AlfaCoreException(Tr.Translate("Class 'Milestone' does not exist."));
							}
							// The chosen column must also exist as a property on the Milestone
							// class.
							AlfaProperty aProperty = aMilestoneClass.GetProperty(anElement);
							if (aProperty == null)
							{
								throw new AlfaCoreException(string.Format(Tr.Translate("Property {0} does not exist."), anElement));
							}
							AlfaProperty aTemplateProperty = aMilestoneClass.GetProperty("Template");
							if (aTemplateProperty == null)
							{
								throw new AlfaCoreException(Tr.Translate("Property 'Milestone.Template' does not exist."));
							}

							ADIF_ImportEntry aMilestoneEntry = new ADIF_ImportEntry(aScheme);
							aMilestoneEntry.IsActive = anEntry.IsActive;
							aScheme.Items.Add(aMilestoneEntry);
							aMilestoneEntry.Name = string.Format("Rename Milestone {0} from '{1}' to '{2}'", anElement, oldVal, newVal);
							string aMilestoneTableName = aMilestoneClass.DBTableName;
							string aMilestoneFieldName = aMilestoneClass.DBFieldName(aProperty);
							string anMilestoneTemplateField = aMilestoneClass.DBFieldName(aTemplateProperty);
							// Here ApplyTo lists milestone template values, not class names.
							QuanoLix.AlfaStrArray aClassNames = new AlfaStrArray(anEntry.ApplyTo, ',');
							if (aClassNames.Count == 0)
							{
								ADIF_SqlCommand aMilestoneCmd = new ADIF_SqlCommand();
								aMilestoneCmd.Name = "Rename milestone";
								aMilestoneCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
								aMilestoneCmd.Type = "OnStart";
								aMilestoneEntry.SqlCommands.Add(aMilestoneCmd);
								aMilestoneCmd.Text = string.Format("UPDATE {0} SET {1} = N'{2}' WHERE {1} = N'{3}'", aMilestoneTableName, aMilestoneFieldName, newVal, oldVal);
							}
							else
							{
								// The names are not looked up in the model. Each one becomes a
								// filter on the Template field as given.
								for (int j = 0; j < aClassNames.Count; j++)
								{
									ADIF_SqlCommand aMilestoneCmd = new ADIF_SqlCommand();
									aMilestoneCmd.Name = string.Format("Rename milestone for template '{0}'", aClassNames[j]);
									aMilestoneCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
									aMilestoneCmd.Type = "OnStart";
									aMilestoneEntry.SqlCommands.Add(aMilestoneCmd);
									// Example: the Name column, old "M1", new "M2" and template
									// "T" give SET Name = N'M2' WHERE (Name = N'M1' AND Template =
									// N'T'), with the table and column names mapped by the class.
									aMilestoneCmd.Text = string.Format("UPDATE {0} SET {1} = N'{2}' WHERE ({1} = N'{3}' AND {4} = N'{5}')", aMilestoneTableName, aMilestoneFieldName, newVal, oldVal, anMilestoneTemplateField, AlfaSql.GetSqlString(aClassNames[j]));
								}
							}
						}
						break;
					// Operations with no case above, for example RenameObjectState, add no import
					// entry.
					default:
						break;
				}
			}
			return aScheme;
		}

		/// <summary>
		/// Builds a starter scheme with one entry per operation kind. OperationSubject, ApplyTo and
		/// the values hold placeholder text for the user to replace. CommitAfterRun is false here,
		/// unlike a newly constructed scheme.
		/// </summary>
		public static ADIF_UpdateScheme CreateEmptyScheme()
		{
			ADIF_UpdateScheme aScheme = new ADIF_UpdateScheme();
			aScheme.Name = "New Update Scheme";
			aScheme.CommitAfterRun = false;
			ADIF_UpdateEntry anEntry = new ADIF_UpdateEntry();
			// The entry is added before its fields are set. The list holds the same object, so the
			// later assignments still apply to it.
			aScheme.Entries.Add(anEntry);
			anEntry.Name = "Rename indicator semantic value";
			anEntry.Operation = ADIF_UpdateOperation.RenameIndicatorValue;
			anEntry.OperationSubject = "EvaluationTypeName|IndictorTypeName";
			anEntry.ApplyTo = "ClassNames";

			anEntry = new ADIF_UpdateEntry();
			aScheme.Entries.Add(anEntry);
			anEntry.Name = "Delete indicator";
			anEntry.Operation = ADIF_UpdateOperation.DeleteIndicator;
			anEntry.OperationSubject = "EvaluationTypeName|IndictorTypeName";
			anEntry.ApplyTo = "ClassNames";

			anEntry = new ADIF_UpdateEntry();
			aScheme.Entries.Add(anEntry);
			anEntry.Name = "Rename enum value";
			anEntry.Operation = ADIF_UpdateOperation.RenameEnum;
			anEntry.OperationSubject = "Enum Name";
			anEntry.OldValue = "OldValue";
			anEntry.NewValue = "NewValue";

			anEntry = new ADIF_UpdateEntry();
			aScheme.Entries.Add(anEntry);
			anEntry.Name = "Rename life cycle value for specific class";
			anEntry.Operation = ADIF_UpdateOperation.RenameLifeCycle;
			anEntry.OperationSubject = "";
			anEntry.ApplyTo = "aClassName";
			anEntry.OldValue = "OldValue";
			anEntry.NewValue = "NewValue";

			anEntry = new ADIF_UpdateEntry();
			aScheme.Entries.Add(anEntry);
			anEntry.Name = "Rename release status value for specific class";
			anEntry.Operation = ADIF_UpdateOperation.RenameStatus;
			anEntry.OperationSubject = "";
			anEntry.ApplyTo = "aClassName";
			anEntry.OldValue = "OldValue";
			anEntry.NewValue = "NewValue";

			anEntry = new ADIF_UpdateEntry();
			aScheme.Entries.Add(anEntry);
			anEntry.Name = "Rename object state value";
			anEntry.Operation = ADIF_UpdateOperation.RenameObjectState;
			anEntry.OperationSubject = "";
			anEntry.ApplyTo = "";
			anEntry.OldValue = "OldValue";
			anEntry.NewValue = "NewValue";

			anEntry = new ADIF_UpdateEntry();
			aScheme.Entries.Add(anEntry);
			anEntry.Name = "Rename milestone Name, ShortName or Caption for specific milestone template";
			anEntry.Operation = ADIF_UpdateOperation.RenameMilestone;
			// Shows the three allowed subjects joined by '|'. CreateImportScheme rejects this text
			// until it is reduced to exactly one of them.
			anEntry.OperationSubject = "Name|ShortName|Caption";
			anEntry.ApplyTo = "MilestoneTemplateName";
			anEntry.OldValue = "OldValue";
			anEntry.NewValue = "NewValue";
			return aScheme;
		}

		/// <summary>
		/// Serializes the scheme to an XML string in UTF-8 and returns an empty string if writing
		/// fails.
		/// </summary>
		public string GetXml()
		{
			try
			{
				using (MemoryStream aMS = new System.IO.MemoryStream(1024))
				{
					using (AlfaXmlWriter aWriter = new AlfaXmlWriter(aMS, Encoding.UTF8))
					{
						aWriter.WriteStartDocument();
						WriteXml(aWriter);
						aWriter.WriteEndDocument();
						// Flushing pushes buffered output into the stream before it is read back.
						aWriter.Flush();
						// Rewinds so the reader starts at the document's beginning instead of its
						// end.
						aMS.Position = 0;
						using (StreamReader sr = new StreamReader(aMS, Encoding.UTF8))
						{
							return sr.ReadToEnd();
						}
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e);
				// On failure the error is only logged, so an empty string is the caller's sole
				// signal.
				return "";
			}
		}
	}
}
