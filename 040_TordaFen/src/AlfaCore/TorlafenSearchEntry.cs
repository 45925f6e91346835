/*
 * Holds one named search query definition, with its query text, target class, display, sort and
 * export property lists, and flags. It moves this definition to and from the attributes of a Query
 * XML element. The copy constructor copies every field, and AlfaClassEntry uses it when copying
 * its queries. ReadXml reads only attributes and leaves the reader on the element, so the calling
 * parser keeps walking the document. WriteXml writes string attributes only when they are
 * non-empty, but always writes the two flag attributes.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Search entry definition for object search.
	/// </summary>
	public class AlfaSearchEntry: IAlfaClassEntry, QuanoLix.IAlfaXmlSerializable
	{
		public const string XMLTAG = "Query";

		public string XmlElementTag { get { return XMLTAG; } }

		private string		name = "";
		private string		className = "";
		private string		imageProps = "";
		private string		showProps = "";
		private string		sortProps = "";
		private string		picture = "";
		private string		exportProps = "";
		private string		exportRef = "";
		private string		query = "";
		/// <summary>
		/// Defaults to true. An absent RemoveDuplications attribute leaves it true, and WriteXml
		/// always writes it.
		/// </summary>
		private bool		bRemoveDuplications = true;
		/// <summary>
		/// Not read from or written to XML; it is set only through HasErrors or the copy
		/// constructor.
		/// </summary>
		private bool		bErrors = false;
		private bool		bCascading = false;
		private string		paramName = "";


		/// <summary>
		/// Initializes class instance.
		/// </summary>
		public AlfaSearchEntry(){}

		/// <summary>
		/// Field-by-field copy. All fields are strings or bools, so the new entry shares nothing
		/// mutable with the source.
		/// </summary>
		public AlfaSearchEntry(AlfaSearchEntry anEntry)
		{
			this.name			= anEntry.name;
			this.className		= anEntry.className;
			this.imageProps		= anEntry.imageProps;
			this.showProps		= anEntry.showProps;
			this.sortProps		= anEntry.sortProps;
			this.picture		= anEntry.picture;
			this.exportProps	= anEntry.exportProps;
			this.exportRef		= anEntry.exportRef;
			this.query			= anEntry.query;
			this.bRemoveDuplications = anEntry.bRemoveDuplications;
			this.bErrors		= anEntry.bErrors;
			this.bCascading		= anEntry.bCascading;
			this.paramName		= anEntry.paramName;
		}

		/// <summary>
		/// Name of the query (shown in explorer tree).
		/// </summary>
		public String Name
		{
			get {return name;}
			set {name = value;}
		}

		public String ParamName
		{
			get {return paramName;}
			set {paramName = value;}
		}

		public String ClassName
		{
			get {return className;}
			set {className = value;}
		}

		/// <summary>
		/// Query written in OMTL.
		/// </summary>
		public String Query
		{
			get {return query;}
			set {query = value;}
		}

		public String ImageProps
		{
			get {return imageProps;}
			set {imageProps = value;}
		}

		public String ShowProps
		{
			get {return showProps;}
			set {showProps = value;}
		}

		public string ExportProps
		{
			get {return exportProps;}
			set {exportProps = value;}
		}

		public string ExportRef
		{
			get {return exportRef;}
			set {exportRef = value;}
		}

		public String SortProps
		{
			get {return sortProps;}
			set {sortProps = value;}
		}

		public String Picture
		{
			get {return picture;}
			set {picture = value;}
		}

		public bool RemoveDuplications
		{
			get {return bRemoveDuplications;}
			set {bRemoveDuplications = value;}
		}

		/// <summary>
		/// Is true, if query contains errors.
		/// </summary>
		public bool HasErrors
		{
			get {return bErrors;}
			set {bErrors = value;}
		}

		/// <summary>
		/// Is true, if the query is cascading. A cascading query is run state by state.
		/// </summary>
		public bool Cascading
		{
			get {return bCascading;}
			set {bCascading = value;}
		}

		public void ReadXml(XmlReader reader)
		{
			// Attributes are matched by exact name. Unknown ones are ignored, and missing ones
			// keep their current field values.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					name = reader.Value;
				}
				else if (reader.Name == "ClassName")
				{
					// Class and parameter names are trimmed, so surrounding spaces in the XML do
					// not affect later comparisons; the other values are kept verbatim.
					className = reader.Value.Trim();
				}
				else if (reader.Name == "ParamName")
				{
					paramName = reader.Value.Trim();
				}
				else if (reader.Name == "Query")
				{
					query = reader.Value;
				}
				else if (reader.Name == "ImageProps")
				{
					imageProps = reader.Value;
				}
				else if (reader.Name == "ShowProps")
				{
					showProps = reader.Value;
				}
				else if (reader.Name == "SortProps")
				{
					sortProps = reader.Value;
				}
				else if (reader.Name == "Picture")
				{
					picture = reader.Value;
				}
				else if (reader.Name == "ExportProps")
				{
					exportProps = reader.Value;
				}
				else if (reader.Name == "ExportReference")
				{
					exportRef = reader.Value;
				}
				else if (reader.Name == "RemoveDuplications")
				{
					try
					{
						// Lower-casing first lets values such as True or TRUE parse. Anything
						// XmlConvert rejects is logged, and the previous value stays.
						bRemoveDuplications = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
					}
					catch (Exception exc)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, exc.Message, exc);
					}
				}
				else if (reader.Name == "Cascading")
				{
					try
					{
						// Parsed without lower-casing. A rejected value is logged, and bCascading
						// keeps its previous value.
						bCascading = XmlConvert.ToBoolean(reader.Value);
					}
					catch (Exception exc)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, exc.Message, exc);
					}
				}
			}
			// Moves back from the last attribute to the element and reads no child nodes, leaving
			// further reading to the caller's loop.
			reader.MoveToElement();
		}


		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(AlfaSearchEntry.XMLTAG);

			// Null or empty values produce no attribute, so reading the element back leaves such
			// fields at their empty-string defaults.
			if (name != null && name.Length > 0)
				xmlWriter.WriteAttributeString("Name", name);

			if (className != null && className.Length > 0)
				xmlWriter.WriteAttributeString("ClassName", className);

			if (paramName != null && paramName.Length > 0)
				xmlWriter.WriteAttributeString("ParamName", paramName);

			// The query text goes in an attribute named by XMLTAG, which is Query, the same
			// attribute name ReadXml looks for.
			if (query != null && query.Length > 0)
				xmlWriter.WriteAttributeString(AlfaSearchEntry.XMLTAG, query);

			if (imageProps != null && imageProps.Length > 0)
				xmlWriter.WriteAttributeString("ImageProps", imageProps);

			if (showProps != null && showProps.Length > 0)
				xmlWriter.WriteAttributeString("ShowProps", showProps);

			if (sortProps != null && sortProps.Length > 0)
				xmlWriter.WriteAttributeString("SortProps", sortProps);

			if (picture != null && picture.Length > 0)
				xmlWriter.WriteAttributeString("Picture", picture);

			if (exportProps != null && exportProps.Length > 0)
				xmlWriter.WriteAttributeString("ExportProps", exportProps);

			if (exportRef != null && exportRef.Length > 0)
				xmlWriter.WriteAttributeString("ExportReference", exportRef);

			// Both flags are written every time as true or false, so reading the element back
			// restores them exactly.
			xmlWriter.WriteAttributeString("RemoveDuplications", XmlConvert.ToString(bRemoveDuplications));

			xmlWriter.WriteAttributeString("Cascading", XmlConvert.ToString(bCascading));

			xmlWriter.WriteEndElement();
		}


	}
}
