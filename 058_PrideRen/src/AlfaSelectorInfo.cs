/*
 * Holds the settings for one selector: its type, base reference, caption, start and selectable
 * classes, per-class SQL filters, SQL parameters and current selection. Set copies another
 * instance field by field and refills its own filter, selection, selectable-class and parameter
 * collections from the source. Clear returns most fields to their defaults. GetClassSql and
 * GetSelectableClassesId turn the stored data into a filter string and a list of class id strings,
 * and setting DataSet or DataTree also switches SelectorType.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// Summary description for AlfaSelector.
	/// </summary>
	public class AlfaSelectorInfo
	{
		#region Constructors
		public AlfaSelectorInfo()
		{
		}

		public AlfaSelectorInfo(AlfaSelectorType aSelectorType)
		{
			selectorType = aSelectorType;
		}

		public AlfaSelectorInfo(AlfaSelectorType aSelectorType, AlfaReference aBaseRef)
		{
			selectorType = aSelectorType;
			baseReference = aBaseRef;
		}

		public AlfaSelectorInfo(AlfaSelectorInfo aSelInfo)
		{
			// The field initializers have already created searchQueries, selection,
			// selectableClasses and sqlParams, which Set needs because it clears and refills those
			// collections rather than replacing them.
			Set(aSelInfo);
		}

		#endregion

		#region Public methods

		public void Set(AlfaSelectorInfo aSelInfo)
		{
			selectorType = aSelInfo.selectorType;
			baseReference = aSelInfo.baseReference;
			startClass = aSelInfo.startClass;
			caption = aSelInfo.caption;
			bMultiSelect = aSelInfo.bMultiSelect;

			dataSet = aSelInfo.dataSet;
			dataTree = aSelInfo.dataTree;
			bCaseInsensitive = aSelInfo.bCaseInsensitive;

			searchQueries.Clear();
			for (int i = 0; i < aSelInfo.searchQueries.Count; i++)
				searchQueries.Add(aSelInfo.searchQueries[i]);

			selectorName = aSelInfo.selectorName;
			parameters = aSelInfo.parameters;
			tag = aSelInfo.tag;
			selectorDef = aSelInfo.selectorDef;

			selection.Set(aSelInfo.selection);
			selectableClasses.Set(aSelInfo.selectableClasses);
			sqlParams.Clear();
			// Keys are read by position, and the NameValueCollection indexer joins several values
			// of one key with commas, so a multi-valued key arrives in the copy as a single
			// comma-separated value.
			for(int i=0;i<aSelInfo.sqlParams.AllKeys.Length;i++)
			{
				string key = aSelInfo.sqlParams.GetKey(i);
				sqlParams.Add(key, aSelInfo.sqlParams[key]);
			}

			activator = aSelInfo.activator;
			DisableDeletion = aSelInfo.DisableDeletion;
      bHasClassSelection = aSelInfo.bHasClassSelection;
      SingleSelectionClasses=aSelInfo.SingleSelectionClasses;
      if(aSelInfo.QueryProperty!=null)
        QueryProperty=new AlfaQueryProperty(aSelInfo.QueryProperty);
		}

		public void Clear()
		{
			selectorType = AlfaSelectorType.DataSet;
			selectorName = "";
			caption = ""; 
			startClass = "";
			bMultiSelect = false;
			dataSet = null;
			dataTree = null;
			searchQueries.Clear();
			selectorDef = null;
			selection.Clear();
			selectableClasses.Clear();
			sqlParams.Clear();
			activator = null;
		}

		#endregion

		#region Public properties

		public string StartClass
		{
			get { return startClass; }
			set { startClass = value; }
		}

		public IPresentationObject Activator
		{
			get { return activator; }
			set { activator = value; }
		}

		public AlfaSelectorType SelectorType
		{
			get { return selectorType; }
			set { selectorType = value; }
		}

		public AlfaReference BaseReference
		{
			get { return baseReference; }
			set { baseReference = value; }
		}

		public bool HasClassSelection
		{
			get { return bHasClassSelection; }
			set { bHasClassSelection = value; }
		}

		public AlfaRefArray Selection
		{
			get { return selection; }
			set { selection = value; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public AlfaStrArray SelectableClasses
		{
			get { return selectableClasses; }
			set { selectableClasses = value; }
		}

		public AlfaSelectorDef SelectorDef
		{
			get { return selectorDef; }
			set { selectorDef = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		public bool MultiSelect
		{
			get { return bMultiSelect; }
			set { bMultiSelect = value; }
		}

		public bool CaseInsensitive
		{
			get { return bCaseInsensitive; }
			set { bCaseInsensitive = value; }
		}

		public string SelectorName
		{
			get { return selectorName; }
			set { selectorName = value; }
		}

		public AlfaDataSet DataSet
		{
			get
			{
				return dataSet;
			}
			set
			{
				dataSet = value;
				// Assigning a data set makes this a DataSet selector, and assigning DataTree
				// afterwards switches it to DataTree, so whichever was assigned last decides
				// SelectorType.
				selectorType = AlfaSelectorType.DataSet;
			}
		}

		public AlfaDataTree DataTree
		{
			get
			{
				return dataTree;
			}
			set
			{
				dataTree = value;
				selectorType = AlfaSelectorType.DataTree;
			}
		}

		public string Parameters
		{
			get
			{
				return parameters;
			}
			set
			{
				parameters = value;
			}
		}

		public System.Collections.Specialized.NameValueCollection SqlParams
		{
			get { return sqlParams; }
			set { sqlParams = value; }
		}

    public AlfaQueryProperty QueryProperty { get; set; }
    public AlfaStrArray SingleSelectionClasses=new AlfaStrArray();
 

    /// <summary>
    /// An empty class name turns the entry into a filter for every class, as GetClassSql shows.
    /// </summary>
    public void AddClassSql(string aClassName, string whereSql)
		{
			AlfaSearchEntry se = new AlfaSearchEntry();
			se.ClassName = aClassName;
			se.Query = whereSql;
			searchQueries.Add(se);
		}

		public string GetClassSql(string aClassName)
		{
			// Entries are checked in the order they were added, and the first one with an empty
			// class name or the requested name wins; for example, with entries ("", "A=1") and
			// ("Person", "B=2"), a request for Person returns "A=1". Without a match the result is
			// an empty string.
			for (int i = 0; i < searchQueries.Count; i++)
			{
				AlfaSearchEntry se = (AlfaSearchEntry)(searchQueries[i]);
				if (se.ClassName == "")
					return se.Query;
				if (aClassName == se.ClassName)
					return se.Query;
			}

			return "";
		}

		public AlfaStrArray GetSelectableClassesId(AlfaModelSource aMS)
		{
			AlfaStrArray res = new AlfaStrArray();
			for (int i = 0; i < selectableClasses.Count; i++)
			{
				string cls = selectableClasses[i];
				string st = "";
				// ParseClassName returns the bare class name and writes any stereotype part into
				// st.
				string clname = AlfaCore.AlfaClass.ParseClassName(cls, ref st);
				AlfaClass oClass = aMS.FindClassByName(clname);
				// Classes the model source cannot find are left out of the result.
				if (oClass != null)
				{
					string s = oClass.Id.ToString();
					// Each string starts with the class id: for id 42 with a stereotype the class
					// knows at index 2 it becomes "42:2", with no stereotype "42:N", and with a
					// stereotype the class does not know just "42".
					if (!String.IsNullOrEmpty(st))
					{
						int si = oClass.GetStereotypeIndex(st);
						if (si != -1)
							s += ":" + si.ToString();
					}
					else
						s += ":N";

					res.Adjoin(s);
				}
			}
			return res;
		}
		#endregion

		#region Private Variables

		IPresentationObject activator = null;

		AlfaSelectorType selectorType = AlfaSelectorType.DataSet;
		AlfaReference baseReference = AlfaReference.Empty;
		AlfaStrArray selectableClasses = new AlfaStrArray();
		string startClass = "";
		string caption = "";
		bool bMultiSelect = false;
		AlfaDataSet dataSet = null;
		AlfaDataTree dataTree = null;

		public bool bCaseInsensitive = true;
		ArrayList searchQueries = new ArrayList();

		string selectorName = "";

		string parameters = "";

		AlfaRefArray selection = new AlfaRefArray();

		System.Collections.Specialized.NameValueCollection sqlParams = new System.Collections.Specialized.NameValueCollection();
		object tag = null;

		AlfaSelectorDef selectorDef = null;

		public bool DisableDeletion = false;
		private bool bHasClassSelection = true; //false se kutie za vibor na klas, po polzvaneto e vav filters selector-a
		#endregion
	}
}
