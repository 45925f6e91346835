/*
 * Describes one selectable class within a selector: class name, data set SQL, query, show, sort
 * and search property lists, a view name, explorer definitions and a full text search definition.
 * ReadXml takes the settings from the Class element's attributes and builds GroupExplorerDef,
 * ExplorerDef and FullTextSearchDef objects from its child elements. ObjectSelectorDef later
 * copies these settings into selector class entries. SelectorClassDefArray is the typed list that
 * holds these objects and finds one by class name.
 */
using System;
using System.Collections;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Description of SelectorClassDef.
	/// </summary>
	public class SelectorClassDef : IComparable
	{
		protected string className = "";
		protected string dataSetSql = "";
		protected string searchProperties = "";
		protected string showProperties = "";
		protected string sortProperties = "";
		protected string showView = "";
		protected string query = "";
		/// <summary>
		/// Holds GroupExplorerDef and ExplorerDef objects in element order; the lookup and name
		/// methods cast each item to ExplorerBaseDef.
		/// </summary>
		protected ArrayList explorerDefs = new ArrayList();
		protected FullTextSearchDef fullTextSearchDef = new FullTextSearchDef();

		public SelectorClassDef()
		{
		}

		#region Properties

		public FullTextSearchDef FullTextSearchDef
		{
		    get { return this.fullTextSearchDef; }
		    set { this.fullTextSearchDef = value; }
		}

		public string ClassName
		{
		    get { return this.className; }
		    set { this.className = value; }
		}
		public string DataSetSql
		{
		    get { return this.dataSetSql; }
		    set { this.dataSetSql = value; }
		}
		public string Query
		{
		    get { return this.query; }
		    set { this.query = value; }
		}
		public string SearchProperties
		{
		    get { return this.searchProperties; }
		    set { this.searchProperties = value; }
		}
		public string ShowProperties
		{
		    get { return this.showProperties; }
		    set { this.showProperties = value; }
		}
		public string SortProperties
		{
		    get { return this.sortProperties; }
		    set { this.sortProperties = value; }
		}
		public string ShowView
		{
		    get { return this.showView; }
		    set { this.showView = value; }
		}
		public ArrayList ExplorerDefs
		{
		    get { return this.explorerDefs; }
		}

		#endregion

		#region Xml Operations

        /// <summary>
        /// Reads the Class element's attributes, then its children until the first end tag; unknown
        /// attributes and child elements are ignored.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            for (int attcount = 0; attcount < reader.AttributeCount; attcount++)
            {
                reader.MoveToAttribute(attcount);

                switch (reader.Name)
                {
                    case "Name":
                        className = reader.Value;
                        break;
                    case "DataSetSql":
                        dataSetSql = reader.Value;
                        break;
                    case "Query":
                        query = reader.Value;
                        break;
                    case "SearchProperties":
                    // Both attribute spellings fill searchProperties. Entries containing a dot are
                    // dropped, so Name,Owner.Name keeps Name; if nothing remains the field keeps
                    // its previous value instead of becoming empty.
                    case "SearchProperty":
                        AlfaStrArray strarr = new AlfaStrArray(reader.Value, ',');
                        for (int i = strarr.Count - 1; i >= 0; i--)
                        {
                            if (strarr[i].IndexOf(".") != -1)
                            {
                                strarr.RemoveAt(i);
                            }
                        }
                        if (strarr.Count > 0)
                        {
                            searchProperties = strarr.ToCommaString();
                        }
                        break;
                    case "ShowProperties":
                        showProperties = reader.Value;
                        break;
                    case "SortProperties":
                        // Same dot filtering as the search properties; ShowProperties, by
                        // contrast, is stored as given.
                        AlfaStrArray sortarr = new AlfaStrArray(reader.Value, ',');
                        for (int i = sortarr.Count - 1; i >= 0; i--)
                        {
                            if (sortarr[i].IndexOf(".") != -1)
                            {
                                sortarr.RemoveAt(i);
                            }
                        }
                        if (sortarr.Count > 0)
                        {
                            sortProperties = sortarr.ToCommaString();
                        }
                        break;
                    case "ShowView":
                        showView = reader.Value;
                        break;
                }
            }
            // Back on the element node so IsEmptyElement describes the Class element rather than
            // its last attribute.
            reader.MoveToElement();
            bool bIsEmptyElement = reader.IsEmptyElement;
            if (bIsEmptyElement == true)
            {
                return;
            }
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "GroupExplorerDef")
                        {
                            GroupExplorerDef groupdef = new GroupExplorerDef();
                            // GroupExplorerDef.ReadXml reads through the first end tag it meets,
                            // which for a childless element is its own, so the end tag seen below
                            // is the Class element's.
                            groupdef.ReadXml((XmlReader)reader);
                            explorerDefs.Add(groupdef);
                        }
                        if (reader.Name == "ExplorerDef")
                        {
                            ExplorerDef treedef = new ExplorerDef();
                            treedef.ReadXml((XmlReader)reader);
                            explorerDefs.Add(treedef);
                        }
                        if (reader.Name == "FullTextSearchDef")
                        {
                            // Replaces the default instance; if several FullTextSearchDef elements
                            // appear, the last one read wins.
                            this.fullTextSearchDef = new FullTextSearchDef();
                            this.fullTextSearchDef.ReadXml(reader);
                        }
                        break;
                    // Returns at the first end tag this loop sees, so the caller's loop resumes
                    // after the Class element.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

		#endregion

		#region Other methods

		/// <summary>
		/// Returns the first explorer whose Name matches exactly, or null; though typed object, a
		/// non-null result is always an ExplorerBaseDef.
		/// </summary>
		public object FindExplorerByName(string aName)
		{
            for (int i = 0; i < this.explorerDefs.Count; ++i)
            {
                ExplorerBaseDef eb = (ExplorerBaseDef)this.explorerDefs[i];
                if (eb.Name == aName)
                {
                    return eb;
                }
            }
            return null;
        }

		public ExplorerBaseDef FindExplorerByTranslatedName(string aName)
		{
            for (int i = 0; i < this.explorerDefs.Count; ++i)
            {
                ExplorerBaseDef eb = (ExplorerBaseDef)this.explorerDefs[i];
                if (eb.TranslatedName == aName)
                {
                    return eb;
                }
            }
            return null;
        }

		/// <summary>
		/// Names come in ExplorerDefs order, so index i matches ExplorerDefs[i];
		/// GetExplorerTranslatedNames keeps the same order.
		/// </summary>
		public AlfaStrArray GetExplorerNames()
		{
			AlfaStrArray arr = new AlfaStrArray();
			for (int i = 0; i < this.explorerDefs.Count; ++i)
			{
				ExplorerBaseDef eb = (ExplorerBaseDef)this.explorerDefs[i];
				arr.Add(eb.Name);
			}
			return arr;
		}

		public AlfaStrArray GetExplorerTranslatedNames()
		{
			AlfaStrArray arr = new AlfaStrArray();
			for (int i = 0; i < this.explorerDefs.Count; ++i)
			{
				ExplorerBaseDef eb = (ExplorerBaseDef)this.explorerDefs[i];
				arr.Add(eb.TranslatedName);
			}
			return arr;
		}

	    /// <summary>
	    /// Orders by ClassName with string.CompareTo, which is culture-sensitive; the argument must
	    /// be a SelectorClassDef or the cast throws InvalidCastException.
	    /// </summary>
	    public int CompareTo(object anObj)
	    {
	        SelectorClassDef o = (SelectorClassDef)anObj;
	        return this.className.CompareTo(o.ClassName);
	    }

		#endregion

	}

    public class SelectorClassDefArray : AlfaObjectArray
    {
        /// <summary>
        /// Passes 4 to the base constructor; the other constructor lets the caller choose that
        /// number.
        /// </summary>
        public SelectorClassDefArray() : base(4) { }
        public SelectorClassDefArray(int aSize) : base(aSize) { }

        /// <summary>
        /// Hides the base indexer with a typed one; reading casts the stored item to
        /// SelectorClassDef.
        /// </summary>
        public new SelectorClassDef this[int index]
        {
            get { return (SelectorClassDef)((ArrayList)this)[index]; }
            set { ((ArrayList)this)[index] = value; }
        }

        /// <summary>
        /// Linear search returning the first entry whose ClassName equals aName by ordinal
        /// comparison, or null; with duplicate class names, later entries are never returned.
        /// </summary>
        public SelectorClassDef FindByName(string aName)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                if (this[i].ClassName == aName)
                {
                    return this[i];
                }
            }
            return null;
        }

    }

}
