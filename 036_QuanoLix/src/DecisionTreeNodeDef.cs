using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// A node (a question) of a decision tree with the branches that leave it.
	/// </summary>
	public class DecisionTreeNodeDef : IAlfaXmlSerializable
	{
		public const string XMLTAG = "DecisionTreeNode";
		public string XmlElementTag { get { return XMLTAG; } }

		private string name = "";
		private string caption = "";
		private string shortCaption = "";
		private bool bShowAsCombobox;
		private DecisionTreeBranchDefArray branches = new DecisionTreeBranchDefArray();

		public DecisionTreeNodeDef()
		{
		}

		/// <summary>The accessibility of the decision tree the designer shows this under (not stored).</summary>
		public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Public;

		/// <summary>The visibility of the decision tree the designer shows this under (not stored).</summary>
		public Visibility Visibility { get; set; } = Visibility.Visible;

		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value ?? ""; }
		}

		public string ShortCaption
		{
			get { return shortCaption; }
			set { shortCaption = value ?? ""; }
		}

		public bool ShowAsCombobox
		{
			get { return bShowAsCombobox; }
			set { bShowAsCombobox = value; }
		}

		/// <summary>The branches leaving the node, in their order.</summary>
		public DecisionTreeBranchDefArray Branches
		{
			get { return branches; }
		}

		/// <summary>The branch leading to this node; null for the root node.</summary>
		public DecisionTreeBranchDef FromBranch { get; set; }

		/// <summary>
		/// The branch selected when the node is entered: the first default branch, else the first
		/// branch; null for a node without branches.
		/// </summary>
		public DecisionTreeBranchDef GetFirstSelectedBranch()
		{
			for (int i = 0; i < branches.Count; i++)
			{
				if (branches[i].Default)
					return branches[i];
			}
			return branches.Count > 0 ? branches[0] : null;
		}

		public override string ToString()
		{
			return name;
		}

		public void ReadXml(XmlReader reader)
		{
			branches.Clear();
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "ShortCaption")
					shortCaption = reader.Value;
				else if (reader.Name == "ShowAsCombobox")
					bShowAsCombobox = string.Equals(reader.Value, "true", StringComparison.OrdinalIgnoreCase);
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == DecisionTreeBranchDef.XMLTAG)
					{
						DecisionTreeBranchDef branch = new DecisionTreeBranchDef();
						branch.ReadXml(reader);
						branch.FromNode = this;
						branches.Add(branch);
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Caption", caption);
			xmlWriter.WriteAttributeString("ShortCaption", shortCaption);
			xmlWriter.WriteAttributeString("ShowAsCombobox", bShowAsCombobox.ToString());
			for (int i = 0; i < branches.Count; i++)
				branches[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
	
		/// <summary>The branch of that name leaving the node; null when there is none.</summary>
		public DecisionTreeBranchDef FindBranch(string aName)
		{
			return branches.Find(b => b.Name == aName);
		}
	}
}
