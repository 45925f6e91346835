using QuanoLix;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

namespace AlfaCore
{
	/// <summary>
	/// This class is base for explorer definition. It represents an explorer definition
	/// based on object selector schema.
	/// </summary>
	public class AlfaClassEntry: IAlfaClassEntry
	{
		public List<ObjectDataSetDef.ShowPropDetails> ShowPropDetails = new List<ObjectDataSetDef.ShowPropDetails>();

		public AlfaClassEntry()
		{
			
		}

		public AlfaClassEntry(AlfaClassEntry anEntry)
		{
			this.className	= anEntry.className;
			this.relations	= anEntry.relations;
			this.imageProps	= anEntry.imageProps;
			this.showProps	= anEntry.showProps;
			this.optShowProps = anEntry.optShowProps;
			this.propAliases = anEntry.propAliases;
			this.aliasArray.Set(anEntry.aliasArray);
			this.sortProps	= anEntry.sortProps;
			this.picture	= anEntry.picture;
			this.exportProps = anEntry.exportProps;
			this.exportRef = anEntry.exportRef;
			this.bSubClasses = anEntry.bSubClasses;
			this.showPropArray.Set(anEntry.showPropArray);
			this.backColor = anEntry.backColor;
			this.foreColor = anEntry.foreColor;
			this.paramName = anEntry.paramName;

			// Queries are copied one by one into new search entries, so editing the copy's queries
			// leaves the source entry untouched.
			for (int i = 0; i < anEntry.queries.Count; i++)
			{
				AlfaSearchEntry tmpQuery = new AlfaSearchEntry((AlfaSearchEntry) anEntry.queries[i]);
				this.queries.Add(tmpQuery);
			}
		}

		private bool bSubClasses = false;
		private string className = "";
		private string relations = "";
		private string imageProps = "";
		private string showProps = "";
		private string optShowProps = "";
		private string propAliases = "";
		private string sortProps = "";
		private string picture = "";
		private NameableObjectArray queries = new NameableObjectArray();
		private string exportProps = "";
		private string exportRef = "";
		private AlfaStrArray showPropArray = new AlfaStrArray();
		private AlfaStrArray aliasArray = new AlfaStrArray();
		private Color backColor = Color.Empty;
		private Color foreColor = Color.Empty;
		private string paramName = "";


		/// <summary>
		/// Name of the class of objects displayed in this explorer node.
		/// </summary>
		public String ClassName
		{
			get {return className;}
			set {className = value;}
		}

		/// <summary>
		/// Semicolon delimited explorer expansions
		/// </summary>
		public string Relations
		{
			get {return relations;}
			set {relations = value;}
		}

		/// <summary>
		/// Collection of queries based on search entries <see cref="TorlafenSearchEntry"/>
		/// </summary>
		public NameableObjectArray Queries
		{
			get {return queries;}
		}

		/// <summary>
		/// Comma delimited properties of the object that must be shown in the column view.
		/// </summary>
		public String ShowProps
		{
			get {return showProps;}
			set {
				showProps = value; 
				// The split list is rebuilt on every set so GetPropertyAlias and RemoveProperty
				// see the new columns.
				showPropArray = new AlfaStrArray(showProps, ",");}
		}

		/// <summary>
		/// Additional set of comma delimited properties of the object that must be shown in the column view.
		/// Optional properties are shown as a second row.
		/// </summary>
		public String OptionalShowProps
		{
			get {return optShowProps;}
			set {optShowProps = value;}
		}

		/// <summary>
		/// Comma delimited properties of the object to be used as image of the object.
		/// </summary>
		public String ImageProps
		{
			get {return imageProps;}
			set {imageProps = value;}
		}

		/// <summary>
		/// Comma delimited aliases of properties specified in <see cref="ShowProps"/>
		/// </summary>
		public String PropAliases
		{
			get {return propAliases;}
			set 
			{
				propAliases = value;
				// Aliases are matched to ShowProps by position: the n-th alias names the n-th
				// shown property.
				aliasArray = new AlfaStrArray(propAliases, ",");
			}
		}

		/// <summary>
		/// Comma delimited properties of objects to be exported when user export objects into
		/// Excel or other format.
		/// </summary>
		public string ExportProps
		{
			get {return exportProps;}
			set {exportProps = value;}
		}

		/// <summary>
		/// OMTL-reference to be used when exporting objects of this class
		/// </summary>
		public string ExportRef
		{
			get {return exportRef;}
			set {exportRef = value;}
		}

		/// <summary>
		/// Comma delimited sort properties for this type of objects used to sort the objects displayed 
		/// in the node.
		/// </summary>
		public String SortProps
		{
			get {return sortProps;}
			set {sortProps = value;}
		}

		/// <summary>
		/// Picture to be used as an image of this object in the node.
		/// </summary>
		public String Picture
		{
			get {return picture;}
			set {picture = value;}
		}

		/// <summary>
		/// Indicates that the explorer node must also manage sub-class objects of this class.
		/// </summary>
		public bool SubClasses
		{
			get {return bSubClasses;}
			set {bSubClasses = value;}
		}

		/// <summary>
		/// Background color of the objects displayed in the explorer node.
		/// </summary>
		public Color BackColor
		{
			get {return backColor;}
			set {backColor = value;}
		}

		public Color ForeColor
		{
			get {return foreColor;}
			set {foreColor = value;}
		}

		public string ParamName
		{
			get {return paramName;}
			set {paramName = value;}
		}

		/// <summary>
		/// Reads the explorer definition from the XML reader
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ClassName")
				{
					className = reader.Value;
				}
				else if (reader.Name == "ParamName")
				{
					// Only ParamName is trimmed; the other attribute values are kept exactly as
					// written.
					paramName = reader.Value.Trim();
				}
				else if (reader.Name == "Relations")
				{
					relations = reader.Value;
				}
				else if (reader.Name == "ImageProps")
				{
					imageProps = reader.Value;
				}
				else if (reader.Name == "ShowProps")
				{
					showProps = reader.Value;
				}
				else if (reader.Name == "OptionalShowProps")
				{
					optShowProps = reader.Value;
				}
				else if (reader.Name == "ExportProps")
				{
					exportProps = reader.Value;
				}
				else if (reader.Name == "ExportReference")
				{
					exportRef = reader.Value;
				}
				else if (reader.Name == "SortProps")
				{
					sortProps = reader.Value;
				}
				else if (reader.Name == "Picture")
				{
					picture = reader.Value;
				}
				else if (reader.Name == "SubClasses")
				{
					try
					{
						// XmlConvert accepts only true, false, 1 or 0, case-sensitively. Anything
						// else is logged and SubClasses stays false.
						bSubClasses			= XmlConvert.ToBoolean(reader.Value);
					}
					catch (Exception exc)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, exc.Message, exc);
					}
				}
				else if (reader.Name == "BackColor")
				{
					try
					{
						// Accepts HTML forms such as "#FF0000" or a colour name. An unreadable
						// value is logged and the colour stays Color.Empty.
						backColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception exc)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, exc.Message, exc);
					}
				}
				else if (reader.Name == "ForeColor")
				{
					try
					{
						foreColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception exc)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, exc.Message, exc);
					}
				}
			}
			
			// Without explicit aliases each column is its own alias, e.g. ShowProps "Name,Size"
			// gives aliases "Name,Size".
			if (propAliases == "")
			{
				propAliases = showProps;
			}
			// Both lists are built only after all attributes are read, because attribute order is
			// not fixed.
			showPropArray = new AlfaStrArray(showProps, ',');
			aliasArray = new AlfaStrArray(propAliases, ',');
			reader.MoveToElement();

			// A self-closing ClassEntry has no Query children and no end tag to wait for.
			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Query")
						{
							AlfaSearchEntry tmpQuery = new AlfaSearchEntry();
							tmpQuery.ReadXml(reader);
							queries.Add(tmpQuery);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Serializes the explorer definition as XML.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement("ClassEntry");
			// ClassName is always written. Every other attribute is written only when it differs
			// from its default, so reading the output restores the same values.
			writer.WriteAttributeString("ClassName", className);
			
			if (paramName != "")
				writer.WriteAttributeString("ParamName", paramName);

			if (relations != "")
				writer.WriteAttributeString("Relations", relations);

			if (imageProps != "")
				writer.WriteAttributeString("ImageProps", imageProps);

			if (showProps != "")
				writer.WriteAttributeString("ShowProps", showProps);

			if (optShowProps != "")
				writer.WriteAttributeString("OptionalShowProps", optShowProps);

			if (sortProps != "")
				writer.WriteAttributeString("SortProps", sortProps);

			if (exportProps != "")
				writer.WriteAttributeString("ExportProps", exportProps);

			if (exportRef != "")
				writer.WriteAttributeString("ExportReference", exportRef);

			if (picture != "")
				writer.WriteAttributeString("Picture", picture);

			// ColorTranslator.ToHtml writes a known colour by name and others as #RRGGBB, and
			// FromHtml reads both forms back.
			if (backColor != Color.Empty)
				writer.WriteAttributeString("BackColor", ColorTranslator.ToHtml(backColor));

			if (foreColor != Color.Empty)
				writer.WriteAttributeString("ForeColor", ColorTranslator.ToHtml(foreColor));

			if (bSubClasses)
				writer.WriteAttributeString("SubClasses", XmlConvert.ToString(bSubClasses));

			for (int i = 0; i < queries.Count; i++)
			{
				((AlfaSearchEntry) queries[i]).WriteXml(writer);
			}
			
			writer.WriteEndElement();
		}


		public string GetPropertyAlias(string aPropName)
		{
			// Example: ShowProps "A,B,C" with aliases "X,Y" gives Y for B, and C itself for C,
			// since the alias list is shorter. Either result is passed through translation.
			int index = showPropArray.IndexOf(aPropName);
			if (index == -1 || index >= aliasArray.Count) return Tr.TranslateMM(aPropName);
			return Tr.TranslateMM(aliasArray[index]);
		}

		public void RemoveProperty(string aPropName)
		{
			// Removes the first occurrence from the shown columns, the alias at the same index so
			// later aliases stay aligned, and the property from the sort list. Example: "A,B,C"
			// with aliases "X,Y,Z" minus B gives "A,C" and "X,Z". Optional and export properties
			// are not changed.
			int index = showPropArray.IndexOf(aPropName);
			if (index < 0) return;

			showPropArray.RemoveAt(index);
			showProps = showPropArray.ToCommaString();
			if (index < aliasArray.Count)
			{
				aliasArray.RemoveAt(index);
				propAliases = aliasArray.ToCommaString();
			}

			AlfaStrArray tmpSorts = new AlfaStrArray(sortProps, ',');
			index = tmpSorts.IndexOf(aPropName);
			if (index >= 0)
			{
				tmpSorts.RemoveAt(index);
				sortProps = tmpSorts.ToCommaString();
			}
		}
	}

	public class AlfaClassEntryArray: AlfaObjectArray
	{
		public AlfaClassEntryArray():base(4)
		{
		}

		public AlfaClassEntryArray(int aSize):base(aSize)
		{
		}

		public new AlfaClassEntry this[int index]  
		{
			get { return (AlfaClassEntry)(base[index]); }
			set { base[index] = value; }
		}

		public AlfaClassEntry Find(string aClassName)
		{
			for (int i =0; i < this.Count; i++)
			{
				// This is an exact comparison on the full ClassName, parameter part included,
				// unlike ExplorerDef.GetSearchEntry, which parses both names first. Returns null
				// when none matches.
				if (this[i].ClassName == aClassName) return this[i];
			}
			return null;
		}


	}

}
