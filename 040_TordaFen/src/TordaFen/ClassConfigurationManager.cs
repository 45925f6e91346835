using System;
using System.Collections;
using System.Linq;
using QuanoLix;
using TordaFen.ModelSource.ModelSourceServices;

namespace TordaFen
{
	public class ClassConfigurationManager
	{
		public const string TorlafenClassName = "ClassConfiguration";
		public const string XmlObject = "ClassConfigurationDef";

		private readonly ITorlafenDataSetService _datasetService;
		private readonly ITorlafenTransactionsService _transactionsService;
		private readonly ITorlafenClassInstancesService _instancesService;
		private readonly ITorlafenClassesService _classesService;
		private readonly IViewDefinitionsProviderService _viewDefProviderService;
		private readonly ITorlafenClassSettingsArrayService _classSettingsArrayService;
		private readonly ITorlafenClassesEnumeratorService _classEnumeratorService;
		private readonly IClassTraitsService _classTraitsService;
		private readonly IClassInstanceValuesService _instValuesService;

		public ClassConfigurationManager(ITorlafenContext aCntx) :
			this(aCntx.ModelSource, aCntx.ModelSource, aCntx.ModelSource, aCntx.ModelSource, aCntx.ModelSource.ViewManager, aCntx.ModelSource.ViewManager.ClassSettingsArray, aCntx.ModelSource.Classes, aCntx, aCntx)
		{ }

		protected ClassConfigurationArray classes = new ClassConfigurationArray();

		public ClassConfigurationManager(ITorlafenDataSetService datasetService, ITorlafenTransactionsService torlafenTransactionsService, ITorlafenClassInstancesService instancesService, ITorlafenClassesService classesService, IViewDefinitionsProviderService viewDefProviderService, ITorlafenClassSettingsArrayService classSettingsArrayService, ITorlafenClassesEnumeratorService classEnumeratorService, IClassTraitsService classTraitsService, IClassInstanceValuesService instValuesService)
		{
			_datasetService = datasetService;
			_transactionsService = torlafenTransactionsService;
			_instancesService = instancesService;
			_classesService = classesService;
			_viewDefProviderService = viewDefProviderService;
			_classSettingsArrayService = classSettingsArrayService;
			_classEnumeratorService = classEnumeratorService;
			_classTraitsService = classTraitsService;
			_instValuesService = instValuesService;
		}

		public ClassConfigurationArray Classes { get { return classes; } }

		/// <summary>
		/// Brings stored ClassConfiguration records in line with the configured class list: records
		/// whose class or stereotype is no longer configured, or whose class is gone from the
		/// metamodel, are deleted; configured classes without a record get a new instance. Returns
		/// the new instances and the settings of dropped configurations.
		/// </summary>
		public virtual Tuple<TorlafenInstArray, TorlafenClassSettingsArray> RescanClassConfigurations()
		{
			ReadConfigurationXml();
			TorlafenSql sql = new TorlafenSql(TorlafenClassName, "ClassName,Stereotype,ShowName", "ShowName");
			var ds = _datasetService.GetDataSet(sql);
			TorlafenInstArray newInstances = new TorlafenInstArray();
			TorlafenClassSettingsArray deletedSettings = new TorlafenClassSettingsArray();
			var bCommit = false;
			_transactionsService.StartInMemoryTransaction(true);
			try
			{
				// Appends or changes
				TorlafenStrArray configuredClasses = new TorlafenStrArray();

				// Walks the rows backwards because rows are removed inside the loop; going forward
				// would skip the row after each removal.
				for (var i = ds.Count - 1; i >= 0; i--)
				{
					string className = ds.GetString(i, "ClassName");
					string strStereotype = ds.GetString(i, "Stereotype");
					ClassConfiguration cc = null;
					// An empty Stereotype column marks the base class record, so it is matched by
					// name only; otherwise both name and stereotype must match.
					if (strStereotype == "")
					{
						cc = classes.FindByName(className);
					}
					else
					{
						cc = classes.FindByNameAndStereotype(className, strStereotype);
					}

					if (cc == null)
					{
						//Not found in current configuration, so delete the existing instance
						_instancesService.DeleteInstance(ds[i].Reference);
						ds.Rows.RemoveAt(i);
						// Collects the view settings of a dropped configuration into
						// deletedSettings so the caller can remove them as well; they are not
						// deleted here.
						_classSettingsArrayService.FindByClass(className, strStereotype, deletedSettings);
					}
					else
					{
						var cls = _classesService.FindClassByName(className);
						if (cls == null)
						{
							//Class is no longer in the metamodel, so delete the existing instance
							_instancesService.DeleteInstance(ds[i].Reference);
							ds.Rows.RemoveAt(i);
							continue;
						}

						if (strStereotype != "")
						{
							// Keys use the form "Class:Stereotype", the same form built from the
							// configuration list below, so a stored record and a configured entry
							// compare equal.
							configuredClasses.Add(className + ":" + strStereotype);
						}
						else
						{
							configuredClasses.Add(className);
						}
					}
				}

				// Sorting is not needed for Contains to work, so the order of this list has no
				// effect on which records are added.
				configuredClasses.Sort();
				for (var i = 0; i < classes.Count; i++)
				{
					var cc = classes[i];
					string name = cc.Name;
					if (cc.Stereotype != "")
					{
						name = name + ":" + cc.Stereotype;
					}
					if (!configuredClasses.Contains(name))
					{
						//We have to add a new configuration for the class cc
						var cls = _classesService.FindClassByName(cc.Name);
						if (cls == null)
						{
							//Class is in configuration but not in the current metamodel => skip the class
							continue;
						}

						// New instances are only created and returned, not saved here; the caller
						// is expected to persist newInstances.
						var inst = _instancesService.CreateInstance(_classesService.FindClassByName(TorlafenClassName));
						inst.PutValue("ClassName", cc.Name);
						inst.PutValue("Stereotype", cc.Stereotype);
						inst.PutValue("ShowName", cls.Caption);
						newInstances.Add(inst);
					}
				}
				// Set only after every step succeeds, so an exception ends the in-memory
				// transaction without committing the deletes or creates.
				bCommit = true;
			}
			finally
			{
				_transactionsService.EndInMemoryTransaction(bCommit);
			}

			return Tuple.Create<TorlafenInstArray, TorlafenClassSettingsArray>(newInstances, deletedSettings);
		}

		/// <summary>
		/// Rebuilds the in-memory class list from scratch. Classes named in the definition XML come
		/// first, in XML order; native classes not listed there are appended afterwards with one
		/// entry per stereotype. If no definition object exists the list stays empty, and native
		/// classes are not appended.
		/// </summary>
		public virtual void ReadConfigurationXml()
		{
			classes.Clear();
			var xmlObj = _viewDefProviderService.GetXmlObjectDef(XmlObject);
			if (xmlObj == null)
			{
				return;
			}

			var xmlStr = xmlObj.XmlDef;
			if (xmlStr != "")
			{
				ReadXml(xmlStr);
			}

			//Add the new classes to the end of the list
			foreach (var cls in _classEnumeratorService.EnumerateClasses().Where(cls => cls.Accessibility == TorlafenAccessibility.Native).Where(cls => classes.FindByName(cls.Name) == null))
			{
				var cc = new ClassConfiguration();
				cc.Name = cls.Name;
				classes.Add(cc);
				for (var si = 0; si < cls.Stereotypes.Count; si++)
				{
					var st = cls.Stereotypes[si];
					if (classes.FindByNameAndStereotype(cls.Name, st.Name) == null)
					{
						cc = new ClassConfiguration();
						cc.Name = cls.Name;
						cc.Stereotype = st.Name;
						classes.Add(cc);
					}
				}
			}
		}

		/// <summary>
		/// Parses the definition string and hands the first ClassConfigurationDef element to the
		/// element reader. Any end element reached at this level stops the parse.
		/// </summary>
		protected virtual void ReadXml(string aStr)
		{
			System.IO.MemoryStream memStream = null;
			System.IO.StreamWriter streamWriter = null;
			System.Xml.XmlTextReader xmlTextReader = null;
			try
			{
				memStream = new System.IO.MemoryStream();
				streamWriter = new System.IO.StreamWriter(memStream);

				streamWriter.Write(aStr);
				streamWriter.Flush();
				memStream.Position = 0;

				xmlTextReader = new System.Xml.XmlTextReader(memStream);
				// With the resolver set to null, external entities and DTDs named in the stored
				// XML are not fetched.
				xmlTextReader.XmlResolver = null;
				while (xmlTextReader.Read())
				{
					switch (xmlTextReader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							if (xmlTextReader.Name == XmlObject)
							{
								ReadXml(xmlTextReader);
							}
							break;
						case System.Xml.XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (memStream != null)
				{
					memStream.Close();
				}
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
				if (xmlTextReader != null)
				{
					xmlTextReader.Close();
				}
			}
		}

		/// <summary>
		/// Reads Class children of the current definition element up to its end tag. Only classes
		/// present in the metamodel are kept, each as a base entry followed by one entry per
		/// stereotype of the metamodel class.
		/// </summary>
		protected virtual void ReadXml(System.Xml.XmlTextReader reader)
		{
			int i;

			// Visiting the attributes reads nothing from them; MoveToElement below returns to the
			// element so IsEmptyElement is checked on the element itself.
			for (i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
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
					case System.Xml.XmlNodeType.Element:
						if (reader.Name == "Class")
						{  // <Class>
							// Class to configure is reference by the current class
							ClassConfiguration cc = new ClassConfiguration();
							cc.ReadXml(reader);
							TorlafenClass cls = _classesService.FindClassByName(cc.Name);
							if (cls != null)
							{
								ClassConfiguration newCc = new ClassConfiguration();
								newCc.Name = cc.Name;
								classes.Add(newCc);

								for (i = 0; i < cls.Stereotypes.Count; i++)
								{
									newCc = new ClassConfiguration();
									newCc.Name = cc.Name;
									newCc.Stereotype = cls.Stereotypes[i].Name;
									classes.Add(newCc);
								}
							}
						}
						break;
					case System.Xml.XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Returns the reference of the Torlafen object used to store class configuration properties.
		/// </summary>
		/// <param name="aClassName">The class name. For instance: 'IntegrationContract' or 'IntegrationContract:A'.</param>
		public virtual TorlafenReference GetConfigurationObject(string aClassName)
		{
			return GetConfigurationObject(aClassName, false);
		}

		/// <summary>
		/// Returns the reference of the Torlafen object used to store class configuration properties.
		/// </summary>
		/// <param name="aClassName">The class name. For instance: 'IntegrationContract' or 'IntegrationContract:A'.</param>
		/// <param name="bBaseClassObject">If the class name = Class:Stereotype then setting this parameter = true forces this function to retrieve only Class</param>
		public virtual TorlafenReference GetConfigurationObject(string aClassName, bool bBaseClassObject)
		{
			string stereotypeName = "";
			string className = TorlafenClass.ParseClassName(aClassName, ref stereotypeName);
			TorlafenSql sql = new TorlafenSql(TorlafenClassName, "");
			// The non-short-circuit | is harmless here since both operands are plain values.
			if (stereotypeName == "" | bBaseClassObject)
			{
				sql.Where = "(AND ClassName = '" + className + "' Stereotype IS NULL)";
			}
			else
			{
				sql.Where = "(AND ClassName = '" + className + "' Stereotype = '" + stereotypeName + "')";
			}
			TorlafenDataSet ds = _datasetService.GetDataSet(sql);
			// Returns TorlafenReference.Empty when no record matches; if several match, only the
			// first row is used.
			if (TorlafenDataSet.IsNullOrEmpty(ds))
			{
				return TorlafenReference.Empty;
			}
			else
			{
				return ds[0].Reference;
			}
		}

		/// <summary>
		/// Gets a TorlafenRefArray from the Torlafen Object that configures the TorlafenClass of the instance aInst.
		/// </summary>
		/// <param name="anInst">An instance of the TorlafenClass being configured.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual TorlafenRefArray GetConfRefArray(TorlafenInstance anInst, string propName)
		{
			string className = anInst.ClassAndStereotypeName;
			return GetConfRefArray(className, propName);
		}

		/// <summary>
		/// Gets a TorlafenRefArray from the Torlafen Object that configures the TorlafenClass of the Torlafen Object.
		/// </summary>
		/// <param name="objRef">An instance reference of the TorlafenClass being configured.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual TorlafenRefArray GetConfRefArray(TorlafenReference objRef, string propName)
		{
			TorlafenInstance inst = _instancesService.GetInstance(objRef);
			if (inst == null)
			{
				return new TorlafenRefArray();
			}
			else
			{
				return GetConfRefArray(inst, propName);
			}
		}

		/// <summary>
		/// Gets a TorlafenRefArray from the Torlafen Object that configures the TorlafenClass aClassName.
		/// </summary>
		/// <param name="aClassName">The class being configured. For instance: 'IntegrationContract' or 'IntegrationContract:A'.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual TorlafenRefArray GetConfRefArray(string aClassName, string propName)
		{
			string stereotypeName = "";
			string className = TorlafenClass.ParseClassName(aClassName, ref stereotypeName);
			TorlafenRefArray arr = new TorlafenRefArray();
			var confRef = GetConfigurationObject(aClassName);
			if (!confRef.IsEmpty)
			{
				if (propName == ClassConfigurationProperty.RoleTypes)
				{
					arr = GetRoleTypes51(confRef);
				}
				else
				{
					arr = _instValuesService.GetRefArrayValue(confRef, propName);
				}
			}

			// Falls back to the base class record only when the stereotype record is missing or
			// holds an empty list, so an empty list cannot override the base class values.
			if (arr.Count == 0 && stereotypeName != "")
			{
				confRef = GetConfigurationObject(className);
				if (!confRef.IsEmpty)
				{
					if (propName == ClassConfigurationProperty.RoleTypes)
					{
						arr = GetRoleTypes51(confRef);
					}
					else
					{
						arr = _instValuesService.GetRefArrayValue(confRef, propName);
					}
				}
			}
			return arr;
		}

		/// <summary>
		/// Loads one property's reference lists for many classes in a single query. The result maps
		/// each requested name to its stereotype list, or to the base class list when that is null
		/// or empty; a name with neither maps to null.
		/// </summary>
		public virtual Hashtable GetConfRefArrayMultipleClasses(TorlafenStrArray aClassNames, TorlafenRefArray ccRefs, string propName)
		{
			Hashtable result = new Hashtable();
			var refs = new TorlafenStrArray();
			// refs will contain the class names without the stereotype names
			for (var i = 0; i < aClassNames.Count; i++)
			{
				string className = aClassNames[i];
				string stereotypeName = "";
				string baseClassName = TorlafenClass.ParseClassName(className, ref stereotypeName);
				if (className != baseClassName)
				{
					//Use the class without a stereotype
					if (!refs.Contains(baseClassName))
						refs.Add(baseClassName);
				}
			}
			string strSql;
			TorlafenDataSet ds;
			Hashtable confValues;
			TorlafenRefArray confRefValues;
			TorlafenReference currentRef;
			
			const string sqlFmt = @" SELECT T.REFSTR, T.CLASSNAME, T.STEREOTYPE, T.TOREF FROM ( 
{0}
UNION 
{1}
 ) T ORDER BY T.REFSTR ";

			confValues = new Hashtable();

			// An IN list cannot be empty in SQL, so a single empty name is used, which matches no
			// class.
			if (refs.Count == 0)
			{
				refs.Add("");
			}

			if (ccRefs == null || ccRefs.Count == 0) 
			{
				ccRefs = new TorlafenRefArray();
				// Same reason: an empty reference keeps the second IN list valid while matching no
				// record.
				ccRefs.Add(TorlafenReference.Empty);
			}

			// Only propName is quote-escaped; the two IN lists come from ToString_NativeSql. The
			// first query covers base class records of the stereotyped names, the second the
			// records passed in ccRefs.
			strSql = string.Format(sqlFmt,
				$"SELECT C.REFSTR, C.CLASSNAME, C.STEREOTYPE, R.TOREF FROM CLASSCONFIGURATION C, RELATIONS R \r\n WHERE R.PROPERTY = '{propName.Replace("'", "''")}' AND R.FROMREF = C.REFSTR AND C.CLASSNAME IN {refs.ToString_NativeSql()} AND C.STEREOTYPE IS NULL \r\n ",
				$"SELECT C.REFSTR, C.CLASSNAME, C.STEREOTYPE, R.TOREF FROM CLASSCONFIGURATION C, RELATIONS R \r\n WHERE R.PROPERTY = '{propName.Replace("'", "''")}' AND R.FROMREF = C.REFSTR AND C.REFSTR IN {ccRefs.ToString_NativeSql()} \r\n "
				);

			ds = _datasetService.GetDataSetSql(strSql);
			confRefValues = new TorlafenRefArray();
			currentRef = TorlafenReference.Empty;
			string keyClassname = "";
			// Rows arrive sorted by REFSTR, so all targets of one record are consecutive. Each
			// time REFSTR changes, the collected list is copied under the previous record's key
			// and cleared.
			for (var i = 0; i < ds.Count; i++)
			{
				QuanoLix.TorlafenReference rowRef = ds.GetReference(i, "REFSTR");
				if (rowRef != currentRef && !string.IsNullOrEmpty(keyClassname))
				{
					TorlafenRefArray arrTemp = new TorlafenRefArray(confRefValues);
					confValues[keyClassname] = arrTemp;
					confRefValues.Clear();
				}

				currentRef = rowRef;
				QuanoLix.TorlafenReference toRef = ds.GetReference(i, "TOREF");
				var className = ds.GetString(i, "CLASSNAME");
				var stereoName = ds.GetString(i, "STEREOTYPE");
				if (!string.IsNullOrEmpty(stereoName)) 
				{ 
					className += ":" + stereoName;
				}
				keyClassname = className;
				confRefValues.Add(toRef);
			}

			// Stores the group left over after the last row, which the change check in the loop
			// never reaches.
			if (confRefValues.Count > 0) 
			{
				var arrTemp = new TorlafenRefArray(confRefValues);
				confValues[keyClassname] = arrTemp;
			}

			for (var i = 0; i < aClassNames.Count; i++)
			{
				var className = aClassNames[i];
				// This class name is always left out of the result, even if a configuration exists
				// for it.
				if (className == "GlobalIndicatorHost")
				{
					continue;
				}
				string stereotypeName = "";
				string baseClassName = TorlafenClass.ParseClassName(className, ref stereotypeName);
				//Use the class with a stereotype
				confRefValues = (TorlafenRefArray)confValues[className];
				if (confRefValues == null || confRefValues.Count == 0)
				{
					if (stereotypeName != "")
					{
						confRefValues = (TorlafenRefArray)confValues[baseClassName];
					}
				}
				result[className] = confRefValues;
			}
			
			return result;
		}

		/// <summary>
		/// Same lookup and base class fallback as the two-argument overload, but also returns in
		/// aConfigRef the record the list came from; after a fallback that is the base class
		/// record, or Empty if neither exists.
		/// </summary>
		public virtual TorlafenRefArray GetConfRefArray(string aClassName, string propName, ref TorlafenReference aConfigRef)
		{
			string stereotypeName = "";
			string className = TorlafenClass.ParseClassName(aClassName, ref stereotypeName);
			TorlafenRefArray arr = new TorlafenRefArray();
			aConfigRef = GetConfigurationObject(aClassName);
			if (!aConfigRef.IsEmpty)
			{
				if (propName == ClassConfigurationProperty.RoleTypes)
				{
					arr = GetRoleTypes51(aConfigRef);
				}
				else
				{
					arr = _instValuesService.GetRefArrayValue(aConfigRef, propName);
				}
			}

			if (arr.Count == 0 && stereotypeName != "")
			{
				aConfigRef = GetConfigurationObject(className);
				if (!aConfigRef.IsEmpty)
				{
					if (propName == ClassConfigurationProperty.RoleTypes)
					{
						arr = GetRoleTypes51(aConfigRef);
					}
					else
					{
						arr = _instValuesService.GetRefArrayValue(aConfigRef, propName);
					}
				}
			}
			return arr;
		}

		/// <summary>
		/// Gets a class configuration property value from the Torlafen Object that configures the TorlafenClass of the Torlafen Object.
		/// </summary>
		/// <param name="anObjRef">Reference to an Torlafen Object.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual TorlafenReference GetConfReference(TorlafenReference anObjRef, string propName)
		{
			TorlafenInstance inst = _instancesService.GetInstance(anObjRef);
			if (inst == null)
			{
				return TorlafenReference.Empty;
			}
			else
			{
				return GetConfReference(inst, propName);
			}
		}

		/// <summary>
		/// Gets a class configuration property value from the Torlafen Object that configures the TorlafenClass of the instance aInst.
		/// </summary>
		/// <param name="anInst">An instance of the TorlafenClass being configured.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual TorlafenReference GetConfReference(TorlafenInstance anInst, string propName)
		{
			string className = anInst.ClassAndStereotypeName;
			return GetConfReference(className, propName);
		}

		/// <summary>
		/// Gets a class configuration boolean property value from the Torlafen Object that configures the TorlafenClass of the instance aInst.
		/// </summary>
		/// <param name="anInst">An instance of the TorlafenClass being configured.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual bool GetConfBool(TorlafenInstance anInst, string propName)
		{
			string className = anInst.ClassAndStereotypeName;
			return GetConfBool(className, propName);
		}

		/// <summary>
		/// Gets a class configuration property value from the Torlafen Object that configures the TorlafenClass aClassName.
		/// </summary>
		/// <param name="aClassName">The class being configured. For instance: 'IntegrationContract' or 'IntegrationContract:A'.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual TorlafenReference GetConfReference(string aClassName, string propName)
		{
			string stereotypeName = "";
			string className = TorlafenClass.ParseClassName(aClassName, ref stereotypeName);
			var confObjRef = GetConfigurationObject(aClassName);
			TorlafenReference retRef = TorlafenReference.Empty;
			if (!confObjRef.IsEmpty)
			{
				retRef = _instValuesService.GetRefValue(confObjRef, propName);
			}

			// An Empty reference on the stereotype record counts as unset and triggers the base
			// class lookup.
			if (retRef.IsEmpty && stereotypeName != "")
			{
				confObjRef = GetConfigurationObject(className);
				if (!confObjRef.IsEmpty)
				{
					retRef = _instValuesService.GetRefValue(confObjRef, propName);
				}
			}
			return retRef;
		}

		/// <summary>
		/// Gets a class configuration boolean property value from the Torlafen Object that configures the TorlafenClass aClassName.
		/// </summary>
		/// <param name="aClassName">The class being configured. For instance: 'IntegrationContract' or 'IntegrationContract:A'.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual bool GetConfBool(string aClassName, string propName)
		{
			string stereotypeName = "";
			string className = TorlafenClass.ParseClassName(aClassName, ref stereotypeName);
			var confObjRef = GetConfigurationObject(aClassName);
			bool confValue = false;
			bool bHasProp = false;

			if (!confObjRef.IsEmpty)
			{
				// The fallback depends on whether the class has the property, not on its value, so
				// a stereotype record that has the property and holds false still wins over the
				// base class.
				bHasProp = _classTraitsService.HasProperty(aClassName, propName);

				if (bHasProp)
				{
					confValue = _instValuesService.GetBoolValue(confObjRef, propName);
				}
			}

			if (!bHasProp && stereotypeName != "")
			{
				confObjRef = GetConfigurationObject(className);
				if (!confObjRef.IsEmpty)
				{
					bHasProp = _classTraitsService.HasProperty(className, propName);

					if (bHasProp)
					{
						confValue = _instValuesService.GetBoolValue(confObjRef, propName);
					}
				}
			}
			return confValue;
		}

		// Gets RoleTypes from the classconfiguration created in version 5.1
		protected virtual TorlafenRefArray GetRoleTypes51(TorlafenReference aConfObjRef)
		{
			TorlafenSql sql = new TorlafenSql("RoleType", "RoleType.Name", "RoleType.Name");
			sql.Join = " INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.RefStr INNERJOIN ClassConfiguration ON RoleTypeConfig.ClassConfiguration = ClassConfiguration.RefStr";
			sql.Where = " ClassConfiguration.RefStr = " + aConfObjRef.ToSqlString();
			TorlafenDataSet ds = _datasetService.GetDataSet(sql);
			if (TorlafenDataSet.IsNullOrEmpty(ds))
			{
				return new TorlafenRefArray();
			}
			return ds.GetRowsReferences();
		}

		/// <summary>
		/// Replaces each stored ShowName with the translated class caption, plus " : " and the
		/// stereotype caption for stereotype records, then sorts by it. Rows whose class or
		/// stereotype is missing from the metamodel keep their stored ShowName.
		/// </summary>
		public static TorlafenDataSet GetClassConfigurationDataSet(ITorlafenDataSetService datasetService, ITorlafenClassesService classesService)
		{
			TorlafenSql sql = new TorlafenSql(TorlafenClassName, "ShowName,ClassName,Stereotype", "ShowName,Stereotype");
			TorlafenDataSet ds =  datasetService.GetDataSet(sql);
			var showNamesIdx = ds.GetColIndex("ShowName");
			for (var i = 0; i < ds.Count; i++)
			{
				string className = ds.GetString(i, "ClassName");
				TorlafenClass cls = classesService.FindClassByName(className);
				if (cls == null)
				{
					continue;
				}

				var showName = Tr.TranslateMM(cls.Caption);
				var strStereotype = ds.GetString(i, "Stereotype");
				if (strStereotype != "")
				{
					TorlafenStereotype st = cls.Stereotypes.Find(strStereotype);
					if (st == null)
					{
						continue;
					}
					showName += " : " + Tr.TranslateMM(st.Caption);
				}
				TorlafenValue val = new TorlafenStrValue(showName);
				ds[i][showNamesIdx].Set(val);
			}
			// The sort keys from the query are cleared first so that only the translated ShowName
			// decides the order.
			ds.SortColumns.Clear();
			ds.SortByColumn("ShowName", false);
			ds.Info = new TorlafenDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Class Configuration"), showNamesIdx);

			return ds;
		}

		public static TorlafenDataSet GetClassConfigurationDataSet(ITorlafenContext aCntx)
		{
			return GetClassConfigurationDataSet(aCntx.ModelSource, aCntx.ModelSource);
		}
	}
}
