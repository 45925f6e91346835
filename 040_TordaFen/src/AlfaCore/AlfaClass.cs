using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A class of the meta-model: its name, captions, database table, stereotypes, its own and
	/// inherited properties and its place in the class hierarchy.
	/// </summary>
	public partial class AlfaClass : IComparable, IIxviDexInfo
	{
		/// <summary>Stands for "no class"; compared by reference.</summary>
		public static readonly AlfaClass Null = new AlfaClass();

		/// <summary>Separates the class name from the stereotype in a full class name ("Class:Stereotype").</summary>
		public const char StereotypeSeparator = ':';

		private string name = "";
		private string caption = "";
		private string captionPlural = "";
		private string techName = "";
		private string dbTableName = "";
		private string auditTableName = "";
		private string guid = "";
		private string comment = "";
		private string hint = "";
		private string idPrefix = "";
		private string rightsPath = "";
		private string assemblyName = "";
		private string assemblyClass = "";
		private string parentNames = "";
		private int id;
		private bool bHasTable = true;
		private bool bAudit;
		private bool bChanged;
		private bool bHasMandates;
		private AlfaPropertyArray properties = new AlfaPropertyArray();
		private AlfaPropertyArray globalProperties = new AlfaPropertyArray();
		private AlfaStereotypeArray stereotypes = new AlfaStereotypeArray();
		private AlfaClassArray parents = new AlfaClassArray();
		private AlfaClassArray children = new AlfaClassArray();
		private IntegrityInfoArray integrityInfo = new IntegrityInfoArray();
		private ClassRelationInfoArray relationsInfo = new ClassRelationInfoArray();
		private PropertyAnonymizationInfoArray propertyAnonymization = new PropertyAnonymizationInfoArray();
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private AlfaMethodArray methods = new AlfaMethodArray();
		private Dictionary<string, AlfaProperty> propertyHash;

		public AlfaClass()
		{
		}

		public AlfaClass(string aName, int anId)
		{
			name = aName;
			id = anId;
		}

		#region Attributes

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>The caption; falls back to the name when none is set.</summary>
		public string Caption
		{
			get { return string.IsNullOrEmpty(caption) ? name : caption; }
			set { caption = value; }
		}

		/// <summary>The caption as stored, without falling back to the name.</summary>
		public string CaptionRealValue
		{
			get { return caption; }
			set { caption = value; }
		}

		public string CaptionPlural
		{
			get { return captionPlural; }
			set { captionPlural = value; }
		}

		/// <summary>The technical name; falls back to the name when none is set.</summary>
		public string TechName
		{
			get { return string.IsNullOrEmpty(techName) ? name : techName; }
			set { techName = value; }
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public string Comment
		{
			get { return comment; }
			set { comment = value; }
		}

		public string Hint
		{
			get { return hint; }
			set { hint = value; }
		}

		public string IDPrefix
		{
			get { return idPrefix; }
			set { idPrefix = value; }
		}

		/// <summary>The property path whose value decides the rights of an instance; empty for none.</summary>
		public string RightsPath
		{
			get { return rightsPath; }
			set { rightsPath = value; }
		}

		public string AssemblyName
		{
			get { return assemblyName; }
			set { assemblyName = value; }
		}

		public string AssemblyClass
		{
			get { return assemblyClass; }
			set { assemblyClass = value; }
		}

		public bool HasTable
		{
			get { return bHasTable; }
			set { bHasTable = value; }
		}

		public bool Audit
		{
			get { return bAudit; }
			set { bAudit = value; }
		}

		public bool Changed
		{
			get { return bChanged; }
			set { bChanged = value; }
		}

		public bool HasMandates
		{
			get { return bHasMandates; }
			set { bHasMandates = value; }
		}

		public bool HasInMemInstances { get; set; }

		public bool HasDesignInfo { get; set; }

		public bool EnableInstanceTranslation { get; set; }

		/// <summary>
		/// Apply Base Integrity: the drivers' delete triggers also delete the relations (RELATIONS
		/// rows) from and to a deleted instance of the class.
		/// </summary>
		public bool AutoRefIntegrity { get; set; }

		public bool IsInstanceAutoTranslatable { get; set; }

		public bool ShouldBeAnonymized { get; set; }

		public bool? StatutoryLanguage { get; set; }

		public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Public;

		public Visibility Visibility { get; set; } = default(Visibility);

		public AnalysisIntentMode AnalysisIntentMode { get; set; }

		/// <summary>
		/// Other names of the class, comma-separated (the designer's "Alias"); the chat bot's
		/// analysis intent also recognises the class by them.
		/// </summary>
		public string Alias { get; set; } = "";

		/// <summary>The lowest (negative) id handed to an instance that is not stored yet.</summary>
		public long MinId { get; set; }

		public AlfaCodeExecutor CodeExecutor { get; set; }

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}

		public AlfaMethodArray Methods
		{
			get { return methods; }
		}

		#endregion

		#region Database names

		/// <summary>The table of the class; the technical name when none is set.</summary>
		public string DBTableName
		{
			get { return string.IsNullOrEmpty(dbTableName) ? TechName : dbTableName; }
			set { dbTableName = value; }
		}

		/// <summary>
		/// The audit table of the class; when none is set, the table name with the audit suffix
		/// (DBAuditManager.AuditTableSuffix, the table the audit archive and restore use).
		/// </summary>
		public string AuditTableName
		{
			get { return string.IsNullOrEmpty(auditTableName) ? DBTableName + DBAuditManager.AuditTableSuffix : auditTableName; }
			set { auditTableName = value; }
		}

		/// <summary>The table a rebuild copies the data into before it replaces the class table.</summary>
		public string DBTempTableName
		{
			get { return DBTableName + "_TMP"; }
		}

		/// <summary>The audit table a rebuild copies the audit data into.</summary>
		public string AuditTempTableName
		{
			get { return AuditTableName + "_TMP"; }
		}

		/// <summary>The name of the primary key constraint of the class table.</summary>
		public string DBPrimaryKey
		{
			get { return "PK_" + DBTableName; }
		}

		/// <summary>The column of a property in the class table.</summary>
		public string DBFieldName(AlfaProperty aProp)
		{
			return aProp.TechName;
		}

		public string DBFieldName(string aPropName)
		{
			AlfaProperty prop = GetProperty(aPropName);
			return prop != null ? DBFieldName(prop) : aPropName;
		}

		#endregion

		#region Hierarchy

		public AlfaClassArray Parents
		{
			get { return parents; }
		}

		public AlfaClassArray Children
		{
			get { return children; }
		}

		/// <summary>
		/// The names of the direct parents, comma-separated. Before the parents are linked (a
		/// class read from XML or set by name) these are the names given, which the model source
		/// resolves on its rescan.
		/// </summary>
		public string ParentNames
		{
			get
			{
				if (parents.Count == 0)
					return parentNames;
				string res = "";
				for (int i = 0; i < parents.Count; i++)
					res += (i > 0 ? "," : "") + parents[i].Name;
				return res;
			}
			set { parentNames = value ?? ""; }
		}

		public AlfaStrArray GetParentNames()
		{
			AlfaStrArray res = new AlfaStrArray();
			for (int i = 0; i < parents.Count; i++)
				res.Add(parents[i].Name);
			return res;
		}

		public bool HasParents()
		{
			return parents.Count > 0;
		}

		public void AddParent(AlfaClass aParent)
		{
			if (aParent == null || parents.Contains(aParent))
				return;
			parents.Add(aParent);
			if (!aParent.children.Contains(this))
				aParent.children.Add(this);
		}

		/// <summary>True when the class is named so or has such an ancestor.</summary>
		public bool HasParent(string aClassName)
		{
			if (string.Equals(name, aClassName, StringComparison.OrdinalIgnoreCase))
				return true;
			for (int i = 0; i < parents.Count; i++)
				if (parents[i].HasParent(aClassName))
					return true;
			return false;
		}

		/// <summary>Adds the class itself, then every ancestor once, nearest first.</summary>
		public void GetAllParents(AlfaClassArray anArray)
		{
			anArray.Adjoin(this);
			for (int i = 0; i < parents.Count; i++)
				anArray.Adjoin(parents[i]);
			for (int i = 0; i < parents.Count; i++)
				parents[i].GetAllParents(anArray);
		}

		/// <summary>Adds every descendant once, nearest first.</summary>
		public void GetAllChildren(AlfaClassArray anArray)
		{
			for (int i = 0; i < children.Count; i++)
				anArray.Adjoin(children[i]);
			for (int i = 0; i < children.Count; i++)
				children[i].GetAllChildren(anArray);
		}

		#endregion

		#region Stereotypes

		public AlfaStereotypeArray Stereotypes
		{
			get { return stereotypes; }
			set { stereotypes = value ?? new AlfaStereotypeArray(); }
		}

		public bool HasStereotypes
		{
			get { return stereotypes.Count > 0; }
		}

		/// <summary>The index of a stereotype by name; -1 when the class has none of that name.</summary>
		public int GetStereotypeIndex(string aName)
		{
			if (string.IsNullOrEmpty(aName))
				return -1;
			for (int i = 0; i < stereotypes.Count; i++)
				if (stereotypes[i].Name.CompareTo(aName) == 0)
					return i;
			return -1;
		}

		/// <summary>
		/// The ID prefix of the class's objects of that stereotype: the stereotype's own when it has
		/// one, else the class's (as a new instance gets its ID).
		/// </summary>
		public string GetIDPrefix(string aStereotypeName)
		{
			int index = GetStereotypeIndex(aStereotypeName);
			if (index >= 0 && !string.IsNullOrEmpty(stereotypes[index].IDPrefix))
				return stereotypes[index].IDPrefix;
			return IDPrefix;
		}

		/// <summary>The stereotype name at an index; "" for -1 or an index out of range.</summary>
		public string GetStereotypeName(int anIndex)
		{
			if (anIndex < 0 || anIndex >= stereotypes.Count)
				return "";
			return stereotypes[anIndex].Name;
		}

		/// <summary>Joins a class name and a stereotype as "Class:Stereotype"; the bare name without a stereotype.</summary>
		public static string ToFullClassName(string aClassName, string aStereotype)
		{
			if (string.IsNullOrEmpty(aStereotype))
				return aClassName;
			return aClassName + StereotypeSeparator + aStereotype;
		}

		/// <summary>Splits "Class:Stereotype"; returns the class name and sets the stereotype ("" when none).</summary>
		public static string ParseClassName(string aFullName, ref string aStereotype)
		{
			aStereotype = "";
			if (string.IsNullOrEmpty(aFullName))
				return aFullName;
			int pos = aFullName.IndexOf(StereotypeSeparator);
			if (pos < 0)
				return aFullName;
			aStereotype = aFullName.Substring(pos + 1);
			return aFullName.Substring(0, pos);
		}

		public static (string ClassName, string StereotypeName) ParseClassName(string aFullName)
		{
			string stereotype = "";
			string className = ParseClassName(aFullName, ref stereotype);
			return (className, stereotype);
		}

		#endregion

		#region Properties

		/// <summary>The properties declared by this class.</summary>
		public AlfaPropertyArray Properties
		{
			get { return properties; }
		}

		/// <summary>The properties of the class and of all its parents, built by CreateGlobalProperties.</summary>
		public AlfaPropertyArray GlobalProperties
		{
			get { return globalProperties; }
		}

		/// <summary>The global properties that are public.</summary>
		public AlfaPropertyArray PublicProperties
		{
			get
			{
				AlfaPropertyArray res = new AlfaPropertyArray();
				foreach (AlfaProperty prop in globalProperties)
					if (prop.IsPublic)
						res.Add(prop);
				return res;
			}
		}

		/// <summary>True when the class or one of its parents has a public property.</summary>
		public bool HasPublicProperties
		{
			get
			{
				foreach (AlfaProperty prop in globalProperties)
					if (prop.IsPublic)
						return true;
				return false;
			}
		}

		public AlfaStrArray PublicPropertyNames
		{
			get
			{
				AlfaStrArray res = new AlfaStrArray();
				foreach (AlfaProperty prop in PublicProperties)
					res.Add(prop.Name);
				return res;
			}
		}

		/// <summary>
		/// The names of the public and protected properties that hold a value of their own (no
		/// reference or relation), as an object selector searches them.
		/// </summary>
		public AlfaStrArray PublicProtectedScalarPropertyNames
		{
			get
			{
				AlfaStrArray res = new AlfaStrArray();
				foreach (AlfaProperty prop in globalProperties)
					if ((prop.IsPublic || prop.IsProtected) && !prop.IsReference())
						res.Add(prop.Name);
				return res;
			}
		}

		public void AddProperty(AlfaProperty aProp)
		{
			properties.Add(aProp);
			propertyHash = null;
		}

		/// <summary>Rebuilds the global properties: the parents' global properties first, then the own ones.</summary>
		public void CreateGlobalProperties()
		{
			globalProperties.Clear();
			for (int i = 0; i < parents.Count; i++)
			{
				foreach (AlfaProperty prop in parents[i].GlobalProperties)
					if (globalProperties.Find(prop.Name) == null)
						globalProperties.Add(prop);
			}
			foreach (AlfaProperty prop in properties)
			{
				int index = globalProperties.FindIndex(p => p.Name == prop.Name);
				if (index >= 0)
					globalProperties[index] = prop;
				else
					globalProperties.Add(prop);
			}
			CreatePropertyHash();
		}

		/// <summary>Rebuilds the global properties, and those of the descendants when asked.</summary>
		public void RescanProperties(bool bWithChildren)
		{
			CreateGlobalProperties();
			if (bWithChildren)
				for (int i = 0; i < children.Count; i++)
					children[i].RescanProperties(true);
		}

		/// <summary>Indexes the global properties by name, case-insensitive.</summary>
		public void CreatePropertyHash()
		{
			Dictionary<string, AlfaProperty> hash = new Dictionary<string, AlfaProperty>(StringComparer.OrdinalIgnoreCase);
			foreach (AlfaProperty prop in globalProperties)
				if (!hash.ContainsKey(prop.Name))
					hash.Add(prop.Name, prop);
			propertyHash = hash;
		}

		/// <summary>
		/// A global property by name (case-insensitive), else the property of the intrinsic column of
		/// that name (REFSTR, ALFA_INSTID, ...: queries select them, pickers list REFSTR first); null
		/// when the class has neither.
		/// </summary>
		public AlfaProperty GetProperty(string aPropName)
		{
			if (aPropName == null)
				return null;
			if (propertyHash == null || propertyHash.Count != globalProperties.Count)
				CreatePropertyHash();
			AlfaProperty prop;
			return propertyHash.TryGetValue(aPropName, out prop) ? prop : GetClassIntrinsicProperty(aPropName);
		}

		/// <summary>
		/// The properties named in the comma-separated list, in the list's order, each once;
		/// names the class does not have are left out.
		/// </summary>
		public AlfaPropertyArray GetPropertyArrayByNames(string aPropNames)
		{
			AlfaPropertyArray props = new AlfaPropertyArray();
			if (string.IsNullOrEmpty(aPropNames))
				return props;
			foreach (string name in aPropNames.Split(','))
			{
				AlfaProperty prop = GetProperty(name.Trim());
				if (prop != null && !props.Contains(prop))
					props.Add(prop);
			}
			return props;
		}

		public AlfaProperty GetProperty(int anIndex)
		{
			return anIndex >= 0 && anIndex < globalProperties.Count ? globalProperties[anIndex] : null;
		}

		public bool HasProperty(string aPropName)
		{
			return GetProperty(aPropName) != null;
		}

		/// <summary>The position of a property in the global properties; -1 when not found.</summary>
		public int GetPropertyIndex(string aPropName)
		{
			return globalProperties.FindIndex(p => string.Equals(p.Name, aPropName, StringComparison.OrdinalIgnoreCase));
		}

		public AlfaProperty GetPropertyByGuid(string aGuid)
		{
			if (string.IsNullOrEmpty(aGuid))
				return null;
			return globalProperties.Find(p => p.Guid == aGuid);
		}

		public AlfaProperty GetPropertyByTechName(string aTechName)
		{
			return globalProperties.Find(p => string.Equals(p.TechName, aTechName, StringComparison.OrdinalIgnoreCase));
		}

		public AlfaProperty GetPropertyByAlias(string anAlias)
		{
			return globalProperties.Find(p => string.Equals(p.Alias, anAlias, StringComparison.OrdinalIgnoreCase));
		}

		public IEnumerable<string> GetPropertiesNames()
		{
			foreach (AlfaProperty prop in globalProperties)
				yield return prop.Name;
		}

		public AlfaStrArray GetGlobalPropertiesNames()
		{
			AlfaStrArray res = new AlfaStrArray();
			foreach (AlfaProperty prop in globalProperties)
				res.Add(prop.Name);
			return res;
		}

		/// <summary>The caption of a property; the name when it has none or does not exist. Plain gives the caption untouched.</summary>
		public string GetPropertyCaption(string aPropName, bool bPlain = false)
		{
			AlfaProperty prop = GetProperty(aPropName);
			return prop != null ? GetPropertyCaption(prop, bPlain) : aPropName;
		}

		public string GetPropertyCaption(AlfaProperty aProp, bool bPlain = false)
		{
			if (aProp == null)
				return "";
			return string.IsNullOrEmpty(aProp.Caption) ? aProp.Name : aProp.Caption;
		}

		public string GetPropertyHint(string aPropName)
		{
			return GetPropertyHint(GetProperty(aPropName));
		}

		public string GetPropertyHint(AlfaProperty aProp)
		{
			return aProp != null ? aProp.Hint : "";
		}

		public bool IsPropertyMandatory(string aPropName)
		{
			AlfaProperty prop = GetProperty(aPropName);
			return prop != null && prop.Mandatory;
		}

		public bool IsPropertyTranslatable(string aPropName)
		{
			AlfaProperty prop = GetProperty(aPropName);
			return prop != null && prop.IsTranslatable;
		}

		public bool IsPropertyAutoTranslatable(string aPropName)
		{
			AlfaProperty prop = GetProperty(aPropName);
			return prop != null && prop.IsAutoTranslatable;
		}

		public bool HasTranslatableProperties
		{
			get { return globalProperties.Exists(p => p.IsTranslatable); }
		}

		public bool HasAutoTranslatableProperties
		{
			get { return globalProperties.Exists(p => p.IsAutoTranslatable); }
		}

		public bool GetEffectiveHasRichText(string aPropName)
		{
			return GetEffectiveHasRichText(GetProperty(aPropName));
		}

		public bool GetEffectiveHasRichText(AlfaProperty aProp)
		{
			return aProp != null && aProp.HasRichText;
		}

		public PropAccessRight GetPropAccessRight(string aPropName)
		{
			AlfaProperty prop = GetProperty(aPropName);
			return prop != null ? prop.AccessRight : default(PropAccessRight);
		}

		public bool EnablePropertyForDataCaptureTemplates(string aPropName)
		{
			AlfaProperty prop = GetProperty(aPropName);
			return prop != null && prop.EnableForDataCaptureTemplates;
		}

		/// <summary>True when the class has the REFSTR column that stores references to other objects.</summary>
		public bool HasRefSupport()
		{
			return HasProperty("REFSTR");
		}

		public bool IsPublic()
		{
			return Accessibility == AlfaAccessibility.Public;
		}

		public IntegrityInfoArray IntegrityInfo
		{
			get { return integrityInfo; }
		}

		/// <summary>The integrity information of the class and of all its parents.</summary>
		public IntegrityInfoArray GetFullIntegrityInfo()
		{
			IntegrityInfoArray res = new IntegrityInfoArray();
			res.AddRange(integrityInfo);
			for (int i = 0; i < parents.Count; i++)
				res.AddRange(parents[i].GetFullIntegrityInfo());
			return res;
		}

		public ClassRelationInfoArray RelationsInfo
		{
			get { return relationsInfo; }
		}

		public PropertyAnonymizationInfoArray PropertyAnonymization
		{
			get { return propertyAnonymization; }
		}

		public AlfaMethod FindMethodByType(string aType)
		{
			for (int i = 0; i < methods.Count; i++)
				if (methods[i].Type == aType)
					return methods[i];
			return null;
		}

		#endregion

		#region Instances

		/// <summary>A new instance of this class with a new GUID and the default values of all global properties.</summary>
		public AlfaInstance CreateInstance(long anId)
		{
			AlfaInstance inst = new AlfaInstance();
			inst.Class = this;
			inst.Id = checked((int)anId);
			inst.ClassId = id;
			inst.CreateGuid();
			foreach (AlfaProperty prop in globalProperties)
				inst.Properties.Add(prop.CopyDefaultValue());
			return inst;
		}

		/// <summary>A new instance of this class with the given id and GUID (as read from the class's table).</summary>
		public AlfaInstance CreateInstance(long anId, string aGuid)
		{
			AlfaInstance inst = CreateInstance(anId);
			inst.Guid = aGuid;
			return inst;
		}

		/// <summary>The steps that turn this class's table into the one of aNewClass.</summary>
		public AlfaClassRebuildPlan CreateRebuildPlan(AlfaClass aNewClass)
		{
			AlfaClassRebuildPlan plan = new AlfaClassRebuildPlan(this, aNewClass);
			foreach (AlfaProperty oldProp in globalProperties)
			{
				AlfaProperty newProp = aNewClass.GetPropertyByGuid(oldProp.Guid) ?? aNewClass.GetProperty(oldProp.Name);
				if (newProp == null)
					plan.Add(new AlfaClassRebuildItem(oldProp, null, AlfaClassRebuildOperation.DeleteAttribute));
				else if (newProp.Type != oldProp.Type)
					plan.Add(new AlfaClassRebuildItem(oldProp, newProp, AlfaClassRebuildOperation.ChangePropertyType));
				else if (newProp.Name != oldProp.Name)
					plan.Add(new AlfaClassRebuildItem(oldProp, newProp, AlfaClassRebuildOperation.RenameAttribute));
			}
			foreach (AlfaProperty newProp in aNewClass.GlobalProperties)
			{
				if (GetPropertyByGuid(newProp.Guid) == null && GetProperty(newProp.Name) == null)
					plan.Add(new AlfaClassRebuildItem(null, newProp, AlfaClassRebuildOperation.AddAttribute));
			}
			return plan;
		}

		#endregion

		/// <summary>Copies the definition of another class (not its hierarchy).</summary>
		public void Set(AlfaClass aClass)
		{
			name = aClass.name;
			caption = aClass.caption;
			captionPlural = aClass.captionPlural;
			techName = aClass.techName;
			dbTableName = aClass.dbTableName;
			auditTableName = aClass.auditTableName;
			guid = aClass.guid;
			comment = aClass.comment;
			hint = aClass.hint;
			idPrefix = aClass.idPrefix;
			rightsPath = aClass.rightsPath;
			assemblyName = aClass.assemblyName;
			assemblyClass = aClass.assemblyClass;
			id = aClass.id;
			bHasTable = aClass.bHasTable;
			bAudit = aClass.bAudit;
			bHasMandates = aClass.bHasMandates;
			CanChangeMandates = aClass.CanChangeMandates;
			CanChangeDataCaptureBehavior = aClass.CanChangeDataCaptureBehavior;
			EnableForDataCaptureTemplates = aClass.EnableForDataCaptureTemplates;
			EssentialForUseCases = aClass.EssentialForUseCases;
			EnableInstanceTranslation = aClass.EnableInstanceTranslation;
			IsInstanceAutoTranslatable = aClass.IsInstanceAutoTranslatable;
			PropertyAutomatedTranslation = new PropertyAutoTrInfoArray();
			PropertyAutomatedTranslation.AddRange(aClass.PropertyAutomatedTranslation);
			ShouldBeAnonymized = aClass.ShouldBeAnonymized;
			StatutoryLanguage = aClass.StatutoryLanguage;
			Accessibility = aClass.Accessibility;
			Visibility = aClass.Visibility;
			AnalysisIntentMode = aClass.AnalysisIntentMode;
			Alias = aClass.Alias;
			techInfo = new IxviDexInfo(aClass.techInfo);
			stereotypes.Set(aClass.stereotypes);
			properties.Clear();
			properties.AddRange(aClass.properties);
			globalProperties.Clear();
			globalProperties.AddRange(aClass.globalProperties);
			propertyHash = null;
		}

		public int CompareTo(object obj)
		{
			AlfaClass other = obj as AlfaClass;
			return other == null ? 1 : string.Compare(name, other.name, StringComparison.Ordinal);
		}

		public override string ToString()
		{
			return name;
		}
	}
}
