/*
 * Describes one access rule for a class, optionally narrowed by stereotype and query, with a
 * rights level and, for local rules, execution and result types. It reads and writes a RightsRule
 * XML element. The copying constructor lets a rule that lists several classes be split into one
 * rule per class.
 */
using System;
using QuanoLix;
using System.Xml;
using Newtonsoft.Json;

namespace AlfaCore
{
	public class AlfaRightsRule
	{
		private RightsRuleType ruleType;
		private RightsRuleExecutionType execType = RightsRuleExecutionType.Standard;
		private AlfaRuleResultType resultType;
		private string className = "";
		private string stereotype = "";
		private string name = "";
		private string query = "";
		private AccessRights rights = AccessRights.Master;

		private bool bValid = false;
		
		public AlfaRightsRule()
		{
		}
		
		/// <summary>
		/// Copies every setting of other except the class and stereotype, which come from parsing
		/// fullyQualifiedClassName. IsValid is not copied and starts false.
		/// </summary>
		public AlfaRightsRule(string fullyQualifiedClassName, AlfaRightsRule other)
		{
			var (cln, stype) = AlfaClass.ParseClassName(fullyQualifiedClassName);
			this.className = cln;
			this.stereotype = stype;
			this.ruleType = other.ruleType;
			this.execType = other.execType;
			this.resultType = other.resultType;
			this.name = other.name;
			this.query = other.query;
			this.rights = other.rights;
		}
		
		public RightsRuleType RuleType {
			get { return ruleType; }
			set { ruleType = value; }
		}
		
		public RightsRuleExecutionType ExecutionType {
			get { return execType; }
			set { execType = value; }
		}		
		
		public AlfaRuleResultType ResultType {
			get { return resultType; }
			set { resultType = value; }
		}
		
		public string ClassName {
			get { return className; }
			set { className = value; }
		}
		
		public string Stereotype {
			get { return stereotype; }
			set { stereotype = value; }
		}

		public string FullClassName {
			// Joins class and stereotype with a colon, so Invoice and Draft give Invoice:Draft;
			// without a stereotype it is just the class name.
			get { return String.IsNullOrEmpty (stereotype) ? className : className + ":" + stereotype; }
		}
		
		public string Name {
			get { return name; }
			set { name = value; }
		}
		
		public string Query {
			get { return query; }
			set { query = value; }
		}
		
		public AccessRights Rights {
			get { return rights; }
			set { rights = value; }
		}
		
		/// <summary>
		/// Json.NET leaves this out of JSON, and WriteXml does not write it either.
		/// </summary>
		[JsonIgnore]
		public bool IsValid {
			get { return bValid; }
			set { bValid = value; }
		}
		
		/// <summary>
		/// Enum attributes are parsed case-insensitively, and an unrecognized value leaves the
		/// field as it was; a bad Rights value keeps Master. ClassName is stored as written, colons
		/// and commas included, and splitting it is left to the caller.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
		    for (int i = 0; i < reader.AttributeCount; i++)
		    {
		        reader.MoveToAttribute(i);
		        switch (reader.Name)
		        {
		            case "RuleType":
						RightsRuleType ruleType;
						if (Enum.TryParse(reader.Value, true, out ruleType))
						{
							this.ruleType = ruleType;
						}
						break;
		            case "ExecutionType":
						RightsRuleExecutionType execType;
						if (Enum.TryParse(reader.Value, true, out execType))
						{
							this.execType = execType;
						}
						break;
		            case "ResultType":
						AlfaRuleResultType resultType;
						if (Enum.TryParse(reader.Value, true, out resultType))
						{
							this.resultType = resultType;
						}
						break;
		            case "Name":
		                name = reader.Value;
		                break;
		            case "ClassName":
		                className = reader.Value;
		                break;
		            case "Query":
		                query = reader.Value;
		                break;
		            case "Rights":
						AccessRights rights;
						if (Enum.TryParse(reader.Value, true, out rights))
						{
							this.rights = rights;
						}
		            	break;
		            default:
		                // do nothing
		                break;
		        }
		    }
		    
			reader.MoveToElement ();
			// Child content is skipped up to the rule's end tag, and the reader is left on that
			// tag.
			if (reader.IsEmptyElement) return;
			
		    while (reader.Read())
		    {
		        switch (reader.NodeType)
		        {
		            case XmlNodeType.EndElement:
		                return;
					default:
						// do nothing
						break;
		        }
		    }			
		}
		
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("RightsRule");
			xmlWriter.WriteAttributeString("Name", name);
			if (String.IsNullOrEmpty (stereotype)) {
				xmlWriter.WriteAttributeString ("ClassName", className);
			} else {
				xmlWriter.WriteAttributeString ("ClassName", className + ":" + stereotype);
			}
			// The query is written trimmed and only when it has non-blank text, so a blank query
			// reads back as a rule without a Query attribute.
			if (!String.IsNullOrEmpty(query.Trim()))
			{
				xmlWriter.WriteAttributeString("Query", query.Trim()); 
			}
			
			xmlWriter.WriteAttributeString("Rights", rights.ToString());
			// The three type attributes are written only for local rules; for other rules those
			// fields read back at their initial values.
			if (ruleType == RightsRuleType.Local)
			{
				xmlWriter.WriteAttributeString("RuleType", ruleType.ToString());
				xmlWriter.WriteAttributeString("ExecutionType", execType.ToString());
				xmlWriter.WriteAttributeString("ResultType", resultType.ToString());
			}
			xmlWriter.WriteEndElement();
		}
	}
}
