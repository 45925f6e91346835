/*
 * Loads and saves explorer definitions as XML. ExplorerDef holds one explorer's class entries,
 * root queries and node definitions. Its string ReadXml wraps the text in a memory stream and an
 * XmlTextReader, finds the ExplorerDef element and hands the reader to the XmlReader overload,
 * which reads the Name and BaseClasses attributes and then builds one child object per recognised
 * element. ExplorerBaseDefArray does the same one level up for an Explorers element, creating
 * ExplorerDef or GroupExplorerDef items. Its WriteXml emits each item through that item's own
 * WriteXml, so the element names written match the ones the readers look for.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using MibeNor;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Explorer definition that belongs to a group of other explorers. This object can be either
	/// a stand alone explorer or part of a group of explorers (<see cref="GroupExplorerDef"/>).
	/// </summary>
	public class ExplorerDef:ExplorerBaseDef, QuanoLix.IAlfaXmlSerializable
	{
		public const string XMLTAG = "ExplorerDef";

		public string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// Untyped list; ReadXml fills it only with AlfaClassEntry objects, and WriteXml and
		/// GetSearchEntry cast each item back to that type.
		/// </summary>
		private ArrayList entries = new ArrayList();
		/// <summary>
		/// Holds the AlfaSearchEntry objects read from Query children; WriteXml casts them back to
		/// that type.
		/// </summary>
		private ArrayList rootQueries = new ArrayList();
		private AlfaExplNodeDefArray nodes = new AlfaExplNodeDefArray();

		public ExplorerDef()
		{
			
		}

		public ArrayList Entries
		{
			get {return entries;}
		}

		public ArrayList RootQueries
		{
			get {return rootQueries;}
		}

		public AlfaExplNodeDefArray Nodes
		{
			get {return nodes;}
		}

		/// <summary>
		/// Reads the XML object definition and initializes the object.
		/// </summary>
		public override void ReadXml(string aStr)
		{
			// Set before parsing starts, so the object counts as initialized even if the text has
			// no ExplorerDef element or parsing throws.
			bInitialized = true;
			MemoryStream memStream = null;
			StreamWriter strWriter = null;
			XmlTextReader stringReader = null;

			try
			{
				memStream = new MemoryStream();
				// The text is encoded into a memory stream and rewound to position 0 so that
				// XmlTextReader parses it from the start.
				strWriter = new StreamWriter(memStream);
				strWriter.Write(aStr);
				strWriter.Flush();

				memStream.Position = 0;
				stringReader = new XmlTextReader(memStream);

				while (stringReader.Read())
				{
					switch (stringReader.NodeType)
					{
						case XmlNodeType.Element:
							if (stringReader.Name == ExplorerDef.XMLTAG)
							{
								ReadXml(stringReader);
							}
							break;
						// Any closing tag reached at this level ends parsing.
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (memStream != null)
					memStream.Close();
				if (strWriter != null)
					strWriter.Close();
				if (stringReader != null)
					stringReader.Close();
			}

		}

		/// <summary>
		/// Reads the extended XML object definition and initializes the object.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{

			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "BaseClasses")
				{
					// The comma-separated attribute value becomes the base class list.
					this.baseClasses = new AlfaStrArray(reader.Value, ',');
				}
				else if (reader.Name == "Name")
				{
					this.name = reader.Value;
					// Keeps the raw name, which WriteXml writes back, alongside a translated copy
					// in trName.
					trName = Tr.TranslateMM(name);
				}
			}

			// Returns the reader from the last attribute to the element node, which IsEmptyElement
			// needs to report correctly.
			reader.MoveToElement();

			// A self-closing element has no children and no end tag, so without this the loop
			// below would read on into the following nodes.
			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "ClassEntry")
						{
							AlfaClassEntry tmpEntry = new AlfaClassEntry();
							tmpEntry.ReadXml(reader);
							entries.Add(tmpEntry);
						}
						if (reader.Name == "Query")
						{
							AlfaSearchEntry tmpEntry = new AlfaSearchEntry();
							tmpEntry.ReadXml(reader);
							rootQueries.Add(tmpEntry);
						}
						if (reader.Name == "AlfaExplorerNode")
						{
							AlfaExplNodeDef tmpEntry = new AlfaExplNodeDef();
							tmpEntry.ReadXml(reader);
							nodes.Add(tmpEntry);
						}
						break;
					case XmlNodeType.EndElement:
						// The first closing tag reached here ends the read of this explorer.
						return;
				}
			}
		}

		/// <summary>
		/// Serializes the explorer definition object to XML
		/// </summary>
		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(ExplorerDef.XMLTAG);

			xmlWriter.WriteAttributeString("Name", this.name);
			// Name and BaseClasses are written every time, even when empty.
			xmlWriter.WriteAttributeString("BaseClasses", this.baseClasses.ToCommaString());

			// Children are written grouped by kind: class entries, then queries, then nodes.
			// ReadXml accepts them in any order.
			for (int i = 0; i < entries.Count; i++)
			{
				((AlfaClassEntry)entries[i]).WriteXml(xmlWriter);
			}

			for (int i = 0; i < rootQueries.Count; i++)
			{
				((AlfaSearchEntry)rootQueries[i]).WriteXml(xmlWriter);
			}

			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].WriteXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Matches on both the class name and the parameter name that AlfaClass.ParseClassName
		/// splits out, so entries for the same class with different parameters are told apart.
		/// Returns the first match in entries, or null; root queries are not searched.
		/// </summary>
		public AlfaClassEntry GetSearchEntry(string aClassName)
		{
			string paramName = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref paramName);

			for (int i = 0; i < entries.Count; i++)
			{
				AlfaClassEntry tmpEntry = (AlfaClassEntry)entries[i];
				string tmpParamName = "";
				String tmpClassName = AlfaClass.ParseClassName(tmpEntry.ClassName, ref tmpParamName);
				if (tmpClassName == aClassName && tmpParamName == paramName)
					return tmpEntry;
			}
			return null;
		}
	}


	public class ExplorerBaseDefArray: AlfaObjectArray
	{
		public const string XMLTAG = "Explorers";

		public ExplorerBaseDefArray():base(4)
		{
		}

		public ExplorerBaseDefArray(int aSize):base(aSize)
		{
		}

		public new ExplorerBaseDef this[int index]  
		{
			get { return (ExplorerBaseDef)(base[index]); }
			set { base[index] = value; }
		}

		/// <summary>
		/// Returns the first item whose Name equals aName by case-sensitive comparison, or null
		/// when none matches.
		/// </summary>
		public ExplorerBaseDef FindByName(String aName)
		{
			for (int i=0; i<this.Count; i++)
			{
				if (this[i].Name.Equals(aName))
					return this[i];
			}

			return null;
		}

		/// <summary>
		/// Reads the XML object definition and initializes the object. Parameter <paramref name="aStr"/>
		/// does not contain the full object definition.
		/// </summary>
		public void ReadXml(string aStr)
		{
			// Same stream-and-reader wrapping as ExplorerDef.ReadXml(string), but it looks for the
			// Explorers element and sets no initialization flag.
			MemoryStream memStream = null;
			StreamWriter strWriter = null;
			XmlTextReader stringReader = null;

			try
			{
				memStream = new MemoryStream();
				strWriter = new StreamWriter(memStream);
				strWriter.Write(aStr);
				strWriter.Flush();
				memStream.Position = 0;
				stringReader = new XmlTextReader(memStream);

				while (stringReader.Read())
				{
					switch (stringReader.NodeType)
					{
						case XmlNodeType.Element:
							if (stringReader.Name == XMLTAG)
							{
								ReadXml(stringReader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (memStream != null)
					memStream.Close();
				if (strWriter != null)
					strWriter.Close();
				if (stringReader != null)
					stringReader.Close();
			}
		}

		/// <summary>
		/// Reads the extended XML object definition and initializes the object.
		/// </summary>
		public void ReadXml(XmlTextReader reader)
		{
			reader.MoveToElement();

			// A self-closing Explorers element leaves the array unchanged.
			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == ExplorerDef.XMLTAG)
						{
							ExplorerDef tmpExpl = new ExplorerDef();
							tmpExpl.ReadXml(reader);
							// Items are appended, so reading into a non-empty array keeps its
							// earlier items.
							this.Add(tmpExpl);
						}
						if (reader.Name == "GroupExplorerDef")
						{
							GroupExplorerDef tmpExpl = new GroupExplorerDef();
							tmpExpl.ReadXml(reader);
							this.Add(tmpExpl);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Serializes the explorer definition object to XML
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			for (int i = 0; i < this.Count; i++)
			{
				// WriteXml is dispatched on the item's runtime type, so group explorers and single
				// explorers each write their own element.
				this[i].WriteXml(xmlWriter);
			}
			xmlWriter.WriteEndElement();
		}


	}

}
