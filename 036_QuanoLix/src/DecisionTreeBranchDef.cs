using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// A branch (an answer) of a node of a decision tree: it leads from its node to the next node
	/// (none where the tree ends) and carries the values that choosing it puts into the instance.
	/// </summary>
	public class DecisionTreeBranchDef : IAlfaXmlSerializable
	{
		public const string XMLTAG = "DecisionTreeBranch";
		public string XmlElementTag { get { return XMLTAG; } }

		private string name = "";
		private string caption = "";
		private bool bDefault;
		private string nextNodeName = "";
		private AlfaNameValueCollection values = new AlfaNameValueCollection();

		public DecisionTreeBranchDef()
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

		/// <summary>True for the branch that is selected when its node is entered.</summary>
		public bool Default
		{
			get { return bDefault; }
			set { bDefault = value; }
		}

		/// <summary>The node the branch starts at; set when the tree is linked.</summary>
		public DecisionTreeNodeDef FromNode { get; set; }

		/// <summary>The node the branch leads to; null where the tree ends.</summary>
		public DecisionTreeNodeDef NextNode { get; set; }

		/// <summary>The name of the next node as stored; "" where the tree ends.</summary>
		public string NextNodeName
		{
			get { return NextNode != null ? NextNode.Name : nextNodeName; }
			set { nextNodeName = value ?? ""; }
		}

		/// <summary>The values (property name, value) put into the instance when the branch is chosen.</summary>
		public AlfaNameValueCollection Values
		{
			get { return values; }
		}

		public override string ToString()
		{
			return name;
		}

		public void ReadXml(XmlReader reader)
		{
			values.Clear();
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "Default")
					bDefault = string.Equals(reader.Value, "true", StringComparison.OrdinalIgnoreCase);
				else if (reader.Name == "NextNode")
					nextNodeName = reader.Value;
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == AlfaNameValueCollection.XMLTAG)
						values.ReadXml(reader);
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
			xmlWriter.WriteAttributeString("Default", bDefault.ToString());
			xmlWriter.WriteAttributeString("NextNode", NextNodeName);
			values.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
	}
}
