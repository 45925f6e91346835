/*
 * Describes a rule that names the classes it applies to and holds a list of detail entries read
 * from XML.
 */
using System.Xml;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	public class ObjectChangeExclusionRule
	{
		protected string name = "";
		protected AlfaStrArray classNames = new AlfaStrArray();
		public AlfaStrArray ClassNames
		{
			get{return classNames;}
			set{classNames = value;}
		}
		protected ObjectChangeExclusionRuleDetailArray details = new ObjectChangeExclusionRuleDetailArray();
		public ObjectChangeExclusionRuleDetailArray Details
		{
			get{return details;}
			set{details = value;}
		}

		public ObjectChangeExclusionRule()
			: base()
		{}



		/// <summary>
		/// Reads the comma-separated ClassNames attribute, then appends one detail per
		/// ExclusionRuleDetail child to the existing list. Reading stops at the first end tag met,
		/// or right after the attributes for an empty element.
		/// </summary>
		public void ReadXml(System.Xml.XmlTextReader reader)
		{
			for(int i=0;i<reader.AttributeCount;i++)
			{
				reader.MoveToAttribute(i);
				if ( reader.Name == "ClassNames" )
					classNames = new AlfaStrArray(reader.Value, ',');
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement) 
				return;

			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if ( reader.Name == "ExclusionRuleDetail" )
						{
							ObjectChangeExclusionRuleDetail value = new ObjectChangeExclusionRuleDetail();
							value.ReadAttrXml(reader);
							details.Add(value);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

	}
}
