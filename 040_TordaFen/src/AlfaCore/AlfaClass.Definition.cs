using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The operations, keys and capabilities of a meta-model class, its relation kinds and the
	/// executor of its code assembly.
	/// </summary>
	public partial class AlfaClass : IAlfaMethodContainer, IDefAttributes
	{
		private ClassOperations operations = new ClassOperations();
		private AlfaClassKeyArray keys = new AlfaClassKeyArray();
		private AlfaStrArray capabilities = new AlfaStrArray();
		private AlfaReference reference = AlfaReference.Empty;
		private AlfaAuditKeyArray auditKeys = new AlfaAuditKeyArray();
		private AlfaPropertyLocalSettingsArray propertyLocalSettings = new AlfaPropertyLocalSettingsArray();

		/// <summary>
		/// The columns every class table has besides the class's own properties (the names a
		/// property may not take), with their value types.
		/// </summary>
		private static readonly Dictionary<string, AlfaProperty> intrinsicProperties = CreateIntrinsicProperties();

		private static Dictionary<string, AlfaProperty> CreateIntrinsicProperties()
		{
			Dictionary<string, AlfaProperty> res = new Dictionary<string, AlfaProperty>(StringComparer.OrdinalIgnoreCase);
			res.Add("ALFA_INSTID", new AlfaProperty("ALFA_INSTID", AlfaValueType.Integer, false));
			res.Add("INSTGUID", new AlfaProperty("INSTGUID", AlfaValueType.String, false));
			res.Add("REFSTR", new AlfaProperty("REFSTR", AlfaValueType.String, false));
			res.Add("MANDATEMASK", new AlfaProperty("MANDATEMASK", AlfaValueType.Integer, false));
			res.Add("COMPANYID", new AlfaProperty("COMPANYID", AlfaValueType.Integer, false));
			// each is its own column (DBFieldName: a where on REFSTR names the column REFSTR)
			foreach (AlfaProperty prop in res.Values)
				prop.TechName = prop.Name;
			return res;
		}

		/// <summary>
		/// The property standing for an intrinsic column of every class table (ALFA_INSTID,
		/// INSTGUID, REFSTR, MANDATEMASK, COMPANYID; any letter case); null for any other name.
		/// </summary>
		public static AlfaProperty GetClassIntrinsicProperty(string aColumnName)
		{
			if (string.IsNullOrEmpty(aColumnName))
				return null;
			AlfaProperty prop;
			return intrinsicProperties.TryGetValue(aColumnName, out prop) ? prop : null;
		}

		/// <summary>The operations (buttons) the class offers.</summary>
		public ClassOperations Operations
		{
			get { return operations; }
			set { operations = value ?? new ClassOperations(); }
		}

		/// <summary>The keys (unique or indexed property lists) of the class.</summary>
		public AlfaClassKeyArray Keys
		{
			get { return keys; }
			set { keys = value ?? new AlfaClassKeyArray(); }
		}

		/// <summary>The names of the capabilities assigned to the class.</summary>
		public AlfaStrArray Capabilities
		{
			get { return capabilities; }
			set { capabilities = value ?? new AlfaStrArray(); }
		}

		/// <summary>The reference of the instance that describes the class in the meta-model; empty when none.</summary>
		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value ?? AlfaReference.Empty; }
		}

		/// <summary>The keys of the class's audit table that the class defines (the system keys come from DBAuditManager).</summary>
		public AlfaAuditKeyArray AuditKeys
		{
			get { return auditKeys; }
			set { auditKeys = value ?? new AlfaAuditKeyArray(); }
		}

		/// <summary>The settings the class gives its (inherited) properties in its own scope.</summary>
		public AlfaPropertyLocalSettingsArray PropertyLocalSettings
		{
			get { return propertyLocalSettings; }
			set { propertyLocalSettings = value ?? new AlfaPropertyLocalSettingsArray(); }
		}

		/// <summary>The local settings of the property; created empty and added when the class has none yet.</summary>
		public AlfaPropertyLocalSettings GetCreatePropertyLocalSettings(string aPropName)
		{
			AlfaPropertyLocalSettings res = propertyLocalSettings.Find(aPropName);
			if (res == null)
			{
				res = new AlfaPropertyLocalSettings(aPropName);
				propertyLocalSettings.Add(res);
			}
			return res;
		}

		/// <summary>Removes the local settings the class gives the property; none kept is no change.</summary>
		public void DeletePropertyLocalSettings(string aPropName)
		{
			propertyLocalSettings.RemoveAll(s => string.Equals(s.Name, aPropName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// How a relation property stores its values: Shadow for shadow properties, SQL for
		/// relations kept in the relation table, Embeded for references held in the instance
		/// itself, None for unknown or non-reference properties.
		/// </summary>
		public RelationType GetRelationType(string aPropName)
		{
			AlfaProperty prop = GetProperty(aPropName);
			if (prop == null || !prop.IsReference())
				return RelationType.None;
			if (prop.IsShadow)
				return RelationType.Shadow;
			if (prop.IsSqlRelation)
				return RelationType.SQL;
			return RelationType.Embeded;
		}

		/// <summary>Whether the property is part of one of the class's unique keys.</summary>
		public bool IsPropInClassKey(AlfaProperty aProp)
		{
			if (aProp == null)
				return false;
			foreach (AlfaClassKey key in keys)
			{
				if (!key.Unique)
					continue;
				foreach (string propName in key.Content)
					if (string.Equals(propName.Trim(), aProp.Name, StringComparison.OrdinalIgnoreCase))
						return true;
			}
			return false;
		}

		/// <summary>
		/// Gives every key without a technical (database index) name one, built from the class's
		/// table and the key name, so that the table rebuild can create its indexes.
		/// </summary>
		public void CreateClassKeyTechNames()
		{
			foreach (AlfaClassKey key in keys)
			{
				if (string.IsNullOrEmpty(key.TechName))
					key.TechName = (DBTableName + "_" + key.Name).ToUpperInvariant();
			}
		}

		/// <summary>The first picture or image property of the class; null when it has none.</summary>
		public string GetDefaultImageProperty()
		{
			foreach (AlfaProperty prop in Properties)
			{
				if (prop.Type == AlfaValueType.Picture || prop.Type == AlfaValueType.RefImage)
					return prop.Name;
			}
			return null;
		}

		/// <summary>
		/// Replaces the executor of the class's code assembly. Without an assembly name and class
		/// there is no executor.
		/// </summary>
		public void InitCodeExecutor(AlfaAssemblyManager anAsmManager)
		{
			DisposeCodeExecutor();
			if (string.IsNullOrEmpty(AssemblyName) || string.IsNullOrEmpty(AssemblyClass))
				return;
			try
			{
				CodeExecutor = new AlfaCodeExecutor(anAsmManager, this, AssemblyName, AssemblyClass);
				CodeExecutor.Rescan();
			}
			catch (Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				DisposeCodeExecutor();
			}
		}

		public void DisposeCodeExecutor()
		{
			if (CodeExecutor != null)
			{
				CodeExecutor.Dispose();
				CodeExecutor = null;
			}
		}

		public AlfaMethodArray GetExecutableMethods()
		{
			return Methods;
		}

		/// <summary>
		/// The SQL that yields the value of a calculated property for the current row of this
		/// class's table (callers put it in parentheses as a select column). The value comes from
		/// the database view named after the property's tech name when that view is valid
		/// (columns REFSTR and VALUE, see AlfaDatabase.GetValidCalculatedPropertyDbViews),
		/// else from the property's CalculationSQLQuery; empty when there is neither. With enum
		/// values the value is turned into its 1-based position in them (0 when it is none of
		/// them), as the data workbench does for stored enums; bNoResults keeps the shape but
		/// returns no row.
		/// </summary>
		/// <param name="aMS">The model source.</param>
		/// <param name="aProp">The calculated property.</param>
		/// <param name="aTableName">The name of the outer table, null or empty for the class table.</param>
		/// <param name="bNoResults">Whether the query must return no row.</param>
		/// <param name="anEnumValues">The enum values to map to positions, or null.</param>
		/// <param name="aValidDbViews">The valid calculated property views, or null.</param>
		public string GetCalculatedPropertyQuery(AlfaModelSource aMS, AlfaProperty aProp, string aTableName, bool bNoResults, AlfaStrArray anEnumValues, AlfaStrArray aValidDbViews)
		{
			if (aProp == null || !aProp.IsCalculated)
			{
				return "";
			}
			string table = string.IsNullOrEmpty(aTableName) ? DBTableName : aTableName;

			bool hasView = false;
			if (aValidDbViews != null && !string.IsNullOrEmpty(aProp.TechName))
			{
				foreach (string view in aValidDbViews)
				{
					if (string.Equals(view, aProp.TechName, StringComparison.OrdinalIgnoreCase))
					{
						hasView = true;
						break;
					}
				}
			}

			string query;
			if (hasView)
			{
				query = "SELECT CALC_V.VALUE FROM " + aProp.TechName + " CALC_V WHERE CALC_V.REFSTR = " + table + ".REFSTR";
				if (bNoResults)
				{
					query += " AND 1 = 0";
				}
			}
			else if (!string.IsNullOrEmpty(aProp.CalculationSQLQuery))
			{
				query = aProp.CalculationSQLQuery.Trim().TrimEnd(';');
				if (bNoResults)
				{
					query = "SELECT CALC_Q.* FROM (" + query + ") CALC_Q WHERE 1 = 0";
				}
			}
			else
			{
				return "";
			}

			if (anEnumValues != null && anEnumValues.Count > 0)
			{
				string caseText = "CASE (" + query + ")";
				for (int i = 0; i < anEnumValues.Count; i++)
				{
					caseText += " WHEN '" + anEnumValues[i].Replace("'", "''") + "' THEN " + (i + 1).ToString();
				}
				query = caseText + " ELSE 0 END";
			}
			return query;
		}

		/// <summary>
		/// The value of a calculated property for one instance of this class, read from the
		/// database: from the calculated property view aViewName (columns REFSTR and VALUE) when
		/// one is given, else from the property's query (GetCalculatedPropertyQuery) evaluated on
		/// the instance's row of the class table. Null when there is no query, no reference or
		/// no value. The reference goes in as a parameter.
		/// </summary>
		public AlfaValue GetCalculatedPropertyValue(AlfaModelSource aMS, AlfaProperty aProp, AlfaReference aRef, string aViewName)
		{
			if (aMS == null || aMS.DB == null || aProp == null || AlfaReference.IsNullOrEmpty(aRef))
				return null;
			AlfaDatabase db = aMS.DB;
			string paramName = db.ParamPrefix + "REFSTR";
			string sql;
			if (!string.IsNullOrEmpty(aViewName))
			{
				sql = "SELECT CALC_V.VALUE FROM " + aViewName + " CALC_V WHERE CALC_V.REFSTR = " + paramName;
			}
			else
			{
				string query = GetCalculatedPropertyQuery(aMS, aProp, null, false, null, null);
				if (string.IsNullOrEmpty(query))
					return null;
				sql = "SELECT (" + query + ") FROM " + DBTableName + " WHERE " + DBTableName + ".REFSTR = " + paramName;
			}

			System.Data.IDbCommand command = null;
			try
			{
				command = db.CreateCommandObject(sql);
				System.Data.IDbDataParameter param = db.CreateParameterObject();
				param.ParameterName = paramName;
				param.DbType = System.Data.DbType.String;
				param.Direction = System.Data.ParameterDirection.Input;
				param.Value = aRef.ToRefString();
				command.Parameters.Add(param);
				object result = db.ExecuteScalar(command);
				if (result == null || result is DBNull)
					return null;
				return AlfaValue.MakeValue(aProp.Type).Set(result);
			}
			finally
			{
				command?.Dispose();
			}
		}

		#region XML

		/// <summary>The element of a class definition in the meta-model XML.</summary>
		public const string XMLTAG = "AlfaClass";

		public string XmlElementTag
		{
			get { return XMLTAG; }
		}

		/// <summary>Whether the definition was taken from a cache rather than read from its store.</summary>
		public bool CachedDef { get; set; }

		/// <summary>
		/// Reads a class definition from its AlfaClass element: the attributes, then the child
		/// elements technical info, stereotypes, own properties (AlfaProp) and methods. The parents
		/// are read as names only (ParentNames); the model source links them on its rescan. The
		/// reader stands after the element's end when done.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			name = XmlSerializableUtils.GetStringValue(reader, "Name") ?? "";
			int anId;
			if (XmlSerializableUtils.GetIntValue(reader, "Id", out anId))
				id = anId;
			caption = reader.GetAttribute("Caption") ?? "";
			captionPlural = reader.GetAttribute("CaptionPlural") ?? "";
			techName = reader.GetAttribute("TechName") ?? "";
			dbTableName = reader.GetAttribute("DBTableName") ?? "";
			auditTableName = reader.GetAttribute("AuditTableName") ?? "";
			guid = reader.GetAttribute("Guid") ?? "";
			comment = reader.GetAttribute("Comment") ?? "";
			hint = reader.GetAttribute("Hint") ?? "";
			idPrefix = reader.GetAttribute("IDPrefix") ?? "";
			rightsPath = reader.GetAttribute("RightsPath") ?? "";
			assemblyName = reader.GetAttribute("AssemblyName") ?? "";
			assemblyClass = reader.GetAttribute("AssemblyClass") ?? "";
			parentNames = reader.GetAttribute("Parents") ?? "";
			bHasTable = XmlSerializableUtils.GetBoolValue(reader, "HasTable", out bool hasTable) ? hasTable : true;
			bAudit = XmlSerializableUtils.GetBoolValue(reader, "Audit");
			bHasMandates = XmlSerializableUtils.GetBoolValue(reader, "HasMandates");
			EnableInstanceTranslation = XmlSerializableUtils.GetBoolValue(reader, "EnableInstanceTranslation");
			AutoRefIntegrity = XmlSerializableUtils.GetBoolValue(reader, "AutoRefIntegrity");
			IsInstanceAutoTranslatable = XmlSerializableUtils.GetBoolValue(reader, "IsInstanceAutoTranslatable");
			ShouldBeAnonymized = XmlSerializableUtils.GetBoolValue(reader, "ShouldBeAnonymized");
			CanChangeStereotypes = XmlSerializableUtils.GetBoolValue(reader, "CanChangeStereotypes");
			CanChangeMandates = XmlSerializableUtils.GetBoolValue(reader, "CanChangeMandates");
			CanChangeDataCaptureBehavior = XmlSerializableUtils.GetBoolValue(reader, "CanChangeDataCaptureBehavior");
			EnableForDataCaptureTemplates = XmlSerializableUtils.GetBoolValue(reader, "EnableForDataCaptureTemplates");
			EssentialForUseCases = reader.GetAttribute("EssentialForUseCases") ?? "";
			StatutoryLanguage = XmlSerializableUtils.GetNullableBoolValue(reader, "StatutoryLanguage");
			AlfaAccessibility accessibility;
			if (XmlSerializableUtils.GetAccessibilityValue(reader, out accessibility))
				Accessibility = accessibility;
			Visibility visibility;
			if (XmlSerializableUtils.GetVisibilityValue(reader, out visibility))
				Visibility = visibility;
			AnalysisIntentMode mode;
			if (Enum.TryParse(reader.GetAttribute("AnalysisIntentMode"), out mode))
				AnalysisIntentMode = mode;
			Alias = reader.GetAttribute("Alias") ?? "";
			AlfaStrArray capabilityNames = new AlfaStrArray();
			if (XmlSerializableUtils.GetStrArrayValue(reader, "Capabilities", capabilityNames, ','))
				capabilities = capabilityNames;

			properties.Clear();
			globalProperties.Clear();
			stereotypes.Clear();
			methods.Clear();
			propertyHash = null;

			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			// Only the direct children are handled; the depth keeps the loop at this element
			// whether or not a child's reader consumes the child's end tag.
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
					break;
				if (reader.NodeType != XmlNodeType.Element || reader.Depth != depth + 1)
					continue;
				if (reader.Name == techInfo.XmlElementTag)
				{
					techInfo.ReadXml(reader);
				}
				else if (reader.Name == "Stereotype")
				{
					AlfaStereotype stereotype = new AlfaStereotype();
					stereotype.ReadXml(reader);
					stereotypes.Add(stereotype);
				}
				else if (reader.Name == AlfaProperty.XMLTAG)
				{
					AlfaProperty prop = new AlfaProperty();
					prop.ReadXml(reader);
					properties.Add(prop);
				}
				else if (reader.Name == AlfaMethod.XMLTAG)
				{
					AlfaMethod method = new AlfaMethod();
					method.ReadXml(reader);
					methods.Add(method);
				}
				else if (reader.Name == "PropertyAutomatedTranslation")
				{
					PropertyAutoTrInfo autoTrInfo = new PropertyAutoTrInfo();
					autoTrInfo.ReadXml(reader);
					PropertyAutomatedTranslation.Add(autoTrInfo);
				}
			}
		}

		/// <summary>
		/// Writes the class definition as an AlfaClass element: its attributes, the parents as
		/// comma-separated names, then technical info, stereotypes, the class's own properties
		/// (not the inherited ones) and methods.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Id", XmlConvert.ToString(id));
			if (caption != "")
				xmlWriter.WriteAttributeString("Caption", caption);
			if (captionPlural != "")
				xmlWriter.WriteAttributeString("CaptionPlural", captionPlural);
			if (techName != "")
				xmlWriter.WriteAttributeString("TechName", techName);
			if (dbTableName != "")
				xmlWriter.WriteAttributeString("DBTableName", dbTableName);
			if (auditTableName != "")
				xmlWriter.WriteAttributeString("AuditTableName", auditTableName);
			xmlWriter.WriteAttributeString("Guid", guid);
			if (ParentNames != "")
				xmlWriter.WriteAttributeString("Parents", ParentNames);
			if (comment != "")
				xmlWriter.WriteAttributeString("Comment", comment);
			if (hint != "")
				xmlWriter.WriteAttributeString("Hint", hint);
			if (idPrefix != "")
				xmlWriter.WriteAttributeString("IDPrefix", idPrefix);
			if (rightsPath != "")
				xmlWriter.WriteAttributeString("RightsPath", rightsPath);
			if (assemblyName != "")
				xmlWriter.WriteAttributeString("AssemblyName", assemblyName);
			if (assemblyClass != "")
				xmlWriter.WriteAttributeString("AssemblyClass", assemblyClass);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "HasTable", bHasTable);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "Audit", bAudit);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "HasMandates", bHasMandates);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "EnableInstanceTranslation", EnableInstanceTranslation);
			if (AutoRefIntegrity)
				XmlSerializableUtils.WriteBoolean(xmlWriter, "AutoRefIntegrity", AutoRefIntegrity);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "IsInstanceAutoTranslatable", IsInstanceAutoTranslatable);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "ShouldBeAnonymized", ShouldBeAnonymized);
			if (CanChangeStereotypes)
				XmlSerializableUtils.WriteBoolean(xmlWriter, "CanChangeStereotypes", CanChangeStereotypes);
			if (CanChangeMandates)
				XmlSerializableUtils.WriteBoolean(xmlWriter, "CanChangeMandates", CanChangeMandates);
			if (CanChangeDataCaptureBehavior)
				XmlSerializableUtils.WriteBoolean(xmlWriter, "CanChangeDataCaptureBehavior", CanChangeDataCaptureBehavior);
			if (EnableForDataCaptureTemplates)
				XmlSerializableUtils.WriteBoolean(xmlWriter, "EnableForDataCaptureTemplates", EnableForDataCaptureTemplates);
			if (EssentialForUseCases != "")
				xmlWriter.WriteAttributeString("EssentialForUseCases", EssentialForUseCases);
			if (StatutoryLanguage != null)
				xmlWriter.WriteAttributeString("StatutoryLanguage", XmlConvert.ToString(StatutoryLanguage.Value));
			xmlWriter.WriteAttributeString("Accessibility", Accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", Visibility.ToString());
			xmlWriter.WriteAttributeString("AnalysisIntentMode", AnalysisIntentMode.ToString());
			if (!string.IsNullOrEmpty(Alias))
				xmlWriter.WriteAttributeString("Alias", Alias);
			if (capabilities.Count > 0)
				xmlWriter.WriteAttributeString("Capabilities", capabilities.ToCommaString());

			techInfo.WriteXml(xmlWriter);
			foreach (AlfaStereotype stereotype in stereotypes)
				stereotype.WriteXml(xmlWriter);
			foreach (AlfaProperty prop in properties)
				prop.WriteXml(xmlWriter);
			foreach (AlfaMethod method in methods)
				method.WriteXml(xmlWriter);
			foreach (PropertyAutoTrInfo autoTrInfo in PropertyAutomatedTranslation)
				autoTrInfo.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		#endregion

		/// <summary>
		/// The columns in the class table of the named properties, in the same order (see
		/// DBFieldName). Unlike DBFieldName it does not fall back to the name: a name that is no
		/// property of the class throws, so callers use it to test that the fields exist.
		/// </summary>
		public AlfaStrArray DBFieldsName(AlfaStrArray aPropNames)
		{
			AlfaStrArray fields = new AlfaStrArray();
			for (int i = 0; i < aPropNames.Count; i++)
			{
				AlfaProperty prop = GetProperty(aPropNames[i]);
				if (prop == null)
					throw new AlfaCoreException(string.Format(Tr.Translate("The class {0} has no property {1}."), Name, aPropNames[i]));
				fields.Add(DBFieldName(prop));
			}
			return fields;
		}
	}
}
