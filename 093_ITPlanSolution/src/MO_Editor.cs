/*
 * Loads a bulk-edit definition from XML and turns it into the data an editing view needs: a target
 * class, the list of editable properties, the allowed values for some of them, and the objects to
 * edit. ReadXml fills the class name, stereotype, flags, attributes and queries. Init must run
 * after that: it resolves the class, adds or drops attributes, builds value lists in valueHash,
 * and ends by calling GetObjects. GetObjects runs the queries and merges their rows into one
 * sorted set. Init, GetObjects, IsValidPropertyType and the "XmlObject:" lookup all use the model
 * source, which only the first constructor sets.
 */
using System;
using System.Collections;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	public class MO_Editor
	{
		/// <summary>
		/// Element name that the private ReadXml reads from and stops at when it meets the closing
		/// tag.
		/// </summary>
		public const string XMLTAG = "MO_Editor";
		/// <summary>
		/// Queries whose non-empty results GetObjects merges into one object set.
		/// </summary>
		private MO_EditorQueryArray queries = new MO_EditorQueryArray();
		/// <summary>
		/// Editable properties, held by name; ReadXml and Init add to this list, and Init removes
		/// entries whose property fails IsValidPropertyType.
		/// </summary>
		private MO_EditorAttributeArray attributes = new MO_EditorAttributeArray();
		/// <summary>
		/// Merged result of GetObjects; it stays null when no query returns rows, and callers may
		/// set it back to null to force a reload.
		/// </summary>
		private AlfaDataSet objects = null;
		/// <summary>
		/// Maps a property name to a data set of allowed values; Init fills it only for Status,
		/// ObjectState, enum strings and references that have their own query.
		/// </summary>
		private Hashtable valueHash = new Hashtable();

		private string className = "";
		/// <summary>
		/// Filled by AlfaClass.ParseClassName from the ClassName attribute, and appended after ":"
		/// when IsValidPropertyType looks up excluded properties.
		/// </summary>
		private string stereotype = "";
		private AlfaClass baseClass = null;
		/// <summary>
		/// When true, Init adds every valid public property as an attribute and GetObjects adds a
		/// filled column per public attribute.
		/// </summary>
		private bool bCustomProperties = false;
		/// <summary>
		/// Read by the handler: when true, values are written only to instances the rights manager
		/// allows editing.
		/// </summary>
		private bool bCheckRights = false;
		private AlfaModelSource ms = null;

		public MO_Editor(AlfaModelSource aMS)
		{
			ms = aMS;
		}
		/// <summary>
		/// Sets only the class and its name; the model source stays null here.
		/// </summary>
		public MO_Editor(AlfaClass aClass)
		{
			className = aClass.Name;
			baseClass = aClass;
		}

		public MO_EditorQueryArray Queries
		{
			get
			{
				return queries;
			}
		}
		public string ClassName
		{
			get
			{
				return className;
			}
			set
			{
				className = value;
			}
		}
		public string Stereotype
		{
			get
			{
				return stereotype;
			}
			set
			{
				stereotype = value;
			}
		}

		public AlfaClass BaseClass
		{
			get
			{
				return baseClass;
			}
			set
			{
				baseClass = value;
			}
		}
		public AlfaDataSet Objects
		{
			get
			{
				return objects;
			}
			set
			{
				objects = value;
			}
		}
		public MO_EditorAttributeArray Attributes
		{
			get
			{
				return attributes;
			}
		}
		public Hashtable ValueHash
		{
			get
			{
				return valueHash;
			}
		}
		public bool CustomProperties
		{
			get
			{
				return bCustomProperties;
			}
			set
			{
				bCustomProperties = value;
			}
		}
		public bool CheckRights
		{
			get
			{
				return bCheckRights;
			}
			set
			{
				bCheckRights = value;
			}
		}

		/// <summary>
		/// True when the class is unresolved, no objects were loaded, or no attributes remain; any
		/// one of these is enough.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if (baseClass == null || AlfaDataSet.IsNullOrEmpty(objects) || attributes.Count == 0)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Selects the properties edited by picking from a list: those with enum info, plus the
		/// Status and ObjectState names, which Init gives their own lists.
		/// </summary>
		public bool IsEnumProperty(AlfaProperty aProp)
		{
			if (!string.IsNullOrEmpty(aProp.EnumInfo) || aProp.Name.Equals("Status") || aProp.Name.Equals("ObjectState"))
				return true;
			return false;

		}

		/// <summary>
		/// Built anew on each call, in attribute order, so Init can add names to the returned array
		/// without touching the attribute list.
		/// </summary>
		public AlfaStrArray PropertyNames
		{
			get
			{
				AlfaStrArray strs = new AlfaStrArray();
				for (int i = 0; i < attributes.Count; i++)
					strs.Adjoin(attributes[i].PropertyName);
				return strs;
			}
		}

		#region само данные
        /// <summary>
        /// Runs each non-blank query with aBaseRef as its base reference; the first non-empty
        /// result becomes the set and later ones are appended with AddDataSet. Objects is set to
        /// null first, so it stays null when nothing is found.
        /// </summary>
        public void GetObjects(AlfaReference aBaseRef)
        {
            objects = null;
            AlfaDataSet anObject = null;
            for (int index = 0; index < this.queries.Count; ++index)
            {
                MO_EditorQuery editorQuery = this.queries[index];
                if (!string.IsNullOrEmpty(editorQuery.Text.Trim()))
                {
                    AlfaDataSet queryResult = new CustomReportExecutor(this.ms).ExecuteQuery(editorQuery.Text.Trim(), "", aBaseRef, AlfaReference.Empty, null);
                    if (!AlfaDataSet.IsNullOrEmpty(queryResult))
                    {
                        if (anObject == null)
                            anObject = queryResult;
                        else
                            anObject.AddDataSet(queryResult, false);
                    }
                }
            }
            // With no rows, objects stays null and IsEmpty reports true.
            if (AlfaDataSet.IsNullOrEmpty(anObject))
                return;

            anObject.Sort();
            if (this.bCustomProperties)
            {
                // Holds the names of public attributes in column order; values loaded below are
                // read by their position in this list, so that order lines each loaded value up
                // with its property.
                AlfaStrArray anObj = new AlfaStrArray();
                for (int index = 0; index < this.attributes.Count; ++index)
                {
                    // Init removes attributes whose property cannot be found before it calls this
                    // method, so the lookup relies on that order of calls.
                    AlfaProperty property = this.baseClass.GetProperty(this.attributes[index].PropertyName);
                    if (property.IsPublic)
                    {
                        anObj.Add(property.Name);
                        anObject.AddColumn(property.Guid, property.Type, false);
                        anObject.Info.CreateColInfo(this.ms.Context.GetPropertyCaption(this.baseClass, property, true), anObject.GetColIndex(property.Guid));
                    }
                }
                // Loads the extra columns for every row in a single GetDataSet call, asking for
                // the comma-joined property names.
                AlfaRefArray rowsReferences = anObject.GetRowsReferences();
                if (rowsReferences.Count > 0)
                {
                    AlfaDataSet dataSet = this.ms.GetDataSet(rowsReferences, anObj.ToCommaString(), "");
                    for (int index1 = 0; index1 < dataSet.Count; ++index1)
                    {
                        // Finds the merged row by reference; loaded rows that match no merged row
                        // are skipped.
                        int index2 = anObject.Rows.IndexOf(dataSet[index1].Reference);
                        if (index2 != -1)
                        {
                            for (int index3 = 0; index3 < anObj.Count; ++index3)
                            {
                                AlfaProperty property = this.baseClass.GetProperty(anObj[index3]);
                                int colIndex = anObject.GetColIndex(property.Guid);
                                if (colIndex != -1)
                                    anObject[index2][colIndex].Set(dataSet[index1][index3]);
                            }
                        }
                    }
                }
            }
            this.objects = anObject;
        }

		public void Init(IAlfaView aView, AlfaReference aBaseRef)
		{
			// If the class is missing or has no table, the attributes are cleared so that IsEmpty
			// is true and no objects are loaded.
			baseClass = ms.FindClassByName(className);
			if (baseClass == null || !baseClass.HasTable)
			{
				attributes.Clear();
				return;
			}
			// Keeps track of the names already present, so custom mode adds each public property
			// at most once.
			AlfaStrArray names = PropertyNames;
			if (bCustomProperties)
			{
				for (int i = 0; i < baseClass.PublicProperties.Count; i++)
				{
					AlfaProperty prop = baseClass.PublicProperties[i];
					if (!names.Contains(prop.Name))
					{
						if (IsValidPropertyType(prop))
						{
							AddAttribute(prop.Name);
							names.Add(prop.Name);
						}
					}
				}
			}
			// Walks backwards so that RemoveAt does not shift the entries not yet visited.
			for (int i = attributes.Count - 1; i >= 0; i--)
			{
				AlfaProperty prop = baseClass.GetProperty(attributes[i].PropertyName);
				if (!IsValidPropertyType(prop))
				{
					attributes.RemoveAt(i);
					continue;
				}
				if (prop.Type == AlfaValueType.String)
				{
					// TimeStatus takes its status names from its life cycle; every other class
					// takes them from the release status manager.
					if (prop.Name.Equals("Status"))
					{
						AlfaStrArray strs = new AlfaStrArray();
						if (baseClass.Name.Equals("TimeStatus"))
							strs = ObjectLifeCycleManager.GetClassLifeCycle(ms.Context, baseClass.Name).GetStatusNames();
						else
							strs = ms.ReleaseStatusManager.GetObjectAllStatuses(baseClass.Name);
						AlfaDataSet stat = ms.Context.CreateStringDataSet(strs);
						CommonUtil.TranslateMMDataSet(stat);
						// An empty list stores no entry, so the control gets no value list from
						// this editor.
						if (AlfaDataSet.IsNullOrEmpty(stat))
							continue;
						valueHash[attributes[i].PropertyName] = stat;
						continue;
					}
					if (prop.Name.Equals("ObjectState"))
					{
						AlfaStrArray states = ObjectStateManager.GetStateNames(ms.Context);
						AlfaDataSet stat = ms.Context.CreateStringDataSet(states);
						CommonUtil.TranslateMMDataSet(stat);
						if (AlfaDataSet.IsNullOrEmpty(stat))
							continue;
						valueHash[attributes[i].PropertyName] = stat;
						continue;
					}
					if (!string.IsNullOrEmpty(prop.EnumInfo))
					{
						// The attribute's CanBeNull is passed through to the enum data set, and
						// the list is translated only for properties marked TranslatableMM.
						AlfaDataSet sds = ms.Context.CreateEnumDataSet(prop.EnumInfo, false, attributes[i].CanBeNull);
						if (AlfaDataSet.IsNullOrEmpty(sds))
							continue;
						if (prop.TranslatableMM)
							CommonUtil.TranslateMMDataSet(sds);
						valueHash[attributes[i].PropertyName] = sds;
						continue;
					}
				}
				// Only reference attributes with their own query get a list; the query runs
				// against the same base reference as the object queries.
				if (prop.Type == AlfaValueType.Reference && !string.IsNullOrEmpty(attributes[i].Query))
				{
					string query = attributes[i].Query;
					AlfaDataSet dataSet = new CustomReportExecutor(ms).ExecuteQuery(query, "", aBaseRef, AlfaReference.Empty, null);
					if (!AlfaDataSet.IsNullOrEmpty(dataSet))
					{
						// Puts an extra row at the top for attributes that may be left empty.
						if (attributes[i].CanBeNull)
							dataSet.InsertRow(0);
						valueHash[attributes[i].PropertyName] = dataSet;
					}
				}
			}
			// Runs last, so the object columns are built from the filtered attribute list.
			GetObjects(aBaseRef);
        }

		/// <summary>
		/// Rejects null, non-persistent and static properties, names excluded for the class, types
		/// other than String, Integer, Real, Date, Boolean and Reference, and three fixed names.
		/// For example, with class "Task" and stereotype "Bug", exclusions are looked up under
		/// "Task:Bug".
		/// </summary>
		public bool IsValidPropertyType(AlfaProperty aProp)
		{
			if (aProp == null || !aProp.IsPersistent || aProp.IsStatic)
				return false;
			string className = baseClass.Name;
			if (!string.IsNullOrEmpty(stereotype))
				className = className + ":" + stereotype;

			if (ms.Solution.GetClassExcludedProperties(className).Contains(aProp.Name))
				return false;

			if (aProp.Type != AlfaValueType.String && aProp.Type != AlfaValueType.Integer && aProp.Type != AlfaValueType.Real &&
				 aProp.Type != AlfaValueType.Date && aProp.Type != AlfaValueType.Boolean && aProp.Type != AlfaValueType.Reference)
				return false;
			if (aProp.Name.Equals("Stereotype") || aProp.Name.Equals("REFSTR") || aProp.Name.Equals("MANDATEMASK"))
				return false;
			return true;
		}
		#endregion
        #region Входные параметры
		/// <summary>
		/// An empty string does nothing. Text starting with "XmlObject:" is replaced by the stored
		/// definition of that name, for example "XmlObject:Edit1" becomes the definition of
		/// "Edit1", and a missing definition does nothing. The text is then written to a memory
		/// stream and scanned for MO_Editor elements.
		/// </summary>
		public void ReadXml(string anXml)
		{
			if (anXml == "")
				return;

			if (anXml.StartsWith("XmlObject:"))
			{
				string sObjName = anXml.Replace("XmlObject:", "");
				AlfaXmlObject axObject = this.ms.ViewManager.GetXmlObjectDef(sObjName);
				if (axObject == null)
					return;
				anXml = axObject.XmlDef;
			}

			// Inside this method the name ms refers to this stream, not to the model source field.
			MemoryStream ms = null;
			System.Xml.XmlTextReader reader = null;
			try
			{
				ms = new MemoryStream();
				StreamWriter sw = new StreamWriter(ms);
				sw.Write(anXml);
				sw.Flush();
				ms.Position = 0;
				reader = new System.Xml.XmlTextReader(ms);
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							if (reader.Name == XMLTAG)
								ReadXml(reader);
							break;
						// The private overload reads up to its own closing tag, so the first end
						// element seen here belongs to an enclosing element, and reading stops
						// there.
						case System.Xml.XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (ms != null)
					ms.Close();
			}
		}
		/// <summary>
		/// Reads the attributes of MO_Editor, then its Attribute and Query children, until the
		/// matching closing tag; a flag that fails to parse keeps its previous value.
		/// </summary>
		private void ReadXml(System.Xml.XmlTextReader reader)
		{
			#region attributes
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "ClassName":
						className = reader.Value.Trim();
						className = AlfaClass.ParseClassName(className, ref stereotype);
						break;
					case "CustomProperties":
						try
						{
							bCustomProperties = System.Xml.XmlConvert.ToBoolean(reader.Value.Trim());
						}
						catch
						{
						}
						break;
					case "CheckRights":
						try
						{
							bCheckRights = System.Xml.XmlConvert.ToBoolean(reader.Value.Trim());
						}
						catch
						{
						}
						break;
				}
			}
			#endregion

			// Moves back to the element so that IsEmptyElement describes the element and not the
			// last attribute read.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case System.Xml.XmlNodeType.Element:
						// Child entries are appended, so reading a second definition adds to the
						// lists already held.
						if (reader.Name.Equals("Attribute"))
						{
							MO_EditorAttribute attr = new MO_EditorAttribute();
							attr.ReadXml(reader);
							attributes.Add(attr);
						}
						if (reader.Name.Equals("Query"))
						{
							MO_EditorQuery query = new MO_EditorQuery();
							query.ReadXml(reader);
							queries.Add(query);
						}
						break;
					case System.Xml.XmlNodeType.EndElement:
						// Closing tags of nested elements are skipped; only the MO_Editor closing
						// tag ends the read.
						if (reader.Name == XMLTAG)
							return;
						break;
				}
			}
		}
		/// <summary>
		/// Appends without checking for duplicates; Init checks the names before calling it.
		/// </summary>
		public MO_EditorAttribute AddAttribute(string aPropName)
		{
			MO_EditorAttribute attr = new MO_EditorAttribute();
			attr.PropertyName = aPropName;
			attributes.Add(attr);
			return attr;
		}
		/// <summary>
		/// Returns the first attribute whose name matches exactly, with case counted, or null when
		/// none does.
		/// </summary>
		public MO_EditorAttribute GetAttributeByName(string aName)
		{
			for (int i = 0; i < attributes.Count; i++)
			{
				if (attributes[i].PropertyName.Equals(aName))
					return attributes[i];
			}
			return null;
		}
        #endregion
	}
}
