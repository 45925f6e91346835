using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;

using AlfaCore;
using System.Collections;

namespace BellaTra
{
	/// <summary>
	/// Settings describing how one class is bound to another.
	/// </summary>
	internal class BindClassesSettings
	{
		private string fromClassName = "";
		private string toClassName = "";
		private string refPropName = "";
		private bool bSubclasses;
		/// <summary>
		/// Must hold only BindClassesPropertyPair items, because WriteToXml casts each element and
		/// any other type throws InvalidCastException.
		/// </summary>
		ArrayList propPairs = new ArrayList();
		
		internal BindClassesSettings()
		{
		}

		internal string FromClassName
		{
			set	{fromClassName = value;}
			get {return fromClassName;}
		}

		internal string ToClassName
		{
			set	{toClassName = value;}
			get {return toClassName;}
		}

		internal string RefPropName
		{
			set	{refPropName = value;}
			get {return refPropName;}
		}

		internal bool Subclasses
		{
			set	{bSubclasses = value;}
			get {return bSubclasses;}
		}

		internal ArrayList PropPairs
		{
			set	{propPairs = value;}
			get {return propPairs;}
		}

		#region Serialization

		/// <summary>
		/// Serializes the element to XML.
		/// </summary>
		/// <param name="xmlWriter">The <see cref="TorlafenXmlWriter"/> object to write to.</param>
		public void WriteToXml(AlfaXmlWriter xmlWriter)
		{
			// Writes a complete document with its declaration, so the writer must be at the start
			// of its output.
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("BindClassesSettings");
			xmlWriter.WriteAttributeString("FromClass", fromClassName);
			xmlWriter.WriteAttributeString("ToClass", toClassName);
			xmlWriter.WriteAttributeString("RefProp", refPropName);
			xmlWriter.WriteAttributeString("Subclasses", XmlConvert.ToString(bSubclasses));
			for(int i=0; i<propPairs.Count; i++)
			{
				((BindClassesPropertyPair)propPairs[i]).WriteToXml(xmlWriter);
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
		}

		#endregion

		#region Deserialization

		/// <summary>
		/// Populates the element from an XML nodes.
		/// </summary>
		/// <param name="xmlReader">The <see cref="XmlReader"/> object to read from.</param>
		public void ReadFromXml(XmlReader xmlReader)
		{
			// find the bind settings node
			do
			{
				// Skips the declaration and any other nodes until the first BindClassesSettings
				// element. If the input ends first, an error is shown and every field keeps its
				// current value.
				if (!xmlReader.Read())
				{
					AlfaGui.ShowError(Tr.Translate("No proper bind settings definition has been found."));
					return;
				}
			}
			while ((xmlReader.NodeType != XmlNodeType.Element) || (xmlReader.Name != "BindClassesSettings"));
				
			for (int i=0; i<xmlReader.AttributeCount; i++)
			{
				xmlReader.MoveToAttribute(i);
				if (xmlReader.Name == "FromClass")
				{
					fromClassName = xmlReader.Value;
				}
				else if (xmlReader.Name == "ToClass")
				{
					toClassName = xmlReader.Value;
				}
				else if (xmlReader.Name == "RefProp")
				{
					refPropName = xmlReader.Value;
				}
				else if (xmlReader.Name == "Subclasses")
				{
					// XmlConvert accepts "true", "false", "1" or "0". Any other text throws
					// FormatException.
					bSubclasses = XmlConvert.ToBoolean(xmlReader.Value);
				}
			}

			// Returns from the last attribute to the element node, because IsEmptyElement is only
			// meaningful on the element itself.
			xmlReader.MoveToElement();
			if(!xmlReader.IsEmptyElement)
			{
				while (xmlReader.Read())
				{
					switch (xmlReader.NodeType)
					{
						case XmlNodeType.Element:
							switch (xmlReader.Name)
							{
								case "BindClassesPropertyPair":
									BindClassesPropertyPair bcp = new BindClassesPropertyPair();
									bcp.ReadFromXml(xmlReader);
									propPairs.Add(bcp);
									break;
							}
							break;

						case XmlNodeType.EndElement:
							// Pair elements are written as empty elements, so the first end tag
							// reached is the closing BindClassesSettings tag, and reading stops
							// there.
							return;
					}
				}
			}
		}

		#endregion

		#region Serialization wrappers

		/// <summary>
		/// Writes all the element to xml, and returns it as string.
		/// </summary>
		/// <returns>An XML representation of this element.</returns>
		public string GetXmlText()
		{
			MemoryStream stream = new MemoryStream();
			WriteXmlToStream(stream);
			// The stream is rewound so that the text just written can be read back. Unicode
			// matches the UTF-16 encoding the writer used.
			stream.Position = 0;
			StreamReader streamReader = new StreamReader(stream, System.Text.Encoding.Unicode);
			string returnValue = streamReader.ReadToEnd();
			stream.Close();
			streamReader.Close();
			return returnValue;
		}


		/// <summary>
		/// Writes the element as an XML to a stream.
		/// </summary>
		/// <param name="stream">The stream to save to.</param>
		public void WriteXmlToStream(Stream stream)
		{
			AlfaXmlWriter w = new AlfaXmlWriter(stream, System.Text.Encoding.Unicode);
			WriteToXml(w);
			w.Flush();
		}


		/// <summary>
		/// Sets the content of the element from an XML stream.
		/// </summary>
		/// <param name="stream">The stream to load from.</param>
		public void SetFromXmlStream(Stream stream)
		{
			// This constructor also detects a byte order mark, so the UTF-16 output of
			// WriteXmlToStream is still read correctly. The stream must be seekable for the
			// rewind.
			StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
			stream.Seek(0, SeekOrigin.Begin);

			XmlTextReader reader = new XmlTextReader(sr);
			// With no resolver, external DTDs and entities are never fetched while reading.
			reader.XmlResolver = null;
			ReadFromXml(reader);
			// The caller's stream is closed here and cannot be reused afterwards.
			stream.Close();
		}

		#endregion
	}
}
