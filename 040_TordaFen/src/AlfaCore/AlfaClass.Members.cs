using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The operations, keys and capabilities of a meta-model class, its relation kinds and the
	/// executor of its code assembly.
	/// </summary>
	public partial class AlfaClass : IAlfaMethodContainer
	{
		private ClassOperations operations = new ClassOperations();
		private List<AlfaClassKey> keys = new List<AlfaClassKey>();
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
		public List<AlfaClassKey> Keys
		{
			get { return keys; }
			set { keys = value ?? new List<AlfaClassKey>(); }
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
	}
}
