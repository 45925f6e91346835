/*
 * Holds one indicator definition (name, class name, evaluation type, indicator type and query) and
 * fills it from an XML element. The first four values come from the element's attributes and the
 * query comes from its CDATA content.
 */
using System;
using System.Xml;

namespace ITPlanSolution
{
    public class ARIIndicatorEntry
    {

		private string name = "<Unknown>";
		private string className = "";
		private string evType = "";
		private String indType = "";
		private string query = "";

		public ARIIndicatorEntry() 
		{
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string ClassName
		{
			get { return className; }
			set { className = value; }
		}

		public string EvaluationType
		{
			get { return evType; }
			set { evType = value; }
		}

		public string IndicatorType
		{
			get { return indType; }
			set { indType = value; }
		}

		public string Query
		{
			get { return query; }
			set { query = value; }
		}

		public bool IsEmpty 
		{ 
			// True only when both the class name and the query are null or empty; the name and the
			// two type fields play no part.
			get { return string.IsNullOrEmpty(className) && string.IsNullOrEmpty(query); }
		}

		public void ReadXml(XmlReader reader) 
		{
			// Read attributes:
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				// Attribute names match case-sensitively, unknown attributes are ignored, and each
				// matched value is trimmed.
				if (reader.Name == "Name")
				{
					name = (reader.Value).Trim();
				}
				else if (reader.Name == "ClassName")
				{
					className = (reader.Value).Trim();
				}
				else if (reader.Name == "EvaluationType")
				{
					evType = (reader.Value).Trim();
				}
				else if (reader.Name == "IndicatorType")
				{
					indType = (reader.Value).Trim();
				} 
			}
			reader.MoveToElement();

			// Check if the element is empty, and then return.
			if (reader.IsEmptyElement)
			{				
				return;
			}

			// Read while there are subnodes.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.CDATA:
						// The query is stored untrimmed, and if several CDATA sections appear the
						// last one wins.
						query = reader.Value;
						break;
					case XmlNodeType.EndElement:
						// Returns with the reader on the closing IndicatorEntry tag; other end
						// tags are passed over, so without that tag reading continues to the end
						// of the input.
						if (reader.Name.Equals("IndicatorEntry"))
						{							
							return;
						}
						break;
				}
			}

		}
    }
}
