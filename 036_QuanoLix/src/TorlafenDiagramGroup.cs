/*
 * Holds a named group of diagrams together with its display attributes, its toolbox and template
 * flags, and the diagram manager passed on to its diagrams. Group attributes are written by
 * WriteXml as an empty element, and the diagrams are written separately by WriteXmlDiagrams.
 * ReadXml reads only the attributes and skips any child content. Equals and GetHashCode both use
 * the name, and CompareTo orders groups by name, so the name acts as the group's identity in
 * collections.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace QuanoLix
{
	public class AlfaDiagramGroup : IDisposable, IComparable, IAlfaDesignLightInfo
	{
		private string name = "";
		private bool bAllLoaded = false;
		private bool bIsToolbox = false;
		private bool bIsTemplate = false;
		private IAlfaDiagramManager dm;
		/// <summary>
		/// Stores names of diagrams that were not available; this class only exposes the list and
		/// never fills it.
		/// </summary>
		private AlfaStrArray notAvailableDiagrams = new AlfaStrArray();
		private bool bAvailable = true;
		private AlfaDiagramArray diagrams = new AlfaDiagramArray();
		protected bool bModified = false;
		protected AlfaAccessibility accessibility = AlfaAccessibility.ReadWrite;
		protected Visibility visibility = Visibility.Visible;
		protected AlfaReference reference = AlfaReference.Empty;
		protected string caption = "";
		protected string description = "";
		public const string CustomItems = "CustomItems";

		public AlfaDiagramGroup(IAlfaDiagramManager aDM)
		{
			dm = aDM;
		}

		public AlfaDiagramGroup(string aGroupName, IAlfaDiagramManager aDM)
		{
			name = aGroupName;
			dm = aDM;
		}

		public void Dispose()
		{
			diagrams.Dispose();
		}

		public int CompareTo(object anObj)
		{
			// A null argument sorts before any group; two groups compare by ordinal-insensitive
			// culture string order of their names.
			if (anObj == null)
			{
				return 1;
			}
			if (anObj is AlfaDiagramGroup)
			{
				return name.CompareTo(((AlfaDiagramGroup)anObj).name);
			}
			return 0;
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public AlfaAccessibility Accessibility
		{
			get { return accessibility; }
			set { accessibility = value; }
		}

		public Visibility Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		public bool Modified
		{
			get	{ return bModified; }
			set	{ bModified = value; }
		}

		public IAlfaDiagramManager DiagramManager
		{
			get { return dm; }
			// Setting the manager also pushes it into every diagram already in the group, so
			// diagrams added later do not receive it from this setter.
			set {
				dm = value;
				for (int i = 0; i < diagrams.Count; i++)
				{
					diagrams[i].DiagramManager = dm;
				}
			}
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public AlfaStrArray NotAvailableDiagrams
		{
			get { return notAvailableDiagrams; }
		}

		public bool Available
		{
			get { return bAvailable; }
			set { bAvailable = value; }
		}

		public bool AllLoaded
		{
			get { return bAllLoaded; }
			set { bAllLoaded = value; }
		}

		public AlfaDiagramArray Diagrams
		{
			get { return diagrams; }
		}

		public bool Toolbox
		{
			get { return bIsToolbox; }
			set { bIsToolbox = value; }
		}

		public bool Template
		{
			get { return bIsTemplate; }
			set { bIsTemplate = value; }
		}

		public void ResetModified()
		{
			// Clears Modified on each diagram only; the group's own bModified flag is left as it
			// is.
			for (int i = 0; i < diagrams.Count; i++)
			{
				diagrams[i].Modified = false;
			}
		}

		public string GetDiagramUniqueName(string namePrefix)
		{
			// Tries suffixes from 1 upward until no diagram has that item name. For example,
			// prefix "Diagram" with Diagram_1 and Diagram_2 present returns "Diagram_3".
			int nIndex = 1;
			while (true)
			{
				string name = namePrefix + "_" + nIndex.ToString();
				if (diagrams.FindByItemName(name) == null)
				{
					return name;
				}
				nIndex++;
			}
		}

		public string GetDiagramUniqueCaption(string namePrefix)
		{
			// Same search as GetDiagramUniqueName, but it checks captions instead of item names.
			int nIndex = 1;
			while (true)
			{
				string name = namePrefix + "_" + nIndex.ToString();
				if (diagrams.FindByCaption(name) == null)
				{
					return name;
				}
				nIndex++;
			}
		}

		public AlfaStrArray GetAllNames()
		{
			AlfaStrArray res = new AlfaStrArray(diagrams.Count);
			for (int i = 0; i < diagrams.Count; i++)
			{
				res.Add(diagrams[i].ItemName);
			}
			return res;
		}

		public ArrayList GetUnionToolboxItemImages(ArrayList images, bool bUserNode)
		{
			// Builds the result in order: the standard images for nodes or links, then
			// non-standard images from other groups, then this group's images whose diagram exists
			// with the matching UserNode, then new images for matching diagrams that have none.
			// Standard entries in the input are skipped, because the standard set is added fresh.
			ArrayList list = new ArrayList();
			ArrayList imgList = new ArrayList();
			if (bUserNode)
			{
				AlfaDiagramUserItem.GetStandardImages(list);
			}
			else
			{
				AlfaDiagramUserLink.GetStandardImages(list);
			}
			for (int i = 0; i < images.Count; i++)
			{
				AlfaDiagramObjectImage image = (AlfaDiagramObjectImage)images[i];
				if (!image.IsStandard)
				{
					if (image.GroupName != this.name)
					{
						list.Add(image);
					}
					else
					{
						imgList.Add(image);
					}
				}
			}
			// Collects the names of kept images so the last loop creates images only for diagrams
			// that are still missing one.
			AlfaStrArray names = new AlfaStrArray(imgList.Count);
			for (int i = 0; i < imgList.Count; i++)
			{
				AlfaDiagramObjectImage image = (AlfaDiagramObjectImage)imgList[i];
				AlfaDiagram diagram = diagrams.FindByItemName(image.Name);
				if (diagram != null && diagram.UserNode == bUserNode)
				{
					list.Add(image);
					names.Add(image.Name);
				}
			}
			for (int i = 0; i < diagrams.Count; i++)
			{
				AlfaDiagram diagram = diagrams[i];
				if (diagram.UserNode == bUserNode && names.IndexOf(diagram.ItemName) == -1)
				{
					// A new image is keyed by this group's name and the diagram's item name.
					AlfaDiagramObjectImage image = new AlfaDiagramObjectImage(name, diagram.ItemName);
					list.Add(image);
				}
			}
			return list;
		}

		public void CreateDiagramImage(AlfaDiagram aDiagram)
		{
		}

		public void ReadXml(XmlReader reader)
		{
			string val = reader.GetAttribute("Name");
			if (val != null)
			{
				name = val;
			}
			val = reader.GetAttribute("ToolboxDiagram");
			if (val != null)
			{
				// An attribute value of false leaves the flag unchanged, so a flag that is already
				// true stays true. An absent attribute also leaves every field as it was.
				if (XmlConvert.ToBoolean(val))
				{
					bIsToolbox = true;
				}
			}
			val = reader.GetAttribute("TemplateDiagram");
			if (val != null)
			{
				if (XmlConvert.ToBoolean(val))
				{
					bIsTemplate = true;
				}
			}
			val = reader.GetAttribute("Accessibility");
			if (val != null)
			{
				accessibility = AccessibilityUtils.Parse(val);
			}
			val = reader.GetAttribute("Visibility");
			if (val != null)
			{
				visibility = VisibilityUtils.Parse(val);
			}
			val = reader.GetAttribute("Caption");
			if (val != null)
			{
				caption = val;
			}
			val = reader.GetAttribute("Description");
			if (val != null)
			{
				description = val;
			}
			// Child content is skipped up to the closing TorlafenDiagramGroup tag; diagrams are
			// not read here.
			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					XmlNodeType nType = reader.NodeType;
					if (nType == XmlNodeType.EndElement &&
						reader.Name == "AlfaDiagramGroup")
					{
						break;
					}
				}
			}
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			// The toolbox and template flags, caption and description are written only when set,
			// whereas accessibility and visibility are always written. The element is closed at
			// once, which is why ReadXml finds no diagram content inside it.
			writer.WriteStartElement("AlfaDiagramGroup");
			writer.WriteAttributeString("Name", name);
			if (bIsToolbox)
			{
				writer.WriteAttributeString("ToolboxDiagram", XmlConvert.ToString(bIsToolbox));
			}
			if (bIsTemplate)
			{
				writer.WriteAttributeString("TemplateDiagram", XmlConvert.ToString(bIsTemplate));
			}
			writer.WriteAttributeString("Accessibility", accessibility.ToString());
			writer.WriteAttributeString("Visibility", visibility.ToString());
			if (!String.IsNullOrEmpty(caption))
			{
				writer.WriteAttributeString("Caption", caption);
			}
			if (!String.IsNullOrEmpty(description))
			{
				writer.WriteAttributeString("Description", description);
			}
			writer.WriteEndElement();
		}

		public void WriteXmlDiagrams(AlfaXmlWriter writer)
		{
			for (int i = 0; i < diagrams.Count; i++)
			{
				diagrams[i].WriteXml(writer);
			}
		}

		public override bool Equals(Object obj)
		{
			// A string argument compares equal to a group when it matches the group's name, so
			// groups can be looked up by name.
			if (obj is string)
			{
				return name.Equals(obj);
			}
			AlfaDiagramGroup objName = (AlfaDiagramGroup)obj;
			return name.Equals(objName.name);
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public void SetConsistentShapes()
		{
			for (int i = 0; i < diagrams.Count; i++)
			{
				diagrams[i].SetConsistentShapes();
			}
		}

		public void SetAttributes(AlfaDiagramGroup aFromGroup)
		{
			// Copies only the display and access attributes; the name, the flags and the diagrams
			// stay unchanged.
			this.accessibility = aFromGroup.accessibility;
			this.visibility = aFromGroup.visibility;
			this.caption = aFromGroup.caption;
			this.description = aFromGroup.description;
		}
	}
}
