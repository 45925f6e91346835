using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Definition of the nodes of one class in an explorer: the class, the view a node opens
	/// ("Type:Name"), whether it can be expanded, the view entries offered on it and the methods
	/// (e.g. OnGetSubNodes) run for it.
	/// </summary>
	public partial class AlfaExplNodeDef : IDefAttributes
	{
		public const string XMLTAG = "AlfaExplorerNode";
		public string XmlElementTag { get { return XMLTAG; } }

		private string className = "";
		private string nodeView = "";
		private bool bExpandable = true;
		private string updateViews = "";
		private string type = "";
		private string previewProperties = "";
		private string childProperties = "";
		private AlfaViewEntryArray entries = new AlfaViewEntryArray();
		private AlfaMethodArray methods = new AlfaMethodArray();

		public AlfaExplNodeDef()
		{
		}

		public AlfaExplNodeDef(string aClassName)
		{
			ClassName = aClassName;
		}

		/// <summary>The node type under its class ("" for none); the designer shows it as "Class/Type".</summary>
		public string Type
		{
			get { return type; }
			set { type = value ?? ""; }
		}

		/// <summary>The edit view a node's object is edited in; "" for none.</summary>
		public string EditView { get; set; } = "";

		/// <summary>The properties (comma list) the preview of a node shows; "" for none.</summary>
		public string PreviewProperties
		{
			get { return previewProperties; }
			set { previewProperties = value ?? ""; }
		}

		/// <summary>The properties (comma list) shown for the node's children; "" for none.</summary>
		public string ChildProperties
		{
			get { return childProperties; }
			set { childProperties = value ?? ""; }
		}

		/// <summary>The explorer the node definition belongs to; set by the explorer reading it.</summary>
		public AlfaExplorerDef Explorer { get; set; }

		/// <summary>The name of the class whose nodes this definition describes.</summary>
		public string ClassName
		{
			get { return className; }
			set { className = value ?? ""; }
		}

		/// <summary>The node's name is its class name.</summary>
		public string Name
		{
			get { return className; }
			set { ClassName = value; }
		}

		/// <summary>The view a node opens, stored as "AlfaViewType:Name"; "" for none.</summary>
		public string NodeView
		{
			get { return nodeView; }
			set { nodeView = value ?? ""; }
		}

		/// <summary>
		/// The views updated when a node of this class is selected: comma-separated view links
		/// ("Type:Name"); "" for none.
		/// </summary>
		public string UpdateViews
		{
			get { return updateViews; }
			set { updateViews = value ?? ""; }
		}

		public bool IsExpandable
		{
			get { return bExpandable; }
			set { bExpandable = value; }
		}

		public AlfaViewEntryArray Entries
		{
			get { return entries; }
		}

		public AlfaMethodArray Methods
		{
			get { return methods; }
		}

		public bool Changed { get; set; }

		public bool CachedDef { get; set; } = true;

		public AlfaReference Reference { get; set; } = AlfaReference.Empty;

		/// <summary>
		/// Splits NodeView into its view type (returned) and view name (aViewName); None when no
		/// view is set.
		/// </summary>
		public AlfaViewType GetNodeView(ref string aViewName)
		{
			if (nodeView == "")
				return AlfaViewType.None;
			int i = nodeView.IndexOf(':');
			if (i == -1)
				throw new ArgumentException("Unknown View Type: " + nodeView);
			AlfaViewType viewType = (AlfaViewType)Enum.Parse(typeof(AlfaViewType), nodeView.Substring(0, i), true);
			aViewName = nodeView.Substring(i + 1);
			return viewType;
		}

		public override string ToString()
		{
			return className;
		}

		public void ReadXml(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ClassName")
					className = reader.Value;
				else if (reader.Name == "Type")
					type = reader.Value;
				else if (reader.Name == "NodeView")
					nodeView = reader.Value;
				else if (reader.Name == "PreviewProperties")
					previewProperties = reader.Value;
				else if (reader.Name == "EditView")
					EditView = reader.Value;
				else if (reader.Name == "ChildProperties")
					childProperties = reader.Value;
				else if (reader.Name == "UpdateViews")
					updateViews = reader.Value;
				else if (reader.Name == "IsExpandable")
					bExpandable = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
			}
			reader.MoveToElement();

			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == AlfaViewEntry.XMLTAG)
					{
						AlfaViewEntry entry = new AlfaViewEntry();
						entry.ReadXml(reader);
						entries.Add(entry);
					}
					else if (reader.Name == "AlfaMethod")
					{
						AlfaMethod method = new AlfaMethod();
						method.ReadXml(reader);
						methods.Add(method);
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("ClassName", className);
			if (type != "")
				xmlWriter.WriteAttributeString("Type", type);
			xmlWriter.WriteAttributeString("NodeView", nodeView);
			xmlWriter.WriteAttributeString("UpdateViews", updateViews);
			if (previewProperties != "")
				xmlWriter.WriteAttributeString("PreviewProperties", previewProperties);
			if (!string.IsNullOrEmpty(EditView))
				xmlWriter.WriteAttributeString("EditView", EditView);
			if (childProperties != "")
				xmlWriter.WriteAttributeString("ChildProperties", childProperties);
			xmlWriter.WriteAttributeString("IsExpandable", XmlConvert.ToString(bExpandable));
			for (int i = 0; i < entries.Count; i++)
				entries[i].WriteXml(xmlWriter);
			for (int i = 0; i < methods.Count; i++)
				methods[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
	}
}
