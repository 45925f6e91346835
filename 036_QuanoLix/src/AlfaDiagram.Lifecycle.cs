using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;

namespace QuanoLix
{
	public partial class AlfaDiagram : IAlfaXmlSerializable
	{
		//--------------------------------------------------------------------
		/// <summary>
		/// The source ("Group:Item") of the item template a custom item is made from; empty for
		/// diagrams that are not custom items.
		/// </summary>
		public string BaseItem { get; set; } = "";
		/// <summary>
		/// The source ("Group:Item") of the toolbox item that stands for the class in legends;
		/// empty when the class's own toolbox item does.
		/// </summary>
		public string AssociatedItem { get; set; } = "";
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
			bool bNumbered = NumberForWriteIfUnnumbered ();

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
			if (!string.IsNullOrEmpty (BaseItem))
				xmlWriter.WriteAttributeString ("BaseItem", BaseItem);
			if (!string.IsNullOrEmpty (AssociatedItem))
				xmlWriter.WriteAttributeString ("AssociatedItem", AssociatedItem);
			if (!string.IsNullOrEmpty (Icon))
				xmlWriter.WriteAttributeString ("Icon", Icon);
			if (!string.IsNullOrEmpty (BorderItem))
				xmlWriter.WriteAttributeString ("BorderItem", BorderItem);
			if (ShowWithBaseItem)
				xmlWriter.WriteAttributeString ("ShowWithBaseItem", XmlConvert.ToString (ShowWithBaseItem));
			if (KeepOriginalShapeRendering)
				xmlWriter.WriteAttributeString ("KeepOriginalShapeRendering", XmlConvert.ToString (KeepOriginalShapeRendering));
			if (!string.IsNullOrEmpty (Guid))
				xmlWriter.WriteAttributeString ("Guid", Guid);
			if (!string.IsNullOrEmpty (DesignGroup))
				xmlWriter.WriteAttributeString ("DesignGroup", DesignGroup);
			if (AdjustableSize)
				xmlWriter.WriteAttributeString (XmlConstants.AdjustableSize, XmlConvert.ToString (AdjustableSize));
			if (CheckUserItemImage)
				xmlWriter.WriteAttributeString ("CheckUserItemImage", XmlConvert.ToString (CheckUserItemImage));
			if (CheckUserLinkImage)
				xmlWriter.WriteAttributeString ("CheckUserLinkImage", XmlConvert.ToString (CheckUserLinkImage));
			if (!GenerateDefaultObjectsEnabled)
				xmlWriter.WriteAttributeString ("GenerateDefaultObjectsEnabled", XmlConvert.ToString (GenerateDefaultObjectsEnabled));
			if (ConnectionsRendering != ConnectionsRenderingType.Automatic)
				xmlWriter.WriteAttributeString ("ConnectionsRendering", ConnectionsRendering.ToString ());
			if (!KeepSemanticIntegrity)
				xmlWriter.WriteAttributeString ("KeepSemanticIntegrity", XmlConvert.ToString (KeepSemanticIntegrity));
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
			s = xmlReader.GetAttribute ("BaseItem");
			if (s != null) BaseItem = s;
			s = xmlReader.GetAttribute ("AssociatedItem");
			if (s != null) AssociatedItem = s;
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
			s = xmlReader.GetAttribute ("Icon");
			if (s != null) Icon = s;
			s = xmlReader.GetAttribute ("BorderItem");
			if (s != null) BorderItem = s;
			s = xmlReader.GetAttribute ("ShowWithBaseItem");
			if (s != null) ShowWithBaseItem = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute ("KeepOriginalShapeRendering");
			if (s != null) KeepOriginalShapeRendering = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute ("Guid");
			if (s != null) Guid = s;
			s = xmlReader.GetAttribute ("DesignGroup");
			if (s != null) DesignGroup = s;
			s = xmlReader.GetAttribute (XmlConstants.AdjustableSize);
			if (s != null) AdjustableSize = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute ("CheckUserItemImage");
			if (s != null) CheckUserItemImage = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute ("CheckUserLinkImage");
			if (s != null) CheckUserLinkImage = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute ("GenerateDefaultObjectsEnabled");
			if (s != null) GenerateDefaultObjectsEnabled = XmlConvert.ToBoolean (s);
			s = xmlReader.GetAttribute ("ConnectionsRendering");
			ConnectionsRenderingType rendering;
			if (s != null && Enum.TryParse (s, out rendering)) ConnectionsRendering = rendering;
			s = xmlReader.GetAttribute ("KeepSemanticIntegrity");
			if (s != null) KeepSemanticIntegrity = XmlConvert.ToBoolean (s);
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
				AlfaDiagramTitle box = ReadXmlTextBox (xmlReader);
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
		/// The header or footer, wrapped in an element of its role (the title writes its own
		/// diagram element inside).
		/// </summary>
		private static void WriteXmlTextBox (AlfaXmlWriter xmlWriter, string aTag, AlfaDiagramTitle aBox)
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
		/// The title diagram inside a "Header" or "Footer" element (null when it holds none); leaves the
		/// reader after the element.
		/// </summary>
		private AlfaDiagramTitle ReadXmlTextBox (XmlReader xmlReader)
		{
			AlfaDiagramTitle box = null;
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
					AlfaDiagramTitle read = box == null && xmlReader.Name == XmlConstants.Diagram
						? new AlfaDiagramTitle (this, tag == XmlConstants.Header ? AlfaDiagramTitleType.Header : AlfaDiagramTitleType.Footer) : null;
					if (read != null)
					{
						box = read;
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
		/// <summary>
		/// Creates the header or footer (Header or Footer) as an empty title of
		/// this diagram and sets it; an existing one is replaced. Marks the diagram modified.
		/// </summary>
		public AlfaDiagramTitle CreateDiagramTitle (AlfaDiagramTitleType aTitleType)
		{
			AlfaDiagramTitle title = new AlfaDiagramTitle (this, aTitleType);
			if (aTitleType == AlfaDiagramTitleType.Header)
				Header = title;
			else
				Footer = title;
			Modified = true;
			return title;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Removes the header or footer of the diagram and marks the diagram modified.
		/// </summary>
		public void DeleteDiagramTitle (AlfaDiagramTitleType aTitleType)
		{
			if (aTitleType == AlfaDiagramTitleType.Header)
				Header = null;
			else
				Footer = null;
			Modified = true;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Numbers the objects, then the ports, for a write when none carries a clipboard number
		/// yet. Returns whether they were numbered already (then the caller keeps the numbers).
		/// </summary>
		private bool NumberForWriteIfUnnumbered ()
		{
			if (HasClipNumbers ())
			{
				return true;
			}
			int clipNumber = 0;
			foreach (object item in objects)
			{
				((AlfaDiagramObject) item).ClipboardEnumerate (ref clipNumber);
			}
			foreach (object item in ports)
			{
				((AlfaDiagramPort) item).ClipboardEnumerate (ref clipNumber);
			}
			return false;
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
		public void ResetClipNumbers ()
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
			//--------------------------------------------------------------------
		#region Construction and copies
		/// <summary>
		/// A diagram of the diagram manager aManager, read from and saved to aModelSource.
		/// </summary>
		public AlfaDiagram (IAlfaDiagramManager aManager, object aModelSource) : this ()
		{
			DiagramManager = aManager;
			ModelSource = aModelSource;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A scratch diagram beside aDiagram (clipboard copies, pastes): it shares its manager,
		/// model source, definition, draw state and attributes, and holds no objects.
		/// </summary>
		public AlfaDiagram (AlfaDiagram aDiagram) : this ()
		{
			if (aDiagram == null)
			{
				return;
			}
			DiagramManager = aDiagram.DiagramManager;
			ModelSource = aDiagram.ModelSource;
			DiagramDef = aDiagram.DiagramDef;
			DiagramDefName = aDiagram.DiagramDefName;
			State = aDiagram.State;
			Attributes = aDiagram.Attributes;
			Engine = aDiagram.Engine;
			IsToolbox = aDiagram.IsToolbox;
			PixelUnits = aDiagram.PixelUnits;
			format = aDiagram.format;
			width = aDiagram.width;
			height = aDiagram.height;
			formatSizeUnit = aDiagram.formatSizeUnit;
			Landscape = aDiagram.Landscape;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A copy of the diagram made through its XML form: the same objects, ports and settings,
		/// the same manager, model source, definition and draw state. The code executor is not
		/// copied (InitCodeExecutor binds one).
		/// </summary>
		public object Clone ()
		{
			AlfaDiagram copy = new AlfaDiagram (this);
			copy.AssemblyName = AssemblyName;
			copy.AssemblyClass = AssemblyClass;
			copy.BaseReference = BaseReference;
			copy.ContextReference = ContextReference;
			copy.Parameters = Parameters;
			copy.ViewParameters = ViewParameters;
			copy.ControlParameters = ControlParameters;
			copy.LayoutType = LayoutType;
			copy.DesignRenderType = DesignRenderType;
			copy.Primary = Primary;
			copy.VisibleBackgroundShape = VisibleBackgroundShape;
			copy.BackgroundShape = (AlfaDiagramNodeShape) BackgroundShape.Clone ();
			copy.ReadXml (ToXmlString ());
			copy.ResetClipNumbers ();
			foreach (object item in copy.objects)
			{
				((AlfaDiagramObject) item).State = copy.State;
			}
			copy.Modified = false;
			return copy;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The diagram as the XML that WriteXml writes.
		/// </summary>
		public string ToXmlString ()
		{
			using (StringWriter sw = new StringWriter ())
			{
				AlfaXmlWriter writer = new AlfaXmlWriter (sw);
				WriteXml (writer);
				writer.Flush ();
				return sw.ToString ();
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Reads the diagram from the XML that ToXmlString writes (nothing for an empty string).
		/// </summary>
		public void ReadXml (string aContent)
		{
			if (string.IsNullOrEmpty (aContent))
			{
				return;
			}
			using (XmlReader reader = XmlReader.Create (new StringReader (aContent)))
			{
				reader.MoveToContent ();
				ReadXml (reader);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Writes the objects and ports into aBuffer: for each its type name, then its own data
		/// (the clipboard numbers tie them together as in WriteXml). Objects numbered -1 are left
		/// out.
		/// </summary>
		public void PutIntoBuffer (AlfaBuffer aBuffer)
		{
			bool bNumbered = NumberForWriteIfUnnumbered ();
			try
			{
				List<AlfaDiagramObject> written = new List<AlfaDiagramObject> ();
				foreach (object item in objects)
				{
					AlfaDiagramObject obj = (AlfaDiagramObject) item;
					if (obj.ClipNumber != -1)
					{
						written.Add (obj);
					}
				}
				aBuffer.Put (written.Count);
				foreach (AlfaDiagramObject obj in written)
				{
					aBuffer.Put (obj.GetType ().Name);
					obj.PutIntoBuffer (aBuffer);
				}
				List<AlfaDiagramPort> writtenPorts = new List<AlfaDiagramPort> ();
				foreach (object item in ports)
				{
					AlfaDiagramPort port = (AlfaDiagramPort) item;
					if (port.ClipNumber != -1)
					{
						writtenPorts.Add (port);
					}
				}
				aBuffer.Put (writtenPorts.Count);
				foreach (AlfaDiagramPort port in writtenPorts)
				{
					port.PutIntoBuffer (aBuffer);
				}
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
		/// Reads objects and ports written by PutIntoBuffer, adds them to this diagram and resolves
		/// their cross references; the clipboard numbers stay set (a paste resets them).
		/// </summary>
		public void GetFromBuffer (AlfaBuffer aBuffer)
		{
			int count = aBuffer.GetInt ();
			for (int i = 0; i < count; i++)
			{
				string typeName = aBuffer.GetString ();
				AlfaDiagramObject obj = CreateXmlObject (typeName);
				if (obj == null)
				{
					throw new InvalidDataException ("Unknown diagram object type in buffer: " + typeName);
				}
				obj.Owner = this;
				obj.State = State;
				obj.GetFromBuffer (aBuffer);
				objects.Add (obj);
			}
			int portCount = aBuffer.GetInt ();
			for (int i = 0; i < portCount; i++)
			{
				AlfaDiagramPort port = new AlfaDiagramPort (this);
				port.GetFromBuffer (aBuffer);
				ports.Add (port);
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
		#endregion

		//--------------------------------------------------------------------
		#region Settings
		/// <summary>How connections between the objects are drawn.</summary>
		public enum ConnectionsRenderingType
		{
			/// <summary>The client decides when the connections are drawn.</summary>
			Automatic,
			/// <summary>The connections are drawn at once with the objects.</summary>
			Active,
			/// <summary>The connections are drawn once all objects are complete.</summary>
			ObjectsCompleted
		}
		public ConnectionsRenderingType ConnectionsRendering { get; set; } = ConnectionsRenderingType.Automatic;
		/// <summary>
		/// Deleting a semantic object or link of the diagram removes its object or relation from the
		/// model too (the diagram engine's semantic delete). Cleared on diagrams a report generates
		/// and saves: deleting there only takes the object off the diagram.
		/// </summary>
		public bool KeepSemanticIntegrity { get; set; } = true;
		/// <summary>The picture of the toolbox item this diagram defines.</summary>
		public string Icon { get; set; } = "";
		/// <summary>The source of the item drawn as the border of items made from this template.</summary>
		public string BorderItem { get; set; } = "";
		/// <summary>A derived toolbox item that is shown beside its base item in the toolbox.</summary>
		public bool ShowWithBaseItem { get; set; }
		/// <summary>Items made from this template keep the shape rendering of their original.</summary>
		public bool KeepOriginalShapeRendering { get; set; }
		/// <summary>The background appearance items made from this template take over.</summary>
		public AlfaDiagramNodeShape BackgroundShape { get; set; } = new AlfaDiagramNodeShape ();
		/// <summary>User items get their image checked against their node definition on rescan.</summary>
		public bool CheckUserItemImage { get; set; }
		/// <summary>User links get their image checked against their connection definition on rescan.</summary>
		public bool CheckUserLinkImage { get; set; }
		/// <summary>A rescan may generate the default objects of the diagram definition.</summary>
		public bool GenerateDefaultObjectsEnabled { get; set; } = true;
		/// <summary>The diagram's rescan handler fills the shape properties itself.</summary>
		public bool HandlerRescanProperties { get; set; }
		/// <summary>The diagram is the primary diagram of its base object.</summary>
		public bool Primary { get; set; }
		/// <summary>The newer version of this diagram found on loading; empty when there is none.</summary>
		public AlfaReference NewerVersion { get; set; } = AlfaReference.Empty;
		/// <summary>An object the owner of the diagram attaches to it (a workflow template, ...).</summary>
		public object SystemTag { get; set; }
		/// <summary>The page presenter that splits the diagram into pages for export.</summary>
		public object PagePresenter { get; set; }
		/// <summary>Toolbox item groups that only this diagram uses (not in the diagram manager).</summary>
		public AlfaDiagramGroupArray InternalToolboxItems
		{
			get { return internalToolboxItems; }
		}
		private AlfaDiagramGroupArray internalToolboxItems = new AlfaDiagramGroupArray ();
		/// <summary>The text attributes objects created in the designer start with.</summary>
		public TextAttributes DefaultDesignTextAttributes { get; set; } = new TextAttributes ();
		/// <summary>
		/// The context the diagram's code runs in, from the diagram manager; null without one.
		/// </summary>
		public object Context
		{
			get { return DiagramManager != null ? DiagramManager.GetContext (this) : null; }
		}
		//--------------------------------------------------------------------
		/// <summary>The page formats a diagram may take.</summary>
		public static AlfaDiagramFormatArray Formats
		{
			get { return formats; }
		}
		private static readonly AlfaDiagramFormatArray formats = new AlfaDiagramFormatArray ();
		//--------------------------------------------------------------------
		/// <summary>
		/// Switches the diagram to the format aFormatName: a standard format brings its size and
		/// unit (width and height swapped in landscape); the custom format keeps the current size.
		/// </summary>
		public void SetFormat (string aFormatName)
		{
			Format = aFormatName;
			AlfaDiagramFormat aFormat = formats.FindByName (Format);
			if (aFormat == null || Format == AlfaDiagramFormat.CustomFormatName)
			{
				return;
			}
			formatSizeUnit = aFormat.Unit;
			width = Landscape ? aFormat.Height : aFormat.Width;
			height = Landscape ? aFormat.Width : aFormat.Height;
		}
		//--------------------------------------------------------------------
		public void SetDiagramFormat (string aFormatName)
		{
			SetFormat (aFormatName);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The page size in the diagram's logical units: pixels (96 dpi) for diagrams in pixel
		/// units, millimetres otherwise.
		/// </summary>
		public Size GetLogInitSize ()
		{
			if (PixelUnits)
			{
				if (formatSizeUnit == AlfaDiagramFormatSizeUnit.Pixel)
				{
					return FormatSize;
				}
				return new Size ((int)Math.Round (ConvertToMillimeter (width, formatSizeUnit) * 96.0 / 25.4),
					(int)Math.Round (ConvertToMillimeter (height, formatSizeUnit) * 96.0 / 25.4));
			}

			return ConvertToMillimeter (FormatSize, formatSizeUnit);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Takes the definition named DiagramDefName from the diagram manager (the view settings
		/// follow it) and binds the diagram's code with anAsmManager.
		/// </summary>
		public void InitDiagramDefinition (AlfaAssemblyManager anAsmManager)
		{
			if (DiagramManager != null && !string.IsNullOrEmpty (DiagramDefName))
			{
				AlfaDiagramDescription def = DiagramManager.GetDiagramDef (DiagramDefName);
				if (def != null)
				{
					DiagramDef = def;
					if (viewSettings != null)
					{
						viewSettings.DiagramDef = def;
					}
				}
			}
			if (anAsmManager != null)
			{
				InitCodeExecutor (anAsmManager);
			}
		}
		#endregion

		//--------------------------------------------------------------------
		#region Rescan
		/// <summary>
		/// Recalculates the diagram: the rescan handler of the diagram's code, then every object.
		/// An error is kept in ErrorState.
		/// </summary>
		public void Rescan ()
		{
			if (errorState == null)
				errorState = new ErrorState ();
			else
				errorState.Clear ();
			try
			{
				if (!SuppressRescan)
				{
					ExecuteRescanMethod ();
				}
				for (int i = 0; i < objects.Count; i++)
				{
					objects [i].Rescan ();
				}
				Dirty = false;
			}
			catch (Exception exc)
			{
				errorState = new ErrorState (exc);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Runs the diagram's handler "OnRescan" when its code has one.
		/// </summary>
		public void ExecuteRescanMethod ()
		{
			MethodInfo method = FindMethod ("OnRescan");
			if (method != null)
			{
				ExecuteObjectMethod (method, new object [] { this });
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A rescan whose changes are recorded in a fresh undo history, so that UndoTracedRescan
		/// can take them back (the diagram stays as designed while the changes can be reported).
		/// </summary>
		public void TracedRescan ()
		{
			bool bTrack = TrackUserItemProperties;
			undoManager.Clear ();
			undoManager.Activate ();
			undoManager.StartGroup ();
			try
			{
				TrackUserItemProperties = true;
				Rescan ();
			}
			finally
			{
				undoManager.CloseGroup ();
				TrackUserItemProperties = bTrack;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Takes back the changes of TracedRescan and drops their history.
		/// </summary>
		public void UndoTracedRescan ()
		{
			while (undoManager.CanUndo)
			{
				if (!undoManager.Undo ())
				{
					break;
				}
			}
			undoManager.Clear ();
			Dirty = false;
		}
		#endregion

		//--------------------------------------------------------------------
		#region Creating objects
		/// <summary>
		/// A new, not yet initialized object of the standard type aName ("Rectangle", "Text Box",
		/// ...), or null when no diagram object type has that name.
		/// </summary>
		private static AlfaDiagramObject NewObjectOfName (string aName, bool bShortName)
		{
			Type type;
			Dictionary<string, Type> names = bShortName ? ObjectShortNames : ObjectNames;
			if (string.IsNullOrEmpty (aName) || !names.TryGetValue (aName, out type))
			{
				return null;
			}

			return (AlfaDiagramObject) Activator.CreateInstance (type);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A new object of the standard type aName (its object name, or with bShortName its short
		/// name), owned by no diagram; null for an unknown name.
		/// </summary>
		public static AlfaDiagramObject NewObject (string aName, bool bShortName)
		{
			return NewObjectOfName (aName, bShortName);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The standard diagram object types by their object names.
		/// </summary>
		public static IReadOnlyDictionary<string, Type> StandardObjectTypes
		{
			get { return ObjectNames; }
		}
		//--------------------------------------------------------------------
		private static Dictionary<string, Type> objectNames;
		private static Dictionary<string, Type> objectShortNames;
		private static readonly object objectNamesLock = new object ();
		private static Dictionary<string, Type> ObjectNames
		{
			get { CollectObjectNames (); return objectNames; }
		}
		private static Dictionary<string, Type> ObjectShortNames
		{
			get { CollectObjectNames (); return objectShortNames; }
		}
		/// <summary>
		/// A derived type that does not override the name answers its base's name: the base type
		/// keeps the name.
		/// </summary>
		private static void AddObjectName (Dictionary<string, Type> aNames, string aName, Type aType)
		{
			Type known;
			if (string.IsNullOrEmpty (aName))
			{
				return;
			}
			if (!aNames.TryGetValue (aName, out known) || known.IsSubclassOf (aType))
			{
				aNames [aName] = aType;
			}
		}
		/// <summary>
		/// The diagram object types of this assembly by their object name and short name (the
		/// most basic type that answers a name keeps it).
		/// </summary>
		private static void CollectObjectNames ()
		{
			lock (objectNamesLock)
			{
				if (objectNames != null)
				{
					return;
				}
				Dictionary<string, Type> names = new Dictionary<string, Type> ();
				Dictionary<string, Type> shortNames = new Dictionary<string, Type> ();
				foreach (Type type in typeof (AlfaDiagramObject).Assembly.GetTypes ())
				{
					if (type.IsAbstract || !typeof (AlfaDiagramObject).IsAssignableFrom (type) ||
						type.GetConstructor (Type.EmptyTypes) == null)
					{
						continue;
					}
					try
					{
						using (AlfaDiagramObject obj = (AlfaDiagramObject) Activator.CreateInstance (type))
						{
							AddObjectName (names, obj.ObjectName, type);
							AddObjectName (shortNames, obj.ObjectNameShort, type);
						}
					}
					catch (Exception)
					{
						// A type that cannot be made without its context has no name to offer.
					}
				}
				objectShortNames = shortNames;
				objectNames = names;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// anObject becomes an object of this diagram: its owner and draw state, and those of its
		/// group items and attached boxes.
		/// </summary>
		public void SetOwner (AlfaDiagramObject anObject)
		{
			if (anObject == null)
			{
				return;
			}
			anObject.Owner = this;
			if (State != null)
			{
				anObject.State = State;
			}
			foreach (AlfaDiagramObject item in anObject.Group)
			{
				SetOwner (item);
			}
			foreach (AlfaDiagramObject box in anObject.AttachedBoxes)
			{
				SetOwner (box);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Gives aNew the id anId (-1: the next free one) and makes it an object of this diagram,
		/// not yet in its object list.
		/// </summary>
		private void PrepareNewObject (AlfaDiagramObject aNew, int anId)
		{
			aNew.UniqueId = anId == -1 ? GetUniqueId () : anId;
			if (aNew.UniqueId > uniqueIdCounter)
			{
				uniqueIdCounter = aNew.UniqueId;
			}
			SetOwner (aNew);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Enters anObject into IdHash under its unique id.
		/// </summary>
		private void RegisterObject (AlfaDiagramObject anObject)
		{
			idHash [anObject.UniqueIdStr] = anObject;
			if (anObject.UniqueId > uniqueIdCounter)
			{
				uniqueIdCounter = anObject.UniqueId;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A new object of the standard type aName with the id anId (-1: the next free one),
		/// not yet owned by the diagram nor in its object list; null for an unknown name.
		/// </summary>
		public AlfaDiagramObject CreateObjectByName (string aName, int anId)
		{
			AlfaDiagramObject obj = NewObjectOfName (aName, false);
			if (obj != null)
			{
				obj.UniqueId = anId == -1 ? GetUniqueId () : anId;
			}
			return obj;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// As CreateObjectByName with the next free id.
		/// </summary>
		public AlfaDiagramObject CreateObjectByName (string aName)
		{
			return CreateObjectByName (aName, -1);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// As CreateObjectByName, the type given by its short name ("RT", "TB", ...).
		/// </summary>
		public AlfaDiagramObject CreateObjectByShortName (string aShortName, int anId)
		{
			AlfaDiagramObject obj = NewObjectOfName (aShortName, true);
			if (obj != null)
			{
				obj.UniqueId = anId == -1 ? GetUniqueId () : anId;
			}
			return obj;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A new object of the standard type aName added to the diagram at its default position;
		/// null for an unknown name.
		/// </summary>
		public AlfaDiagramObject CreateObject (string aName)
		{
			AlfaDiagramObject obj = NewObjectOfName (aName, false);
			if (obj == null)
			{
				return null;
			}
			PrepareNewObject (obj, -1);
			obj.Initialized = true;
			obj.PostCreate ();
			objects.Add (obj);
			RegisterObject (obj);
			Modified = true;
			return obj;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// As CreateObject(aName), placed at aRect.
		/// </summary>
		public AlfaDiagramObject CreateObject (string aName, AlfaDRect aRect)
		{
			AlfaDiagramObject obj = NewObjectOfName (aName, false);
			if (obj == null)
			{
				return null;
			}
			PrepareNewObject (obj, -1);
			obj.SetPosition (aRect, false);
			obj.Initialized = true;
			obj.PostCreate ();
			objects.Add (obj);
			RegisterObject (obj);
			Modified = true;
			return obj;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// An object of the type that aName names, to read its names and icon from: a standard
		/// object name or a source "Group:Item" whose item is one. Not part of the diagram; null
		/// when the name names no object type.
		/// </summary>
		public AlfaDiagramObject CreateObjectTemplate (string aName)
		{
			AlfaDiagramObject obj = NewObjectOfName (aName, false);
			if (obj == null && !string.IsNullOrEmpty (aName) && aName.IndexOf (':') >= 0)
			{
				obj = NewObjectOfName (AlfaDiagramSource.ParseItemSourceString (aName).itemName, false);
			}
			if (obj != null)
			{
				obj.Owner = this;
				obj.State = State;
			}
			return obj;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The item source that aName gives: a source "Group:Item" as it is, a qualified name
		/// "Group.Item" (GetQualifiedName) as a source.
		/// </summary>
		private static string ToItemSource (string aName)
		{
			if (string.IsNullOrEmpty (aName) || aName.IndexOf (':') >= 0)
			{
				return aName ?? "";
			}
			int dot = aName.IndexOf ('.');

			return dot > 0 ? AlfaDiagramSource.GetSourceString (aName.Substring (0, dot), aName.Substring (dot + 1)) : aName;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A user item drawn from the toolbox item aName (a source or a qualified name) with its
		/// calculated shape, as a template: not part of the diagram.
		/// </summary>
		public AlfaDiagramUserItem CreateUserItemTemplate (string aName)
		{
			AlfaDiagramUserItem item = new AlfaDiagramUserItem ();
			item.Owner = this;
			item.State = State;
			item.ItemSource = ToItemSource (aName);
			item.Rescan ();
			return item;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A user link drawn from the toolbox item aName, as a template: not part of the diagram.
		/// </summary>
		public AlfaDiagramUserLink CreateUserLinkTemplate (string aName)
		{
			AlfaDiagramUserLink link = new AlfaDiagramUserLink ();
			link.Owner = this;
			link.State = State;
			link.LinkSource = ToItemSource (aName);
			link.Rescan ();
			return link;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The template of a designed shape aName: a user link when its toolbox item draws a link,
		/// a user item otherwise.
		/// </summary>
		public AlfaDiagramObject CreateDesignedShapeTemplate (string aName)
		{
			string source = ToItemSource (aName);
			AlfaDiagram toolboxItem = FindSourceItem (source);
			if (toolboxItem != null && toolboxItem.UserLink)
			{
				return CreateUserLinkTemplate (source);
			}

			return CreateUserItemTemplate (source);
		}
		//--------------------------------------------------------------------
		/// <summary>A new user item of this diagram with the next free id, not yet in its object list.</summary>
		public AlfaDiagramUserItem CreateNewUserItemObject ()
		{
			AlfaDiagramUserItem item = new AlfaDiagramUserItem ();
			PrepareNewObject (item, -1);
			return item;
		}
		//--------------------------------------------------------------------
		/// <summary>A new user link of this diagram with the next free id, not yet in its object list.</summary>
		public AlfaDiagramUserLink CreateNewUserLinkObject ()
		{
			AlfaDiagramUserLink link = new AlfaDiagramUserLink ();
			PrepareNewObject (link, -1);
			return link;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A user item of the source aSource with the id anId (-1: the next free one), its shape
		/// calculated; owned by the diagram but not yet in its object list.
		/// </summary>
		public AlfaDiagramUserItem CreateUserItem (string aSource, int anId)
		{
			AlfaDiagramUserItem item = new AlfaDiagramUserItem ();
			PrepareNewObject (item, anId);
			item.ItemSource = aSource ?? "";
			item.Initialized = true;
			item.Modified = true;
			item.Rescan ();
			return item;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A user item for the object aRef of the source aSource (empty: the standard item) with
		/// the id anId (-1: the next free one), placed at aRect (fitted proportionally, filling it
		/// when bMaximize) and added to the diagram. An empty rectangle keeps the item's default
		/// size at its location.
		/// </summary>
		public AlfaDiagramUserItem CreateUserItem (AlfaReference aRef, string aSource, AlfaDRect aRect, bool bMaximize, int anId)
		{
			AlfaDiagramUserItem item = CreateUserItem (aSource, anId);
			item.ObjRef = aRef ?? AlfaReference.Empty;
			item.Rescan ();
			AlfaDRect rect = aRect;
			if (rect.Width <= 0 || rect.Height <= 0)
			{
				rect = new AlfaDRect (aRect.Location, item.GetDefaultSize ());
			}
			item.SetShapeProportionalPosition (rect, bMaximize);
			item.PostCreate ();
			objects.Add (item);
			RegisterObject (item);
			Modified = true;
			return item;
		}
		//--------------------------------------------------------------------
		/// <summary>A user item for aRef of the standard source at aPoint, in its default size.</summary>
		public AlfaDiagramUserItem CreateUserItem (AlfaReference aRef, AlfaDPoint aPoint)
		{
			return CreateUserItem (aRef, "", new AlfaDRect (aPoint, new AlfaDSize (0, 0)), false, -1);
		}
		//--------------------------------------------------------------------
		/// <summary>A user item of the source aSource at aPoint, in its default size.</summary>
		public AlfaDiagramUserItem CreateUserItem (string aSource, AlfaDPoint aPoint)
		{
			return CreateUserItem (AlfaReference.Empty, aSource, new AlfaDRect (aPoint, new AlfaDSize (0, 0)), false, -1);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A node for the object aRef drawn with the source aSource, fitted into aRect (see
		/// CreateUserItem); the callers name the flag bQuite, as CreateConnection's, and it changes nothing.
		/// </summary>
		public AlfaDiagramUserItem CreateNode (AlfaReference aRef, string aSource, AlfaDRect aRect, bool bQuite)
		{
			return CreateUserItem (aRef, aSource, aRect, false, -1);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A user link of the source aSource with the id anId (-1: the next free one); owned by the
		/// diagram but neither connected nor in its object list.
		/// </summary>
		public AlfaDiagramUserLink CreateUserLink (string aSource, int anId)
		{
			AlfaDiagramUserLink link = new AlfaDiagramUserLink ();
			PrepareNewObject (link, anId);
			link.LinkSource = aSource ?? "";
			link.Initialized = true;
			link.Modified = true;
			return link;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A user link for the object aLinkRef of the source aSource from aFrom to aTo, with the id
		/// anId (-1: the next free one): connected to both nodes, its shape calculated and added
		/// to the diagram. The ports are left to the caller.
		/// </summary>
		public AlfaDiagramLink CreateUserLink (AlfaDiagramNode aFrom, AlfaDiagramNode aTo, AlfaReference aLinkRef, string aSource, int anId)
		{
			AlfaDiagramUserLink link = CreateUserLink (aSource, anId);
			link.ObjRef = aLinkRef ?? AlfaReference.Empty;
			if (aFrom != null)
			{
				aFrom.Outputs.Add (link);
				link.From = aFrom;
			}
			if (aTo != null)
			{
				aTo.Inputs.Add (link);
				link.To = aTo;
			}
			link.Rescan ();
			objects.Add (link);
			RegisterObject (link);
			Modified = true;
			return link;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A copy of anObjects in the standard order (AlfaDiagramObjectCompareType.ObjectType):
		/// aggregates first, then links, then all other objects, each kind in its present order.
		/// </summary>
		public AlfaDiagramObjectArray GetStandardOrderedObjects (AlfaDiagramObjectArray anObjects)
		{
			AlfaDiagramObjectArray result = new AlfaDiagramObjectArray (anObjects.Count);
			result.AddRange (anObjects);
			result.Sort (new AlfaDiagramObjectComparer (AlfaDiagramObjectCompareType.ObjectType));
			return result;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Connects aLink from aFrom to aTo as CreateUserLink does; a previous end node that differs
		/// loses the link. A null node leaves that end open.
		/// </summary>
		public void SetLinkConnectors (AlfaDiagramLink aLink, AlfaDiagramNode aFrom, AlfaDiagramNode aTo)
		{
			if (aLink.From != null && aLink.From != aFrom)
			{
				aLink.From.Outputs.Remove (aLink);
			}
			if (aLink.To != null && aLink.To != aTo)
			{
				aLink.To.Inputs.Remove (aLink);
			}
			if (aFrom != null && !aFrom.Outputs.Contains (aLink))
			{
				aFrom.Outputs.Add (aLink);
			}
			if (aTo != null && !aTo.Inputs.Contains (aLink))
			{
				aTo.Inputs.Add (aLink);
			}
			aLink.From = aFrom;
			aLink.To = aTo;
			aLink.Rescan ();
			Modified = true;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Gives anObject (and its attached boxes) the text attributes that objects created in the
		/// designer start with.
		/// </summary>
		public void SetDefaultDesignTextAttributes (AlfaDiagramObject anObject)
		{
			if (anObject == null || anObject.Shape == null || DefaultDesignTextAttributes == null)
			{
				return;
			}
			anObject.TextAttr.Set (DefaultDesignTextAttributes);
			foreach (AlfaDiagramObject box in anObject.AttachedBoxes)
			{
				if (box.Shape != null)
				{
					box.TextAttr.Set (DefaultDesignTextAttributes);
				}
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Sets the decoration aDecoration on aLink. aBoxObjectName names the object type that
		/// shows decorations; the link draws its decorations itself in a text box, the only type
		/// it supports.
		/// </summary>
		public void SetLinkDecoration (AlfaDiagramLink aLink, LinkDecoration aDecoration, string aBoxObjectName)
		{
			if (aLink == null || aDecoration == null)
			{
				return;
			}
			if (!string.IsNullOrEmpty (aBoxObjectName) && aBoxObjectName != StandardDiagramObjects.TextBox)
			{
				throw new ArgumentException ("Link decorations are shown in text boxes, not in " + aBoxObjectName, "aBoxObjectName");
			}
			aLink.SetDecoration (aDecoration);
			Modified = true;
		}
		#endregion

		//--------------------------------------------------------------------
		#region Removing and hiding objects
		/// <summary>
		/// Removes anObjects with everything that depends on them: their group items, attached
		/// boxes and the links to and from them. Every removal is recorded for undo.
		/// </summary>
		public void RemoveItemsCascade (AlfaDiagramObjectArray anObjects)
		{
			if (anObjects == null)
			{
				return;
			}
			List<AlfaDiagramObject> toRemove = new List<AlfaDiagramObject> ();
			HashSet<AlfaDiagramObject> seen = new HashSet<AlfaDiagramObject> ();
			foreach (AlfaDiagramObject obj in anObjects)
			{
				CollectCascade (obj, toRemove, seen);
			}
			foreach (AlfaDiagramObject obj in toRemove)
			{
				if (objects.IndexOf (obj) < 0)
				{
					continue;
				}
				AlfaDiagramLink link = obj as AlfaDiagramLink;
				if (link != null)
				{
					if (link.From != null)
						link.From.Outputs.Remove (link);
					if (link.To != null)
						link.To.Inputs.Remove (link);
				}
				undoManager.AddCommand (new AlfaDiagramCommandRemove (this, obj));
				RemoveObject (obj);
				obj.RemoveCascade ();
			}
		}
		//--------------------------------------------------------------------
		private void CollectCascade (AlfaDiagramObject anObject, List<AlfaDiagramObject> aList, HashSet<AlfaDiagramObject> aSeen)
		{
			if (anObject == null || !aSeen.Add (anObject))
			{
				return;
			}
			foreach (object item in objects)
			{
				AlfaDiagramLink link = item as AlfaDiagramLink;
				if (link != null && (ReferenceEquals (link.From, anObject) || ReferenceEquals (link.To, anObject)))
				{
					CollectCascade (link, aList, aSeen);
				}
			}
			foreach (AlfaDiagramObject item in anObject.Group)
			{
				CollectCascade (item, aList, aSeen);
			}
			foreach (AlfaDiagramObject box in anObject.AttachedBoxes)
			{
				CollectCascade (box, aList, aSeen);
			}
			aList.Add (anObject);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Hides the links whose end lies in a hidden (collapsed) node, so no link leads into
		/// nothing.
		/// </summary>
		public void HideAllCollapsedLinks ()
		{
			foreach (object item in objects)
			{
				AlfaDiagramLink link = item as AlfaDiagramLink;
				if (link == null || link.HiddenInternal)
				{
					continue;
				}
				if ((link.From != null && IsHiddenCascade (link.From)) || (link.To != null && IsHiddenCascade (link.To)))
				{
					link.HiddenInternal = true;
				}
			}
		}
		//--------------------------------------------------------------------
		private static bool IsHiddenCascade (AlfaDiagramObject anObject)
		{
			for (AlfaDiagramObject obj = anObject; obj != null; obj = obj.GroupOwner)
			{
				if (obj.HiddenInternal || obj.HiddenByUser)
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		//--------------------------------------------------------------------
		#region Design names
		/// <summary>The objects of the diagram by their design names (objects without one are left out).</summary>
		public Hashtable CreateDesignNameHash ()
		{
			Hashtable hash = new Hashtable ();
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = (AlfaDiagramObject) item;
				if (!string.IsNullOrEmpty (obj.DesignName))
				{
					hash [obj.DesignName] = obj;
				}
			}
			return hash;
		}
		//--------------------------------------------------------------------
		/// <summary>The first name aPrefix1, aPrefix2, ... that aUsedNames does not hold.</summary>
		public string GetUniqueDesignName (string aPrefix, Hashtable aUsedNames)
		{
			string prefix = string.IsNullOrEmpty (aPrefix) ? "Object" : aPrefix.Replace (" ", "");
			for (int i = 1; ; i++)
			{
				string name = prefix + i.ToString (System.Globalization.CultureInfo.InvariantCulture);
				if (aUsedNames == null || !aUsedNames.ContainsKey (name))
				{
					return name;
				}
			}
		}
		//--------------------------------------------------------------------
		/// <summary>The nodes of this template that show a property value.</summary>
		public AlfaDiagramObjectArray GetPropertyValueNodes ()
		{
			AlfaDiagramObjectArray nodes = new AlfaDiagramObjectArray ();
			foreach (object item in objects)
			{
				AlfaDiagramNodeBase node = item as AlfaDiagramNodeBase;
				if (node != null && node.ContentType == AlfaDiagramObjectContentType.PropertyValue)
				{
					nodes.Add (node);
				}
			}
			return nodes;
		}
		#endregion

		//--------------------------------------------------------------------
		#region Active areas and images
		/// <summary>The active areas of the visible objects within devClipRect.</summary>
		public void GetActiveAreas (ref Rectangle devClipRect, AlfaItemActiveAreaArray areas)
		{
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = (AlfaDiagramObject) item;
				if (obj.Visible && OnDrawing (obj))
				{
					obj.GetActiveAreas (ref devClipRect, areas);
				}
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The references whose images the objects show, as keys of a table whose values
		/// SetObjectImages reads (filled by the diagram manager's GetObjectImages).
		/// </summary>
		public Hashtable GetReferences ()
		{
			Hashtable refHash = new Hashtable ();
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = (AlfaDiagramObject) item;
				if (obj.Shape != null)
				{
					obj.Shape.GetReferences (refHash);
				}
			}
			return refHash;
		}
		//--------------------------------------------------------------------
		/// <summary>Gives the objects the images of aRefHash (see GetReferences).</summary>
		public void SetObjectImages (Hashtable aRefHash)
		{
			if (aRefHash == null)
			{
				return;
			}
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = (AlfaDiagramObject) item;
				if (obj.Shape != null)
				{
					obj.Shape.SetActiveRefImage (aRefHash);
				}
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The active areas of the diagram looked up by area id, by object id and by reference,
		/// and the tooltips by reference (of object areas and of navigation-diagram areas).
		/// </summary>
		public class InteractionDictionaries
		{
			public Dictionary<int, IAlfaItemActiveArea> IdDict { get; } = new Dictionary<int, IAlfaItemActiveArea> ();
			public Dictionary<int, List<IAlfaItemActiveArea>> IdAreaDict { get; } = new Dictionary<int, List<IAlfaItemActiveArea>> ();
			public Dictionary<AlfaReference, List<IAlfaItemActiveArea>> RefDict { get; } = new Dictionary<AlfaReference, List<IAlfaItemActiveArea>> ();
			public Dictionary<AlfaReference, string> ImageDict { get; } = new Dictionary<AlfaReference, string> ();
			public Dictionary<AlfaReference, string> NDImageDict { get; } = new Dictionary<AlfaReference, string> ();
			//----------------------------------------------------------------
			public void Clear ()
			{
				IdDict.Clear ();
				IdAreaDict.Clear ();
				RefDict.Clear ();
				ImageDict.Clear ();
				NDImageDict.Clear ();
			}
			//----------------------------------------------------------------
			public void Add (IAlfaItemActiveArea anArea)
			{
				IdDict [anArea.Id] = anArea;
				List<IAlfaItemActiveArea> list;
				if (!IdAreaDict.TryGetValue (anArea.ObjectId, out list))
				{
					list = new List<IAlfaItemActiveArea> ();
					IdAreaDict [anArea.ObjectId] = list;
				}
				list.Add (anArea);
				if (AlfaReference.IsNullOrEmpty (anArea.Reference))
				{
					return;
				}
				if (!RefDict.TryGetValue (anArea.Reference, out list))
				{
					list = new List<IAlfaItemActiveArea> ();
					RefDict [anArea.Reference] = list;
				}
				list.Add (anArea);
				if (!string.IsNullOrEmpty (anArea.ToolTip))
				{
					if (AlfaItemActiveArea.IsNavigationDiagram (anArea))
						NDImageDict [anArea.Reference] = anArea.ToolTip;
					else
						ImageDict [anArea.Reference] = anArea.ToolTip;
				}
			}
		}
		//--------------------------------------------------------------------
		/// <summary>The interaction dictionaries built by CreateInteractionDictionaries.</summary>
		public InteractionDictionaries IDicts
		{
			get { return iDicts; }
		}
		private InteractionDictionaries iDicts = new InteractionDictionaries ();
		//--------------------------------------------------------------------
		/// <summary>
		/// Rebuilds IDicts from the active areas of the whole diagram.
		/// </summary>
		public void CreateInteractionDictionaries ()
		{
			iDicts.Clear ();
			AlfaItemActiveAreaArray areas = new AlfaItemActiveAreaArray ();
			Rectangle all = new Rectangle (int.MinValue / 2, int.MinValue / 2, int.MaxValue, int.MaxValue);
			GetActiveAreas (ref all, areas);
			foreach (AlfaItemActiveArea area in areas)
			{
				iDicts.Add (area);
			}
		}
		#endregion
		//--------------------------------------------------------------------
		/// <summary>
		/// Puts each of anObjects at the rectangle of the same index in aRects (moved with its
		/// attachments). updateRects, when given, gets the rectangles each object occupied before
		/// and after, the area to redraw.
		/// </summary>
		public void PlaceItems (AlfaDiagramObjectArray anObjects, AlfaDRectArray aRects, AlfaDRectArray updateRects)
		{
			for (int i = 0; i < anObjects.Count; i++)
			{
				AlfaDiagramObject obj = anObjects [i];
				obj.UpdateRectangles (updateRects);
				obj.SetPosition ((AlfaDRect) aRects [i], true);
				obj.UpdateRectangles (updateRects);
			}
			if (anObjects.Count > 0)
			{
				Modified = true;
			}
		}
	}
}
