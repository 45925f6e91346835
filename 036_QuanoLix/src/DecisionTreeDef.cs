using System;
using System.Collections.Generic;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Definition of a decision tree of the view manager: for a class (and its stereotypes) a tree
	/// of questions (nodes) and answers (branches); the values of the chosen branches, after the
	/// tree's own values, are put into the instance. The first node is the root.
	/// </summary>
	public class DecisionTreeDef : AlfaObjectDef, IComparable, IIxviDexInfo
	{
		public const string XMLTAG = "DecisionTreeDef";
		public override string XmlElementTag { get { return XMLTAG; } }

		private string guid = "";
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private string caption = "";
		private string className = "";
		private string group = "";
		private AlfaStrArray stereotypes = new AlfaStrArray();
		private DecisionTreeType type = DecisionTreeType.StereotypeSelector;
		private int width;
		private int height;
		private AlfaNameValueCollection values = new AlfaNameValueCollection();
		private DecisionTreeNodeDefArray nodes = new DecisionTreeNodeDefArray();

		public DecisionTreeDef()
		{
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value ?? ""; }
		}

		/// <summary>The class whose instances the tree fills.</summary>
		public string ClassName
		{
			get { return className; }
			set { className = value ?? ""; }
		}

		public string Group
		{
			get { return group; }
			set { group = value ?? ""; }
		}

		/// <summary>The stereotypes of the class the tree is offered for.</summary>
		public AlfaStrArray Stereotypes
		{
			get { return stereotypes; }
			set { stereotypes = value ?? new AlfaStrArray(); }
		}

		public DecisionTreeType Type
		{
			get { return type; }
			set { type = value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		/// <summary>The values put into the instance whatever path is chosen.</summary>
		public AlfaNameValueCollection Values
		{
			get { return values; }
		}

		/// <summary>All nodes of the tree; the first one is the root.</summary>
		public DecisionTreeNodeDefArray Nodes
		{
			get { return nodes; }
		}

		/// <summary>The first node of the tree; null for an empty tree. Setting null empties the tree.</summary>
		public DecisionTreeNodeDef RootNode
		{
			get { return nodes.Count > 0 ? nodes[0] : null; }
			set
			{
				if (value == null) nodes.Clear();
				else if (nodes.Count > 0) nodes[0] = value;
				else nodes.Add(value);
			}
		}

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}

		public void ChangeTechInfo()
		{
			techInfo.ChangeTechInfo();
		}

		/// <summary>
		/// The nodes that can be reached from the root, in pre-order (a node before the nodes its
		/// branches lead to); each node once.
		/// </summary>
		public DecisionTreeNodeDefArray GetAllNodes()
		{
			DecisionTreeNodeDefArray result = new DecisionTreeNodeDefArray(nodes.Count);
			CollectNodes(RootNode, result, new HashSet<DecisionTreeNodeDef>());
			return result;
		}

		private static void CollectNodes(DecisionTreeNodeDef aNode, DecisionTreeNodeDefArray aResult, HashSet<DecisionTreeNodeDef> aSeen)
		{
			if (aNode == null || !aSeen.Add(aNode))
				return;
			aResult.Add(aNode);
			for (int i = 0; i < aNode.Branches.Count; i++)
				CollectNodes(aNode.Branches[i].NextNode, aResult, aSeen);
		}

		/// <summary>
		/// Creates one button per node, the buttons of the nodes a branch leads to as menu items of
		/// the button of the branch's node. A button is named after its node, behind aNamePrefix
		/// and '|' when a prefix is given, and shows the node's caption. The root button becomes a
		/// child of aParent when one is given; an empty tree gives a button without children.
		/// </summary>
		public AlfaButton CreateButtonTree(AlfaButton aParent, string aNamePrefix)
		{
			AlfaButton root = aParent != null ? aParent.CreateChildButton() : new AlfaButton();
			DecisionTreeNodeDef rootNode = RootNode;
			if (rootNode == null)
			{
				root.Name = string.IsNullOrEmpty(aNamePrefix) ? name : aNamePrefix + "|" + name;
				root.Caption = caption;
				return root;
			}
			FillButton(root, rootNode, aNamePrefix, new HashSet<DecisionTreeNodeDef>());
			return root;
		}

		private static void FillButton(AlfaButton aBtn, DecisionTreeNodeDef aNode, string aNamePrefix, HashSet<DecisionTreeNodeDef> aPath)
		{
			aBtn.Name = string.IsNullOrEmpty(aNamePrefix) ? aNode.Name : aNamePrefix + "|" + aNode.Name;
			aBtn.Caption = aNode.Caption;
			aPath.Add(aNode);
			for (int i = 0; i < aNode.Branches.Count; i++)
			{
				DecisionTreeNodeDef next = aNode.Branches[i].NextNode;
				// A branch back to a node on the current path would never end.
				if (next != null && !aPath.Contains(next))
					FillButton(aBtn.CreateChildButton(), next, aNamePrefix, aPath);
			}
			aPath.Remove(aNode);
		}

		/// <summary>
		/// Sets the links between the nodes and branches from the stored node names: each branch's
		/// FromNode and NextNode, each node's FromBranch.
		/// </summary>
		public void LinkNodes()
		{
			for (int i = 0; i < nodes.Count; i++)
				nodes[i].FromBranch = null;
			for (int i = 0; i < nodes.Count; i++)
			{
				DecisionTreeNodeDef node = nodes[i];
				for (int j = 0; j < node.Branches.Count; j++)
				{
					DecisionTreeBranchDef branch = node.Branches[j];
					branch.FromNode = node;
					string nextName = branch.NextNodeName;
					DecisionTreeNodeDef next = nextName == "" ? null : nodes.FindByName(nextName);
					branch.NextNode = next;
					if (next != null && next.FromBranch == null)
						next.FromBranch = branch;
				}
			}
		}

		public int CompareTo(object anObj)
		{
			DecisionTreeDef other = anObj as DecisionTreeDef;
			return other == null ? 1 : string.Compare(name, other.name, StringComparison.Ordinal);
		}

		public override string ToString()
		{
			return name;
		}

		public override void ReadXml(XmlReader reader)
		{
			nodes.Clear();
			values.Clear();
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Guid")
					guid = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "ClassName")
					className = reader.Value;
				else if (reader.Name == "Group")
					group = reader.Value;
				else if (reader.Name == "Stereotypes")
					stereotypes = new AlfaStrArray(reader.Value, ',');
				else if (reader.Name == "Type")
				{
					DecisionTreeType t;
					if (Enum.TryParse(reader.Value, true, out t))
						type = t;
				}
				else if (reader.Name == "Width")
					int.TryParse(reader.Value, out width);
				else if (reader.Name == "Height")
					int.TryParse(reader.Value, out height);
				else if (reader.Name == "TechComment")
					techComment = reader.Value;
				else if (reader.Name == "Accessibility")
					accessibility = AccessibilityUtils.Parse(reader.Value);
				else if (reader.Name == "Visibility")
					visibility = VisibilityUtils.Parse(reader.Value);
			}
			reader.MoveToElement();

			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "IxviDexInfo")
							techInfo.ReadXml(reader);
						else if (reader.Name == AlfaNameValueCollection.XMLTAG)
							values.ReadXml(reader);
						else if (reader.Name == DecisionTreeNodeDef.XMLTAG)
						{
							DecisionTreeNodeDef node = new DecisionTreeNodeDef();
							node.ReadXml(reader);
							nodes.Add(node);
						}
					}
					else if (reader.NodeType == XmlNodeType.EndElement)
					{
						break;
					}
				}
			}
			LinkNodes();
		}

		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Guid", guid);
			xmlWriter.WriteAttributeString("Caption", caption);
			xmlWriter.WriteAttributeString("ClassName", className);
			xmlWriter.WriteAttributeString("Group", group);
			xmlWriter.WriteAttributeString("Stereotypes", stereotypes.ToCommaString());
			xmlWriter.WriteAttributeString("Type", type.ToString());
			xmlWriter.WriteAttributeString("Width", width.ToString());
			xmlWriter.WriteAttributeString("Height", height.ToString());
			xmlWriter.WriteAttributeString("TechComment", techComment);
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
			techInfo.WriteXml(xmlWriter);
			values.WriteXml(xmlWriter);
			for (int i = 0; i < nodes.Count; i++)
				nodes[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
	}
}
