using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// A named rule of a view that decides whether the controls naming it are shown: either a
	/// query (the control passes when the result is non-empty for Positive, empty otherwise) or a
	/// property of the instance compared with PropValue (equal for Positive, different otherwise).
	/// Stored as a "VisibilityRule" element of its view.
	/// </summary>
	public class AlfaVisibilityRule : IAlfaXmlSerializable
	{
		public const string XMLTAG = "VisibilityRule";

		public AlfaVisibilityRule()
		{
		}

		public AlfaVisibilityRule(AlfaVisibilityRule aRule)
		{
			Name = aRule.Name;
			Query = aRule.Query;
			Property = aRule.Property;
			PropValue = aRule.PropValue;
			ResultType = aRule.ResultType;
		}

		public string Name { get; set; } = "";
		/// <summary>The query of a query rule; empty for a property rule.</summary>
		public string Query { get; set; } = "";
		/// <summary>The property compared by a property rule.</summary>
		public string Property { get; set; } = "";
		public string PropValue { get; set; } = "";
		/// <summary>Visible shows the control when the rule holds; any other value hides it then.</summary>
		public AlfaRuleResultType ResultType { get; set; } = AlfaRuleResultType.Positive;

		public string XmlElementTag { get { return XMLTAG; } }

		public void ReadXml(XmlReader xmlReader)
		{
			Name = XmlSerializableUtils.GetString(xmlReader, "Name");
			Query = XmlSerializableUtils.GetString(xmlReader, "Query");
			Property = XmlSerializableUtils.GetString(xmlReader, "Property");
			PropValue = XmlSerializableUtils.GetString(xmlReader, "PropValue");
			ResultType = (AlfaRuleResultType)XmlSerializableUtils.GetEnum<AlfaRuleResultType>(xmlReader, "ResultType", AlfaRuleResultType.Positive);

			// The rule has no children: the reader is moved to its end tag, where the callers'
			// loops expect it.
			if (!xmlReader.IsEmptyElement)
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == XMLTAG)
						break;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", Name);
			if (!string.IsNullOrEmpty(Query))
				xmlWriter.WriteAttributeString("Query", Query);
			if (!string.IsNullOrEmpty(Property))
				xmlWriter.WriteAttributeString("Property", Property);
			if (!string.IsNullOrEmpty(PropValue))
				xmlWriter.WriteAttributeString("PropValue", PropValue);
			xmlWriter.WriteAttributeString("ResultType", ResultType.ToString());
			xmlWriter.WriteEndElement();
		}
	}
}
