using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Definition of a diagram type of the model: which node and connection classes it shows, its
	/// toolbox buttons and custom actions, its queries, the diagrams connected to it, how a diagram
	/// of this type is named, plus caption and technical info.
	/// </summary>
	public partial class AlfaDiagramDescription : AlfaObjectDef, IIxviDexInfo, IAlfaXmlSerializable, IAlfaMethodContainer, IComparable
	{
		public const string XMLTAG = "AlfaDiagramDescription";

		private IxviDexInfo techInfo = new IxviDexInfo();

		public AlfaDiagramDescription()
		{
		}

		public override string XmlElementTag { get { return XMLTAG; } }

		public string Caption { get; set; } = "";

		/// <summary>The template files a diagram of this type may start from, comma-separated (Visio diagrams); "" when none.</summary>
		public string Templates { get; set; } = "";

		/// <summary>The diagram's help file and index (the web designer's help button opens them); "" when none.</summary>
		public string HelpFile { get; set; } = "";
		public string HelpIndex { get; set; } = "";

		/// <summary>The design folder of the definition in the designer's tree ("" for none; saved with the definition).</summary>
		public string Group { get; set; } = "";

		/// <summary>The definition's identifier as its XML carries it ("" for none); a pasted definition keeps the one it replaces.</summary>
		public string Guid { get; set; } = "";

		/// <summary>The name shown for the definition: its caption, else its name.</summary>
		public string ShowName
		{
			get { return ToString(); }
		}

		/// <summary>Set when only a change of an existing definition is stored (not a whole new one).</summary>
		public bool ChangeOnly { get; set; }

		public DiagramNameDependency NameDependency { get; set; } = DiagramNameDependency.OwnName;

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}

		public AlfaNodeDescriptionArray Nodes { get; set; } = new AlfaNodeDescriptionArray();
		public AlfaConnectionDescriptionArray Connections { get; set; } = new AlfaConnectionDescriptionArray();
		/// <summary>Standard toolbox buttons of the diagram.</summary>
		public AlfaButtonDescriptionArray Buttons { get; set; } = new AlfaButtonDescriptionArray();
		/// <summary>Toolbox buttons built from shape templates.</summary>
		public CustomButtonDescriptionArray CustomButtons { get; set; } = new CustomButtonDescriptionArray();
		/// <summary>Toolbox groups of the diagram (group name and item names).</summary>
		public AlfaToolboxItemDescriptionArray ToolboxItems { get; set; } = new AlfaToolboxItemDescriptionArray();
		/// <summary>Names of the designer's custom actions offered on this diagram.</summary>
		public AlfaStrArray CustomActions { get; set; } = new AlfaStrArray();
		public AlfaDiagramQueryDescriptionArray Queries { get; set; } = new AlfaDiagramQueryDescriptionArray();
		public ConnectedDiagramDescriptionArray ConnectedDiagrams { get; set; } = new ConnectedDiagramDescriptionArray();
		public AlfaMethodArray Methods { get; set; } = new AlfaMethodArray();

		/// <summary>The diagram's own methods (actions such as OnBeforeEdit), for the method lookup of the editor.</summary>
		public AlfaMethodArray GetExecutableMethods()
		{
			return Methods;
		}

		/// <summary>
		/// Every substitutable shape of the node and connection descriptions, mapped to the description
		/// that lists it (the first one wins). Inferred from the callers, which resolve a node's Source
		/// to its node description through this map.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, IAlfaDiagramObjectDescription> SubstitutableShapes
		{
			get
			{
				var map = new System.Collections.Generic.Dictionary<string, IAlfaDiagramObjectDescription>();
				for (int i = 0; i < Nodes.Count; i++)
					AddSubstitutableShapes(map, Nodes[i]);
				for (int i = 0; i < Connections.Count; i++)
					AddSubstitutableShapes(map, Connections[i]);
				return map;
			}
		}

		private static void AddSubstitutableShapes(System.Collections.Generic.Dictionary<string, IAlfaDiagramObjectDescription> map, IAlfaDiagramObjectDescription aDescr)
		{
			if (aDescr == null || aDescr.SubstitutableShapes == null)
				return;
			for (int i = 0; i < aDescr.SubstitutableShapes.Count; i++)
			{
				string shape = aDescr.SubstitutableShapes[i];
				if (!string.IsNullOrEmpty(shape) && !map.ContainsKey(shape))
					map.Add(shape, aDescr);
			}
		}

		/// <summary>True when the definition has no node and no connection descriptions (e.g. its file was not found).</summary>
		public bool IsEmpty
		{
			get { return Nodes.Count == 0 && Connections.Count == 0; }
		}

		/// <summary>True when the definition is named, i.e. it stands for a diagram type of the model.</summary>
		public bool IsDefined
		{
			get { return !string.IsNullOrEmpty(Name); }
		}

		public bool HasCustomButtons()
		{
			return CustomButtons != null && CustomButtons.Count > 0;
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(Caption) ? Name : Caption;
		}

		/// <summary>Definitions sort by the name they show (case-insensitive), as the designer lists them.</summary>
		public int CompareTo(object obj)
		{
			AlfaDiagramDescription other = obj as AlfaDiagramDescription;
			if (other == null)
				return 1;
			return string.Compare(ShowName, other.ShowName, StringComparison.OrdinalIgnoreCase);
		}

		public void ReadXml(XmlReader xmlReader)
		{
			Name = xmlReader.GetAttribute("Name") ?? "";
			Caption = xmlReader.GetAttribute("Caption") ?? "";
			HelpFile = xmlReader.GetAttribute("HelpFile") ?? "";
			HelpIndex = xmlReader.GetAttribute("HelpIndex") ?? "";
			Templates = xmlReader.GetAttribute("Templates") ?? "";
			Group = xmlReader.GetAttribute("Group") ?? "";
			Guid = xmlReader.GetAttribute("Guid") ?? "";
			AssemblyName = xmlReader.GetAttribute("AssemblyName") ?? "";
			AssemblyClass = xmlReader.GetAttribute("AssemblyClass") ?? "";
			string str = xmlReader.GetAttribute("Accessibility");
			AlfaAccessibility acc;
			if (!string.IsNullOrEmpty(str) && Enum.TryParse(str, true, out acc))
				Accessibility = acc;
			str = xmlReader.GetAttribute("NameDependency");
			DiagramNameDependency dep;
			if (!string.IsNullOrEmpty(str) && Enum.TryParse(str, true, out dep))
				NameDependency = dep;
			ChangeOnly = string.Equals(xmlReader.GetAttribute("ChangeOnly"), "true", StringComparison.OrdinalIgnoreCase);
			str = xmlReader.GetAttribute("CustomActions");
			CustomActions = string.IsNullOrEmpty(str) ? new AlfaStrArray() : AlfaStrArray.FromCommaString(str);

			if (xmlReader.IsEmptyElement)
				return;
			while (xmlReader.Read())
			{
				switch (xmlReader.NodeType)
				{
					case XmlNodeType.Element:
						switch (xmlReader.Name)
						{
							case "IxviDexInfo":
								techInfo = new IxviDexInfo();
								techInfo.ReadXml(xmlReader);
								break;
							case ConnectedDiagramDescriptionArray.XMLTAG:
								ConnectedDiagrams.ReadXml(xmlReader);
								break;
							case XmlConstants.ButtonDescriptionArray:
								Buttons.ReadXml(xmlReader);
								break;
							case CustomButtonDescriptionArray.XMLTAG:
								CustomButtons.ReadXml(xmlReader);
								break;
							case XmlConstants.QueryDescriptionArray:
								Queries.ReadXml(xmlReader);
								break;
							case "NodeDescription":
								AlfaNodeDescription nd = new AlfaNodeDescription();
								nd.ReadXml(xmlReader);
								Nodes.Add(nd);
								break;
							case "ConnectionDescription":
								AlfaConnectionDescription cd = new AlfaConnectionDescription();
								cd.ReadXml(xmlReader);
								Connections.Add(cd);
								break;
							case AlfaMethod.XMLTAG:
								AlfaMethod method = new AlfaMethod();
								method.ReadXml(xmlReader);
								Methods.Add(method);
								break;
							case "ToolboxItemDescription":
								AlfaToolboxItemDescription td = new AlfaToolboxItemDescription();
								td.ReadXml(xmlReader);
								ToolboxItems.Add(td);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						if (xmlReader.Name == XMLTAG)
							return;
						break;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", Name);
			if (!string.IsNullOrEmpty(Caption))
				xmlWriter.WriteAttributeString("Caption", Caption);
			if (!string.IsNullOrEmpty(HelpFile))
				xmlWriter.WriteAttributeString("HelpFile", HelpFile);
			if (!string.IsNullOrEmpty(HelpIndex))
				xmlWriter.WriteAttributeString("HelpIndex", HelpIndex);
			if (!string.IsNullOrEmpty(Templates))
				xmlWriter.WriteAttributeString("Templates", Templates);
			if (!string.IsNullOrEmpty(Group))
				xmlWriter.WriteAttributeString("Group", Group);
			if (!string.IsNullOrEmpty(Guid))
				xmlWriter.WriteAttributeString("Guid", Guid);
			xmlWriter.WriteAttributeString("Accessibility", Accessibility.ToString());
			xmlWriter.WriteAttributeString("NameDependency", NameDependency.ToString());
			if (!string.IsNullOrEmpty(AssemblyName))
				xmlWriter.WriteAttributeString("AssemblyName", AssemblyName);
			if (!string.IsNullOrEmpty(AssemblyClass))
				xmlWriter.WriteAttributeString("AssemblyClass", AssemblyClass);
			if (ChangeOnly)
				xmlWriter.WriteAttributeString("ChangeOnly", "true");
			if (CustomActions.Count > 0)
				xmlWriter.WriteAttributeString("CustomActions", CustomActions.ToCommaString());
			techInfo.WriteXml(xmlWriter);
			for (int i = 0; i < Nodes.Count; i++)
				Nodes[i].WriteXml(xmlWriter);
			for (int i = 0; i < Connections.Count; i++)
				Connections[i].WriteXml(xmlWriter);
			for (int i = 0; i < ToolboxItems.Count; i++)
				ToolboxItems[i].WriteXml(xmlWriter);
			if (ConnectedDiagrams.Count > 0)
				ConnectedDiagrams.WriteXml(xmlWriter);
			if (Buttons.Count > 0)
				Buttons.WriteXml(xmlWriter);
			if (CustomButtons.Count > 0)
				CustomButtons.WriteXml(xmlWriter);
			if (Queries.Count > 0)
				Queries.WriteXml(xmlWriter);
			for (int i = 0; i < Methods.Count; i++)
				Methods[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
	}
}
