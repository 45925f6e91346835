/*
 * Holds the definition of one data set source: a class name, relations, comma-separated property
 * lists for showing, sorting and mandatory use, optional SQL text and a few flags. ReadXml fills
 * the fields from the attributes of the reader's current element, and WriteXml writes them back as
 * a DataSetSourceDef element, leaving out empty strings and default flags. DataSetColumns merges
 * the show and sort lists into one column list. CreateDataSetInfo and RemoveNonShowProperties fit
 * an AlfaDataSet to the show list, so any AdjoinShowProps call must come before them to take
 * effect.
 */
using System;
using QuanoLix;
using AlfaCore;
using System.Xml;

namespace ITPlanSolution
{
	public class DataSetSourceDef
	{
		private bool sqlBased = false;
		private bool bUseRoles = false;
		
		private string caption = "";
		private string className = "";
		private string backRelation = "";
		private string relation = "";
		private string sortProps = "";
		private string dsSql = "";
		private string selectorSql = "";
		private string onDeleteMethod = "";
		private string defaultCreateValues = "";
		private string showProps = "";
		private string name = "";
		private string mandatoryProps = "";
		private string confSortableProps = "";
		private string userSortProps = "";
		private string confOptionalProps = "";
        /// <summary>
        /// Unlike the other flags this one starts as true, which is why WriteXml writes it only
        /// when it is false.
        /// </summary>
        private bool confIsCustomPropSort = true;


		public DataSetSourceDef(string aName, string aClassName, string aShowProps, string aSortProps)
		{
			name = aName;
			className = aClassName;
			showProps = aShowProps;
			sortProps = aSortProps;
		}

		public DataSetSourceDef()
		{
		}

		public string ShowProps
		{
			get { return showProps; }
			set { showProps = value; }
		}

		public string Name
		{
			get { return name; }
		}

		public string ClassName
		{
			get { return className; }
		}

		public string Caption
		{
			get { return caption; }
		}

		public string Relation
		{
			get { return relation; }
		}

		public string BackRelation
		{
			get { return backRelation; }
		}

		public string SortProps
		{
			get { return sortProps; }
			set { sortProps = value; }
		}

    public string MandatoryProps
    {
      get { return mandatoryProps; }
      set { mandatoryProps = value; }
    }

		public string DataSetSql
		{
			get { return dsSql; }
		}

		public bool UseRoles
		{
			get { return bUseRoles; }
		}

		public string SelectorSql
		{
			get { return selectorSql; }
		}

		public bool SqlBased
		{
			get { return sqlBased; }
		}

		public string OnDeleteMethod
		{
			get { return onDeleteMethod; }
		}

		public string DefaultCreateValues
		{
			get { return defaultCreateValues; }
		}

		public string DataSetColumns
		{
			get
			{
				{
					// Sort properties not already in the show list are added after it, in sort
					// order; e.g. showProps "A,B" and sortProps "B,C" give "A,B,C", and an empty
					// show list with "C" gives "C" with no leading comma.
					string cols = showProps;
					AlfaStrArray sa = new AlfaStrArray(showProps);
					AlfaStrArray sr = new AlfaStrArray(sortProps);
					int i;
					for (i = 0; i < sr.Count; i++)
					{
            if (sa.IndexOf(sr[i]) == -1)
            {
              if (cols != "") cols += ",";
              cols += sr[i];
            }
					}
          return cols;
				}
			}
		}

    public string ConfSortableProps
    {
      get { return confSortableProps; }
      set { confSortableProps = value; }
    }

    public string UserSortProps
    {
      get { return userSortProps; }
      set { userSortProps = value; }
    }

    public string ConfOptionalProps
    {
      get { return confOptionalProps; }
      set { confOptionalProps = value; }
    }

    public bool ConfIsCustomPropSort
    {
      get { return confIsCustomPropSort; }
      set { confIsCustomPropSort = value; }
    }

		public void AdjoinShowProps(string aProps)
		{
			// An empty argument returns at once and leaves showProps exactly as it was.
			if (aProps == "")
				return;
			AlfaStrArray asa = new AlfaStrArray(aProps);
			AlfaStrArray sa = new AlfaStrArray(showProps);
			int i;
			for (i = 0; i < asa.Count; i++)
			{
				sa.Adjoin(asa[i]);
			}
			// showProps is rebuilt from the array, so its text afterwards follows ToCommaString
			// rather than the string originally set.
			showProps = sa.ToCommaString();
		}

		/// <summary>
		/// Only attributes are read; unknown names are ignored, and a field whose attribute is
		/// absent keeps its current value, so reading into a used instance can mix old and new
		/// values. XmlConvert.ToBoolean throws on text that is not a valid XML boolean.
		/// </summary>
		public void ReadXml(XmlTextReader reader)
		{
			int i;
			for (i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "ClassName")
					className = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "Relation")
					relation = reader.Value;
				else if (reader.Name == "BackRelation")
					backRelation = reader.Value;
				else if (reader.Name == "ShowProps")
					showProps = reader.Value;
				else if (reader.Name == "SortProps")
					sortProps = reader.Value;
				else if (reader.Name == "MandatoryProps")
					mandatoryProps = reader.Value;
				else if (reader.Name == "DataSetSql")
					dsSql = reader.Value;
				else if (reader.Name == "SelectorSql")
					selectorSql = reader.Value;
				else if (reader.Name == "SqlBased")
					sqlBased = XmlConvert.ToBoolean(reader.Value);
				else if (reader.Name == "OnDeleteMethod")
					onDeleteMethod = reader.Value;
				else if (reader.Name == "UseRoles")
					bUseRoles = XmlConvert.ToBoolean(reader.Value);
				else if (reader.Name == "DefaultCreateValues")
					defaultCreateValues = reader.Value;
				else if (reader.Name == "ConfSortableProps")
					confSortableProps = reader.Value;
				else if (reader.Name == "UserSortProps")
					userSortProps = reader.Value;
				else if (reader.Name == "ConfOptionalProps")
					confOptionalProps = reader.Value;
        else if (reader.Name == "ConfIsCustomPropSort")
          confIsCustomPropSort = XmlConvert.ToBoolean(reader.Value);
			}
			// Returns the reader from the last attribute to the element node, so the caller
			// continues reading from the element itself.
			reader.MoveToElement();
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement("DataSetSourceDef");
			if (name != "")
				writer.WriteAttributeString("Name", name);
			if (className != "")
				writer.WriteAttributeString("ClassName", className);
			if (caption != "")
				writer.WriteAttributeString("Caption", caption); 
			if (relation != "")
				writer.WriteAttributeString("Relation", relation);
			if (backRelation != "")
				writer.WriteAttributeString("BackRelation", backRelation);
			if (showProps != "")
				writer.WriteAttributeString("ShowProps", showProps);
			if (sortProps != "")
				writer.WriteAttributeString("SortProps", sortProps);
			if (mandatoryProps != "")
				writer.WriteAttributeString("MandatoryProps", mandatoryProps);
			if (dsSql != "")
				writer.WriteAttributeString("DataSetSql", dsSql);
			if (selectorSql != "")
				writer.WriteAttributeString("SelectorSql", selectorSql);
			// Booleans are written only when they differ from their defaults; reading an element
			// without SqlBased or UseRoles therefore leaves them false on a new instance.
			if (sqlBased)
				writer.WriteAttributeString("SqlBased", XmlConvert.ToString(sqlBased));
			if (bUseRoles)
				writer.WriteAttributeString("UseRoles", XmlConvert.ToString(bUseRoles));
			if (defaultCreateValues != "")
				writer.WriteAttributeString("DefaultCreateValues", defaultCreateValues);
			if (OnDeleteMethod != "")
				writer.WriteAttributeString("OnDeleteMethod", onDeleteMethod);
			if (confSortableProps != "")
				writer.WriteAttributeString("ConfSortableProps", confSortableProps);
			if (userSortProps != "")
				writer.WriteAttributeString("UserSortProps", userSortProps);
			if (confOptionalProps != "")
				writer.WriteAttributeString("ConfOptionalProps", confOptionalProps);
      if (!confIsCustomPropSort)
        writer.WriteAttributeString("ConfIsCustomPropSort", XmlConvert.ToString(confIsCustomPropSort));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Info is created only if missing, so column info is added to any existing Info. For each
		/// show property the column's index in ds.Columns is passed along, which is -1 when the
		/// data set has no such column, and each gets the value 50.
		/// </summary>
		public void CreateDataSetInfo(AlfaDataSet ds)
		{
			if (ds.Info == null)
				ds.Info = new AlfaDataSetInfo();
			AlfaStrArray sa = new AlfaStrArray(showProps);
			int i;
			for (i = 0; i < sa.Count; i++)
			{
				int pos = ds.Columns.IndexOf(sa[i]);
				ds.Info.CreateColInfo(sa[i], pos, 50);
			}
		}

		public void RemoveNonShowProperties(AlfaDataSet ds)
		{
			AlfaStrArray sa = new AlfaStrArray(showProps);
			int i;
			// Iterates from the last column down so removing column i does not shift the indexes
			// of columns still to be checked.
			for (i = ds.Columns.Count - 1; i >= 0; i--)
			{
				// A column survives only if its name appears in the show list; sort-only columns
				// added through DataSetColumns are removed here as well.
				if (sa.IndexOf(ds.Columns[i]) == -1)
					ds.RemoveColumn(i);
			}
		}
	}
}
