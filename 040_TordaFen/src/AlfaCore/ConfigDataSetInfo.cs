using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// This class allows to specify how an TorlafenDataSet can be displayed.
	/// </summary>
	public class ConfigDataSetInfo
	{
		private ConfigDataSetColInfoArray columns = new ConfigDataSetColInfoArray();
		private string name = "";
		private string caption = "";
		private string style = "";
		/// <summary>
		/// These defaults match what WriteXml omits: row numbers on and no fixed columns.
		/// </summary>
		private bool bShowRowNumbers = true;
		private int fixedColCount = 0;
		private string comment = "";

		/// <summary>Default constructor.</summary>
		public ConfigDataSetInfo()
		{
		}
		/// <summary>Constructor.</summary>
		/// <param name="aName">The data set name.</param>
		public ConfigDataSetInfo(String aName)
		{
			name = aName;
		}
		/// <summary>Gets the comment of the data set.</summary>
		public string Comment
		{
			get { return this.comment; }
		}
		/// <summary>Gets the class name.</summary>
		public string Name
		{
			get { return this.name; }
		}
		/// <summary>Gets the columns configuration information.</summary>
		public ConfigDataSetColInfoArray Columns
		{
			get { return this.columns; }
		}
		/// <summary>Gets/Sets the caption.What is displayed on top of a data set.</summary>
		public String Caption
		{
			get { return caption;}
			set{ caption = value;}
		}
		/// <summary>Gets/Sets the style.</summary>
		public String Style
		{
			get { return style; }
			set { style = value; }
		}
		/// <summary>Gets/Sets the automatic row numbers enabled.</summary>
		public bool ShowRowNumbers
		{
			get { return bShowRowNumbers; }
			set { bShowRowNumbers = value; }
		}
		/// <summary>Gets/Sets the fixed columns number.</summary>
		public int FixedColCount
		{
			get { return this.fixedColCount; }
			set { this.fixedColCount = value; }
		}
		/// <summary>
		/// Creates a new column inside a data set and puts it into the columns collection.
		/// </summary>
		/// <param name="aShowName">The name to be displayed for this column.</param>
		/// <param name="aColName">The column name inside the data set.</param>
		/// <returns>The created ConfigDataSetColInfo object.</returns>
		public ConfigDataSetColInfo CreateColInfo(String aShowName, String aColName)
		{
			ConfigDataSetColInfo aColInfo = new ConfigDataSetColInfo(aShowName, aColName);
			columns.Add(aColInfo);
			return aColInfo;
		}
		/// <summary>
		/// Creates a new column inside a data set and puts it into the columns collection.
		/// </summary>
		/// <param name="aShowName">The name to be displayed for this column.</param>
		/// <param name="aColName">The column name inside the data set.</param>
		/// <param name="aWidth">The width of this column.</param>
		/// <returns>The created ConfigDataSetColInfo object.</returns>
		public ConfigDataSetColInfo CreateColInfo(String aShowName, String aColName, int aWidth)
		{
			ConfigDataSetColInfo aColInfo = new ConfigDataSetColInfo(aShowName, aColName, aWidth);
			columns.Add(aColInfo);
			return aColInfo;
		}

		/// <summary>
		/// Creates a new column inside a data set and puts it into the columns collection.
		/// </summary>
		/// <param name="aShowName">The name to be displayed for this column.</param>
		/// <param name="aColName">The column name inside the data set.</param>
		/// <param name="aWidth">The width of this column.</param>
		/// <param name="aReadOnly">Sets readonly mode.</param>
		/// <returns>The created ConfigDataSetColInfo object.</returns>
		public ConfigDataSetColInfo CreateColInfo(String aShowName, String aColName, int aWidth, bool aReadOnly)
		{
			ConfigDataSetColInfo aColInfo = new ConfigDataSetColInfo(aShowName, aColName, aWidth, aReadOnly);
			columns.Add(aColInfo);
			return aColInfo;
		}

		/// <summary>
		/// Builds a new TorlafenDataSetInfo object from the configuration information.
		/// This method looks for the corresponding columns inside the TorlafenDataSet object.
		/// If a column definied in the configuration cannot be found into the data set, then
		/// the column is not processed.
		/// </summary>
		/// <param name="ds">The TorlafenDataSet object.</param>
		/// <returns>The created TorlafenDataSetInfo object.</returns>
		public AlfaDataSetInfo InfoFromDataSet(AlfaDataSet ds)
		{
			AlfaDataSetInfo aDataSetInfo = new AlfaDataSetInfo();
			// Caption and show names pass through Tr.TranslateMM here; the configured values
			// themselves are left as they are.
			aDataSetInfo.Caption = Tr.TranslateMM(caption);
			aDataSetInfo.ShowRowNumbers = this.bShowRowNumbers;
			aDataSetInfo.FixedColCount = this.fixedColCount;
			for (int i = 0; i < columns.Count; i++)
			{
				ConfigDataSetColInfo cColInfo = columns[i];
				// With an empty ColName no lookup is made, and the column is created with index
				// -1.
				int iColIndex = -1;
				if(cColInfo.ColName != "")
					iColIndex = ds.Columns.IndexOf(cColInfo.ColName);
				AlfaDataSetColInfo colInfo = aDataSetInfo.CreateColInfo(Tr.TranslateMM(cColInfo.ShowName), iColIndex, cColInfo.Width, cColInfo.ReadOnly);
				colInfo.Height = cColInfo.Height;
				cColInfo.InfoFromDataSet(colInfo, ds);
			}
			return aDataSetInfo;
		}

		/// <summary>
		/// Removes a column from the collection.
		/// </summary>
		/// <param name="aColName">The column name.</param>
		public void RemoveColInfo(String aColName)
		{
			// Scans from the last column back. The first direct match is removed and the scan
			// stops, so only columns after it have been searched for nested matches.
			for(int i = columns.Count - 1; i >= 0; i--)
			{
				ConfigDataSetColInfo colInfo = columns[i];
				if(colInfo.ColName == aColName)
				{
					columns.RemoveAt(i);
					return;
				}
				else
				{
					colInfo.RemoveColInfo(aColName);
				}
			}
		}
		/// <summary>
		/// Reads a data set config from an Xml stream.
		/// </summary>
		/// <param name="reader">The Xml stream.</param>
		public void ReadXml(System.Xml.XmlTextReader reader)
		{
			// Unknown attributes are ignored and missing ones keep their current values. A
			// malformed ShowRowNumbers or FixedColCount makes XmlConvert throw FormatException.
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if(reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "Style")
					style = reader.Value;
				else if (reader.Name == "ShowRowNumbers")
					bShowRowNumbers = System.Xml.XmlConvert.ToBoolean(reader.Value);
				else if (reader.Name == "FixedColCount")
					fixedColCount = System.Xml.XmlConvert.ToInt32(reader.Value);
				else if (reader.Name == "Comment")
					comment = reader.Value;
			}

			reader.MoveToElement();

			if(!reader.IsEmptyElement)
			{
				// Parse the file and display each of the nodes.
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						// Columns are appended, not replaced, so reading into a used instance adds
						// to its columns. ConfigDataSetColInfo.ReadXml must consume its own end
						// tag, or the next EndElement seen here would end this element early.
						case System.Xml.XmlNodeType.Element:
							if (reader.Name == "DataSetColInfo")
							{
								ConfigDataSetColInfo aColInfo = new ConfigDataSetColInfo();
								aColInfo.ReadXml(reader);
								columns.Add(aColInfo);
							}
							break;
						case System.Xml.XmlNodeType.EndElement:
							return;
					}
				}
			}
		}

		/// <summary>
		/// Writes a data set config into an Xml stream.
		/// </summary>
		/// <param name="writer">The Xml stream.</param>
		public void WriteXml(AlfaXmlWriter writer)
		{
			// Caption, Style, ShowRowNumbers, FixedColCount and Comment are written only when they
			// differ from their defaults. ReadXml restores those defaults only on a fresh instance.
			writer.WriteStartElement("DataSetInfo");		
			
			writer.WriteAttributeString("Name", name);
			if(caption != "")
				writer.WriteAttributeString("Caption", caption);
			if(style != "")
				writer.WriteAttributeString("Style", style);
			if(!bShowRowNumbers)
				writer.WriteAttributeString("ShowRowNumbers", System.Xml.XmlConvert.ToString(bShowRowNumbers));
			if(fixedColCount != 0)
				writer.WriteAttributeString("FixedColCount", System.Xml.XmlConvert.ToString(fixedColCount));
			if(comment != "")
				writer.WriteAttributeString("Comment", comment);

			for (int i = 0; i < columns.Count; i++)
			{
				columns[i].WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Builds an array with translatable strings (strings that must be translated
		/// from one language to another).
		/// </summary>
		/// <returns>The resulting array.</returns>
		public AlfaStrArray GetTranslatableStrings()
		{
			AlfaStrArray strArray = new AlfaStrArray();
			// The caption is added only when set, ahead of every column's show names.
			if(caption != "")
				strArray.Adjoin(caption);
			for (int i = 0; i < columns.Count; i++)
			{
				columns[i].GetShowNames(strArray);
			}
			return strArray;
		}

		/// <summary>
		/// Builds the ConfigDataSetInfo object from an TorlafenDataSetInfo object. Normally,
		/// this method is called by the designer tool.
		/// </summary>
		/// <param name="ds">The TorlafenDataSet object.</param>
		/// <param name="dsInfo">The TorlafenDataSetInfo object.</param>
		public void Build(AlfaDataSet ds, AlfaDataSetInfo dsInfo)
		{
			// Name, Style and Comment are not touched, and the new columns are appended after any
			// existing ones.
			this.caption = dsInfo.Caption;
			this.bShowRowNumbers = dsInfo.ShowRowNumbers;
			this.fixedColCount = dsInfo.FixedColCount;
			for (int i = 0; i < dsInfo.Columns.Count; i++)
			{
				AlfaDataSetColInfo dsColInfo = dsInfo.Columns[i];

				String colName = "";
				// A column not bound to the data set (index -1) gets an empty ColName.
				if(dsColInfo.ColIndex != -1)
					colName = ds.Columns[dsColInfo.ColIndex];

				ConfigDataSetColInfo colInfo = this.CreateColInfo(dsColInfo.ShowName, colName, dsColInfo.Width, dsColInfo.ReadOnly);
				colInfo.Height = dsColInfo.Height;
				BuildColumn(ds, dsColInfo, colInfo);
			}
		}
		/// <summary>
		/// Recurses through child columns, mirroring the dsInfo tree under parentColInfo. Index -1
		/// again gives an empty name.
		/// </summary>
		private void BuildColumn(AlfaDataSet ds, AlfaDataSetColInfo dsColInfo, ConfigDataSetColInfo parentColInfo)
		{
			for (int i = 0; i < dsColInfo.Columns.Count; i++)
			{
				AlfaDataSetColInfo childColInfo = dsColInfo.Columns[i];

				String colName = "";
				if(childColInfo.ColIndex != -1)
					colName = ds.Columns[childColInfo.ColIndex];

				ConfigDataSetColInfo colInfo = parentColInfo.CreateColInfo(childColInfo.ShowName, colName, childColInfo.Width, childColInfo.ReadOnly);
				colInfo.Height = childColInfo.Height;
				BuildColumn(ds, childColInfo, colInfo);
			}
		}

	}
}
