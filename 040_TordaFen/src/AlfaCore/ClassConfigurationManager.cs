using System;
using System.Collections;
using System.Linq;
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore
{
	public class ClassConfigurationManager
	{
		public const string AlfaClassName = "ClassConfiguration";
		public const string XmlObject = "ClassConfigurationDef";

		private readonly IAlfaDataSetService _datasetService;
		private readonly IAlfaTransactionsService _transactionsService;
		private readonly IAlfaClassInstancesService _instancesService;
		private readonly IAlfaClassesService _classesService;
		private readonly IViewDefinitionsProviderService _viewDefProviderService;
		private readonly IAlfaClassSettingsArrayService _classSettingsArrayService;
		private readonly IAlfaClassesEnumeratorService _classEnumeratorService;
		private readonly IClassTraitsService _classTraitsService;
		private readonly IClassInstanceValuesService _instValuesService;

		public ClassConfigurationManager(IAlfaContext aCntx) :
			this(aCntx.ModelSource, aCntx.ModelSource, aCntx.ModelSource, aCntx.ModelSource, aCntx.ModelSource.ViewManager, aCntx.ModelSource.ViewManager.ClassSettingsArray, aCntx.ModelSource.Classes, aCntx, aCntx)
		{ }

		protected ClassConfigurationArray classes = new ClassConfigurationArray();

		public ClassConfigurationManager(IAlfaDataSetService datasetService, IAlfaTransactionsService alfaTransactionsService, IAlfaClassInstancesService instancesService, IAlfaClassesService classesService, IViewDefinitionsProviderService viewDefProviderService, IAlfaClassSettingsArrayService classSettingsArrayService, IAlfaClassesEnumeratorService classEnumeratorService, IClassTraitsService classTraitsService, IClassInstanceValuesService instValuesService)
		{
			_datasetService = datasetService;
			_transactionsService = alfaTransactionsService;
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
		public virtual Tuple<AlfaInstArray, AlfaClassSettingsArray> RescanClassConfigurations()
		{
			ReadConfigurationXml();
			AlfaSql sql = new AlfaSql(AlfaClassName, "ClassName,Stereotype,ShowName", "ShowName");
			var ds = _datasetService.GetDataSet(sql);
			AlfaInstArray newInstances = new AlfaInstArray();
			AlfaClassSettingsArray deletedSettings = new AlfaClassSettingsArray();
			var bCommit = false;
			_transactionsService.StartInMemoryTransaction(true);
			try
			{
				// Appends or changes
				AlfaStrArray configuredClasses = new AlfaStrArray();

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
						var inst = _instancesService.CreateInstance(_classesService.FindClassByName(AlfaClassName));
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

			return Tuple.Create<AlfaInstArray, AlfaClassSettingsArray>(newInstances, deletedSettings);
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
			foreach (var cls in _classEnumeratorService.EnumerateClasses().Where(cls => cls.Accessibility == AlfaAccessibility.Native).Where(cls => classes.FindByName(cls.Name) == null))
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
							AlfaClass cls = _classesService.FindClassByName(cc.Name);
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
		public virtual AlfaReference GetConfigurationObject(string aClassName)
		{
			return GetConfigurationObject(aClassName, false);
		}

		/// <summary>
		/// Returns the reference of the Torlafen object used to store class configuration properties.
		/// </summary>
		/// <param name="aClassName">The class name. For instance: 'IntegrationContract' or 'IntegrationContract:A'.</param>
		/// <param name="bBaseClassObject">If the class name = Class:Stereotype then setting this parameter = true forces this function to retrieve only Class</param>
		public virtual AlfaReference GetConfigurationObject(string aClassName, bool bBaseClassObject)
		{
			string stereotypeName = "";
			string className = AlfaClass.ParseClassName(aClassName, ref stereotypeName);
			AlfaSql sql = new AlfaSql(AlfaClassName, "");
			// The non-short-circuit | is harmless here since both operands are plain values.
			if (stereotypeName == "" | bBaseClassObject)
			{
				sql.Where = "(AND ClassName = '" + className + "' Stereotype IS NULL)";
			}
			else
			{
				sql.Where = "(AND ClassName = '" + className + "' Stereotype = '" + stereotypeName + "')";
			}
			AlfaDataSet ds = _datasetService.GetDataSet(sql);
			// Returns TorlafenReference.Empty when no record matches; if several match, only the
			// first row is used.
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return AlfaReference.Empty;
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
		public virtual AlfaRefArray GetConfRefArray(AlfaInstance anInst, string propName)
		{
			string className = anInst.ClassAndStereotypeName;
			return GetConfRefArray(className, propName);
		}

		/// <summary>
		/// Gets a TorlafenRefArray from the Torlafen Object that configures the TorlafenClass of the Torlafen Object.
		/// </summary>
		/// <param name="objRef">An instance reference of the TorlafenClass being configured.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual AlfaRefArray GetConfRefArray(AlfaReference objRef, string propName)
		{
			AlfaInstance inst = _instancesService.GetInstance(objRef);
			if (inst == null)
			{
				return new AlfaRefArray();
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
		public virtual AlfaRefArray GetConfRefArray(string aClassName, string propName)
		{
			string stereotypeName = "";
			string className = AlfaClass.ParseClassName(aClassName, ref stereotypeName);
			AlfaRefArray arr = new AlfaRefArray();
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
		public virtual Hashtable GetConfRefArrayMultipleClasses(AlfaStrArray aClassNames, AlfaRefArray ccRefs, string propName)
		{
			Hashtable result = new Hashtable();
			var refs = new AlfaStrArray();
			// refs will contain the class names without the stereotype names
			for (var i = 0; i < aClassNames.Count; i++)
			{
				string className = aClassNames[i];
				string stereotypeName = "";
				string baseClassName = AlfaClass.ParseClassName(className, ref stereotypeName);
				if (className != baseClassName)
				{
					//Use the class without a stereotype
					if (!refs.Contains(baseClassName))
						refs.Add(baseClassName);
				}
			}
			string strSql;
			AlfaDataSet ds;
			Hashtable confValues;
			AlfaRefArray confRefValues;
			AlfaReference currentRef;
			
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
				ccRefs = new AlfaRefArray();
				// Same reason: an empty reference keeps the second IN list valid while matching no
				// record.
				ccRefs.Add(AlfaReference.Empty);
			}

			// Only propName is quote-escaped; the two IN lists come from ToString_NativeSql. The
			// first query covers base class records of the stereotyped names, the second the
			// records passed in ccRefs.
			strSql = string.Format(sqlFmt,
				$"SELECT C.REFSTR, C.CLASSNAME, C.STEREOTYPE, R.TOREF FROM CLASSCONFIGURATION C, RELATIONS R \r\n WHERE R.PROPERTY = '{propName.Replace("'", "''")}' AND R.FROMREF = C.REFSTR AND C.CLASSNAME IN {refs.ToString_NativeSql()} AND C.STEREOTYPE IS NULL \r\n ",
				$"SELECT C.REFSTR, C.CLASSNAME, C.STEREOTYPE, R.TOREF FROM CLASSCONFIGURATION C, RELATIONS R \r\n WHERE R.PROPERTY = '{propName.Replace("'", "''")}' AND R.FROMREF = C.REFSTR AND C.REFSTR IN {ccRefs.ToString_NativeSql()} \r\n "
				);

			ds = _datasetService.GetDataSetSql(strSql);
			confRefValues = new AlfaRefArray();
			currentRef = AlfaReference.Empty;
			string keyClassname = "";
			// Rows arrive sorted by REFSTR, so all targets of one record are consecutive. Each
			// time REFSTR changes, the collected list is copied under the previous record's key
			// and cleared.
			for (var i = 0; i < ds.Count; i++)
			{
				QuanoLix.AlfaReference rowRef = ds.GetReference(i, "REFSTR");
				if (rowRef != currentRef && !string.IsNullOrEmpty(keyClassname))
				{
					AlfaRefArray arrTemp = new AlfaRefArray(confRefValues);
					confValues[keyClassname] = arrTemp;
					confRefValues.Clear();
				}

				currentRef = rowRef;
				QuanoLix.AlfaReference toRef = ds.GetReference(i, "TOREF");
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
				var arrTemp = new AlfaRefArray(confRefValues);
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
				string baseClassName = AlfaClass.ParseClassName(className, ref stereotypeName);
				//Use the class with a stereotype
				confRefValues = (AlfaRefArray)confValues[className];
				if (confRefValues == null || confRefValues.Count == 0)
				{
					if (stereotypeName != "")
					{
						confRefValues = (AlfaRefArray)confValues[baseClassName];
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
		public virtual AlfaRefArray GetConfRefArray(string aClassName, string propName, ref AlfaReference aConfigRef)
		{
			string stereotypeName = "";
			string className = AlfaClass.ParseClassName(aClassName, ref stereotypeName);
			AlfaRefArray arr = new AlfaRefArray();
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
		public virtual AlfaReference GetConfReference(AlfaReference anObjRef, string propName)
		{
			AlfaInstance inst = _instancesService.GetInstance(anObjRef);
			if (inst == null)
			{
				return AlfaReference.Empty;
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
		public virtual AlfaReference GetConfReference(AlfaInstance anInst, string propName)
		{
			string className = anInst.ClassAndStereotypeName;
			return GetConfReference(className, propName);
		}

		/// <summary>
		/// Gets a class configuration boolean property value from the Torlafen Object that configures the TorlafenClass of the instance aInst.
		/// </summary>
		/// <param name="anInst">An instance of the TorlafenClass being configured.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual bool GetConfBool(AlfaInstance anInst, string propName)
		{
			string className = anInst.ClassAndStereotypeName;
			return GetConfBool(className, propName);
		}

		/// <summary>
		/// Gets a class configuration property value from the Torlafen Object that configures the TorlafenClass aClassName.
		/// </summary>
		/// <param name="aClassName">The class being configured. For instance: 'IntegrationContract' or 'IntegrationContract:A'.</param>
		/// <param name="propName">The class configuration property name.</param>
		public virtual AlfaReference GetConfReference(string aClassName, string propName)
		{
			string stereotypeName = "";
			string className = AlfaClass.ParseClassName(aClassName, ref stereotypeName);
			var confObjRef = GetConfigurationObject(aClassName);
			AlfaReference retRef = AlfaReference.Empty;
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
			string className = AlfaClass.ParseClassName(aClassName, ref stereotypeName);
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
		protected virtual AlfaRefArray GetRoleTypes51(AlfaReference aConfObjRef)
		{
			AlfaSql sql = new AlfaSql("RoleType", "RoleType.Name", "RoleType.Name");
			sql.Join = " INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.RefStr INNERJOIN ClassConfiguration ON RoleTypeConfig.ClassConfiguration = ClassConfiguration.RefStr";
			sql.Where = " ClassConfiguration.RefStr = " + aConfObjRef.ToSqlString();
			AlfaDataSet ds = _datasetService.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return new AlfaRefArray();
			}
			return ds.GetRowsReferences();
		}

		/// <summary>
		/// Replaces each stored ShowName with the translated class caption, plus " : " and the
		/// stereotype caption for stereotype records, then sorts by it. Rows whose class or
		/// stereotype is missing from the metamodel keep their stored ShowName.
		/// </summary>
		public static AlfaDataSet GetClassConfigurationDataSet(IAlfaDataSetService datasetService, IAlfaClassesService classesService)
		{
			AlfaSql sql = new AlfaSql(AlfaClassName, "ShowName,ClassName,Stereotype", "ShowName,Stereotype");
			AlfaDataSet ds =  datasetService.GetDataSet(sql);
			var showNamesIdx = ds.GetColIndex("ShowName");
			for (var i = 0; i < ds.Count; i++)
			{
				string className = ds.GetString(i, "ClassName");
				AlfaClass cls = classesService.FindClassByName(className);
				if (cls == null)
				{
					continue;
				}

				var showName = Tr.TranslateMM(cls.Caption);
				var strStereotype = ds.GetString(i, "Stereotype");
				if (strStereotype != "")
				{
					AlfaStereotype st = cls.Stereotypes.Find(strStereotype);
					if (st == null)
					{
						continue;
					}
					showName += " : " + Tr.TranslateMM(st.Caption);
				}
				AlfaValue val = new AlfaStrValue(showName);
				ds[i][showNamesIdx].Set(val);
			}
			// The sort keys from the query are cleared first so that only the translated ShowName
			// decides the order.
			ds.SortColumns.Clear();
			ds.SortByColumn("ShowName", false);
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Class Configuration"), showNamesIdx);

			return ds;
		}

		public static AlfaDataSet GetClassConfigurationDataSet(IAlfaContext aCntx)
		{
			return GetClassConfigurationDataSet(aCntx.ModelSource, aCntx.ModelSource);
		}
	}
}
