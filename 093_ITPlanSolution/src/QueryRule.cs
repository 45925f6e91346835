using System;
using System.Drawing;
using System.Xml;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// One rule of a query group of the primary diagram report: a query (or, without one, a class)
	/// picks the diagram objects, and the target says how they are shown. A simple or colour rule's
	/// target holds its colours, "BackColor;ForeColor" in the HTML colour form the report rules
	/// store (the fore colour may be left out); an indicator rule's target is
	/// "EvaluationType/IndicatorType".
	/// </summary>
	public class QueryRule : INameable, IAlfaXmlSerializable
	{
		public const string XMLTAG = "QueryRule";

		public string XmlElementTag { get { return XMLTAG; } }

		private string name = "";
		private QueryRuleType type = QueryRuleType.Simple;
		private string query = "";
		private string className = "";
		private string target = "";

		// Run-time state of the report view; not serialized.
		private RefHashArray items = new RefHashArray();
		private object targetObject;
		private AlfaDataSet dataSet;

		public QueryRule()
		{
		}

		public QueryRule(QueryRuleType aType)
		{
			type = aType;
		}

		public string Name
		{
			set { name = value; }
			get { return name; }
		}

		public QueryRuleType Type
		{
			set { type = value; }
			get { return type; }
		}

		/// <summary>
		/// The query that picks the objects; :Model and :BASE stand for the model and the owner of
		/// the report's presentation.
		/// </summary>
		public string Query
		{
			set { query = value; }
			get { return query; }
		}

		/// <summary>
		/// The class whose objects the rule picks when it has no query.
		/// </summary>
		public string ClassName
		{
			set { className = value; }
			get { return className; }
		}

		public string Target
		{
			set { target = value; }
			get { return target; }
		}

		/// <summary>
		/// A rule without a query and with a class name picks every diagram object of that class.
		/// </summary>
		public bool IsClassBased
		{
			get { return query.Trim() == "" && className != ""; }
		}

		/// <summary>
		/// The objects of the current diagram the rule picked.
		/// </summary>
		public RefHashArray Items
		{
			get { return items; }
		}

		/// <summary>
		/// What the view made of the target: the back colour of a colour rule, the IndicatorType
		/// of an indicator rule.
		/// </summary>
		public object TargetObject
		{
			set { targetObject = value; }
			get { return targetObject; }
		}

		/// <summary>
		/// The indicator values of an indicator rule's items.
		/// </summary>
		public AlfaDataSet DataSet
		{
			set { dataSet = value; }
			get { return dataSet; }
		}

		public void GetColors(ref Color aBackColor, ref Color aForeColor)
		{
			GetColors(target, ref aBackColor, ref aForeColor);
		}

		/// <summary>
		/// Reads "BackColor;ForeColor" (HTML colours); a part that is missing, blank or not a colour
		/// leaves its colour as it is.
		/// </summary>
		public static void GetColors(string aTarget, ref Color aBackColor, ref Color aForeColor)
		{
			if (aTarget == null)
			{
				return;
			}
			string[] parts = aTarget.Split(';');
			aBackColor = ReadColor(parts[0], aBackColor);
			if (parts.Length > 1)
			{
				aForeColor = ReadColor(parts[1], aForeColor);
			}
		}

		private static Color ReadColor(string aValue, Color aDefault)
		{
			if (aValue.Trim() == "")
			{
				return aDefault;
			}
			try
			{
				return ColorTranslator.FromHtml(aValue.Trim());
			}
			catch
			{
				return aDefault;
			}
		}

		public override string ToString()
		{
			return name;
		}

		#region XML serialization

		/// <summary>
		/// Attributes that are missing or fail to parse keep their defaults.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					name = reader.Value;
				}
				else if (reader.Name == "Type")
				{
					try
					{
						type = (QueryRuleType)Enum.Parse(typeof(QueryRuleType), reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "Query")
				{
					query = reader.Value;
				}
				else if (reader.Name == "ClassName")
				{
					className = reader.Value;
				}
				else if (reader.Name == "Target")
				{
					target = reader.Value;
				}
			}
			// Skip any child content and stop on this element's end tag.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Name, Type and Query are always written, class name and target when set.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			((XmlWriter)xmlWriter).WriteStartElement(XMLTAG);
			((XmlWriter)xmlWriter).WriteAttributeString("Name", name);
			((XmlWriter)xmlWriter).WriteAttributeString("Type", type.ToString());
			((XmlWriter)xmlWriter).WriteAttributeString("Query", query);
			if (className != "")
			{
				((XmlWriter)xmlWriter).WriteAttributeString("ClassName", className);
			}
			if (target != "")
			{
				((XmlWriter)xmlWriter).WriteAttributeString("Target", target);
			}
			((XmlWriter)xmlWriter).WriteEndElement();
		}

		#endregion
	}
}
