/*
 * Holds a selector definition parsed from XML: selector-level attributes, a list of
 * SelectorClassDef entries from Class elements, and class entries pulled from other selectors
 * through Include elements. ReadXml(string) finds the SelectorDef or ObjectSelectorDef element and
 * hands it to the private reader. That reader reads attributes, walks the children, and for each
 * Include looks up the named definition through the model source and parses it recursively.
 * CreateNewSelectorDef then turns the parsed state, the ViewName set through its property, and a
 * caller's class list into an AlfaSelectorDef; static helpers work on comma property lists.
 */
using System;
using System.Xml;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Selector definition read from XML and turned into a TorlafenSelectorDef by
	/// CreateNewSelectorDef.
	/// </summary>
	public class ObjectSelectorDef
	{
		protected string pages = "";
		string name = "";
		string caption = "";
        bool bHasClassSelector = true;
        string viewName = "";
        SelectorClassDefArray classDefs = new SelectorClassDefArray();
        /// <summary>
        /// Kept when no MaxRecCount attribute parses; every class entry built by
        /// CreateNewSelectorDef gets this value.
        /// </summary>
        int maxRecCount = 300;
        AlfaStrArray selectableClasses = new AlfaStrArray();
        string externalSource = "";
        AlfaStrArray includes = new AlfaStrArray();
        bool bIgnoreRefProperties = true;
		string lookaheadQuery = "";

		#region Constructors

        public ObjectSelectorDef()
        {
        }

		#endregion

		#region Properties

        public string Name {get {return name;}}
		public string Pages
		{
		    get { return this.pages; }
		    set { this.pages = value; }
		}

        public bool HasClassSelector
        {
            get { return bHasClassSelector; }
            set { bHasClassSelector = value; }
        }

		public string Caption
		{
		    get { return this.caption; }
		    set { this.caption = value; }
		}
		public string ViewName
		{
		    get { return this.viewName; }
		    set { this.viewName = value; }
		}
		public int MaxRecCount
		{
		    get { return this.maxRecCount; }
		    set { this.maxRecCount = value; }
		}
		public AlfaStrArray SelectableClasses
		{
		    get { return this.selectableClasses; }
		    set { this.selectableClasses = value; }
		}
        public SelectorClassDefArray ClassDefs
        {
            get { return classDefs; }
        }
        public string ExternalSource
        {
            get { return externalSource; }
        }
        public AlfaStrArray Includes
        {
            get { return includes; }
        }
        public bool IgnoreRefProperties
        {
            get { return bIgnoreRefProperties; }
            set { bIgnoreRefProperties = value; }
        }
		public string LookaheadQuery
		{
		    get { return this.lookaheadQuery; }
		    set { this.lookaheadQuery = value; }
		}

		#endregion

		#region Xml Operations

        /// <summary>
        /// Returns the first class definition whose ClassName matches exactly, or null when none
        /// does.
        /// </summary>
        public SelectorClassDef GetClassDef(string aClassName)
        {
            return classDefs.FindByName(aClassName);
        }

		/// <summary>
		/// An empty string returns at once and leaves all fields unchanged. The model source is
		/// used only for Include elements; with a null model source they add nothing.
		/// </summary>
		public void ReadXml(string aXmlDef, AlfaModelSource ms)
		{
			if (aXmlDef == "")
			{
				return;
			}
			MemoryStream ms1 = null;
			StreamWriter sw1 = null;
			XmlTextReader xr = null;
			try
			{
				ms1 = new MemoryStream();
				sw1 = new StreamWriter(ms1);
				sw1.Write(aXmlDef);
				sw1.Flush();
				ms1.Position = 0;
				xr = new XmlTextReader(ms1);
				while (xr.Read())
				{
					switch (xr.NodeType)
					{
						case XmlNodeType.Element:
							// Both element names are read the same way. The private reader
							// consumes the rest of the stream, so this loop ends once it returns.
							if (xr.Name == "SelectorDef" || xr.Name == "ObjectSelectorDef")
							{
								this.ReadXml(xr, ms);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (ms1 != null) ms1.Close();
				if (sw1 != null) sw1.Close();
				if (xr != null) xr.Close();
			}
		}

        /// <summary>
        /// Reads selector attributes, then every following node until the stream ends. Class
        /// elements become SelectorClassDef entries, Include elements add another selector's class
        /// definitions, and LookaheadQuery is read by AlfaSelectorDef.ReadLookaheadQuery. End tags
        /// do not stop this loop.
        /// </summary>
        private void ReadXml(XmlTextReader reader, AlfaModelSource ms)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Name":
                        name = reader.Value;
                        break;
                    case "Caption":
                        caption = reader.Value;
                        break;
                    case "MaxRecCount":
                        try
                        {
                            // A value that does not parse, such as all or a number above
                            // Int32.MaxValue, is logged and leaves maxRecCount at its previous
                            // value.
                            maxRecCount = Int32.Parse(reader.Value);
                        }
                        catch (Exception err)
                        {
                            LogHelper.WriteDebug(LogSubjects.Diagram, err.Message, err);
                        }
                        break;
                    case "HasClassSelector":
                        this.bHasClassSelector = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "Pages":
                        pages = reader.Value;
                        break;
                    case "SelectableClasses":
                        selectableClasses = new AlfaStrArray(reader.Value, ',');
                        break;
                    case "ExternalSource":
                        externalSource = reader.Value;
                        break;
                }
            }
            // Back on the element node so IsEmptyElement describes the selector element rather
            // than its last attribute.
            reader.MoveToElement();
            if (reader.IsEmptyElement == true)
            {
                return;
            }
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Class")
                        {
                            SelectorClassDef scd = new SelectorClassDef();
                            scd.ReadXml(reader);
                            classDefs.Add(scd);
                        }
                        if (reader.Name == "Include")
                        {
                            // Only the included selector's class definitions are copied; its
                            // caption, pages, lookahead query and other settings are not.
                            ObjectSelectorDef osd = this.ReadIncludeXml(reader, ms);
                            if (osd != null)
                            {
                                for (int i = 0; i < osd.ClassDefs.Count; ++i)
                                {
                                    classDefs.Add(osd.ClassDefs[i]);
                                }
                            }
                        }
						if (reader.Name == "LookaheadQuery")
						{
							this.lookaheadQuery = AlfaSelectorDef.ReadLookaheadQuery(reader);
						}
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }
            // With no SelectableClasses attribute, every class read, included ones too, becomes
            // selectable in read order; Class elements A then B give the list A, B.
            if (selectableClasses.Count == 0)
            {
                for (int i = 0;  i < classDefs.Count; ++i)
                {
                    selectableClasses.Add(classDefs[i].ClassName);
                }
            }
        }

        /// <summary>
        /// Reads the Selector attribute and skips the Include element's content. It returns the
        /// selector parsed from the XML definition of that name, or null when the model source is
        /// null, the attribute is missing or empty, or no definition is found.
        /// </summary>
        private ObjectSelectorDef ReadIncludeXml(XmlTextReader reader, AlfaModelSource ms)
        {
            string viewname = "";
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Selector")
                {
                    viewname = reader.Value;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement == false)
            {
                // Depth of the Include element; only an end tag at this depth closes it, so end
                // tags of nested elements are passed over.
                int includeDepth = reader.Depth;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                    }
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == includeDepth)
                    {
                        break;
                    }
                }
            }
            if (ms == null || viewname == "")
            {
                return null;
            }
            AlfaXmlObject od = ms.ViewManager.GetXmlObjectDef(viewname);
            if (od == null)
            {
                return null;
            }
            ObjectSelectorDef osd1 = new ObjectSelectorDef();
            // The definition from GetXmlObjectDef must be a TorlafenObjectDef, or the cast throws.
            osd1.ReadXml(((AlfaObjectDef)od).XmlDef, ms);
            return osd1;
        }

		#endregion

		#region Other methods

		/// <summary>
		/// Splits both comma lists and Adjoins each sort property onto the show properties,
		/// returning the result as a comma string.
		/// </summary>
		public static string GetShowProperties(string aShowProps, string aSortProps)
		{
			AlfaStrArray arr = new AlfaStrArray(aShowProps, ',');
			AlfaStrArray arr1 = new AlfaStrArray(aSortProps, ',');
			for (int i = 0; i < arr1.Count; ++i)
			{
				arr.Adjoin(arr1[i]);
			}
			return arr.ToCommaString();
		}

		/// <summary>
		/// Drops every entry containing a dot; for Name,Owner.Name,Date the entries Name and Date
		/// remain. The loop runs backwards so RemoveAt does not shift entries not yet checked.
		/// </summary>
		public static string GetSqlSortProperties(string aSortProps)
		{
			AlfaStrArray arr = new AlfaStrArray(aSortProps, ',');
			for (int i = arr.Count - 1;  i >= 0; --i)
			{
				if (arr[i].IndexOf(".") != -1)
				{
					arr.RemoveAt(i);
				}
			}
			return arr.ToCommaString();
		}

		/// <summary>
		/// Collects the caption, then, for each class with non-empty ShowProperties, the display
		/// text of each show property and the names of its explorers. Each show property is split
		/// on a colon: a single part is taken as is, and with two or more parts the second is
		/// taken, so Name:Title yields Title. A class with empty ShowProperties contributes no
		/// explorer names.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings()
		{
			AlfaStrArray arr = new AlfaStrArray();
			arr.Add(this.caption);
			for (int i = 0; i < this.classDefs.Count; ++i)
			{
				SelectorClassDef scd = this.classDefs[i];
				if (scd.ShowProperties != "")
				{
					AlfaStrArray spa = new AlfaStrArray(scd.ShowProperties, ',');
					for (int j = 0; j < spa.Count; ++j)
					{
						AlfaStrArray ssa = new AlfaStrArray(spa[j], ':');
						if (ssa.Count == 1)
						{
							arr.Adjoin(ssa[0]);
						}
						if (ssa.Count >= 2)
						{
							arr.Adjoin(ssa[1]);
						}
					}
					for (int j = 0;  j < scd.ExplorerDefs.Count; ++j)
					{
						if (scd.ExplorerDefs[j] is ExplorerBaseDef)
						{
							ExplorerBaseDef ebd = (ExplorerBaseDef)scd.ExplorerDefs[j];
							if (ebd.Name != "")
							{
								arr.Adjoin(ebd.Name);
							}
						}
					}
				}
			}
			return arr;
		}

		/// <summary>
		/// Builds the runtime selector from the view named by ViewName. aMS and aSelClasses must be
		/// non-null. Throws TordaFenException when the view name is empty or the view does not
		/// exist.
		/// </summary>
		public AlfaSelectorDef CreateNewSelectorDef(AlfaModelSource aMS, AlfaStrArray aSelClasses)
		{
			AlfaSelectorDef selDef = new AlfaSelectorDef();
			selDef.Name = this.name;
			selDef.LookaheadQuery = this.lookaheadQuery;
			selDef.HasClassSelector = this.bHasClassSelector;
            // ViewName is not read from XML, so it must be set through its property before this
            // call.
            if (string.IsNullOrEmpty(viewName))
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("{0} view name is undefined."), "ObjectSelectorDef.CreateNewSelectorDef:"));
            }
			AlfaViewDef vd = aMS.ViewManager.GetGraphicViewDef(this.viewName);
			if (vd == null)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("The view {0} does not exist."), this.viewName));
			}
			selDef.ViewDef = new AlfaViewDef();
			selDef.ViewDef.Set(vd);
			// For selector name Sel and view Browse the new view definition is named Sel_Browse.
			selDef.ViewDef.Name = this.name + "_" + this.viewName;
			AlfaStrArray arrPages = new AlfaStrArray(this.pages, ',');
			// Page filtering applies only when Pages lists something and the view has exactly one
			// Tab control; that tab then keeps only child controls whose Name is in Pages. The
			// loop runs backwards so removals skip no entries.
			if (arrPages.Count != 0)
			{
				AlfaControlDefArray tabdefs = selDef.ViewDef.GetControlsByType("Tab");
				if (tabdefs.Count == 1)
				{
					AlfaControlDef tabdef = tabdefs[0];
					for (int i = tabdef.Controls.Count - 1; i >= 0; --i)
					{
						AlfaControlDef cd = tabdef.Controls[i];
						if (!arrPages.Contains(cd.Name))
						{
							tabdef.Controls.RemoveObject(cd);
						}
					}
				}
			}
            for (int i = 0; i < classDefs.Count; ++i)
            {
                SelectorClassDef scd = classDefs[i];
                AlfaSelectorClassEntry entry = new AlfaSelectorClassEntry(scd.ClassName);
                entry.MaxRecCount = this.maxRecCount;
                selDef.ClassEntries.Add(entry);
                entry.SelectableClasses.Set(this.selectableClasses);
                entry.FullTextSearchDef.Set(scd.FullTextSearchDef);
                // A data set definition is attached only when the view has a dsSimple control; a
                // non-empty Query replaces DataSetSql as its query.
                if (selDef.ViewDef.FindControl("dsSimple") != null)
                {
                    DataSetDef dataSetDef = new DataSetDef();
                    dataSetDef.ClassName = entry.ClassName;
                    dataSetDef.Query = scd.DataSetSql;
                    dataSetDef.ExternalSource = this.externalSource;
                    if (!string.IsNullOrEmpty(scd.Query))
                    {
                        dataSetDef.Query = scd.Query;
                    }
                    dataSetDef.ShowProperties = scd.ShowProperties;
                    dataSetDef.SortProperties = scd.SortProperties;
                    dataSetDef.SearchProperties = scd.SearchProperties;
                    dataSetDef.ShowView = scd.ShowView;
                    entry.DataSetDef = dataSetDef;
                }
                // Explorers are attached only when the view has a treeBrowse control and the class
                // has explorer definitions; each item is cast to ExplorerBaseDef, so any other
                // object in ExplorerDefs throws InvalidCastException.
                if (selDef.ViewDef.FindControl("treeBrowse") != null)
                {
                    if (scd.ExplorerDefs.Count != 0)
                    {
                        ExplorerBaseDefArray arr = new ExplorerBaseDefArray();
                        for (int j = 0; j < scd.ExplorerDefs.Count; ++j)
                        {
                            arr.Add((ExplorerBaseDef)scd.ExplorerDefs[j]);
                        }
                        if (arr.Count > 0)
                        {
                            entry.Explorers = arr;
                        }
                    }
                }
            }
			// Classes from aSelClasses that have no entry yet are appended, shown in the combo box
			// only when the class definitions produced no entries. With no Class elements and
			// aSelClasses A, B, both are shown; with a Class for A, B is added with ShowInComboBox
			// false and A is not added again.
			bool bShowInComboBox = true;
			if (selDef.ClassEntries.Count > 0)
			{
				bShowInComboBox = false;
			}
			for (int i = 0; i < aSelClasses.Count; ++i)
			{
				if (selDef.ClassEntries.FindByClassName(aSelClasses[i]) == null)
				{
					AlfaSelectorClassEntry entry = new AlfaSelectorClassEntry(aSelClasses[i]);
					entry.ShowInComboBox = bShowInComboBox;
					entry.MaxRecCount = this.maxRecCount;
					selDef.ClassEntries.Add(entry);
				}
			}
			return selDef;
		}

		#endregion
	}
}
