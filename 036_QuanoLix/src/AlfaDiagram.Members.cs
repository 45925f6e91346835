using System;
using System.Xml;

namespace QuanoLix
{
	public partial class AlfaDiagram : IAlfaXmlSerializable
	{
		//--------------------------------------------------------------------
		/// <summary>
		/// The topmost node of the diagram that contains point (objects drawn later lie above
		/// those drawn earlier), or null when no node is there.
		/// </summary>
		public AlfaDiagramNode FindNode (AlfaDPoint point)
		{
			for (int i = objects.Count - 1; i >= 0; i--)
			{
				AlfaDiagramNode node = objects[i] as AlfaDiagramNode;
				if (node != null && node.Contains (point))
				{
					return node;
				}
			}

			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The image of the icon at imagePath in the given icon type, from the diagram manager;
		/// null when the diagram has no manager.
		/// </summary>
		public NodeImage GetIconImage (string imagePath, AlfaIconType anIconType)
		{
			return DiagramManager != null ? DiagramManager.GetIconImage (imagePath, anIconType, this) : null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The icon image of the object anObjRef (from its property anIconProp when given), from
		/// the diagram manager; null when the diagram has no manager.
		/// </summary>
		public NodeImage GetObjectIconImage (AlfaReference anObjRef, string anIconProp = "")
		{
			return DiagramManager != null ? DiagramManager.GetObjectIconImage (anObjRef, this, anIconProp) : null;
		}
		//--------------------------------------------------------------------
		#region XML
		public string XmlElementTag
		{
			get { return XmlConstants.Diagram; }
		}
		/// <summary>
		/// Writes the diagram as an "AlfaDiagram" element: its names, reference and page as
		/// attributes, then its tech info, view settings, header and footer, objects and ports.
		/// Objects and ports refer to each other by clipboard number; when nothing is numbered yet
		/// (a whole diagram, not a clipboard copy) they are numbered for the write and reset
		/// afterwards.
		/// </summary>
		public void WriteXml (AlfaXmlWriter xmlWriter)
		{
			bool bNumbered = HasClipNumbers ();
			if (!bNumbered)
			{
				int clipNumber = 0;
				foreach (object item in objects)
				{
					((AlfaDiagramObject) item).ClipboardEnumerate (ref clipNumber);
				}
				foreach (object item in ports)
				{
					((AlfaDiagramPort) item).ClipboardEnumerate (ref clipNumber);
				}
			}

			try
			{
				xmlWriter.WriteStartElement (XmlElementTag);
				WriteXmlAttributes (xmlWriter);
				techInfo.WriteXml (xmlWriter);
				ViewSettings.WriteXml (xmlWriter);
				WriteXmlTextBox (xmlWriter, XmlConstants.Header, Header);
				WriteXmlTextBox (xmlWriter, XmlConstants.Footer, Footer);
				foreach (object item in objects)
				{
					AlfaDiagramObject obj = (AlfaDiagramObject) item;
					// An object left out of a clipboard copy (number -1) is not written.
					if (obj.ClipNumber != -1)
					{
						obj.WriteXml (xmlWriter);
					}
				}
				foreach (object item in ports)
				{
					AlfaDiagramPort port = (AlfaDiagramPort) item;
					if (port.ClipNumber != -1)
					{
						port.WriteXml (xmlWriter);
					}
				}
				xmlWriter.WriteEndElement ();
			}
			finally
			{
				if (!bNumbered)
				{
					ResetClipNumbers ();
				}
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Reads an "AlfaDiagram" element written by WriteXml: the objects are created from their
		/// element names (the type names of the diagram objects), then the links between objects
		/// and ports are resolved from the clipboard numbers and the id hash is rebuilt. The
		/// clipboard numbers stay set (a paste takes the objects over and resets them).
		/// </summary>
		public void ReadXml (XmlReader xmlReader)
		{
			string tag = xmlReader.Name;
			ReadXmlAttributes (xmlReader);
			if (!xmlReader.IsEmptyElement)
			{
				xmlReader.Read ();
				while (!xmlReader.EOF && !(xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == tag))
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						ReadXmlElement (xmlReader);
					}
					else
					{
						xmlReader.Read ();
					}
				}
			}

			foreach (object item in objects)
			{
				((AlfaDiagramObject) item).ResolveCrossReferences ();
			}
			foreach (object item in ports)
			{
				((AlfaDiagramPort) item).ResolveCrossReferences ();
			}
			RecreateIdHash ();
		}
		//--------------------------------------------------------------------
		private void WriteXmlAttributes (AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString (XmlConstants.Name, name);
			if (!string.IsNullOrEmpty (ItemName))
				xmlWriter.WriteAttributeString (XmlConstants.ItemName, ItemName);
			if (!string.IsNullOrEmpty (displayName))
				xmlWriter.WriteAttributeString (XmlConstants.DisplayName, displayName);
			if (!string.IsNullOrEmpty (Caption))
				xmlWriter.WriteAttributeString ("Caption", Caption);
			if (!string.IsNullOrEmpty (Description))
				xmlWriter.WriteAttributeString ("Description", Description);
			if (!string.IsNullOrEmpty (className))
				xmlWriter.WriteAttributeString (XmlConstants.ClassName, className);
			if (!string.IsNullOrEmpty (diagramDefName))
				xmlWriter.WriteAttributeString (XmlConstants.DiagramDefName, diagramDefName);
			if (!reference.IsEmpty)
				xmlWriter.WriteAttributeString (XmlConstants.ObjRef, reference.ToString ());
			xmlWriter.WriteAttributeString ("Version", XmlConvert.ToString (Version));
			xmlWriter.WriteAttributeString (XmlConstants.Format, format);
			xmlWriter.WriteAttributeString (XmlConstants.FormatWidth, XmlConvert.ToString (width));
			xmlWriter.WriteAttributeString (XmlConstants.FormatHeight, XmlConvert.ToString (height));
			xmlWriter.WriteAttributeString ("FormatSizeUnit", formatSizeUnit.ToString ());
			xmlWriter.WriteAttributeString (XmlConstants.Portrait, XmlConvert.ToString (Portrait));
			if (!ResizableItem)
				xmlWriter.WriteAttributeString (XmlConstants.ResizableItem, XmlConvert.ToString (ResizableItem));
			if (UserLink)
				xmlWriter.WriteAttributeString (XmlConstants.UserLink, XmlConvert.ToString (UserLink));
			if (IsToolbox)
				xmlWriter.WriteAttributeString (XmlConstants.ToolboxDiagram, XmlConvert.ToString (IsToolbox));
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Attributes not present keep the values the diagram has.
		/// </summary>
		private void ReadXmlAttributes (XmlReader xmlReader)
		{
			string s = xmlReader.GetAttribute (XmlConstants.Name);
			if (s != null) Name = s;
			s = xmlReader.GetAttribute (XmlConstants.ItemName);
			if (s != null) ItemName = s;
			s = xmlReader.GetAttribute (XmlConstants.DisplayName);
			if (s != null) displayName = s;
			s = xmlReader.GetAttribute ("Caption");
			if (s != null) Caption = s;
			s = xmlReader.GetAttribute ("Description");
			if (s != null) Description = s;
			s = xmlReader.GetAttribute (XmlConstants.ClassName);
			if (s != null) ClassName = s;
			s = xmlReader.GetAttribute (XmlConstants.DiagramDefName);
			if (s != null) DiagramDefName = s;
			s = xmlReader.GetAttribute (XmlConstants.ObjRef);
			if (s != null) Reference = new AlfaReference (s);
			s = xmlReader.GetAttribute ("Version");
			if (s != null) Version = XmlConvert.ToInt32 (s);
			s = xmlReader.GetAttribute (XmlConstants.Format);
			if (s != null) Format = s;
			s = xmlReader.GetAttribute (XmlConstants.FormatWidth);
			if (s != null) width = XmlConvert.ToInt32 (s);
			s = xmlReader.GetAttribute (XmlConstants.FormatHeight);
			if (s != null) height = XmlConvert.ToInt32 (s);
			s = xmlReader.GetAttribute ("FormatSizeUnit");
			AlfaDiagramFormatSizeUnit unit;
			if (s != null && Enum.TryParse (s, out unit)) formatSizeUnit = unit;
			s = xmlReader.GetAttribute (XmlConstants.Portrait);
			if (s != null) Portrait = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute (XmlConstants.ResizableItem);
			if (s != null) ResizableItem = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute (XmlConstants.UserLink);
			if (s != null) UserLink = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute (XmlConstants.ToolboxDiagram);
			if (s != null) IsToolbox = XmlConvert.ToBoolean (s);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Reads one child element and leaves the reader after it. An element that names no
		/// diagram object type of this namespace is skipped.
		/// </summary>
		private void ReadXmlElement (XmlReader xmlReader)
		{
			string elementName = xmlReader.Name;
			if (elementName == XmlConstants.TechInfo)
			{
				techInfo = new IxviDexInfo ();
				techInfo.ReadXml (xmlReader);
				xmlReader.Skip ();
				return;
			}
			if (elementName == ViewSettings.XmlElementTag)
			{
				ViewSettings.ReadXml (xmlReader);
				xmlReader.Read ();
				return;
			}
			if (elementName == XmlConstants.Header || elementName == XmlConstants.Footer)
			{
				AlfaDiagramTextBox box = ReadXmlTextBox (xmlReader);
				if (elementName == XmlConstants.Header)
					Header = box;
				else
					Footer = box;
				return;
			}
			if (elementName == typeof (AlfaDiagramPort).Name)
			{
				AlfaDiagramPort port = new AlfaDiagramPort (this);
				port.ReadXml (xmlReader);
				ports.Add (port);
				xmlReader.Read ();
				return;
			}

			AlfaDiagramObject obj = CreateXmlObject (elementName);
			if (obj == null)
			{
				xmlReader.Skip ();
				return;
			}
			obj.Owner = this;
			obj.ReadXml (xmlReader);
			objects.Add (obj);
			xmlReader.Read ();
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A new diagram object of the type named aTypeName (a class of this namespace derived from
		/// AlfaDiagramObject with a constructor without parameters), or null.
		/// </summary>
		private static AlfaDiagramObject CreateXmlObject (string aTypeName)
		{
			Type type = typeof (AlfaDiagramObject).Assembly.GetType (typeof (AlfaDiagramObject).Namespace + "." + aTypeName);
			if (type == null || type.IsAbstract || !typeof (AlfaDiagramObject).IsAssignableFrom (type) ||
				type.GetConstructor (Type.EmptyTypes) == null)
			{
				return null;
			}

			return (AlfaDiagramObject) Activator.CreateInstance (type);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The header or footer, wrapped in an element of its role (the text box writes its own
		/// element inside).
		/// </summary>
		private static void WriteXmlTextBox (AlfaXmlWriter xmlWriter, string aTag, AlfaDiagramTextBox aBox)
		{
			if (aBox == null)
			{
				return;
			}
			xmlWriter.WriteStartElement (aTag);
			aBox.WriteXml (xmlWriter);
			xmlWriter.WriteEndElement ();
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The text box inside a "Header" or "Footer" element (null when it holds none); leaves the
		/// reader after the element.
		/// </summary>
		private AlfaDiagramTextBox ReadXmlTextBox (XmlReader xmlReader)
		{
			AlfaDiagramTextBox box = null;
			string tag = xmlReader.Name;
			if (xmlReader.IsEmptyElement)
			{
				xmlReader.Read ();
				return null;
			}
			xmlReader.Read ();
			while (!xmlReader.EOF && !(xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == tag))
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					AlfaDiagramTextBox read = box == null ? CreateXmlObject (xmlReader.Name) as AlfaDiagramTextBox : null;
					if (read != null)
					{
						box = read;
						box.Owner = this;
						box.ReadXml (xmlReader);
						xmlReader.Read ();
					}
					else
					{
						xmlReader.Skip ();
					}
				}
				else
				{
					xmlReader.Read ();
				}
			}
			xmlReader.Read ();
			return box;
		}
		//--------------------------------------------------------------------
		private bool HasClipNumbers ()
		{
			foreach (object item in objects)
			{
				if (((AlfaDiagramObject) item).ClipNumber != -1)
				{
					return true;
				}
			}
			return false;
		}
		//--------------------------------------------------------------------
		private void ResetClipNumbers ()
		{
			foreach (object item in objects)
			{
				((AlfaDiagramObject) item).ClipNumber = -1;
			}
			foreach (object item in ports)
			{
				((AlfaDiagramPort) item).ClipNumber = -1;
			}
		}
		#endregion
	}
}
